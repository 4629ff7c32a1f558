/*
 * Draws a straight segment between two stored points with a LineRenderer and keeps a clickable
 * LineItemArea overlay aligned with it. SetPos stores an endpoint when its index matches
 * StartIndex or EndIndex. Draw then applies both points, the width, the color and the dash tiling
 * to the renderer. It also places the overlay at the midpoint with the segment's length and signed
 * angle, and reports the midpoint and the three-quarter point through events. Clicks on the
 * overlay come back as LineItemSelectedHandler with this item.
 */
using System;
using System.Collections;
using UnityEngine;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public class LineItem : GeometryBase<LineItem>
    {
        public event Action<LineItem> LineItemSelectedHandler;
        public event Action<LineItem, Vector3> CenterPosUpdateHandler;
        public event Action<LineItem, Vector3> ThreeQuarterPosUpdateHandler;

        [SerializeField] private Material m_SolidMat; //实线材质
        [SerializeField] private Material m_DashMat; //虚线材质

        [SerializeField] private LineRenderer m_LineRenderer;
        [SerializeField] private LineItemArea m_LineItemArea;

        /// <summary>
        /// Cached shader property ID, so SetColor in Draw avoids a name lookup on each call.
        /// </summary>
        private static int COLOR = Shader.PropertyToID("_Color");
        [Header("每米虚线的段数")] [SerializeField] private float m_DashCount = 10f; //虚线的个数

        [Header("线颜色")] [SerializeField] private Color m_Color = Color.white;
        private Vector3 _start;
        private Vector3 _end;
        public override GeometryType GeometryType => GeometryType.Line;
        public int Index { get; set; }
        public float Width { get; set; } = 0.1f;
        public Color Color { get => m_Color; set => m_Color = value; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }

        public Vector3 Center { get; private set; }

        private bool _interactable;
        public bool Interactable
        {
            get => _interactable;
            set
            {
                _interactable = value;
                m_LineItemArea.Interactable = value;
            }
        }

        private bool _isDash;

        public bool IsDash
        {
            get => _isDash;
            set
            {
                // Each toggle destroys the renderer's current material and assigns a new copy of
                // the solid or dash material; Draw later sets the color on whichever copy is
                // current.
                _isDash = value;
                if (m_LineRenderer.material)
                {
                    Destroy(m_LineRenderer.material);
                }
                if (value) //虚线
                {
                    m_LineRenderer.material = Instantiate(m_DashMat);
                    var distance = Vector3.Distance(_start, _end);
                    // Dash tiling is the length divided by m_DashCount, so a 5-unit line with the
                    // default 10 gives a texture scale of 0.5 along the line. Draw repeats this
                    // after the endpoints move.
                    var count = distance / m_DashCount; //段数
                    m_LineRenderer.material.SetTextureScale(MAIN_TEX, new Vector2(count, 1f));
                }
                else
                {
                    m_LineRenderer.material = Instantiate(m_SolidMat);
                }
            }
        }

        private void Start()
        {
            m_LineItemArea.SelectedHandler += OnLineItemSelectedHandler;
        }

        private void OnDestroy()
        {
            m_LineItemArea.SelectedHandler -= OnLineItemSelectedHandler;
        }

        private void OnLineItemSelectedHandler()
        {
            LineItemSelectedHandler?.Invoke(this);
        }

        public override bool Draw()
        {
            m_LineRenderer.positionCount = 2;
            m_LineRenderer.startWidth = m_LineRenderer.endWidth = Width;
            m_LineRenderer.SetPosition(0, _start);
            m_LineRenderer.SetPosition(1, _end);
            if (_isDash)
            {
                var distance = Vector3.Distance(_start, _end);
                var count = distance / m_DashCount; //段数
                m_LineRenderer.material.SetTextureScale(MAIN_TEX, new Vector2(count, 1f));
            }
            m_LineRenderer.material.SetColor(COLOR, Color);
            Center = (_start + _end) / 2;
            m_LineItemArea.Center = Center;
            CenterPosUpdateHandler?.Invoke(this, Center);
            // The point three quarters of the way from start to end.
            ThreeQuarterPosUpdateHandler?.Invoke(this, Vector3.Lerp(_start, _end, 0.75f));
            // Vector3.Angle is unsigned (0 to 180), so the sign comes from whether the end lies
            // above the start: a line from (0,0) to (1,-1) measures 45 and is stored as -45.
            var angle = Vector3.Angle(_end - _start, Vector3.right);
            if (_end.y > _start.y)
            {
                m_LineItemArea.Angle = angle;
            }
            else
            {
                m_LineItemArea.Angle = -angle;
            }
            m_LineItemArea.Length = Vector3.Distance(_start, _end);
            // Starting the coroutine by name needs the method below to keep the name
            // WaitNextFrameCoroutine, and a coroutine cannot start on an inactive object, hence
            // the activeInHierarchy check. The renderer is enabled one frame after the positions
            // are set.
            if (gameObject.activeInHierarchy && !m_LineRenderer.enabled)
            {
                StartCoroutine("WaitNextFrameCoroutine");
            }
            return true;
        }

        private IEnumerator WaitNextFrameCoroutine()
        {
            yield return null;
            m_LineRenderer.enabled = true;
        }

        public override void SetPos(int index, Vector3 pos)
        {
            // StartIndex is checked first, so if both indices equal the given index only the start
            // moves; other indices are ignored.
            if (StartIndex == index)
            {
                _start = pos;
            }
            else if (EndIndex == index)
            {
                _end = pos;
            }
        }
    }
}
