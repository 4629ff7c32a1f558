/*
 * Filled polygon built from points added one index at a time through SetPos, drawn by a PolygonUI
 * once at least three points exist. While the polygon is unfinished, the last point is left out of
 * the center. Setting Finished removes that last point, makes the fill take raycasts so its button
 * can be clicked, and redraws. Each successful draw recomputes the center and raises
 * CenterPosUpdateHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public class PolygonItem : GeometryBase<PolygonItem>
    { 
        public event Action<PolygonItem> PolygonItemSelectedHandler;
        public event Action<PolygonItem,Vector3> CenterPosUpdateHandler;

        [SerializeField] private PolygonUI m_PolygonUI;
        [SerializeField] private Button m_SelectBtn;

        public override GeometryType GeometryType => GeometryType.Polygon;
        private readonly List<Vector3> _points = new List<Vector3>();

        public Vector3 Center { get; private set; }
        private bool _finished = false;
        public bool Finished
        {
            get
            {
                return _finished;
            }
            set
            {
                _finished = value;
                m_PolygonUI.raycastTarget = value;
                // Every set, whether true or false, removes the final point before redrawing.
                _points.RemoveAt(_points.Count - 1);
                Draw();
            }
        }

        private void Awake()
        {
            m_PolygonUI.raycastTarget = false;
        }

        private void Start()
        {
            m_PolygonUI.scaleFactor = SingletonMono<UIMgr>.Instance.CanvasScaleFactor;
            m_SelectBtn.onClick.AddListener(OnSelectBtnClickHandler);
        }

        private Vector3 CalculateCenterPoint()
        {
            var count  = _points.Count;
            // Example: unfinished points (0,0), (4,0) and (4,4) plus a trailing (9,9) average only
            // the first three, giving (8/3, 4/3); z is always 0.
            if(!Finished)
            {
                count -= 1;
            }
            var x = 0f;
            var y = 0f;
            for (int i = 0; i < count; i++)
            {
                var p = _points[i];
                x += p.x;
                y += p.y;
            }
            x /= count;
            y /= count;
            Center = new Vector3(x,y,0);
            CenterPosUpdateHandler?.Invoke(this, Center);
            return Center;
        }

        public override bool Draw()
        {
            // Fewer than three points draws nothing and leaves Center unchanged.
            if (_points.Count < 3)
            {
                return false;
            }
            m_PolygonUI.DrawPolygon(_points.ToArray());
            CalculateCenterPoint();
            return true;
        }

        public override void SetPos(int index, Vector3 pos)
        {
            if (index < 0) return;
            // An index equal to the current count appends a point, a smaller one replaces an
            // existing point, and negative indices are ignored.
            if (index == _points.Count)
            {
                Debugger.Log($"添加新点-{index}：{pos}");
                _points.Add(pos);
            }
            else
            {
                _points[index] = pos; 
            }
        }

        private void OnSelectBtnClickHandler()
        {
            PolygonItemSelectedHandler?.Invoke(this);
        }
    }
}
