/*
 * Shows one floating measurement label: a Distance label shows the length between two points, plus
 * per-axis differences in pro mode, and an Area label shows an area value, both converted to the
 * unit category held in AppMgr.Instance.Info. The item keeps two parallel UI trees, normal and
 * pro; IsPro chooses which is active, and every text, scale and height change goes only to the
 * active tree. After the text changes, the layout is rebuilt and the TextMeshAdaptor is forced to
 * update; its AdaptedHandler callback then widens the root and the hover bounds to fit. The last
 * points and area value are kept so RefreshMeasureUnit can redraw after a unit or mode change.
 * MeasureType must be set before SetLinePoints or Number, because both branch on it.
 */
using I2.Loc;

using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public class NumberItem : MonoBehaviour
    {
        /// <summary>测量类型</summary>
        public MeasureType MeasureType { get; set; }

        /// <summary>
        /// Background heights for the normal tree, applied by SetNormalHeight and SetHoverHeight.
        /// </summary>
        [SerializeField] private float m_NormalHeight = 35f;
        [SerializeField] private float m_HoverHeight = 80f;


        /// <summary>所在组的顺序号</summary>
        public int GroupIndex { get; set; }

        /// <summary>顺序号</summary>
        public int Index { get; set; }

        /// <summary>支持悬浮</summary>
        public bool Hoverable { get; set; }

        /// <summary>
        /// Raised with this item's Index and true on pointer enter or false on exit, only while
        /// Hoverable is set.
        /// </summary>
        public event Action<int, bool> OnHoverHandler;
        /// <summary>
        /// Raised by the Center setter with this item and the new local position.
        /// </summary>
        public event Action<NumberItem, Vector3> CenterPosUpdateHandler;


        [SerializeField] private RectTransform m_NormalRoot;
        [SerializeField] private Image m_BgImg;
        [SerializeField] private TMPro.TextMeshProUGUI m_NumberTMP;
        [SerializeField] private TextMeshAdaptor m_TextMeshAdaptor;
        [SerializeField] private HoverBoundsGroup m_HoverBoundsGroup;
        [SerializeField] private HoverBounds m_HoverBounds;

        [SerializeField] private RectTransform m_ProRoot;
        [SerializeField] private Image m_BgProImg;
        [SerializeField] private TMPro.TextMeshProUGUI m_NumberProTMP;
        [SerializeField] private TextMeshAdaptor m_TextMeshAdaptorPro;
        [SerializeField] private HoverBoundsGroup m_HoverBoundsGroupPro;
        [SerializeField] private HoverBounds m_HoverBoundsPro;

        [SerializeField] private float m_NormalHeightPro = 35f;
        [SerializeField] private float m_HoverHeightPro = 80f;
        
        private bool _isPro;

        /// <summary>是否专业版</summary>
        public bool IsPro
        {
            get { return _isPro; }
            // Switches which root is active, then redraws from the stored values, because the
            // newly shown tree's text may be stale.
            set
            {
                _isPro = value;
                if (_isPro)
                {
                    m_NormalRoot.gameObject.SetActive(false);
                    m_ProRoot.gameObject.SetActive(true);
                    RefreshMeasureUnit();
                }
                else
                {
                    m_NormalRoot.gameObject.SetActive(true);
                    m_ProRoot.gameObject.SetActive(false);
                    RefreshMeasureUnit();
                }
            }
        }

        /// <summary>
        /// Last points passed to SetLinePoints, stored before the y/z swap there, so a redraw
        /// reproduces the same output.
        /// </summary>
        private Vector3 _start;
        private Vector3 _end;
        private Vector3 _center;

        /// <summary>中心点</summary>
        public Vector3 Center
        {
            get { return _center; }
            set
            {
                // Moves the transform before notifying, so listeners see the label already at its
                // new position.
                transform.localPosition = value;
                _center = value;
                CenterPosUpdateHandler?.Invoke(this, value);
            }
        }


        /// <summary>
        /// Last area value; kept for redraws because Number has no getter.
        /// </summary>
        private float _number;

        /// <summary>显示数值</summary>
        public float Number
        {
            // Any value at or below float.Epsilon, including zero and negatives, collapses the
            // active root to scale zero instead of showing text.
            set
            {
                _number = value;
                if (_number <= float.Epsilon)
                {
                    if (_isPro)
                    {
                        m_ProRoot.SetScaleZero();
                    }
                    else
                    {
                        m_NormalRoot.SetScaleZero();
                    }
                }
                else
                {
                    if (_isPro)
                    {
                        m_ProRoot.SetScaleOne();
                    }
                    else
                    {
                        m_NormalRoot.SetScaleOne();
                    }

                    var str = string.Empty;
                    // Only Area builds text here; for Distance or any other type str stays empty,
                    // and the label is given empty text.
                    if (MeasureType != MeasureType.Distance)
                    {
                        if (MeasureType == MeasureType.Area)
                        {
                            // The stored category is a number cast to the enum; a category not
                            // listed leaves str empty.
                            switch ((MeasurementUnitCategory)AppMgr.Instance.Info.measurementUnitCategory)
                            {
                                // 平方米 square meter
                                case MeasurementUnitCategory.Meter:
                                    // Two decimals, e.g. 3.5 in the Meter category gives "3.50"
                                    // followed by the translated square-meter unit; the Inch case
                                    // uses three decimals.
                                    str = string.Format("{0:F2}{1}", value,
                                        LocalizationManager.GetTranslation("MEASURE_SQUARE_METER"));
                                    break;
                                // 平方厘米 square centimeter
                                case MeasurementUnitCategory.Centimeter:
                                    str = string.Format("{0:F2}{1}",
                                        MathematicsUtil.SquareMeter2SquareCentimeter(value),
                                        LocalizationManager.GetTranslation("MEASURE_SQUARE_CENTIMETER"));
                                    break;
                                // 平方英尺 square feet
                                case MeasurementUnitCategory.Feet:
                                    str = string.Format("{0:F2}{1}", MathematicsUtil.SquareMeter2SquareFeet(value),
                                        LocalizationManager.GetTranslation("MEASURE_SQUARE_FEET"));
                                    break;
                                // 平方英寸 square inch
                                case MeasurementUnitCategory.Inch:
                                    str = string.Format("{0:F3}{1}", MathematicsUtil.SquareMeter2SquareInch(value),
                                        LocalizationManager.GetTranslation("MEASURE_SQUARE_INCH"));
                                    break;
                            }
                        }
                    }

                    // The text goes to the active tree; the layout rebuild comes before
                    // ForceUpdate so the adaptor measures the new text, not the old size.
                    if (_isPro)
                    {
                        m_NumberProTMP.text = str;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(m_NumberProTMP.rectTransform);
                        m_TextMeshAdaptorPro.ForceUpdate();
                    }
                    else
                    {
                        m_NumberTMP.text = str;
                        LayoutRebuilder.ForceRebuildLayoutImmediate(m_NumberTMP.rectTransform);
                        m_TextMeshAdaptor.ForceUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Hands out the hover group of whichever tree is currently active.
        /// </summary>
        public HoverBoundsGroup HoverBoundsGroup
        {
            get
            {
                if (_isPro)
                {
                    return m_HoverBoundsGroupPro;
                }
                else
                {
                    return m_HoverBoundsGroup;
                }
            }
        }

        public void SetLinePoints(Vector3 start, Vector3 end)
        {
            // Stored before the zero-length check, so a later refresh uses these points even when
            // the label was hidden.
            _start = start;
            _end = end;

            var dis = Vector3.Distance(start, end);
            // Coincident points (distance at or below float.Epsilon) hide the active root, and the
            // text is left unchanged.
            if (dis <= float.Epsilon)
            {
                if (_isPro)
                {
                    m_ProRoot.SetScaleZero();
                }
                else
                {
                    m_NormalRoot.SetScaleZero();
                }
            }
            else
            {
                if (_isPro)
                {
                    m_ProRoot.SetScaleOne();
                }
                else
                {
                    m_NormalRoot.SetScaleOne();
                }

                // AppendLine puts each value on its own line and also leaves a trailing newline
                // after the last one.
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                // Swaps y and z in the local copies (Vector3 is a struct, so _start and _end keep
                // their values); the DY line therefore reports the z difference and DZ the y
                // difference, e.g. (0,0,0) to (1,2,3) gives DX 1, DY 3, DZ 2.
                var startY = start.y;
                start.y = start.z;
                start.z = startY;
                var endY = end.y;
                end.y = end.z;
                end.z = endY;

                switch (MeasureType)
                {
                    case MeasureType.Distance:
                        switch ((MeasurementUnitCategory)AppMgr.Instance.Info.measurementUnitCategory)
                        {
                            // 米 Meter
                            case MeasurementUnitCategory.Meter:
                                // Distance is computed before the swap, which does not change it
                                // anyway; for the example above √14 prints as "3.74" followed by
                                // the translated meter unit.
                                stringBuilder.AppendLine(string.Format("{0:F2}{1}", dis, LocalizationManager.GetTranslation("MEASURE_METER")));
                                if (_isPro)
                                {
                                    // Per-axis values are absolute differences, so the point order
                                    // does not matter.
                                    var dx = Mathf.Abs(start.x - end.x);
                                    var dy = Mathf.Abs(start.y - end.y);
                                    var dz = Mathf.Abs(start.z - end.z);
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DX"), dx, LocalizationManager.GetTranslation("MEASURE_METER")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DY"), dy, LocalizationManager.GetTranslation("MEASURE_METER")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DZ"), dz, LocalizationManager.GetTranslation("MEASURE_METER")));
                                }
                                break;
                            // 厘米 Centimeter
                            case MeasurementUnitCategory.Centimeter:
                                stringBuilder.AppendLine(string.Format("{0:F2}{1}", MathematicsUtil.Meter2Centimeter(dis), LocalizationManager.GetTranslation("MEASURE_CENTIMETER")));
                                if (_isPro)
                                {
                                    var dx = Mathf.Abs(start.x - end.x);
                                    var dy = Mathf.Abs(start.y - end.y);
                                    var dz = Mathf.Abs(start.z - end.z);
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DX"), MathematicsUtil.Meter2Centimeter(dx), LocalizationManager.GetTranslation("MEASURE_CENTIMETER")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DY"), MathematicsUtil.Meter2Centimeter(dy), LocalizationManager.GetTranslation("MEASURE_CENTIMETER")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DZ"), MathematicsUtil.Meter2Centimeter(dz), LocalizationManager.GetTranslation("MEASURE_CENTIMETER")));
                                }
                                break;
                            // 英尺 Feet
                            case MeasurementUnitCategory.Feet:
                                stringBuilder.AppendLine(string.Format("{0:F2}{1}", MathematicsUtil.Meter2Feet(dis), LocalizationManager.GetTranslation("MEASURE_FEET")));
                                if (_isPro)
                                {
                                    var dx = Mathf.Abs(start.x - end.x);
                                    var dy = Mathf.Abs(start.y - end.y);
                                    var dz = Mathf.Abs(start.z - end.z);
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DX"), MathematicsUtil.Meter2Feet(dx), LocalizationManager.GetTranslation("MEASURE_FEET")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DY"), MathematicsUtil.Meter2Feet(dy), LocalizationManager.GetTranslation("MEASURE_FEET")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DZ"), MathematicsUtil.Meter2Feet(dz), LocalizationManager.GetTranslation("MEASURE_FEET")));
                                }
                                break;
                            // 英寸 Inch
                            case MeasurementUnitCategory.Inch:
                                // The total in inches uses three decimals while the axis lines
                                // keep two.
                                stringBuilder.AppendLine(string.Format("{0:F3}{1}", MathematicsUtil.Meter2Inch(dis), LocalizationManager.GetTranslation("MEASURE_INCH")));
                                if (_isPro)
                                {
                                    var dx = Mathf.Abs(start.x - end.x);
                                    var dy = Mathf.Abs(start.y - end.y);
                                    var dz = Mathf.Abs(start.z - end.z);
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DX"), MathematicsUtil.Meter2Inch(dx), LocalizationManager.GetTranslation("MEASURE_INCH")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DY"), MathematicsUtil.Meter2Inch(dy), LocalizationManager.GetTranslation("MEASURE_INCH")));
                                    stringBuilder.AppendLine(string.Format("{0}{1:F2}{2}", LocalizationManager.GetTranslation("MEASURE_DZ"), MathematicsUtil.Meter2Inch(dz), LocalizationManager.GetTranslation("MEASURE_INCH")));
                                }
                                break;
                            // An unlisted unit category leaves the builder empty, so the label
                            // text becomes empty.
                            default:
                                break;
                        }
                        break;
                    default:
                        // A non-Distance type returns before the text is touched, although the
                        // root has already been set back to scale one.
                        return;
                }

                if (_isPro)
                {
                    m_NumberProTMP.text = stringBuilder.ToString();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(m_NumberProTMP.rectTransform);
                    m_TextMeshAdaptorPro.ForceUpdate();
                }
                else
                {
                    m_NumberTMP.text = stringBuilder.ToString();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(m_NumberTMP.rectTransform);
                    m_TextMeshAdaptor.ForceUpdate();
                }
            }
        }


        /// <summary>
        /// Only the background height of the active tree changes; the width stays as the adaptor
        /// set it.
        /// </summary>
        public void SetHoverHeight()
        {
            if (_isPro)
            {
                var size = m_BgProImg.rectTransform.sizeDelta;
                size.y = m_HoverHeightPro;
                m_BgProImg.rectTransform.sizeDelta = size;
            }
            else
            {
                var size = m_BgImg.rectTransform.sizeDelta;
                size.y = m_HoverHeight;
                m_BgImg.rectTransform.sizeDelta = size;
            }
        }

        /// <summary>
        /// Restores the background height of the active tree to its resting value.
        /// </summary>
        public void SetNormalHeight()
        {
            if (_isPro)
            {
                var size = m_BgProImg.rectTransform.sizeDelta;
                size.y = m_NormalHeightPro;
                m_BgProImg.rectTransform.sizeDelta = size;
            }
            else
            {
                var size = m_BgImg.rectTransform.sizeDelta;
                size.y = m_NormalHeight;
                m_BgImg.rectTransform.sizeDelta = size;
            }
        }

        /// <summary>
        /// The parameter is ignored; the private overload reads the category from
        /// AppMgr.Instance.Info itself.
        /// </summary>
        public void RefreshMeasureUnit(MeasurementUnitCategory measurementUnitCategory)
        {
            RefreshMeasureUnit();
        }

        /// <summary>
        /// Redraws from the stored points or the stored area value; other measure types do nothing.
        /// </summary>
        private void RefreshMeasureUnit()
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    SetLinePoints(_start, _end);
                    break;
                case MeasureType.Area:
                    Number = _number;
                    break;
            }
        }

        private void Start()
        {
            // Text does not take raycasts, so pointer enter and exit are reported by the hover
            // groups rather than the text.
            m_NumberTMP.raycastTarget = false;
            m_NumberProTMP.raycastTarget = false;
            m_HoverBoundsGroup.onPointerEnter.AddListener(OnPointEnterHandler);
            m_HoverBoundsGroup.onPointerExit.AddListener(OnPointExitHandler);
            m_HoverBoundsGroupPro.onPointerEnter.AddListener(OnPointEnterHandler);
            m_HoverBoundsGroupPro.onPointerExit.AddListener(OnPointExitHandler);
            // Both adaptors share one handler, which branches on _isPro when it is called.
            m_TextMeshAdaptor.AdaptedHandler += TextMeshAdaptorAdaptedHandler;
            m_TextMeshAdaptorPro.AdaptedHandler += TextMeshAdaptorAdaptedHandler;
        }

        private void OnDestroy()
        {
            // Removes the listeners that Start added to the normal hover group.
            m_HoverBoundsGroup.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_HoverBoundsGroup.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        /// <summary>
        /// Receives the adapted text size; the root width becomes size.x and the hover bounds get
        /// half of it as x extent, e.g. 120 wide gives extents.x 60, so the hover area matches the
        /// label.
        /// </summary>
        private void TextMeshAdaptorAdaptedHandler(Vector2 size)
        {
            if (_isPro)
            {
                var rootSize = m_ProRoot.sizeDelta;
                rootSize.x = size.x;
                m_ProRoot.sizeDelta = rootSize;
                var bounds = m_HoverBoundsGroupPro.Bounds;
                bounds.extents = new Vector3(size.x / 2f, bounds.extents.y, bounds.extents.z);
                m_HoverBoundsGroupPro.Bounds = bounds;
            }
            else
            {
                var rootSize = m_NormalRoot.sizeDelta;
                rootSize.x = size.x;
                m_NormalRoot.sizeDelta = rootSize;
                var bounds = m_HoverBoundsGroup.Bounds;
                bounds.extents = new Vector3(size.x / 2f, bounds.extents.y, bounds.extents.z);
                m_HoverBoundsGroup.Bounds = bounds;
            }
        }

        private void OnPointEnterHandler(PointerEventData eventData)
        {
            // Non-hoverable items swallow pointer events; Index lets the listener tell which item
            // fired.
            if (Hoverable)
            {
                OnHoverHandler?.Invoke(Index, true);
            }
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            if (Hoverable)
            {
                OnHoverHandler?.Invoke(Index, false);
            }
        }
    }
}
