/*
 * Keeps one MeasurerItem per group index in a dictionary, each cloned from a template. These are
 * the item currently being drawn plus, when archiving is enabled, one item rebuilt from each saved
 * record that MeasureController returns. Scene hit points arrive as "RaycastLCC" notifications and
 * go to the current item only; FinishDraw followed by ReadyDraw closes that item and opens the
 * next under a new index, which starts one past the controller's current group index. Item events
 * are relayed to MeasureView, and pointer down and up on an item's points toggle the view's hover
 * and the crosspointer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class MeasurerMgr : MonoBehaviour
    {
        public MeasureView MeasureView { get; set; }

        [SerializeField] MeasurerItem m_MeasurerItemTemplate;

        private MeasureType _measureType;
        /// <summary>
        /// This is only stored here; ReadyDraw copies it into each new item, so it must be set
        /// before ReadyDraw is called.
        /// </summary>
        public MeasureType MeasureType
        {
            get { return _measureType; }
            set
            {
                _measureType = value;
            }
        }

        //currnetGroupIndex 记录当前进行绘制的序号
        private MeasurerItem _currentMeasurerItem;
        private int _currentGroupIndex;

        /// <summary>
        /// True when any non-archived item is drawing, and false when there are no items.
        /// </summary>
        public bool IsDrawing
        {
            get
            {
                var drawing = false;
                foreach (var item in _measurerItemDic)
                {
                    if (item.Value.IsArchiving == false)
                        drawing |= item.Value.IsDrawing;
                }

                return drawing;
            }
        }

        /// <summary>
        /// An AND over all items, archived ones included, that starts from true, so an empty
        /// dictionary counts as operating.
        /// </summary>
        public bool IsOperating
        {
            get
            {
                var isOperating = true;
                foreach (var item in _measurerItemDic)
                {
                    isOperating &= item.Value.IsOperating;
                }

                return isOperating;
            }
        }

        /// <summary>
        /// With no items nothing has been drawn; with exactly one, the current item's state decides,
        /// and with none readied yet (the one item is archived) nothing has been drawn either. With
        /// two or more, something is on screen and drawing counts as started.
        /// </summary>
        public bool IsBeforeDraw
        {
            get
            {
                if (_measurerItemDic.Count == 0)
                    return true;

                if (_measurerItemDic.Count == 1)
                {
                    return _currentMeasurerItem == null || _currentMeasurerItem.IsBeforeDraw;
                }

                return false;
            }
        }

        /// <summary>
        /// Keys are group indices for live and saved items alike; Dictionary.Add throws if a key is
        /// added twice.
        /// </summary>
        private readonly Dictionary<int, MeasurerItem> _measurerItemDic = new Dictionary<int, MeasurerItem>();

        private bool _archivingEnable = true;

        public bool ArchivingEnable
        {
            get { return _archivingEnable; }
            set
            {
                _archivingEnable = value;
                
                if (_archivingEnable)
                {
                    // The flag keeps a second enable from cloning the saved items again.
                    if (_archivingMeasureItemGenerated == false)
                        GenerateArchivingMeasuresItems();
                }
                else
                {
                    // Removes items by the group numbers in the controller's saved data, not by
                    // IsArchiving.
                    RemoveArchivingMeasureItems();
                }
            }
        }

        private bool _archivingMeasureItemGenerated = false;
        
        public bool IsEditing { get; private set; }
        
        public event Action<int> DrawStartHandler;
        public event Action<int, Vector3> PointSelectedHandler;
        public event Action<bool> GeometryItemOperationHandler;
        public event Action<int, int> ArchivingSelectedHandler;
        
        void Awake()
        {
          
        }

        private void Start()
        {
            // Seeds the index one past the last saved group, so a new drawing does not collide
            // with saved ones.
            _currentGroupIndex = MeasureController.Instance.GetCurrentGroupIndex() + 1;
            
            Facade.Instance.RegisterObserver("RaycastLCC", RaycastLCCHandler);

            _initialized = true;
        }

        void OnDestroy()
        {
            // Tolerates the facade already being gone at teardown.
            Facade.Instance?.RemoveObserver("RaycastLCC", RaycastLCCHandler);
        }
        
        private void RaycastLCCHandler(INotification arg)
        {
            if (MeasureType == MeasureType.None)
                return;
            
            var notification = arg as Notification<Vector3>;
            Debugger.Log($"raycast:{notification.Body}");
            // The hit point goes to the current item only, and nothing happens when there is no
            // current item.
            _currentMeasurerItem?.DrawPoint(notification.Body);
        }

        private bool _initialized = false;

        public void ReadyDraw()
        {
            // Covers ReadyDraw being called before Start, for example from MeasureView.Start when
            // it runs first.
            if (_initialized == false)
            {
                _currentGroupIndex = MeasureController.Instance.GetCurrentGroupIndex() + 1;
            }

            _currentMeasurerItem = GenerateMeasuresItem(_currentGroupIndex);
            _currentMeasurerItem.MeasurerMgr = this;
            _currentMeasurerItem.MeasureType = MeasureType;
            _currentMeasurerItem.OnPointsEmptyHandler += OnMeasurerItemPointsEmptyHandler;
            _currentMeasurerItem.NumberItemHoverHandler += OnMeasurerItemNumberItemHoverHandler;
            _currentMeasurerItem.ReadyDraw();

            // Example: the index is 5, item 5 gets points, and FinishDraw raises the index to 6;
            // the next ReadyDraw then adds key 6 without clashing.
            _measurerItemDic.Add(_currentGroupIndex, _currentMeasurerItem);
        }

        private void OnMeasurerItemPointsEmptyHandler(int groupIndex)
        {
            DeleteMeasurerItem(groupIndex);
        }

        private void OnMeasurerItemNumberItemHoverHandler(int groupIndex, bool hover)
        {
            // Only hover-in is handled. The hovered item is moved to the end of its siblings,
            // which draws it on top, and every other item drops its number hover; hover-out
            // changes nothing.
            if(hover)
            {
                foreach (var item in _measurerItemDic)
                {
                    if(groupIndex == item.Key)
                    {
                        item.Value.transform.SetAsLastSibling();
                    }
                    else
                    {
                        item.Value.CancelNumberHoverStatus();
                    }
                }
            }
        }

        private void OnMeasurerItemArchivingHoverHandler(int groupIndex, bool hover)
        {
            // Saved items are only raised on top; the other items' hover state is left alone.
            if (hover && _measurerItemDic.TryGetValue(groupIndex, out var item))
            {
                item.transform.SetAsLastSibling();
            }
        }
        
        /// <summary>
        /// Ends the current item and advances the group index only when something was actually
        /// drawn, so an empty item keeps its index. An item finished with no points removes itself
        /// through OnPointsEmptyHandler, which frees that index for the following ReadyDraw.
        /// </summary>
        public void FinishDraw()
        {
            // Before Start there is no seeded index, so FinishDraw does nothing.
            if (_initialized == false)
                return;
            
            // A destroyed Unity object tests false here, so an item removed through
            // OnPointsEmptyHandler counts as no current item.
            if (_currentMeasurerItem)
            {
                _currentMeasurerItem.FinishDraw();

                // Restores point hovering, which OnMeasurerItemDrawStartHandler turned off when
                // drawing began.
                RefreshPointItemStatus(true);
                
                if (_currentMeasurerItem.IsBeforeDraw == false)
                    _currentGroupIndex++;
            }
            else
            {
                // With no current item, the index still advances, one step per call.
                _currentGroupIndex++;
            }
        }

        /// <summary>
        /// 退出选中测量工具
        /// </summary>
        public void QuitDraw()
        {
            // Clears every item, archived ones included, and seeds the index past the saved groups
            // again, as Start does; archived items are generated anew when archiving is enabled.
            _currentGroupIndex = MeasureController.Instance.GetCurrentGroupIndex() + 1;
            foreach (var item in _measurerItemDic)
            {
                // Destroy takes effect later in the frame, but clearing the dictionary right after
                // removes the references at once.
                Destroy(item.Value.gameObject);
            }
            
            _measurerItemDic.Clear();
            _archivingMeasureItemGenerated = false;

            MeasureType = MeasureType.None;
        }

        private void DeleteMeasurerItem(int groupIndex)
        {
            Debugger.Log($"delete measurer item:{groupIndex}");
            // A missing group is ignored.
            if (_measurerItemDic.TryGetValue(groupIndex, out var measurerItem))
            {
                Destroy(measurerItem.gameObject);
                _measurerItemDic.Remove(groupIndex);
            }
        }
        
        /// <summary>
        /// 删除后，不影响其他还在显示的测量项的组的索引
        /// </summary>
        public bool DeleteLine(int groupIndex, int index)
        {
            // False when the group is unknown or when the item itself refuses the deletion.
            return _measurerItemDic.TryGetValue(groupIndex, out var measurerItem) && measurerItem.DeleteLine(index);
        }

        /// <summary>
        /// 组索引非列表索引
        /// </summary>
        public bool DeletePolygon(int groupIndex)
        {
            // Removes the whole item like DeleteMeasurerItem does, but reports whether the group
            // existed.
            if (_measurerItemDic.TryGetValue(groupIndex, out var measurerItem))
            {
                Destroy(measurerItem.gameObject);
                _measurerItemDic.Remove(groupIndex);
                return true;
            }

            return false;
        }

        public void RefreshPointItemStatus(bool hoverable)
        {
            foreach (var item in _measurerItemDic)
            {
                item.Value.RefreshPointItemStatus(hoverable);
            }
        }

        private void OnPointDownHandler(int index)
        {
            // While a point is held, the view's hover is disabled so crossing its edge does not
            // toggle the crosspointer, and the crosspointer is called with its show flag set to
            // false and no delay.
            IsEditing = true;
            MeasureView.SetHoverEnable(false);
            CrosspointerController.Instance.ShowCrosspointer(false, 0f, false);
        }
        
        private void OnPointUpHandler(int index)
        {
            // Undoes OnPointDownHandler: hover is back on and the crosspointer is hidden.
            IsEditing = false;
            MeasureView.SetHoverEnable(true);
            CrosspointerController.Instance.HideCrosspointer();
        }

        private void OnPointDrawHandler(int index, Vector3 screenPos)
        {
            
        }

        public void ShowArchiving(int groupIndex, int index)
        {
            // Forwards to MeasureView, which opens the description panel; with no subscriber
            // nothing happens.
            ArchivingSelectedHandler?.Invoke(groupIndex, index);
        }
        
        private MeasurerItem GenerateMeasuresItem(int groupIndex)
        {
            Debugger.Log($"当前第：{groupIndex}组");
            // Each item is a copy of the template, parented to this object, so the item's sibling
            // order controls which one draws on top.
            var measurerItem = m_MeasurerItemTemplate.gameObject.GenerateCopy<MeasurerItem>(transform);
            measurerItem.GroupIndex = groupIndex;

            // These subscriptions apply to live and saved items alike, so points of saved items
            // can be dragged too.
            measurerItem.OnDrawStartHandler += OnMeasurerItemDrawStartHandler;
            measurerItem.OnGeometryItemOperationHandler += OnGeometryItemOperationHandler;
            measurerItem.PointDownHandler += OnPointDownHandler;
            measurerItem.PointUpHandler += OnPointUpHandler;
            measurerItem.PointDrawHandler += OnPointDrawHandler;

            return measurerItem;
        }

        private void GenerateArchivingMeasuresItems()
        {
            var archivingData = MeasureController.Instance.GetAllMeasureData();

            if (archivingData != null && archivingData.Count > 0)
            {
                for (int i = 0, length = archivingData.Count; i < length; i++)
                {
                    var item = archivingData[i];
                    // Each saved record becomes an item keyed by its own group number, marked as
                    // archived and drawn from its stored positions; two records with the same
                    // group would make Dictionary.Add throw.
                    var measurerItem = GenerateMeasuresItem(item.group);
                    measurerItem.MeasurerMgr = this;
                    measurerItem.MeasureData = item;
                    measurerItem.MeasureType = item.GetMeasureType();
                    measurerItem.IsArchiving = true;
                    measurerItem.DrawRightHandPoints(item.pos);
                    measurerItem.OnArchivingHoverHandler += OnMeasurerItemArchivingHoverHandler;
                    _measurerItemDic.Add(item.group, measurerItem);
                }

                RefreshPointItemStatus(true);
            }

            // Set even when there is no saved data, so enabling again does not query the
            // controller and rebuild.
            _archivingMeasureItemGenerated = true;
        }

        private void RemoveArchivingMeasureItems()
        {
            var archivingData = MeasureController.Instance.GetAllMeasureData();

            if (archivingData != null && archivingData.Count > 0)
            {
                for (int i = 0, length = archivingData.Count; i < length; i++)
                {
                    var item = archivingData[i];
                    DeleteMeasurerItem(item.group);
                }
            }
            
            _archivingMeasureItemGenerated = false;
        }


        private void OnGeometryItemOperationHandler(bool status)
        {
            // Relays the item's status unchanged to MeasureView's crosspointer handling.
            GeometryItemOperationHandler?.Invoke(status);
        } 
        
        private void OnMeasurerItemDrawStartHandler(int groupIndex)
        {
            // Points of all items stop being hoverable while a drawing is in progress; FinishDraw
            // turns them back on.
            RefreshPointItemStatus(false);

            DrawStartHandler?.Invoke(groupIndex);
        }
    }
}
