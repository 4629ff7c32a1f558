/*
 * Draws the space list and the door markers used to move between connected LCC spaces, and runs
 * the switch between them. Doors come from the current space's links. Those in front of the camera
 * become markers at once; the others wait until Update finds them visible, and each camera
 * operation re-projects and shows or hides the markers. Clicking a door or a space clears the
 * doors, shows a still capture and switches the space. The following load-complete event hides the
 * capture, rebuilds the doors and, after a door click, moves the camera to that link's viewpoint.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.Common;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Model;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class TransitionView : BaseView
    {
        public const string PATH = "ui/transition/transition_view";

        [SerializeField] private RectTransform m_BottomRoot;
        [SerializeField] private ScrollRect m_SpaceScrollRect;
        [SerializeField] private RectTransform m_SpaceItemRoot;
        [SerializeField] private SpaceItem m_SpaceItemTemplate;
        [SerializeField] private RectTransform m_DoorRoot;
        [SerializeField] private DoorItem m_DoorItemTemplate;

        /// <summary>
        /// Space items keyed by space guid; _spaceItemGenerated blocks a second build until
        /// ClearSpaceItems resets it.
        /// </summary>
        private readonly Dictionary<string, SpaceItem> _spaceItemDic = new Dictionary<string, SpaceItem>();
        private bool _spaceItemGenerated;

        /// <summary>
        /// Markers and world points are keyed by destination guid (door.to); Dictionary.Add throws
        /// if two links of one space lead to the same destination.
        /// </summary>
        private readonly Dictionary<string, DoorItem> _doorItemDic = new Dictionary<string, DoorItem>();
        private readonly Dictionary<string, Vector3> _pointDic = new Dictionary<string, Vector3>();
        /// <summary>
        /// Last canvas position for each destination, updated only while its point is in front of
        /// the camera.
        /// </summary>
        private readonly Dictionary<string, Vector3> _canvasPosDic = new Dictionary<string, Vector3>();
        /// <summary>
        /// Doors that were behind the camera when generated; TryDrawWaitingDoors creates their
        /// markers later.
        /// </summary>
        private readonly List<Door> _waitingDrawDoors = new List<Door>();
        private bool _doorGenerated;

        /// <summary>
        /// False for one second after a switch, during which door and space clicks are ignored.
        /// </summary>
        private bool _transitionable = true;

        /// <summary>
        /// Set by a door click and consumed by the next load-complete event to choose the link
        /// viewpoint. A space click leaves them empty, so no link pose is applied.
        /// </summary>
        private string _fromGuid;
        private string _toGuid;

        public static TransitionView OpenView()
        {
            return Open<TransitionView>(PATH, LayerType.UI);
        }


        public override string uiPath => PATH;

        protected override void Initialize()
        {
            // The templates themselves stay hidden; items are copies made from them.
            m_SpaceItemTemplate.gameObject.SetActive(false);
            m_DoorItemTemplate.gameObject.SetActive(false);
        }

        private void Start()
        {
            AppMgr.Instance.OnCameraOperateHandler += CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler += OnLCCLoadCompleteHandler;
        }

        private void OnDestroy()
        {
            AppMgr.Instance.OnCameraOperateHandler -= CameraOperateHandler;
            LCCCtrlMgr.Instance.OnLCCLoadCompleteHandler -= OnLCCLoadCompleteHandler;
        }

        private void OnLCCLoadCompleteHandler()
        {
            // The new space has loaded, so the still capture shown during the switch can go.
            CaptureController.Instance.HideCapture();
            // Doors were cleared before the switch, so this builds the markers for the new current
            // space.
            GenerateDoors();
            if (string.IsNullOrEmpty(_fromGuid) || string.IsNullOrEmpty(_toGuid))
                return;
            // When invert is set, the link's to-side viewpoint is used; otherwise its from-side
            // viewpoint is used.
            var link = TransitionController.Instance.CurrentLCCTransitionSpace.GetLink(_fromGuid, _toGuid, out var invert);
            if (link != null)
            {
                var position =
                    LCCCtrlMgr.Instance.LCCObjectToWorldSpace(invert ? link.toViewPosition.ToVector3() : link.fromViewPosition.ToVector3());
                var rotation =
                    LCCCtrlMgr.Instance.LCCObjectToWorldSpace(invert ? link.toViewRotate.ToQuaternion() : link.fromViewRotate.ToQuaternion());
                AppMgr.Instance.SetCameraTransform(position, rotation);
            }

            // Clearing the guids stops a later load from reusing this link pose.
            _fromGuid = string.Empty;
            _toGuid = string.Empty;
        }

        private void CameraOperateHandler()
        {
            // Every camera operation re-projects the door points and updates which markers are
            // visible.
            RecalcPointsPos();
        }

        public override void OnShow()
        {
        }

        public override void OnClose()
        {
        }

        private void ResetTransitionable()
        {
            _transitionable = true;
        }


        /// <summary>
        /// Builds doors for the current space unless they are already built, hides the bottom space
        /// list and re-enables clicks.
        /// </summary>
        public void SwitchToPure()
        {
            GenerateDoors();
            m_BottomRoot.gameObject.SetActive(false);
            ResetTransitionable();
        }

        /// <summary>
        /// Rebuilds both the space list and the doors from scratch, then shows the bottom bar.
        /// </summary>
        public void SwitchToViewer()
        {
            ClearSpaceItems();
            GenerateSpaceItems();

            ClearDoors();
            GenerateDoors();

            m_BottomRoot.gameObject.SetActive(true);
        }

        private void GenerateSpaceItems()
        {
            if (_spaceItemGenerated)
                return;
            var transition = TransitionController.Instance.LCCTransition;
            if (transition != null)
            {
                for (int i = 0, size = transition.transitions.Count; i < size; i++)
                {
                    var transitionSpace = transition.transitions[i];
                    var spaceItem = GenerateSpaceItem(transitionSpace);
                    _spaceItemDic.Add(transitionSpace.guid, spaceItem);
                }
            }

            // A value of 1 scrolls the list fully to its right end.
            m_SpaceScrollRect.horizontalNormalizedPosition = 1;

            _spaceItemGenerated = true;
        }

        private SpaceItem GenerateSpaceItem(LCCTransitionSpace transitionSpace)
        {
            var spaceItem =
                m_SpaceItemTemplate.gameObject.GenerateCopy<SpaceItem>(m_SpaceItemRoot);
            spaceItem.LCCTransitionSpace = transitionSpace;
            // Only the item for the current space starts selected; RefreshSpaceItems repeats this
            // check after a switch.
            spaceItem.Selected = transitionSpace.guid == TransitionController.Instance.CurrentLCCTransitionSpace.guid;
            spaceItem.OnSpaceSelectedHandler += OnSpaceSelectedHandler;
            return spaceItem;
        }

        private void ClearSpaceItems()
        {
            foreach (var pair in _spaceItemDic)
            {
                Destroy(pair.Value.gameObject);
            }

            _spaceItemDic.Clear();
            _spaceItemGenerated = false;
        }

        #region doors
        private void GenerateDoors()
        {
            if (_doorGenerated)
                return;
            var transitionSpace = TransitionController.Instance.CurrentLCCTransitionSpace;
            // With no current space or no links, the door set stays empty but is still marked as
            // generated.
            if (transitionSpace != null && transitionSpace.links != null && transitionSpace.links.Count > 0)
            {
                for (int i = 0, size = transitionSpace.links.Count; i < size; i++)
                {
                    var door = transitionSpace.links[i].GetDoor(transitionSpace.guid);
                    // A link that does not join this space gives a door with no guid, which gets
                    // no marker.
                    if (string.IsNullOrEmpty(door.guid))
                        continue;
                    // From here on, door.position is in world space; the waiting list and
                    // _pointDic keep that world value.
                    door.position = LCCCtrlMgr.Instance.LCCObjectToWorldSpace(door.position);
                    // A point 90° or more from the camera's view counts as behind it, and its door
                    // waits in _waitingDrawDoors.
                    if (PointsVisible(door.position))
                    {
                        var doorItem = GenerateDoor(door);
                        _doorItemDic.Add(door.to, doorItem);
                        _pointDic.Add(door.to, door.position);
                    }
                    else
                    {
                        _waitingDrawDoors.Add(door);
                    }
                }
            }

            _doorGenerated = true;
        }

        private DoorItem GenerateDoor(Door door)
        {
            // A door with no guid yields null; GenerateDoors skips such doors before they reach
            // here.
            if (string.IsNullOrEmpty(door.guid))
                return default;
            var doorItem =
                m_DoorItemTemplate.gameObject.GenerateCopy<DoorItem>(m_DoorRoot);
            doorItem.Door = door;
            doorItem.WorldPos = door.position;
            // Sets the initial canvas placement; later placements come from UpdateCanvasPos.
            doorItem.SetPos(UIMgr.Instance.WorldToUIPos(door.position));
            doorItem.OnDoorSelectedHandler += OnDoorSelectedHandler;
            return doorItem;
        }

        private void ShowDoors(bool show)
        {
            foreach (var pair in _doorItemDic)
            {
                pair.Value.gameObject.SetActive(show);
            }
        }

        private void ShowDoor(string guid, bool show)
        {
            if (_doorItemDic.TryGetValue(guid, out var doorItem))
            {
                doorItem.gameObject.SetActive(show);
            }
        }

        private void ClearDoors()
        {
            foreach (var pair in _doorItemDic)
            {
                Destroy(pair.Value.gameObject);
            }

            _doorItemDic.Clear();

            // Waiting doors and cached points are dropped as well, so the next GenerateDoors
            // starts from nothing.
            _waitingDrawDoors.Clear();
            _pointDic.Clear();
            _canvasPosDic.Clear();

            _doorGenerated = false;
        }
        #endregion

        private void RefreshSpaceItems()
        {
            var transitionSpace = TransitionController.Instance.CurrentLCCTransitionSpace;
            foreach (var pair in _spaceItemDic)
            {
                pair.Value.Selected = transitionSpace.guid == pair.Key;
            }
        }

        /// <summary>
        /// Ignored during the one-second lockout. The guids are recorded before the switch so the
        /// next load-complete event can place the camera at this link's viewpoint. The switch
        /// itself runs only once the capture image is on screen.
        /// </summary>
        private void OnDoorSelectedHandler(string guid)
        {
            if (!_transitionable)
                return;
            ClearDoors();
            _fromGuid = TransitionController.Instance.CurrentLCCTransitionSpace.guid;
            _toGuid = guid;
            CaptureController.Instance.ShowCapture(() =>
            {
                TransitionController.Instance.SwitchTransitionSpace(guid);
                RefreshSpaceItems();
                _transitionable = false;
                Invoke(nameof(ResetTransitionable), 1);
            });
        }

        private void OnSpaceSelectedHandler(string guid)
        {
            if (!_transitionable)
                return;
            // Selecting the space that is already shown does nothing.
            if (TransitionController.Instance.CurrentLCCTransitionSpace.guid == guid)
                return;
            ClearDoors();
            CaptureController.Instance.ShowCapture(() =>
            {
                TransitionController.Instance.SwitchTransitionSpace(guid);
                // A space switch resets the camera instead of using a link viewpoint.
                AppMgr.Instance.ResetCameraTransform();
                RefreshSpaceItems();
                _transitionable = false;
                Invoke(nameof(ResetTransitionable), 1);
            });
        }

        void Update()
        {
            if (_waitingDrawDoors.Count > 0)
            {
                TryDrawWaitingDoors();
            }
        }

        private void TryDrawWaitingDoors()
        {
            // Creates at most one waiting door per frame, because the break right after RemoveAt
            // stops the loop from reading shifted indices. For example, three waiting doors that
            // all become visible appear over three frames.
            for (int i = 0, size = _waitingDrawDoors.Count; i < size; i++)
            {
                var door = _waitingDrawDoors[i];
                if (PointsVisible(door.position))
                {
                    var doorItem = GenerateDoor(door);
                    _doorItemDic.Add(door.to, doorItem);
                    _pointDic.Add(door.to, door.position);
                    _waitingDrawDoors.RemoveAt(i);
                    break;
                }
            }
        }

        private void RecalcPointsPos()
        {
            RecalcPointsPosOnCanvas();
            UpdateCanvasPos();
        }

        private void RecalcPointsPosOnCanvas()
        {
            foreach (var pair in _pointDic)
            {
                ShowDoor(pair.Key, PointsVisible(pair.Value));
                // Points behind the camera keep their previous canvas position; ShowDoor has
                // already hidden their markers.
                if (AppMgr.Instance.CalcIncludedAngleWithCamera(pair.Value) >= 90)
                    continue;
                _canvasPosDic[pair.Key] = UIMgr.Instance.WorldToUIPos(pair.Value);
            }
        }

        private void UpdateCanvasPos()
        {
            foreach (var pair in _doorItemDic)
            {
                // A marker with no cached position keeps the position it was given at creation.
                if (_canvasPosDic.TryGetValue(pair.Key, out var canvasPos))
                {
                    pair.Value.SetPos(canvasPos);
                }
            }
        }

        /// <summary>
        /// Only the angle from CalcIncludedAngleWithCamera is tested: under 90° counts as visible,
        /// whatever the screen position.
        /// </summary>
        private bool PointsVisible(Vector3 point)
        {
            if (AppMgr.Instance.CalcIncludedAngleWithCamera(point) >= 90)
                return false;
            return true;
        }
    }
}
