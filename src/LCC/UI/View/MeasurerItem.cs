/*
 * Draws one measurement group over the 3D view as UI overlays: a distance polyline with a length
 * label per segment, or a closed area polygon with one area label. Points come in one at a time
 * from pointer clicks (DrawPoint, via DrawExecutor) or as a saved list (DrawRightHandPoints, via
 * DrawFixedPointExecutor), and the group moves through the DrawStatus states from Waiting to
 * Drawing to Complete. Point i is stored under key i, and line i joins point i to point i+1. While
 * Drawing, a dashed line from the last point follows the pointer, and FinishDraw removes it, or
 * for an area turns it into the closing edge. Screen positions are cached per point in
 * _canvasPosDic and copied onto the point, line and polygon items whenever the camera moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class MeasurerItem : MonoBehaviour
    {
        /// <summary>
        /// Lifecycle state of this group. Update, the camera handlers, the hover handlers and both
        /// draw executors branch on it, and FinishDraw returns early once it is Complete.
        /// </summary>
        private enum DrawStatus
        {
            None,
            Waiting,
            Drawing,
            Editing,
            Complete = 9
        }

        [SerializeField]
        private Transform m_Root;
        [SerializeField]
        private PointItem m_PointItemTemplate;
        [SerializeField]
        private LineItem m_LineItemTemplate;
        [SerializeField]
        private PolygonItem m_PolygonItemTemplate;
        [SerializeField]
        private NumberItem m_NumberItemTemplate;
        [SerializeField]
        private DeleteItem m_DeleteItem;
        [SerializeField]
        private ArchivingItem m_ArchivingItem;
        [Header("存档线颜色")]
        [SerializeField]
        private Color m_ArchivingColor = Color.white;
        /// <summary>
        /// Backing field. ResetItem writes it directly as well as through the property below.
        /// </summary>
        private DrawStatus _drawStatus = DrawStatus.None;
        /// <summary>
        /// Every real transition goes through this setter, so each change is logged once; assigning
        /// the current value does nothing.
        /// </summary>
        private DrawStatus drawStatus
        {
            get { return _drawStatus; }
            set
            {
                if (_drawStatus == value) return;
                Debugger.Log(string.Format("{0} ===> {1}", _drawStatus, value));
                _drawStatus = value;
            }
        }
        /// <summary>
        /// Scene items keyed by index: point items by point index, line, length-label and archiving
        /// items by line index. The area label and the polygon are held in separate fields.
        /// </summary>
        private readonly Dictionary<int, PointItem> _pointItemDic = new Dictionary<int, PointItem>();
        private readonly Dictionary<int, LineItem> _lineItemDic = new Dictionary<int, LineItem>();
        private readonly Dictionary<int, NumberItem> _numberItemDic = new Dictionary<int, NumberItem>();
        private readonly Dictionary<int, ArchivingItem> _archivingItemDic = new Dictionary<int, ArchivingItem>();
        private LineItem _currentLineItem;
        private PolygonItem _currentPolygonItem;
        private NumberItem _polygonAreaNumberItem;
        /// <summary>
        /// World-space position of every committed point, keyed by point index. The area checks
        /// copy these into arrays in key order 0..Count-1, which relies on keys being contiguous
        /// from 0.
        /// </summary>
        private readonly Dictionary<int, Vector3> _pointDic = new Dictionary<int, Vector3>();
        /// <summary>
        /// Next point index and next line index. Both start at 0 and every draw step increments
        /// both together, so they stay equal; the pointer-following line therefore ends at index
        /// _pointIndex.
        /// </summary>
        private int _pointIndex = 0;
        private int _lineIndex = 0;
        /// <summary>
        /// World position of the last committed point. It is the fixed end used for the label of
        /// the line that follows the pointer.
        /// </summary>
        private Vector3 _lastPoint = Vector3.zero;
        /// <summary>
        /// Cached UI position for each point index. UpdateCanvasPos copies it onto the point, line
        /// and polygon items, so an entry left out keeps that item where it was.
        /// </summary>
        private readonly Dictionary<int, Vector3> _canvasPosDic = new Dictionary<int, Vector3>();
        /// <summary>
        /// World points held back by DrawRightHandPoints because some were facing away from the
        /// camera; Update retries them while the state is None.
        /// </summary>
        private readonly List<Vector3> _waitingDrawPoints = new List<Vector3>();
        /// <summary>
        /// -1 means no group has been assigned; ResetItem restores this value. It is copied onto
        /// every generated point, line, label and archiving item.
        /// </summary>
        public int GroupIndex { get; set; } = -1;
        public MeasurerMgr MeasurerMgr { get; set; }
        public MeasureType MeasureType { get; set; }
        public MeasureData MeasureData { get; set; }
        public event Action<int> OnDrawStartHandler;
        public event Action<int, Vector3> OnPointSelectedHandler;
        public event Action<int> OnPointsEmptyHandler;
        public event Action<bool> OnGeometryItemOperationHandler;
        private bool _isOperating;

        public bool IsDrawing => drawStatus == DrawStatus.Drawing;

        public bool IsOperating => _isOperating;

        /// <summary>
        /// True until the first point item exists, including after ResetItem empties the point
        /// items.
        /// </summary>
        public bool IsBeforeDraw => _pointItemDic.Count == 0;

        public bool IsArchiving { get; set; }

        public event Action<int> PointDownHandler;
        public event Action<int> PointUpHandler;
        public event Action<int, Vector3> PointDrawHandler;
        public event Action<int, bool> NumberItemHoverHandler;
        public event Action<int, bool> OnArchivingHoverHandler;
        #region Unity event
        /// <summary>
        /// The serialized archiving item stays hidden until InternalDrawPoints turns it on for an
        /// archived area measurement.
        /// </summary>
        void Awake()
        {
            m_ArchivingItem.gameObject.SetActive(false);
        }

        // Start is called before the first frame update
        void Start()
        {
            // The delete control gets the pro flag only for distance groups, matching
            // OnProMeasureDataChangeHandler, which leaves area groups alone.
            m_DeleteItem.IsPro = AppMgr.Instance.Info.proMeasureData && MeasureType == MeasureType.Distance;
            m_DeleteItem.OnDeleteHandler += OnDeleteHandler;
            m_DeleteItem.OnCancelHandler += OnCancelHandler;

            // Only area groups use the serialized archiving item directly; distance groups
            // subscribe to each copy as it is made in GenerateArchivingItem.
            if (IsArchiving)
            {
                if (MeasureType == MeasureType.Area)
                {
                    m_ArchivingItem.OnArchivingSelectedHandler += ArchivingSelectedHandler;
                    m_ArchivingItem.OnArchivingHoverHandler += ArchivingHoverHandler;
                }
            }

            // Subscriptions to app-wide singletons. They are removed in OnDestroy so a destroyed
            // item is not called back.
            AppMgr.Instance.OnCameraSetHandler += CameraSetHandler;
            AppMgr.Instance.OnCameraOperateHandler += CameraOperateHandler;
            ToolBarController.Instance.MeasurementUnitCategoryChangeHandler += RefreshMeasureUnit;
            ToolBarController.Instance.ProMeasureDataChangeHandler += OnProMeasureDataChangeHandler;
        }

        /// <summary>
        /// Removes the same delete-control and singleton handlers that Start added.
        /// </summary>
        void OnDestroy()
        {
            m_DeleteItem.OnDeleteHandler -= OnDeleteHandler;
            m_DeleteItem.OnCancelHandler -= OnCancelHandler;
            AppMgr.Instance.OnCameraSetHandler -= CameraSetHandler;
            AppMgr.Instance.OnCameraOperateHandler -= CameraOperateHandler;
            ToolBarController.Instance.MeasurementUnitCategoryChangeHandler -= RefreshMeasureUnit;
            ToolBarController.Instance.ProMeasureDataChangeHandler -= OnProMeasureDataChangeHandler;
        }

        private void ArchivingSelectedHandler(int groupIndex, int index)
        {
            MeasurerMgr.ShowArchiving(groupIndex, index);
        }

        private void ArchivingHoverHandler(int groupIndex, bool hover)
        {
            OnArchivingHoverHandler?.Invoke(groupIndex, hover);
        }
        /// <summary>
        /// When the camera is set, a finished group parks its points off-canvas instead of
        /// reprojecting them. While Drawing, Update reprojects every frame instead.
        /// </summary>
        private void CameraSetHandler()
        {
            if (drawStatus != DrawStatus.Complete) return;
            HidePointsOnCanvas();
        }

        /// <summary>
        /// A finished group reprojects only when the camera reports an operation; Update covers the
        /// Drawing state.
        /// </summary>
        private void CameraOperateHandler()
        {
            if (drawStatus != DrawStatus.Complete) return;
            RecalcPointsPos();
        }

        /// <summary>
        /// Updates the unit of every length label, and for area groups also the single area label
        /// when it exists.
        /// </summary>
        private void RefreshMeasureUnit(MeasurementUnitCategory measurementUnitCategory)
        {
            foreach (var item in _numberItemDic)
            {
                item.Value.RefreshMeasureUnit(measurementUnitCategory);
            }

            if (MeasureType == MeasureType.Area)
            {
                if(_polygonAreaNumberItem != null) _polygonAreaNumberItem.RefreshMeasureUnit(measurementUnitCategory);
            }
        }

        /// <summary>
        /// Area labels always run with IsPro false, so only distance groups follow this toggle.
        /// </summary>
        private void OnProMeasureDataChangeHandler(bool isOn)
        {
            if(MeasureType != MeasureType.Area)
            {
                m_DeleteItem.IsPro = isOn;
                foreach (var item in _numberItemDic)
                {
                    item.Value.IsPro = isOn;
                }
            }
        }
        #endregion
        #region public
        /// <summary>
        /// Returns the item to its empty state so it can be drawn again. It destroys the polygon,
        /// the area label and every point, line and length-label object, then clears every cache,
        /// and it zeroes both counters so new indices start at 0.
        /// </summary>
        public void ResetItem()
        {
            _isOperating = false;
            drawStatus = DrawStatus.None;
            _drawStatus = DrawStatus.None;
            _pointIndex = 0;
            _lineIndex = 0;
            _lastPoint = Vector3.zero;
            GroupIndex = -1;
            _currentLineItem = null;

            // Unity's overloaded bool test on a component is false for both null and destroyed
            // objects, so these checks skip items that were never created.
            if (_polygonAreaNumberItem) Destroy(_polygonAreaNumberItem.gameObject);
            if (_currentPolygonItem) Destroy(_currentPolygonItem.gameObject);
            foreach (var item in _pointItemDic)
            {
                Destroy(item.Value.gameObject);
            }
            foreach (var item in _lineItemDic)
            {
                Destroy(item.Value.gameObject);
            }
            foreach (var item in _numberItemDic)
            {
                Destroy(item.Value.gameObject);
            }
            _pointDic.Clear();
            _pointItemDic.Clear();
            _lineItemDic.Clear();
            _numberItemDic.Clear();
            _canvasPosDic.Clear();
            _waitingDrawPoints.Clear();
        }

        private bool DeletePoint(int index)
        {
            return DeleteOnePoint(index);
        }

        /// <summary>
        /// Interactive entry point for one clicked world point. It plays the crosshair animation
        /// and then applies the state-dependent step in DrawExecutor.
        /// </summary>
        public void DrawPoint(Vector3 point)
        {
            SingletonMono<CrosspointerController>.Instance.CrosspointerToggleAnim();

            DrawExecutor(point);
        }

        /// <summary>
        /// Draws a saved list of points given as float arrays in the model's object space. Each
        /// entry is converted to a Vector3 and mapped to world space.
        /// </summary>
        public void DrawRightHandPoints(List<float[]> points)
        {
            if (points != null && points.Count > 0)
            {
                List<Vector3> worldPoints = new List<Vector3>(points.Count);
                for (int i = 0, count = points.Count; i < count; i++)
                {
                    Vector3 point = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(points[i].ToVector3());
                    worldPoints.Add(point);
                }
                // Points are drawn at once only if every one faces the camera (angle below 90).
                // Otherwise the whole list is queued and the state is set to None, and Update
                // keeps calling TryDrawWaitingPoints until they are all visible.
                if (PointsVisible(worldPoints))
                {
                    InternalDrawPoints(worldPoints);
                }
                else
                {
                    Debugger.Log("some points are invisible, add points to waiting draw list");
                    drawStatus = DrawStatus.None;
                    _waitingDrawPoints.AddRange(worldPoints);
                }
            }

            // Runs whether or not anything was drawn. It refreshes item positions 0.05 seconds
            // later from whatever is in _canvasPosDic by then.
            Invoke("UpdateCanvasPos", 0.05f);
        }


        /// <summary>
        /// Replays a full point list without user input. It starts from Waiting, feeds each point
        /// to DrawFixedPointExecutor, shows any archive markers, then calls FinishDraw to drop the
        /// trailing line and, for areas, close the polygon.
        /// </summary>
        private void InternalDrawPoints(List<Vector3> points)
        {
            drawStatus = DrawStatus.Waiting;
            for (int i = 0, count = points.Count; i < count; i++)
            {
                Vector3 point = points[i];
                DrawFixedPointExecutor(point);
            }

            // For distance groups each line may have its own archiving copy; an area group shows
            // only the serialized item, whose scale GenerateArchivingItem set to one or zero.
            if (IsArchiving)
            {
                switch (MeasureType)
                {
                    case MeasureType.Distance:
                        foreach (var item in _archivingItemDic)
                        {
                            item.Value.gameObject.SetActive(true);
                        }
                        break;
                    case MeasureType.Area:
                        m_ArchivingItem.gameObject.SetActive(true);
                        break;
                }
            }

            FinishDraw();
        }

        #endregion
        #region Components
        #region Executor
        /// <summary>
        /// Handles one interactive click by MeasureType and drawStatus. A click in any other state,
        /// such as None or Complete, changes nothing.
        /// </summary>
        private void DrawExecutor(Vector3 point)
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    switch (drawStatus)
                    {
                        case DrawStatus.Waiting:
                            Debugger.Log(string.Format("绘制第一个点:{0}", point));
                            OnDrawStartHandler?.Invoke(GroupIndex);
                            OnPointSelectedHandler?.Invoke(_pointIndex, point);
                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            // The new line's end is the pointer's UI position, not a world point.
                            // Its end index is the not-yet-placed point _pointIndex+1, which is
                            // the slot SyncCurrentWorldPointPos later moves.
                            GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            var firstNumberItem = GenerateNumberItem(_lineIndex, _currentLineItem.Center);
                            _numberItemDic.Add(_lineIndex, firstNumberItem);
                            // Both ends are the clicked point at this moment.
                            // SyncCurrentWorldPointPos replaces the second end as the pointer
                            // moves.
                            firstNumberItem.SetLinePoints(_lastPoint, point);
                            firstNumberItem.IsPro = AppMgr.Instance.Info.proMeasureData;
                            firstNumberItem.Hoverable = false;
                            firstNumberItem.OnHoverHandler += OnNumberItemHoverHandler;

                            _pointIndex++;
                            _lineIndex++;

                            // Started by name so FinishDraw can stop it by name. Stopping first
                            // prevents a second copy from running in parallel.
                            StopCoroutine("TraceRealTimeCoroutine");
                            StartCoroutine("TraceRealTimeCoroutine");

                            break;
                        case DrawStatus.Drawing:
                            // Snaps the line that follows the pointer, and its label, exactly to
                            // the clicked point before it is frozen, because the last coroutine
                            // update may lag the click.
                            SyncCurrentWorldPointPos(point);
                            _currentLineItem.IsDash = false;
                            // The label of the line just completed becomes hoverable. The label of
                            // the new pointer-following line stays non-hoverable until the next
                            // click.
                            if (_numberItemDic.TryGetValue(_lineIndex - 1, out NumberItem numberItem))
                            {
                                numberItem.Hoverable = true;
                            }
                            _pointDic.Add(_pointIndex, point);
                            OnPointSelectedHandler?.Invoke(_pointIndex, point);
                            _lastPoint = point;
                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            var nextNumberItem = GenerateNumberItem(_lineIndex, _currentLineItem.Center);
                            _numberItemDic.Add(_lineIndex, nextNumberItem);
                            nextNumberItem.SetLinePoints(_lastPoint, point);
                            nextNumberItem.IsPro = AppMgr.Instance.Info.proMeasureData;
                            nextNumberItem.Hoverable = false;
                            nextNumberItem.OnHoverHandler += OnNumberItemHoverHandler;

                            _pointIndex++;
                            _lineIndex++;

                            break;
                    }
                    break;
                case MeasureType.Area:
                    switch (drawStatus)
                    {
                        // First area click works like the distance case, except its label never
                        // uses pro mode and is not hoverable.
                        case DrawStatus.Waiting:
                            Debugger.Log(string.Format("绘制第一个点:{0}", point));
                            OnDrawStartHandler?.Invoke(GroupIndex);
                            OnPointSelectedHandler?.Invoke(_pointIndex, point);
                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            var firstNumberItem = GenerateNumberItem(_lineIndex, _currentLineItem.Center);
                            _numberItemDic.Add(_lineIndex, firstNumberItem);
                            firstNumberItem.SetLinePoints(_lastPoint, point);
                            firstNumberItem.IsPro = false;
                            _pointIndex++;
                            _lineIndex++;

                            StopCoroutine("TraceRealTimeCoroutine");
                            StartCoroutine("TraceRealTimeCoroutine");

                            break;
                        case DrawStatus.Drawing:
                            // Second vertex. Besides the new line, this creates the polygon with
                            // its third corner at the pointer, plus the area label at the
                            // polygon's center.
                            if (_pointDic.Count <= 1)
                            {
                                SyncCurrentWorldPointPos(point);
                                _currentLineItem.IsDash = false;
                                _pointDic.Add(_pointIndex, point);
                                OnPointSelectedHandler?.Invoke(_pointIndex, point);
                                _lastPoint = point;
                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                var nextNumberItem = GenerateNumberItem(_lineIndex, _currentLineItem.Center);
                                _numberItemDic.Add(_lineIndex, nextNumberItem);
                                nextNumberItem.SetLinePoints(_lastPoint, point);

                                nextNumberItem.IsPro = false;

                                GeneratePolygonItem(UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                _polygonAreaNumberItem = GenerateNumberItem(GroupIndex, _currentPolygonItem.Center, MeasureType.Area);
                                _polygonAreaNumberItem.Hoverable = false;
                                _polygonAreaNumberItem.OnHoverHandler += OnNumberItemHoverHandler;
                                // The third corner equals the point just added (_pointDic[1] is
                                // point), so the triangle is degenerate at first.
                                // SyncCurrentWorldPointPos later recomputes it with the pointer
                                // position.
                                _polygonAreaNumberItem.Number = new Vector3[] { _pointDic[0], _pointDic[1], point }.CalculateArea();

                                _pointIndex++;
                                _lineIndex++;
                            }
                            else if (_pointDic.Count == 2)
                            {
                                // Third vertex: the label becomes the area of the triangle formed
                                // by points 0, 1 and 2. At this point the pointer preview is not
                                // included.
                                SyncCurrentWorldPointPos(point);
                                _currentLineItem.IsDash = false;
                                _pointDic.Add(_pointIndex, point);
                                OnPointSelectedHandler?.Invoke(_pointIndex, point);
                                _lastPoint = point;
                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                var nextNumberItem = GenerateNumberItem(_lineIndex, _currentLineItem.Center);
                                _numberItemDic.Add(_lineIndex, nextNumberItem);
                                nextNumberItem.SetLinePoints(_lastPoint, point);
                                nextNumberItem.IsPro = false;
                                _polygonAreaNumberItem.Number = new Vector3[] { _pointDic[0], _pointDic[1], _pointDic[2] }.CalculateArea();
                                _pointIndex++;
                                _lineIndex++;
                            }
                            else
                            {
                                // From the fourth vertex on, the candidate polygon (committed
                                // points plus the new one) must pass IsHollow being false and
                                // PointsAreCoplanar with tolerance 0.2f. A point that fails either
                                // check is only logged and is not committed.
                                var count = _pointDic.Count;
                                var tempPoints = new Vector3[count + 1];
                                for (int i = 0; i < count; i++)
                                {
                                    tempPoints[i] = _pointDic[i];
                                }
                                tempPoints[count] = point;
                                if (!tempPoints.IsHollow())
                                {
                                    if (tempPoints.PointsAreCoplanar(0.2f))
                                    {
                                        SyncCurrentWorldPointPos(point);
                                        _currentLineItem.IsDash = false;
                                        _pointDic.Add(_pointIndex, point);
                                        OnPointSelectedHandler?.Invoke(_pointIndex, point);
                                        _lastPoint = point;
                                        GeneratePoint(_pointIndex, point);
                                        GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                        var nextNumberItem = GenerateNumberItem(_lineIndex, _currentLineItem.Center);
                                        _numberItemDic.Add(_lineIndex, nextNumberItem);
                                        nextNumberItem.SetLinePoints(_lastPoint, point);
                                        nextNumberItem.IsPro = false;
                                        _polygonAreaNumberItem.Number = tempPoints.CalculateArea();

                                        _pointIndex++;
                                        _lineIndex++;
                                    }
                                    else
                                    {
                                        Debugger.Log(string.Format("新增点:{0} 与原平面不共面", point));
                                    }
                                }
                                else
                                {
                                    Debugger.Log(string.Format("新增点:{0} 与原多边形不能形成凸多边形", point));
                                }
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Non-interactive version of DrawExecutor used when replaying saved points. It raises no
        /// draw events, and it gives each line's label its final endpoints as soon as the line's
        /// end point is known, instead of using the one-point placeholder that follows the pointer.
        /// </summary>
        private void DrawFixedPointExecutor(Vector3 point)
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    switch (drawStatus)
                    {
                        case DrawStatus.Waiting:
                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            _pointIndex++;
                            _lineIndex++;

                            break;
                        // Closes the previous line at the new point, labels it under index
                        // _lineIndex-1 (hoverable at once), then opens the next line from the new
                        // point.
                        case DrawStatus.Drawing:
                            _currentLineItem.IsDash = false;
                            _pointDic.Add(_pointIndex, point);
                            // The current line's end index equals _pointIndex, so this moves the
                            // end of the pending line onto the new point.
                            SyncCurrentUIPointPos(UIMgr.Instance.WorldToUIPos(point));
                            // _currentLineItem is still the line being closed here, so its Center
                            // places the label for line _lineIndex-1.
                            var previousNumberItem = GenerateNumberItem(_lineIndex - 1, _currentLineItem.Center);
                            _numberItemDic.Add(_lineIndex - 1, previousNumberItem);
                            previousNumberItem.SetLinePoints(_lastPoint, point);
                            previousNumberItem.IsPro = AppMgr.Instance.Info.proMeasureData;
                            previousNumberItem.Hoverable = true;
                            previousNumberItem.OnHoverHandler += OnNumberItemHoverHandler;
                            _lastPoint = point;
                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            _pointIndex++;
                            _lineIndex++;

                            break;
                    }
                    break;
                case MeasureType.Area:
                    switch (drawStatus)
                    {
                        case DrawStatus.Waiting:
                            _lastPoint = point;
                            drawStatus = DrawStatus.Drawing;
                            _pointDic.Add(_pointIndex, point);
                            GeneratePoint(_pointIndex, point);
                            GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            _pointIndex++;
                            _lineIndex++;

                            break;
                        case DrawStatus.Drawing:
                            // Second fixed vertex: label the first edge, start the next line, and
                            // create the polygon with its third corner at the pointer position.
                            if (_pointDic.Count <= 1)
                            {
                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentUIPointPos(UIMgr.Instance.WorldToUIPos(point));

                                var previousNumberItem = GenerateNumberItem(_lineIndex - 1, _currentLineItem.Center);
                                _numberItemDic.Add(_lineIndex - 1, previousNumberItem);
                                previousNumberItem.SetLinePoints(_lastPoint, point);
                                previousNumberItem.IsPro = false;

                                _lastPoint = point;
                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                // The third corner is a placeholder at the pointer. The next fixed
                                // point overwrites it through SyncCurrentUIPointPos, which sets
                                // the polygon slot at _pointIndex.
                                GeneratePolygonItem(UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                _pointIndex++;
                                _lineIndex++;

                            }
                            else if (_pointDic.Count == 2)
                            {
                                // Third fixed vertex: the area label is created now, already
                                // hoverable, showing the area of the first three points.
                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentUIPointPos(UIMgr.Instance.WorldToUIPos(point));

                                var previousNumberItem = GenerateNumberItem(_lineIndex - 1, _currentLineItem.Center);
                                _numberItemDic.Add(_lineIndex - 1, previousNumberItem);
                                previousNumberItem.SetLinePoints(_lastPoint, point);
                                previousNumberItem.IsPro = false;

                                _lastPoint = point;
                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                _polygonAreaNumberItem = GenerateNumberItem(GroupIndex, _currentPolygonItem.Center, MeasureType.Area);
                                _polygonAreaNumberItem.Hoverable = true;
                                _polygonAreaNumberItem.OnHoverHandler += OnNumberItemHoverHandler;
                                _polygonAreaNumberItem.Number = new Vector3[] { _pointDic[0], _pointDic[1], _pointDic[2] }.CalculateArea();



                                _pointIndex++;
                                _lineIndex++;
                                // After the increment, this parks the polygon's next slot at the
                                // pointer position until another point, or FinishDraw, replaces
                                // it.
                                _currentPolygonItem.SetPos(_pointIndex, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));

                            }
                            else
                            {
                                // Later fixed vertices skip the shape checks that DrawExecutor
                                // applies. The area is recomputed from all committed points plus
                                // the new one.
                                var count = _pointDic.Count;
                                var tempPoints = new Vector3[count + 1];
                                for (int i = 0; i < count; i++)
                                {
                                    tempPoints[i] = _pointDic[i];
                                }
                                tempPoints[count] = point;

                                _pointDic.Add(_pointIndex, point);
                                SyncCurrentUIPointPos(UIMgr.Instance.WorldToUIPos(point));

                                var previousNumberItem = GenerateNumberItem(_lineIndex - 1, _currentLineItem.Center);
                                _numberItemDic.Add(_lineIndex - 1, previousNumberItem);
                                previousNumberItem.SetLinePoints(_lastPoint, point);
                                previousNumberItem.IsPro = false;

                                _lastPoint = point;
                                GeneratePoint(_pointIndex, point);
                                GenerateLineItem(_pointIndex, _lineIndex, point, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                                _polygonAreaNumberItem.Number = tempPoints.CalculateArea();
                                _pointIndex++;
                                _lineIndex++;
                                _currentPolygonItem.SetPos(_pointIndex, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                            }
                            break;
                    }
                    break;
            }
        }
        #endregion
        #region PointItem
        /// <summary>
        /// Creates the point item for an index. A negative index, or an index that already has an
        /// item, is ignored.
        /// </summary>
        private void GeneratePoint(int index, Vector3 point)
        {
            if (index < 0) return;
            if (!_pointItemDic.ContainsKey(index))
            {
                var pointItem = m_PointItemTemplate.gameObject.GenerateCopy<PointItem>(m_Root);
                pointItem.GroupIndex = GroupIndex;
                pointItem.Index = index;
                pointItem.WorldPos = point; // 保存世界坐标系位置
                pointItem.SetPos(index, UIMgr.Instance.WorldToUIPos(point)); // 画在UI上的位置
                // Archived points are read-only, so no hover, press, release or drag handlers are
                // attached.
                if (IsArchiving)
                {
                    pointItem.Editable = false;
                }
                else
                {
                    pointItem.Editable = true;
                    pointItem.PointHoverHandler += OnPointHoverHandler;
                    pointItem.PointDownHandler += OnPointDownHandler;
                    pointItem.PointUpHandler += OnPointUpHandler;
                    pointItem.PointDragHandler += OnPointDragHandler;
                }
                _pointItemDic.Add(index, pointItem);
            }
        }


        /// <summary>
        /// Hover feedback is suppressed while the manager is editing. When a hover starts, raised
        /// labels are lowered and the delete control is hidden.
        /// </summary>
        private void OnPointHoverHandler(int index, bool hover)
        {
            if (MeasurerMgr.IsEditing) return;

            if (_pointItemDic.TryGetValue(index, out PointItem pointItem))
            {
                pointItem.SetHoverStatus(hover);
            }

            if (hover)
            {
                ResetNumberItemHoverHandler();
                m_DeleteItem.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Pressing a point dashes the edges that the point controls, so the user sees which lines
        /// will move when it is dragged.
        /// </summary>
        private void OnPointDownHandler(int index)
        {
            Debugger.Log(string.Format("OnPointDownHandler {0}", index));
            if (index < 0) return;
            // 两个线都变成虚线
            var count = _pointDic.Count;
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (index == 0)
                    {
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = true;
                        }
                    }
                    else if (index == _pointIndex - 1)
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = true;
                        }
                    }
                    else
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = true;
                        }
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = true;
                        }
                    }
                    break;
                case MeasureType.Area:
                    if (index == 0)
                    {
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = true;
                        }
                        if (_lineItemDic.TryGetValue(count - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = true;
                        }
                    }
                    else if (index == count - 1)
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = true;
                        }
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = true;
                        }
                    }
                    else
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = true;
                        }
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = true;
                        }
                    }
                    break;
            }

            ResetNumberItemHoverHandler();
            m_DeleteItem.gameObject.SetActive(false);
            PointDownHandler?.Invoke(index);
        }

        /// <summary>
        /// Mirror of OnPointDownHandler: makes the same adjacent edges solid again and raises
        /// PointUpHandler.
        /// </summary>
        private void OnPointUpHandler(int index)
        {
            Debugger.Log(string.Format("OnPointUpHandler {0}", index));
            if (index < 0) return;
            // 两个线都变成实线
            var count = _pointDic.Count;
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (index == 0)
                    {
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = false;
                        }
                    }
                    else if (index == _pointIndex - 1)
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = false;
                        }
                    }
                    else
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = false;
                        }
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = false;
                        }
                    }

                    break;
                case MeasureType.Area:
                    if (index == 0)
                    {
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = false;
                        }
                        if (_lineItemDic.TryGetValue(count - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = false;
                        }
                    }
                    else if (index == count - 1)
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = false;
                        }
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = false;
                        }
                    }
                    else
                    {
                        if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                        {
                            previousLine.IsDash = false;
                        }
                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                        {
                            nextLineItem.IsDash = false;
                        }
                    }
                    break;
            }
            PointUpHandler?.Invoke(index);
        }

        /// <summary>
        /// Moves a point to where the screen position hits the model and updates the adjacent lines
        /// and labels. If the raycast misses, or an area move is rejected, nothing changes, but
        /// PointDrawHandler is still raised.
        /// </summary>
        private void OnPointDragHandler(int index, Vector3 screenPos)
        {
            if (index < 0) return;
            if (_pointItemDic.TryGetValue(index, out PointItem pointItem))
            {
                if (SingletonMono<LCCCtrlMgr>.Instance.Raycast(screenPos, out Vector3 worldPos))
                {
                    switch (MeasureType)
                    {
                        case MeasureType.Distance:
                            pointItem.WorldPos = worldPos;
                            pointItem.SetPos(index, UIMgr.Instance.WorldToUIPos(worldPos));
                            _pointDic[index] = worldPos;

                            // Endpoints of a distance polyline have one edge; inner points have
                            // two. Line i always runs from point i to point i+1.
                            if (index == 0)
                            {
                                if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                                {
                                    nextLineItem.SetPos(nextLineItem.StartIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                    nextLineItem.Draw();

                                    if (_numberItemDic.TryGetValue(index, out NumberItem numberItem))
                                    {
                                        numberItem.SetLinePoints(worldPos, _pointDic[1]);
                                    }
                                }
                            }
                            else if (index == _pointIndex - 1)
                            {

                                if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                                {
                                    previousLine.SetPos(previousLine.EndIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                    previousLine.Draw();

                                    if (_numberItemDic.TryGetValue(index - 1, out NumberItem numberItem))
                                    {
                                        numberItem.SetLinePoints(_pointDic[index - 1], worldPos);
                                    }
                                }
                            }
                            else
                            {
                                if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                                {
                                    previousLine.SetPos(previousLine.EndIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                    previousLine.Draw();

                                    if (_numberItemDic.TryGetValue(index - 1, out NumberItem numberItem))
                                    {
                                        numberItem.SetLinePoints(_pointDic[index - 1], worldPos);
                                    }
                                }
                                if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                                {
                                    nextLineItem.SetPos(nextLineItem.StartIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                    nextLineItem.Draw();

                                    if (_numberItemDic.TryGetValue(index, out NumberItem numberItem))
                                    {
                                        numberItem.SetLinePoints(worldPos, _pointDic[index + 1]);
                                    }
                                }
                            }
                            break;
                        case MeasureType.Area:
                            // 生成临时数组
                            var count = _pointDic.Count;
                            // Builds the polygon as it would be with the moved vertex, so the move
                            // can be checked before it is applied.
                            var tempPoints = new Vector3[count];
                            for (int i = 0; i < count; i++)
                            {
                                if (i == index)
                                {
                                    tempPoints[index] = worldPos;
                                }
                                else
                                {
                                    tempPoints[i] = _pointDic[i];
                                }
                            }

                            // The move is applied only if the shape still passes the same IsHollow
                            // and coplanarity checks that DrawExecutor uses. Otherwise the point
                            // stays where it was.
                            if (!tempPoints.IsHollow() && tempPoints.PointsAreCoplanar(0.2f))
                            {
                                pointItem.WorldPos = worldPos;
                                pointItem.SetPos(index, UIMgr.Instance.WorldToUIPos(worldPos));
                                _pointDic[index] = worldPos;

                                if (index == 0)
                                {
                                    if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                                    {
                                        nextLineItem.SetPos(nextLineItem.StartIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                        nextLineItem.Draw();
                                        if (_numberItemDic.TryGetValue(index, out NumberItem numberItem))
                                        {
                                            numberItem.SetLinePoints(worldPos, _pointDic[1]);
                                        }

                                        // Point 0 is also the end of the closing edge, keyed
                                        // count-1. Its label runs from the last point to the moved
                                        // point 0.
                                        if (_lineItemDic.TryGetValue(count - 1, out LineItem previousLine))
                                        {
                                            previousLine.SetPos(previousLine.EndIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                            previousLine.Draw();
                                            if (_numberItemDic.TryGetValue(count - 1, out NumberItem previousNumberItem))
                                            {
                                                previousNumberItem.SetLinePoints(_pointDic[count - 1], worldPos);
                                            }
                                        }
                                    }
                                }
                                else if (index == _pointDic.Count - 1)
                                {
                                    // The last point starts the closing edge, keyed index, which
                                    // ends at point 0, so that label uses point 0 as its far end.
                                    if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                                    {
                                        previousLine.SetPos(previousLine.EndIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                        previousLine.Draw();
                                        if (_numberItemDic.TryGetValue(index - 1, out NumberItem numberItem))
                                        {
                                            numberItem.SetLinePoints(_pointDic[index - 1], worldPos);
                                        }
                                        if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                                        {
                                            nextLineItem.SetPos(nextLineItem.StartIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                            nextLineItem.Draw();
                                            if (_numberItemDic.TryGetValue(index, out NumberItem nextNumberItem))
                                            {
                                                nextNumberItem.SetLinePoints(worldPos, _pointDic[0]);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (_lineItemDic.TryGetValue(index - 1, out LineItem previousLine))
                                    {
                                        previousLine.SetPos(previousLine.EndIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                        previousLine.Draw();
                                        if (_numberItemDic.TryGetValue(index - 1, out NumberItem numberItem))
                                        {
                                            numberItem.SetLinePoints(_pointDic[index - 1], worldPos);
                                        }
                                    }
                                    if (_lineItemDic.TryGetValue(index, out LineItem nextLineItem))
                                    {
                                        nextLineItem.SetPos(nextLineItem.StartIndex, UIMgr.Instance.WorldToUIPos(worldPos));
                                        nextLineItem.Draw();
                                        if (_numberItemDic.TryGetValue(index, out NumberItem numberItem))
                                        {
                                            numberItem.SetLinePoints(worldPos, _pointDic[index + 1]);
                                        }
                                    }
                                }
                                // The polygon fill and the area label follow the accepted move.
                                // The area is taken from the same candidate array that was
                                // checked.
                                if (_currentPolygonItem != null)
                                {
                                    _currentPolygonItem.SetPos(index, UIMgr.Instance.WorldToUIPos(worldPos));
                                    _currentPolygonItem.Draw();
                                }
                                if (_polygonAreaNumberItem != null)
                                {
                                    _polygonAreaNumberItem.Number = tempPoints.CalculateArea();
                                }
                            }
                            break;
                    }
                }
            }
            // Raised for every drag callback, including ones where the move was ignored.
            PointDrawHandler?.Invoke(index, screenPos);
        }
        #endregion
        #region NumberItem
        /// <summary>
        /// Creates a label copy under m_Root. Distance is the default type; the area label passes
        /// MeasureType.Area together with GroupIndex as its index.
        /// </summary>
        private NumberItem GenerateNumberItem(int index, Vector3 center, MeasureType measureType = MeasureType.Distance)
        {
            var numberItem = m_NumberItemTemplate.gameObject.GenerateCopy<NumberItem>(m_Root);
            numberItem.MeasureType = measureType;
            numberItem.GroupIndex = GroupIndex;
            numberItem.Index = index;
            numberItem.Center = center;
            return numberItem;
        }

        /// <summary>
        /// Shows or hides the delete control when a label is hovered. It does nothing while the
        /// manager edits or while this group is still Drawing, and it forwards the hover to
        /// NumberItemHoverHandler with GroupIndex.
        /// </summary>
        private void OnNumberItemHoverHandler(int index, bool hover)
        {
            if (MeasurerMgr.IsEditing) return;//编辑状态下不弹出删除按钮
            if (_drawStatus == DrawStatus.Drawing) return;
            if (hover)
            {
                switch (MeasureType)
                {
                    case MeasureType.Distance:
                        if (_lineItemDic.TryGetValue(index, out LineItem lineItem))
                        {
                            OnLineItemSelectedHandler(lineItem);
                        }
                        ResetNumberItemHoverHandler(index);//忽略处理自身
                        break;
                    case MeasureType.Area:
                        OnPolygonItemSelectedHandler(_currentPolygonItem);
                        break;
                }
            }
            else
            {
                OnCancelHandler(index);
            }
            NumberItemHoverHandler?.Invoke(GroupIndex, hover);
        }

        /// <summary>
        /// Lowers label heights. For distance every label except ignoreIndex is lowered (the
        /// default -1 lowers all); for area only the single area label.
        /// </summary>
        public void ResetNumberItemHoverHandler(int ignoreIndex = -1)
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    foreach (var item in _numberItemDic)
                    {
                        if(item.Key != ignoreIndex) item.Value.SetNormalHeight();
                    }
                    break;
                case MeasureType.Area:
                    if(_polygonAreaNumberItem != null) _polygonAreaNumberItem.SetNormalHeight();
                    break;
            }
        }
        #endregion
        #region LineItem
        /// <summary>
        /// Creates a dashed, non-interactive line from a world start point (converted to UI) to an
        /// end that is already in UI space. Its point indices are pointIndex and pointIndex+1.
        /// </summary>
        private LineItem GenerateLineItem(int pointIndex, int lineIndex, Vector3 start, Vector3 end)
        {
            var lineItem = m_LineItemTemplate.gameObject.GenerateCopy<LineItem>(m_Root);
            lineItem.Interactable = false;
            lineItem.IsDash = true;
            lineItem.Width = 0.3f;
            lineItem.GroupIndex = GroupIndex;
            lineItem.Index = lineIndex;
            lineItem.StartIndex = pointIndex;
            lineItem.EndIndex = pointIndex + 1;
            lineItem.SetPos(lineItem.StartIndex, UIMgr.Instance.WorldToUIPos(start));
            lineItem.SetPos(lineItem.EndIndex, end);
            // Archived lines are recolored, get a marker, and have that marker follow the line's
            // three-quarter point.
            if (IsArchiving)
            {
                lineItem.ThreeQuarterPosUpdateHandler += OnLineItemThreeQuarterPosUpdateHandler;
                GenerateArchivingItem(lineIndex);
                lineItem.Color = m_ArchivingColor;
            }
            lineItem.CenterPosUpdateHandler += OnLineItemCenterPosUpdateHandler;
            // A line is tracked and becomes _currentLineItem only if Draw reports success;
            // otherwise this returns null and the line is kept in neither place.
            if (lineItem.Draw())
            {
                _lineItemDic.Add(lineIndex, lineItem);
                _currentLineItem = lineItem;
                return lineItem;
            }
            return null;
        }

        private void GenerateArchivingItem(int lineIndex)
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    var lineDescription = MeasureData.GetDescription(lineIndex);
                    // GetDescription must return an entry whose index matches the requested line
                    // for its content to count.
                    if (lineDescription.index == lineIndex && !string.IsNullOrEmpty(lineDescription.content))//该线段有存档数据
                    {
                        // Distance markers are parented to this object's transform, not to m_Root.
                        var item = m_ArchivingItem.gameObject.GenerateCopy<ArchivingItem>(this.transform);
                        item.GroupIndex = GroupIndex;
                        item.LineIndex = lineIndex;
                        item.OnArchivingSelectedHandler += ArchivingSelectedHandler;
                        item.OnArchivingHoverHandler += ArchivingHoverHandler;
                        _archivingItemDic.Add(lineIndex, item);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(MeasureData.description))
                        {
                            var item = m_ArchivingItem.gameObject.GenerateCopy<ArchivingItem>(this.transform);
                            item.GroupIndex = GroupIndex;
                            item.LineIndex = lineIndex;
                            item.OnArchivingSelectedHandler += ArchivingSelectedHandler;
                            item.OnArchivingHoverHandler += ArchivingHoverHandler;
                            _archivingItemDic.Add(lineIndex, item);
                        }
                    }
                    break;
                case MeasureType.Area:
                    // Area markers are handled only for the first line, so the later lines that
                    // reach this method do not toggle the marker again.
                    if (lineIndex <= 0)//面积存档，绑定于第一线段
                    {
                        if (!string.IsNullOrEmpty(MeasureData.description))
                        {
                            m_ArchivingItem.transform.SetScaleOne();
                            m_ArchivingItem.GroupIndex = GroupIndex;
                        }
                        else
                        {
                            m_ArchivingItem.transform.SetScaleZero();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Selects a distance line for deletion: dash it, raise its label, point the delete control
        /// at the label, and mark the group as operating. Archived groups, area groups and any time
        /// the manager is drawing are ignored.
        /// </summary>
        private void OnLineItemSelectedHandler(LineItem lineItem)
        {
            if (IsArchiving) return;
            Debugger.Log(string.Format("select line item:{0}--IsDrawing:{1}", lineItem.Index, MeasurerMgr.IsDrawing));
            if (MeasurerMgr.IsDrawing) return;
            if (MeasureType != MeasureType.Distance) return;
            lineItem.IsDash = true;
            if (_numberItemDic.TryGetValue(lineItem.Index, out NumberItem numberItem))
            {
                numberItem.SetHoverHeight();
                m_DeleteItem.HoverBoundsGroup = numberItem.HoverBoundsGroup;
            }
            m_DeleteItem.Index = lineItem.Index;
            m_DeleteItem.Center = numberItem.Center;
            m_DeleteItem.TraceNumberItem(numberItem);
            m_DeleteItem.gameObject.SetActive(true);

            _isOperating = true;
            OnGeometryItemOperationHandler?.Invoke(true);
        }

        /// <summary>
        /// Undoes a selection. For distance it affects the one line and label at index; for area it
        /// affects every edge and the area label. It then hides the delete control and clears the
        /// operating flag.
        /// </summary>
        private void OnCancelHandler(int index)
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (_lineItemDic.TryGetValue(index, out LineItem lineItem))
                    {
                        lineItem.IsDash = false;
                    }
                    if (_numberItemDic.TryGetValue(index, out NumberItem numberItem))
                    {
                        numberItem.SetNormalHeight();
                        m_DeleteItem.UnTraceNumberItem(numberItem);
                    }
                    break;
                // Assumes the area label exists, which holds once an area group has reached its
                // third point.
                case MeasureType.Area:
                    foreach (var item in _lineItemDic)
                    {
                        item.Value.IsDash = false;
                    }
                    m_DeleteItem.UnTraceNumberItem(_polygonAreaNumberItem);
                    _polygonAreaNumberItem.SetNormalHeight();
                    break;
            }
            m_DeleteItem.gameObject.SetActive(false);
            _isOperating = false;
            OnGeometryItemOperationHandler?.Invoke(false);
        }

        /// <summary>
        /// Delete from the delete control. For distance it removes only that line, and
        /// CheckUselessPoint drops endpoints no longer used; for area it removes the whole group.
        /// </summary>
        private void OnDeleteHandler(int index)
        {
            m_DeleteItem.gameObject.SetActive(false);
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (_numberItemDic.TryGetValue(index, out NumberItem numberItem))
                    {
                        m_DeleteItem.UnTraceNumberItem(numberItem);
                    }

                    DeleteLine(index);
                    break;
                case MeasureType.Area:
                    m_DeleteItem.UnTraceNumberItem(_polygonAreaNumberItem);

                    DeletePolygon();
                    break;
            }
            _isOperating = false;
            OnGeometryItemOperationHandler?.Invoke(false);
        }

        /// <summary>
        /// Keeps each length label at the midpoint of its line whenever the line reports a new
        /// center.
        /// </summary>
        private void OnLineItemCenterPosUpdateHandler(LineItem lineItem, Vector3 pos)
        {
            if (_numberItemDic.TryGetValue(lineItem.Index, out NumberItem numberItem))
            {
                numberItem.Center = pos;
            }
        }

        /// <summary>
        /// Keeps each distance archive marker at its line's three-quarter point.
        /// </summary>
        private void OnLineItemThreeQuarterPosUpdateHandler(LineItem lineItem, Vector3 pos)
        {
            if (IsArchiving && MeasureType == MeasureType.Distance && _archivingItemDic.TryGetValue(lineItem.Index, out ArchivingItem archivingItem))
            {
                archivingItem.Center = pos;
            }
        }
        #endregion
        #region PolygonItem
        /// <summary>
        /// Creates the polygon fill from points 0 and 1 and a third corner in UI space. It becomes
        /// _currentPolygonItem only if Draw succeeds.
        /// </summary>
        private PolygonItem GeneratePolygonItem(Vector3 thirdPos)
        {
            var polygonItem = m_PolygonItemTemplate.gameObject.GenerateCopy<PolygonItem>(m_Root);
            // Moving it to the first sibling under m_Root draws the fill before the points and
            // lines, so it stays behind them.
            polygonItem.transform.SetAsFirstSibling();
            polygonItem.GroupIndex = GroupIndex;
            polygonItem.CenterPosUpdateHandler += OnPolygonItemCenterPosUpdateHandler;
            polygonItem.SetPos(0, UIMgr.Instance.WorldToUIPos(_pointDic[0]));
            polygonItem.SetPos(1, UIMgr.Instance.WorldToUIPos(_pointDic[1]));
            polygonItem.SetPos(2, thirdPos);
            if (polygonItem.Draw())
            {
                _currentPolygonItem = polygonItem;
                return polygonItem;
            }
            return null;
        }

        /// <summary>
        /// Selects the whole polygon for deletion: dash every edge, raise the area label and attach
        /// the delete control to it. Archived groups and any time the manager is drawing are
        /// ignored.
        /// </summary>
        private void OnPolygonItemSelectedHandler(PolygonItem polygonItem)
        {
            if (IsArchiving) return;
            Debugger.Log(string.Format("select polygon item:{0}--{1}", polygonItem.GroupIndex, MeasurerMgr.IsDrawing));
            if (MeasurerMgr.IsDrawing) return;
            foreach (var item in _lineItemDic)
            {
                item.Value.IsDash = true;
            }
            _polygonAreaNumberItem.SetHoverHeight();
            m_DeleteItem.HoverBoundsGroup = _polygonAreaNumberItem.HoverBoundsGroup;
            m_DeleteItem.Index = polygonItem.GroupIndex;
            m_DeleteItem.Center = _polygonAreaNumberItem.Center;
            m_DeleteItem.TraceNumberItem(_polygonAreaNumberItem);
            m_DeleteItem.gameObject.SetActive(true);

            _isOperating = true;
            OnGeometryItemOperationHandler?.Invoke(true);
        }

        /// <summary>
        /// The area label follows the polygon center, and in an archived area group the marker sits
        /// 40 units lower on y.
        /// </summary>
        private void OnPolygonItemCenterPosUpdateHandler(PolygonItem polygonItem, Vector3 pos)
        {
            if (_polygonAreaNumberItem != null)
            {
                _polygonAreaNumberItem.Center = pos;
                if (IsArchiving && MeasureType == MeasureType.Area)
                {
                    m_ArchivingItem.Center = pos + new Vector3(0, -40, 0);
                }
            }

        }
        #endregion
        #region SyncCurrentPointPos
        /// <summary>
        /// Moves the pending end of the current line, and for area the matching polygon slot, to a
        /// position already in UI space. Both use slot _pointIndex.
        /// </summary>
        private void SyncCurrentUIPointPos(Vector3 pos)
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    if (_currentLineItem == null) return;
                    _currentLineItem.SetPos(_pointIndex, pos);
                    _currentLineItem.Draw();
                    break;
                case MeasureType.Area:
                    _currentLineItem.SetPos(_pointIndex, pos);
                    _currentLineItem.Draw();
                    // Setting the polygon slot is not followed by Draw here; the next Draw, such
                    // as the one in UpdateCanvasPos, shows it.
                    if (_currentPolygonItem == null) return;
                    _currentPolygonItem.SetPos(_pointIndex, pos);
                    break;
            }
        }

        /// <summary>
        /// Moves the line that follows the pointer, and its label, to a world position. For area
        /// groups it also moves the polygon's pending corner and previews the area.
        /// </summary>
        private void SyncCurrentWorldPointPos(Vector3 pos)
        {
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    var posToUI = UIMgr.Instance.WorldToUIPos(pos);
                    if (_lineItemDic.TryGetValue(_lineIndex - 1, out LineItem lineItem))
                    {
                        lineItem.SetPos(_lineIndex, posToUI);
                        lineItem.Draw();
                        if (_numberItemDic.TryGetValue(_lineIndex - 1, out NumberItem numberItem))
                        {
                            numberItem.SetLinePoints(_lastPoint, pos);
                            numberItem.Center = lineItem.Center;
                        }
                    }
                    break;
                case MeasureType.Area:
                    var pos2D = UIMgr.Instance.WorldToUIPos(pos);
                    if (_lineItemDic.TryGetValue(_lineIndex - 1, out LineItem lineItem2))
                    {
                        lineItem2.SetPos(_lineIndex, pos2D);
                        lineItem2.Draw();
                        if (_numberItemDic.TryGetValue(_lineIndex - 1, out NumberItem numberItem))
                        {
                            numberItem.SetLinePoints(_lastPoint, pos);
                            numberItem.Center = lineItem2.Center;
                        }
                    }
                    if (_currentPolygonItem != null)
                    {
                        _currentPolygonItem.SetPos(_pointIndex, pos2D);
                        _currentPolygonItem.Draw();
                    }
                    // Area preview. With 2 committed points it shows the triangle with the
                    // pointer. With more, it includes the pointer only if that shape passes
                    // IsHollow being false and the coplanarity check; otherwise it shows the
                    // committed polygon alone.
                    if (_polygonAreaNumberItem != null)
                    {
                        var tmpPointList = new List<Vector3>(_pointDic.Values);
                        if (tmpPointList.Count == 2)
                        {
                            var tmpPoints = new Vector3[] { tmpPointList[0], tmpPointList[1], pos };
                            _polygonAreaNumberItem.Number = tmpPoints.CalculateArea();
                        }
                        else
                        {
                            var tmpPoints = new Vector3[tmpPointList.Count + 1];
                            for (int i = 0; i < tmpPointList.Count; i++)
                            {
                                tmpPoints[i] = tmpPointList[i];
                            }
                            tmpPoints[tmpPoints.Length - 1] = pos;
                            if (!tmpPoints.IsHollow())
                            {
                                if (tmpPoints.PointsAreCoplanar(0.2f))
                                {
                                    _polygonAreaNumberItem.Number = tmpPoints.CalculateArea();
                                }
                                else
                                {
                                    _polygonAreaNumberItem.Number = tmpPointList.ToArray().CalculateArea();
                                }
                            }
                            else
                            {
                                _polygonAreaNumberItem.Number = tmpPointList.ToArray().CalculateArea();
                            }
                        }
                    }
                    break;
            }
        }
        #endregion
        #region Coroutine
        /// <summary>
        /// Follows the pointer while Drawing and exits on the first check after the state changes.
        /// With SDK collision support it runs every frame and tries a mesh raycast first; otherwise
        /// it updates every 0.2 seconds with the plain raycast.
        /// </summary>
        private IEnumerator TraceRealTimeCoroutine()
        {
            var wait = new WaitForSeconds(0.2f);
            while (true)
            {
                if (drawStatus != DrawStatus.Drawing)
                {
                    yield break;
                }
                if (SingletonMono<LCCCtrlMgr>.Instance.SdkSupportCollision)
                {
                    yield return null;
                }
                else
                {
                    yield return wait;
                }
                // If the mesh raycast misses, this falls back to the plain raycast, and a miss on
                // both leaves the line unchanged.
                if (SingletonMono<LCCCtrlMgr>.Instance.SdkSupportCollision && SingletonMono<LCCCtrlMgr>.Instance.RaycastMesh(Input.mousePosition, out Vector3 worldPos))
                {
                    SyncCurrentWorldPointPos(worldPos);
                }
                else if (SingletonMono<LCCCtrlMgr>.Instance.Raycast(Input.mousePosition, out worldPos))
                {
                    SyncCurrentWorldPointPos(worldPos);
                }
            }
        }

        #endregion
        #region Delete
        /// <summary>
        /// Raises OnPointsEmptyHandler once no committed points remain.
        /// </summary>
        private void CheckPointsEmpty()
        {
            if (_pointDic.Count == 0)
            {
                OnPointsEmptyHandler?.Invoke(GroupIndex);
            }
        }

        /// <summary>
        /// Destroys one point item and clears its world and canvas entries. It returns false for a
        /// negative index or for an index with no point item, which covers the pending end of a
        /// line that follows the pointer.
        /// </summary>
        private bool DeleteOnePoint(int index)
        {
            Debugger.Log(string.Format("delete point item:{0}", index));
            if (index < 0) return false;
            if (_pointItemDic.TryGetValue(index, out PointItem pointItem))
            {
                Destroy(pointItem.gameObject);
                _pointItemDic.Remove(index);
                _pointDic.Remove(index);
                _canvasPosDic.Remove(index);
                CheckPointsEmpty();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes one line together with its label and archive marker, and deletes any endpoint
        /// that no other line still uses.
        /// </summary>
        private bool DeleteOneLine(int index)
        {
            Debugger.Log(string.Format("delete line item:{0}", index));
            if (index < 0) return false;
            // The line is taken out of the dictionary before CheckUselessPoint scans the remaining
            // lines.
            if (_lineItemDic.Remove(index, out LineItem lineItem))
            {
                CheckUselessPoint(lineItem);
                if (_numberItemDic.TryGetValue(index, out NumberItem numberItem))
                {
                    Destroy(numberItem.gameObject);
                }
                _numberItemDic.Remove(index);

                if (_archivingItemDic.TryGetValue(index, out ArchivingItem archivingItem))
                {
                    Destroy(archivingItem.gameObject);
                }
                _archivingItemDic.Remove(index);
                Destroy(lineItem.gameObject);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deleting an area always removes the whole group: listeners are told it is empty, then
        /// QuitDraw resets everything.
        /// </summary>
        private bool DeletePolygon()
        {
            Debugger.Log(string.Format("delete polygon item:{0}", GroupIndex));
            OnPointsEmptyHandler?.Invoke(GroupIndex);
            QuitDraw();
            return true;
        }


        /// <summary>
        /// 删除线段时，必须同时检查其两个端点是否还在使用，不在使用则销毁物体及记录
        /// </summary>
        private void CheckUselessPoint(LineItem lineItem)
        {
            bool shouldDealWithStart = false;
            bool shouldDealWithEnd = false;
            foreach (var item in _lineItemDic)
            {
                if (item.Value == lineItem) continue;

                if (item.Value.StartIndex == lineItem.StartIndex || item.Value.EndIndex == lineItem.StartIndex)
                {
                    //要删除的线的开端点在此线中
                    shouldDealWithStart = true;
                }
                if (item.Value.StartIndex == lineItem.EndIndex || item.Value.EndIndex == lineItem.EndIndex)
                {
                    //要删除的线的末端点在此线中
                    shouldDealWithEnd = true;
                }
            }

            if (!shouldDealWithStart)
            {
                DeleteOnePoint(lineItem.StartIndex);
            }
            if (!shouldDealWithEnd)
            {
                DeleteOnePoint(lineItem.EndIndex);
            }

        }

        #endregion
        #region DrawLife
        /// <summary>
        /// Arms the group so the next DrawPoint or fixed point becomes point 0.
        /// </summary>
        public void ReadyDraw()
        {
            drawStatus = DrawStatus.Waiting;
        }

        /// <summary>
        /// Ends drawing: it stops pointer tracking, marks the group Complete, then removes or
        /// converts the line that followed the pointer. A second call returns immediately.
        /// </summary>
        public void FinishDraw()
        {
            if (drawStatus == DrawStatus.Complete) return;
            StopCoroutine("TraceRealTimeCoroutine");
            drawStatus = DrawStatus.Complete;

            // Without any line, nothing was drawn, so only the empty check runs.
            if (_currentLineItem == null)
            {
                CheckPointsEmpty();
                return;
            }
            switch (MeasureType)
            {
                case MeasureType.Distance:
                    var index = _currentLineItem.Index;
                    DeleteOneLine(index);
                    if (index == 0)//只是鼠标位置下的仅一条测线，直接删除全部实体对象即可
                    {
                        //删除端点
                        DeleteOnePoint(0);
                    }

                    break;
                case MeasureType.Area:
                    // Fewer than 3 points cannot make an area. The committed positions are cleared
                    // and listeners are told the group is empty, but the scene items are not
                    // destroyed here.
                    if (_pointDic.Count < 3)
                    {
                        _pointDic.Clear();
                        CheckPointsEmpty();
                        return;
                    }
                    _currentPolygonItem.Finished = true;
                    var startIndex = _currentLineItem.StartIndex;
                    var endIndex = 0;
                    var closeLineIndex = _currentLineItem.Index;
                    var closePos = _pointDic[endIndex];
                    DeleteOneLine(closeLineIndex);
                    var lastLineItem = GenerateLineItem(startIndex, closeLineIndex, _lastPoint, UIMgr.Instance.ScreenToUIPos(Input.mousePosition));
                    // End index 0 makes UpdateCanvasPos and the drag handlers treat this edge as
                    // ending at point 0.
                    lastLineItem.EndIndex = endIndex;
                    lastLineItem.SetPos(startIndex, UIMgr.Instance.WorldToUIPos(_lastPoint));
                    lastLineItem.SetPos(endIndex, UIMgr.Instance.WorldToUIPos(closePos));
                    lastLineItem.Draw();

                    var closeNumberItem = GenerateNumberItem(closeLineIndex, lastLineItem.Center);
                    _numberItemDic.Add(closeLineIndex, closeNumberItem);
                    closeNumberItem.SetLinePoints(_lastPoint, closePos);
                    closeNumberItem.IsPro = false;

                    // Every edge becomes solid once the polygon is closed, including the new one,
                    // which GenerateLineItem created dashed.
                    foreach (var item in _lineItemDic)
                    {
                        item.Value.IsDash = false;

                    }
                    if (_polygonAreaNumberItem != null)
                    {
                        // The label showed the preview with the pointer's point; the closed
                        // polygon is the committed points only.
                        _polygonAreaNumberItem.Number = _pointDic.GetValues().ToArray().CalculateArea();
                        _polygonAreaNumberItem.Hoverable = true;
                        _polygonAreaNumberItem.transform.SetAsLastSibling();
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets None before ResetItem. While the state is None, Update retries any queued points,
        /// and an empty queue does nothing.
        /// </summary>
        public void QuitDraw()
        {
            drawStatus = DrawStatus.None;
            ResetItem();
        }
        #endregion
        #region public
        /// <summary>
        /// Public wrapper for deleting one distance line by index; it returns false if that line
        /// does not exist.
        /// </summary>
        public bool DeleteLine(int index)
        {
            return DeleteOneLine(index);
        }

        /// <summary>
        /// Turns hover on or off for every point item in this group.
        /// </summary>
        public void RefreshPointItemStatus(bool hoverable)
        {
            foreach (var item in _pointItemDic)
            {
                item.Value.Hoverable = hoverable;
            }
        }

        /// <summary>
        /// Lowers all labels and hides the delete control without changing which lines are dashed.
        /// </summary>
        public void CancelNumberHoverStatus()
        {
            ResetNumberItemHoverHandler();
            m_DeleteItem.gameObject.SetActive(false);
        }
        #endregion
        #region Draw
        /// <summary>
        /// Per-frame work depends on the state: None retries queued points, Drawing reprojects all
        /// points. Waiting and Complete do nothing here, and Complete waits for camera events
        /// instead.
        /// </summary>
        private void Update()
        {
            if (drawStatus == DrawStatus.None)
            {
                TryDrawWaitingPoints();
            }
            else if (drawStatus == DrawStatus.Drawing)
            {
                RecalcPointsPos();
            }
        }

        /// <summary>
        /// Draws the queue only once every queued point faces the camera; an empty queue counts as
        /// not visible.
        /// </summary>
        private void TryDrawWaitingPoints()
        {
            if (PointsVisible(_waitingDrawPoints))
            {
                InternalDrawPoints(_waitingDrawPoints);
                _waitingDrawPoints.Clear();
                // After drawing, point hover is enabled only if the manager is not currently
                // drawing.
                MeasurerMgr.RefreshPointItemStatus(!MeasurerMgr.IsDrawing);
            }
        }

        /// <summary>
        /// Parks every point at x = -Screen.width in the cached canvas positions, then pushes those
        /// positions to the items.
        /// </summary>
        private void HidePointsOnCanvas()
        {
            foreach (var item in _pointDic)
            {
                _canvasPosDic[item.Key] = Vector3.left * Screen.width;
            }
            UpdateCanvasPos();
        }

        #region Item
        /// <summary>
        /// Two steps: refresh the cached UI positions from the camera, then apply them to the
        /// items.
        /// </summary>
        private void RecalcPointsPos()
        {
            RecalcPointsPosOnCanvas();
            UpdateCanvasPos();
        }

        /// <summary>
        /// If at least one point is inside the camera frustum, the overlay root is shown and the
        /// cache is refreshed. If none are, including when there are no points, the root is hidden.
        /// </summary>
        private void RecalcPointsPosOnCanvas()
        {
            var planes = GeometryUtility.CalculateFrustumPlanes(AppMgr.Instance.MainCamera);
            if (IsPointsInFrustum(_pointDic.GetValues(), planes))
            {
                if (!m_Root.gameObject.activeInHierarchy) m_Root.gameObject.SetActive(true);
                foreach (var item in _pointDic)
                {
                    var angle = AppMgr.Instance.CalcIncludedAngleWithCamera(item.Value);
                    // Points facing away from the camera, at 90 degrees or more, keep their
                    // previous cached position instead of being projected.
                    if (angle >= 90)
                    {
                        continue;
                    }
                    var posToUI = UIMgr.Instance.WorldToUIPos(item.Value);
                    _canvasPosDic[item.Key] = posToUI;
                }
            }
            else
            {
                if (m_Root.gameObject.activeInHierarchy) m_Root.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Copies cached positions onto the items by index, so a line picks up its start and end
        /// from the points it references, including a closing edge that ends at point 0. A line end
        /// with no cached entry keeps its current position, and every line is redrawn.
        /// </summary>
        private void UpdateCanvasPos()
        {
            foreach (var item in _pointItemDic)
            {
                if (_canvasPosDic.TryGetValue(item.Key, out Vector3 pos))
                {
                    item.Value.SetPos(item.Key, pos);
                }
            }

            foreach (var item in _lineItemDic)
            {
                if (_canvasPosDic.TryGetValue(item.Value.StartIndex, out Vector3 startPos))
                {
                    item.Value.SetPos(item.Value.StartIndex, startPos);
                }
                if (_canvasPosDic.TryGetValue(item.Value.EndIndex, out Vector3 endPos))
                {
                    item.Value.SetPos(item.Value.EndIndex, endPos);
                }
                item.Value.Draw();
            }
            // Every cached point position is copied into the matching polygon slot before the
            // polygon is redrawn.
            if (_currentPolygonItem != null)
            {
                foreach (var item in _canvasPosDic)
                {
                    _currentPolygonItem.SetPos(item.Key, item.Value);
                }
                _currentPolygonItem.Draw();
            }
        }

        /// <summary>
        /// True only for a non-empty list in which every point is below 90 degrees from the camera;
        /// null or empty returns false.
        /// </summary>
        private bool PointsVisible(List<Vector3> points)
        {
            if (points != null && points.Count > 0)
            {
                for (int i = 0, count = points.Count; i < count; i++)
                {
                    Vector3 point = points[i];
                    var angle = AppMgr.Instance.CalcIncludedAngleWithCamera(point);
                    if (angle >= 90)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True if any point lies inside the frustum. The loop tests every point even after a hit,
        /// and an empty list gives false.
        /// </summary>
        private bool IsPointsInFrustum(List<Vector3> points, Plane[] planes)
        {
            bool inFrustum = false;
            for (int i = 0, count = points.Count; i < count; i++)
            {
                inFrustum |= IsPointInFrustum(points[i], planes);
            }
            return inFrustum;
        }

        /// <summary>
        /// Unity's frustum planes face inward, so a point is inside only if it lies on the positive
        /// side of all of them.
        /// </summary>
        private bool IsPointInFrustum(Vector3 point, Plane[] planes)
        {
            for (int i = 0, count = planes.Length; i < count; i++)
            {
                if (!planes[i].GetSide(point))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #endregion
        #endregion
    }
}
