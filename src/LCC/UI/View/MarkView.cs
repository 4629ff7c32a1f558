/*
 * Shows annotation marks over a 3D scene as a list of mark items, screen-space point markers
 * projected from world positions, and a detail panel with a title, description, an image or video,
 * and a link. ShowViewMode(true) sets markType to View and builds the list and points from
 * MarkController's mark list. Selecting either a list item or a point fills the panel, moves the
 * camera to the mark's stored view, and re-projects the points 0.1 s later. Three dictionaries
 * keyed by mark id hold the point items, their world positions and cached canvas positions;
 * RecalcPointsPos refreshes them after camera operations and every frame in Avatar perspective.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;
using DordaTra.LCC.Model;
using DordaTra.LCC.UI.View;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.Controller;

namespace DordaTra.LCC.UI.View
{
    public class MarkView : BaseView
    {
        public const string PATH = "ui/mark/mark_view";

        public static MarkView OpenView()
        {
            return Open<MarkView>(PATH, LayerType.UI);
        }

        [SerializeField]
        private RectTransform m_MarkPointItemRoot;

        [SerializeField]
        private Hover m_Hover;

        [SerializeField]
        private MarkItem m_MarkItemTemplate;

        [SerializeField]
        private RectTransform m_MarkPointRoot;

        [SerializeField]
        private MarkPointItem m_MarkPointItemTemplate;

        [SerializeField]
        private RectTransform m_ViewRoot;

        [SerializeField]
        private RectTransform m_RightRoot;

        [SerializeField]
        private RectTransform m_ViewPanelRoot;

        [SerializeField]
        private RectTransform m_ImgRoot;

        [SerializeField]
        private RectTransform m_ContentRoot;
        [SerializeField]
        private ScrollRect m_ContentScrollRect;

        [SerializeField]
        private Button m_ViewBackBtn;

        [SerializeField]
        private RawImage m_ViewMainImg;

        /// <summary>
        /// Bounding box that mainTexture fits images into while keeping their aspect ratio.
        /// </summary>
        [SerializeField]
        private Vector2 m_MaxViewSize = new Vector2(926, 545);

        [SerializeField]
        private VideoPlayer m_VideoPlayer;

        [SerializeField]
        private RawImage m_VideoPlayerImg;

        [SerializeField]
        private RectTransform m_VideoPlayerRoot;

        [SerializeField]
        private Slider m_VideoPlayerSlider;

        [SerializeField]
        private Button m_PlayBtn;

        [SerializeField]
        private Button m_PauseBtn;

        [SerializeField]
        private RectTransform m_LinkRoot;

        [SerializeField]
        private TextMeshProUGUI m_LinkTMP;

        [SerializeField]
        private Button m_LinkBtn;

        [SerializeField]
        private RectTransform m_MarkItemViewRoot;

        [SerializeField]
        private TextMeshProUGUI m_TitleTMP;

        [SerializeField]
        private TextMeshProUGUI m_DescriptionTMP;

        [SerializeField]
        private RectTransform m_UnfoldRoot;

        [SerializeField]
        private Button m_FoldoutBtn;

        [SerializeField]
        private Button m_UnfoldBtn;

        /// <summary> 标注点最远距离阈值 </summary>
        [Header("标注点最远距离阈值")]
        [SerializeField]
        private float m_DistanceMin = 10;

        /// <summary> 标注点中间距离阈值 </summary>
        [Header("标注点中间距离阈值")]
        [SerializeField]
        private float m_DistanceMiddle = 20;

        /// <summary> 标注点最近距离阈值 </summary>
        [Header("标注点最近距离阈值")]
        [SerializeField]
        private float m_DistanceMax = 30;

        /// <summary>
        /// Keyed by mark id. Dictionary.Add throws if an id repeats.
        /// </summary>
        private readonly Dictionary<int, MarkItem> _markItemDic = new Dictionary<int, MarkItem>();

        private readonly Dictionary<int, MarkPointItem> _markPointItemDic = new Dictionary<int, MarkPointItem>();

        /// <summary> 世界坐标下的点对象 </summary>
        private readonly Dictionary<int, Vector3> _pointDic = new Dictionary<int, Vector3>();

        //UI画布下的点坐标缓存
        private readonly Dictionary<int, Vector3> _canvasPosDic = new Dictionary<int, Vector3>();

        /// <summary>
        /// Not used.
        /// </summary>
        private Vector3 _point;
        private float _lastFoldoutTime;
        private MarkPointItem _tempMarkPointItem;
        /// <summary>
        /// Reused for every image load and reinitialized to 2048x2048 before each LoadImage;
        /// destroyed in OnDestroy.
        /// </summary>
        private Texture2D _cacheTexture2D;
        /// <summary>
        /// Shared target of the VideoPlayer and source of the video RawImage. Its size comes from
        /// the image rect at Start, so later resizes done by mainTexture do not change it.
        /// </summary>
        private RenderTexture _renderTexture;
        /// <summary>
        /// Playback position saved by the pause handler, restored by the play handler, and reset to
        /// 0 by StopVideoPlay.
        /// </summary>
        private double _currentTime;
        /// <summary>
        /// True while the detail panel is open; the hover handler reads it so that leaving a point
        /// does not bring back the role target mouse.
        /// </summary>
        private bool _showViewPanel;
        /// <summary>
        /// Id of the last mark selected in the list handler, used by the link button; it stays -1
        /// until a selection is made.
        /// </summary>
        private int _selectedId = -1;

        public MarkType markType { get; set; }

        public override string uiPath
        {
            get { return PATH; }
        }

        /// <summary>
        /// Fits the image into m_MaxViewSize by dividing by the larger axis ratio, only in View
        /// mode; null is ignored. Example: a 1852x545 texture gives scaleX 2 and scaleY 1, so the
        /// size becomes 926 x 272.5.
        /// </summary>
        private Texture mainTexture
        {
            set
            {
                if (value == null) return;
                var viewportSize = Vector2.one;
                float textureWidth = value.width;
                float textureHeight = value.height;
                if (markType == MarkType.View)
                {
                    RectTransform rectTransform = m_ViewMainImg.rectTransform;
                    m_ViewMainImg.texture = value;
                    viewportSize = m_MaxViewSize;
                    var scaleX = textureWidth / viewportSize.x;
                    var scaleY = textureHeight / viewportSize.y;
                    if (scaleX >= scaleY)
                    {
                        rectTransform.sizeDelta = new Vector2(viewportSize.x, textureHeight / scaleX);
                    }
                    else
                    {
                        rectTransform.sizeDelta = new Vector2(textureWidth / scaleY, viewportSize.y);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the right panel at first. Tracking is started by string name so that it can later
        /// be stopped by the same name.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            m_RightRoot.gameObject.SetActive(false);

            if (SingletonMono<AppMgr>.Instance.PerspectiveType == PerspectiveType.Avatar)
            {
                StartCoroutine("TraceCameraCoroutine");
            }
        }

        void Start()
        {
            _cacheTexture2D = new Texture2D(2048, 2048, TextureFormat.ARGB32, false);

            ReinitializeCacheTexture2D();

            //获取RenderTexture
            var viewRect = m_ViewMainImg.rectTransform.sizeDelta;
            // Temporary render texture with the image rect's current size; it is returned with
            // ReleaseTemporary in OnDestroy.
            _renderTexture = RenderTexture.GetTemporary((int)viewRect.x, (int)viewRect.y);
            m_VideoPlayer.targetTexture = _renderTexture;
            m_VideoPlayerImg.texture = _renderTexture;

            // Camera operations trigger re-projection of the points; a perspective change restarts
            // tracking.
            SingletonMono<AppMgr>.Instance.OnCameraOperateHandler += CameraOperateHandler;
            SingletonMono<AppMgr>.Instance.OnPerspectiveTypeChangedHandler += OnPerspectiveTypeChangedHandler;

            m_ViewBackBtn.onClick.AddListener(OnViewBackBtnClickHandler);
            m_FoldoutBtn.onClick.AddListener(OnFoldoutBtnClickHandler);
            m_UnfoldBtn.onClick.AddListener(OnUnfoldBtnClickHandler);
            m_PlayBtn.onClick.AddListener(OnPlayBtnClickHandler);
            m_PauseBtn.onClick.AddListener(OnPauseBtnClickHandler);
            m_LinkBtn.onClick.AddListener(OnLinkBtnClickHandler);
        }

        void OnDestroy()
        {
            SingletonMono<AppMgr>.Instance.OnCameraOperateHandler -= CameraOperateHandler;
            SingletonMono<AppMgr>.Instance.OnPerspectiveTypeChangedHandler -= OnPerspectiveTypeChangedHandler;

            m_ViewBackBtn.onClick.RemoveListener(OnViewBackBtnClickHandler);
            m_FoldoutBtn.onClick.RemoveListener(OnFoldoutBtnClickHandler);
            m_UnfoldBtn.onClick.RemoveListener(OnUnfoldBtnClickHandler);
            m_PlayBtn.onClick.RemoveListener(OnPlayBtnClickHandler);
            m_PauseBtn.onClick.RemoveListener(OnPauseBtnClickHandler);
            m_LinkBtn.onClick.RemoveListener(OnLinkBtnClickHandler);

            Destroy(_cacheTexture2D);

            if (_renderTexture)
            {
                RenderTexture.ReleaseTemporary(_renderTexture);
            }
        }

        public override void OnClose()
        {

        }

        private void CameraOperateHandler()
        {
            RecalcPointsPos();
        }

        /// <summary>
        /// Stopping first keeps only one tracking coroutine running. The coroutine ends by itself
        /// at once if the new perspective is not Avatar.
        /// </summary>
        private void OnPerspectiveTypeChangedHandler(PerspectiveType perspectiveType)
        {
            this.StopCoroutine("TraceCameraCoroutine");
            this.StartCoroutine("TraceCameraCoroutine");
        }

        /// <summary>
        /// Closes the detail panel and hides the back button whatever the value of show. true
        /// rebuilds the list and points from the current mark list; false destroys them.
        /// </summary>
        public void ShowViewMode(bool show)
        {
            m_ViewRoot.gameObject.SetActive(show);
            m_MarkPointItemRoot.gameObject.SetActive(show);
            m_ViewPanelRoot.gameObject.SetActive(false);
            _showViewPanel = false;
            m_ViewBackBtn.gameObject.SetActive(false);

            // None makes RecalcPointsPos a no-op while the view is hidden.
            markType = show ? MarkType.View : MarkType.None;

            if (show)
            {
                // markType is already View here, so GenerateMarkItem parents the items under
                // m_MarkItemViewRoot.
                GenerateMarkItems();
                GenerateMarkPointItems();
            }
            else
            {
                ClearMarkItems();
                ClearMarkPointItems();
            }

        }
        #region MarkItem
        /// <summary>
        /// Returns without creating anything for a null or empty list. Every item starts
        /// unselected.
        /// </summary>
        private void GenerateMarkItems()
        {
            var markList = SingletonMono<MarkController>.Instance.markInfo.marks;
            if (markList == null || markList.Count <= 0) return;

            for (int i = 0, l = markList.Count; i < l; i++)
            {
                var markData = markList[i];
                var markItem = GenerateMarkItem();
                markItem.selected = false;
                // Only the last item has no connector line; with three marks, the first two get
                // true.
                markItem.showLine = i < l - 1;

                markItem.markData = markData;
                _markItemDic.Add(markData.id, markItem);
            }
        }

        private MarkItem GenerateMarkItem()
        {
            // The copy is created without a parent and is parented only in View mode, with
            // worldPositionStays false so it keeps its layout values.
            var markItem = m_MarkItemTemplate.gameObject.GenerateCopy<MarkItem>(null);
            markItem.gameObject.SetActive(true);
            switch (markType)
            {
                case MarkType.View:
                    markItem.transform.SetParent(m_MarkItemViewRoot, false);
                    break;
            }
            markItem.onSelectedHandler += OnMarkItemSelectedHandler;
            return markItem;
        }

        /// <summary>
        /// Ignores ids with no mark data. The panel is filled only in View mode; in any mode, the
        /// other items are deselected, the camera moves and the points are re-projected.
        /// </summary>
        private void OnMarkItemSelectedHandler(int id)
        {
            Debugger.Log(string.Format("OnMarkItemSelectedHandler:{0}", id));
            var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(id);
            if (markData == null) return;

            if (markType == MarkType.View)
            {
                m_ViewPanelRoot.gameObject.SetActive(true);
                m_ViewBackBtn.gameObject.SetActive(true);
                _showViewPanel = true;
                SingletonMono<RoleController>.Instance.ShowRoleTargetMouse(false);
                // When the title and the description are both empty, the content block is hidden
                // and the old text is not cleared.
                if (string.IsNullOrEmpty(markData.title) && string.IsNullOrEmpty(markData.description))
                {
                    m_ContentRoot.gameObject.SetActive(false);
                }
                else
                {
                    m_ContentRoot.gameObject.SetActive(true);
                    m_TitleTMP.text = markData.title;
                    m_DescriptionTMP.text = markData.description;
                    // The layout is rebuilt so the scroll content has its new height before the
                    // scroll jumps to the top (1 means top).
                    LayoutRebuilder.ForceRebuildLayoutImmediate(m_DescriptionTMP.rectTransform);
                    m_ContentScrollRect.verticalNormalizedPosition = 1;
                }

                // Only the first media item is shown; a media type other than image or video hides
                // both the image and the video.
                var firstMediaItem = markData.GetFirstMediaItem();
                if (firstMediaItem != null && firstMediaItem.mediaType == "image")
                {
                    // The bytes come from BaseDir joined with the item path. If LoadImage fails,
                    // the image root is still shown with whatever texture it had before.
                    var data = SingletonMono<ResMgr>.Instance.LoadBytes(SingletonMono<LCCCtrlMgr>.Instance.BaseDir + "/" + firstMediaItem.path);
                    ReinitializeCacheTexture2D();

                    if (_cacheTexture2D.LoadImage(data))
                    {
                        this.mainTexture = _cacheTexture2D;
                    }
                    m_ImgRoot.gameObject.SetActive(true);
                    m_VideoPlayerRoot.gameObject.SetActive(false);
                }
                else if (firstMediaItem != null && firstMediaItem.mediaType == "video")
                {
                    m_ImgRoot.gameObject.SetActive(false);
                    m_VideoPlayerRoot.gameObject.SetActive(true);
                    // The video is streamed from a URL path built the same way, instead of being
                    // loaded as bytes.
                    m_VideoPlayer.url = SingletonMono<LCCCtrlMgr>.Instance.BaseDir + "/" + firstMediaItem.path;
                    PlayVideoPlayer();
                }
                else
                {
                    m_ImgRoot.gameObject.SetActive(false);
                    m_VideoPlayerRoot.gameObject.SetActive(false);
                }

                if (string.IsNullOrEmpty(markData.link))
                {
                    m_LinkRoot.gameObject.SetActive(false);
                }
                else
                {
                    m_LinkRoot.gameObject.SetActive(true);
                    if (string.IsNullOrEmpty(markData.linkTitle))
                    {
                        m_LinkTMP.text = markData.link;
                    }
                    else
                    {
                        m_LinkTMP.text = markData.linkTitle;
                    }
                    // The text is rebuilt first so the button can take its new size.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(m_LinkTMP.rectTransform);
                    (m_LinkBtn.transform as RectTransform).sizeDelta = m_LinkTMP.rectTransform.sizeDelta;
                }
            }

            foreach (var child in _markItemDic)
            {
                if (child.Key != id && child.Value.selected)
                {
                    child.Value.selected = false;
                }
            }

            _selectedId = id;

            SetDefaultViewPoint(markData);

            // Re-projects once 0.1 s later, after SetDefaultViewPoint has moved the camera.
            Invoke("RecalcPointsPos", 0.1f);
        }

        /// <summary>
        /// Leaves only the item whose key equals id selected; an unknown id deselects them all.
        /// </summary>
        private void SelectMarkItem(int id)
        {
            foreach (var child in _markItemDic)
            {
                child.Value.selected = child.Key == id;
            }
        }

        private void ClearMarkItems()
        {
            foreach (var child in _markItemDic)
            {
                Destroy(child.Value.gameObject);
            }
            _markItemDic.Clear();
        }

        #endregion
        #region MarkPointItem
        /// <summary>
        /// Converts each mark position to world space. If a mark fails, the error is logged and the
        /// loop goes on with the other marks. RecalcPointsPos at the end applies the angle and
        /// distance scaling to the new points.
        /// </summary>
        private void GenerateMarkPointItems()
        {
            var markList = SingletonMono<MarkController>.Instance.markInfo.marks;
            if (markList == null || markList.Count <= 0) return;

            for (int i = 0, l = markList.Count; i < l; i++)
            {
                var markData = markList[i];
                try
                {
                    Vector3 point = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.markPosition.ToVector3());

                    var markPointItem = GenerateMarkPointItem(point);
                    markPointItem.MarkData = markData;

                    _pointDic.Add(markData.id, point);
                    _markPointItemDic.Add(markData.id, markPointItem);
                }
                catch (System.Exception e)
                {
                    Debugger.LogError(string.Format("generate mark point {0} fail!", markData.id));
                    Debugger.LogException(e);
                }
            }

            RecalcPointsPos();
        }

        private MarkPointItem GenerateMarkPointItem(Vector3 point)
        {
            Debugger.Log(string.Format("GenerateMarkPointItem:{0}", point));
            var markPointItem = m_MarkPointItemTemplate.gameObject.GenerateCopy<MarkPointItem>(m_MarkPointRoot);
            markPointItem.gameObject.SetActive(true);
            markPointItem.WorldPos = point;
            // The first canvas position is projected here; later updates come from _canvasPosDic.
            markPointItem.SetPos(SingletonMono<UIMgr>.Instance.WorldToUIPos(point));
            markPointItem.RefreshScale();
            markPointItem.OnSelectedHandler += OnMarkPointItemSelectedHandler;
            markPointItem.OnMarkPointHoverHandler += OnMarkPointHoverHandler;
            return markPointItem;
        }

        /// <summary>
        /// In View mode it selects the list entry and runs the full list handler; in any mode it
        /// moves the camera and schedules re-projection.
        /// </summary>
        private void OnMarkPointItemSelectedHandler(int id)
        {
            Debugger.Log(string.Format("OnMarkPointItemSelectedHandler:{0}", id));
            var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(id);
            if (markData == null) return;

            if (markType == MarkType.View)
            {
                SelectMarkItem(id);
                OnMarkItemSelectedHandler(id);
            }

            SetDefaultViewPoint(markData);

            Invoke("RecalcPointsPos", 0.1f);
        }

        /// <summary>
        /// Entering a point hides the role target mouse and leaving shows it again. While the panel
        /// is open, leaving does nothing, because the panel had already hidden the mouse.
        /// </summary>
        private void OnMarkPointHoverHandler(int id, bool hover)
        {
            MarkData markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(id);
            if (markData == null) return;
            Debugger.Log(string.Format("OnMarkPointHoverHandler:{0}, hover:{1}", id, hover));
            if (_showViewPanel && !hover) return;

            SingletonMono<RoleController>.Instance.ShowRoleTargetMouse(!hover);
        }

        /// <summary>
        /// Empties all three point dictionaries, so a rebuild starts with no stale positions.
        /// </summary>
        private void ClearMarkPointItems()
        {
            //标注点清除
            foreach (var child in _markPointItemDic)
            {
                Destroy(child.Value.gameObject);
            }
            _markPointItemDic.Clear();
            _pointDic.Clear();
            _canvasPosDic.Clear();

            if (_tempMarkPointItem != null)
                Destroy(_tempMarkPointItem.gameObject);
        }

        #endregion

        #region video player
        /// <summary>
        /// Started by name so that StopVideoPlay can stop the slider update by the same name.
        /// </summary>
        private void PlayVideoPlayer()
        {
            m_VideoPlayerSlider.value = 0;
            m_VideoPlayer.Play();
            m_PauseBtn.gameObject.SetActive(true);
            m_PlayBtn.gameObject.SetActive(false);
            StartCoroutine("VideoPlayerPlayingCoroutine");
        }

        private void StopVideoPlay()
        {
            m_VideoPlayer.Stop();
            _currentTime = 0;
            m_VideoPlayerSlider.value = 0;
            m_PauseBtn.gameObject.SetActive(false);
            m_PlayBtn.gameObject.SetActive(true);
            StopCoroutine("VideoPlayerPlayingCoroutine");
        }

        /// <summary>
        /// Moves the slider to the fraction played, e.g. time 30 of length 120 gives 0.25. The
        /// check on length avoids dividing by zero before the length is known.
        /// </summary>
        private IEnumerator VideoPlayerPlayingCoroutine()
        {
            while (true)
            {
                if (m_VideoPlayer.length > 0)
                {
                    m_VideoPlayerSlider.value = (float)(m_VideoPlayer.time / m_VideoPlayer.length);
                }

                yield return null;
            }
        }
        #endregion
        /// <summary>
        /// viewEuler, when it is present, takes priority over viewRotation. Perspectives other than
        /// SelfMode and PivotMode leave the camera where it is.
        /// </summary>
        private void SetDefaultViewPoint(MarkData markData)
        {
            var perspectiveType = SingletonMono<AppMgr>.Instance.PerspectiveType;
            switch (perspectiveType)
            {
                case PerspectiveType.SelfMode:
                    var position = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewPosition.ToVector3());
                    Quaternion rotation = Quaternion.identity;
                    if (markData.viewEuler != null)
                    {
                        rotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(Quaternion.Euler(markData.viewEuler.ToVector3()));
                    }
                    else
                    {
                        rotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewRotation.ToQuaternion());
                    }

                    SingletonMono<AppMgr>.Instance.SetCameraTransform(position, rotation);
                    break;
                case PerspectiveType.PivotMode:
                    var center = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewPosition.ToVector3());
                    var radius = SingletonMono<AppMgr>.Instance.OrbitRadius;
                    Quaternion viewRotation = Quaternion.identity;
                    if (markData.viewEuler != null)
                    {
                        viewRotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(Quaternion.Euler(markData.viewEuler.ToVector3()));
                    }
                    else
                    {
                        viewRotation = SingletonMono<LCCCtrlMgr>.Instance.LCCObjectToWorldSpace(markData.viewRotation.ToQuaternion());
                    }
                    // The camera goes radius units along the view direction from the center. With
                    // the center at the origin, dir (0,0,1) and radius 5, it is at (0,0,5) with
                    // rotation LookRotation(dir).
                    var dir = (viewRotation * Vector3.forward).normalized;
                    Vector3 cameraPosition = center + dir * radius;
                    Quaternion cameraRotation = Quaternion.LookRotation(dir);
                    SingletonMono<AppMgr>.Instance.SetOrbitCameraTransform(cameraPosition, cameraRotation, radius);
                    break;
            }
        }

        /// <summary>
        /// A no-op while markType is None, that is, while the view is hidden.
        /// </summary>
        private void RecalcPointsPos()
        {
            if (markType == MarkType.None)
                return;

            RecalcPointsPosOnCanvas();
            UpdateCanvasPos();
        }

        /// <summary> 计算点在Canvas上面的坐标。背面及过远的点大小设为0。 </summary>
        private void RecalcPointsPosOnCanvas()
        {
            // Scale by distance d with the defaults 10/20/30: d < 10 gives 1; 10 to 30 gives (30 -
            // d)/20, so d 20 gives 0.5 and d 30 gives 0; beyond that gives 0. The canvas position
            // is cached only for points that stay visible.
            var camPos = SingletonMono<AppMgr>.Instance.CameraPos;
            foreach (var child in _pointDic)
            {
                MarkPointItem markPointItem = null;
                _markPointItemDic.TryGetValue(child.Key, out markPointItem);
                if (markPointItem != null)
                {
                    //计算夹角，大于等于90度则不显示
                    float angle = SingletonMono<AppMgr>.Instance.CalcIncludedAngleWithCamera(child.Value);
                    if (angle >= 90f)
                    {
                        // Hidden points keep their old cached canvas position and are not moved,
                        // only shrunk.
                        markPointItem.transform.SetScaleZero();
                        continue;
                    }
                    else
                    {
                        var dis = Vector3.Distance(camPos, child.Value);
                        if (dis < m_DistanceMin)//最近，原始大小
                        {
                            markPointItem.transform.SetScaleOne();
                            _canvasPosDic[child.Key] = SingletonMono<UIMgr>.Instance.WorldToUIPos(child.Value);
                        }
                        else if (dis >= m_DistanceMin && dis <= m_DistanceMax)//可视.缩小
                        {
                            var scale = (m_DistanceMax - dis) / m_DistanceMiddle;
                            markPointItem.transform.localScale = Vector3.one * scale;
                            _canvasPosDic[child.Key] = SingletonMono<UIMgr>.Instance.WorldToUIPos(child.Value);
                        }
                        else//不可视
                        {
                            markPointItem.transform.SetScaleZero();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves each item to its cached canvas position; items with no entry in the cache stay
        /// where they are.
        /// </summary>
        private void UpdateCanvasPos()
        {
            foreach (var child in _markPointItemDic)
            {
                if (_canvasPosDic.TryGetValue(child.Key, out Vector3 canvasPos))
                {
                    child.Value.SetPos(canvasPos);
                    child.Value.RefreshScale();
                }

            }
        }

        /// <summary> 视角追踪 </summary>
        private IEnumerator TraceCameraCoroutine()
        {
            // Ends once the perspective is no longer Avatar. Otherwise it waits one frame before
            // each re-projection.
            while (true)
            {
                var perspectiveType = SingletonMono<AppMgr>.Instance.PerspectiveType;
                if (perspectiveType != PerspectiveType.Avatar)
                {
                    yield break;
                }
                yield return null;

                RecalcPointsPos();
            }
        }

        private bool ReinitializeCacheTexture2D()
        {
            // Reset to 2048x2048 before each load; the callers do not check the result.
            return _cacheTexture2D.Reinitialize(2048, 2048);
        }


        #region 事件
        /// <summary>
        /// Stops the video and restores the role target mouse that selecting a mark had hidden.
        /// </summary>
        private void OnViewBackBtnClickHandler()
        {
            StopVideoPlay();
            m_ViewPanelRoot.gameObject.SetActive(false);
            _showViewPanel = false;
            m_ViewBackBtn.gameObject.SetActive(false);
            SingletonMono<RoleController>.Instance.ShowRoleTargetMouse(true);
        }

        private void OnFoldoutBtnClickHandler()
        {
            m_RightRoot.gameObject.SetActive(false);
            m_UnfoldRoot.gameObject.SetActive(true);
        }

        private void OnUnfoldBtnClickHandler()
        {
            m_RightRoot.gameObject.SetActive(true);
            m_UnfoldRoot.gameObject.SetActive(false);
        }

        private void OnPlayBtnClickHandler()
        {
            // Seeks to the time the pause handler saved before resuming; if the video is not
            // paused, only the buttons change.
            if (m_VideoPlayer.isPaused)
            {
                m_VideoPlayer.time = _currentTime;
                m_VideoPlayer.Play();
            }
            m_PauseBtn.gameObject.SetActive(true);
            m_PlayBtn.gameObject.SetActive(false);

        }

        private void OnPauseBtnClickHandler()
        {
            if (m_VideoPlayer.isPlaying)
            {
                m_VideoPlayer.Pause();
                // The position is stored because the play handler seeks back to it.
                _currentTime = m_VideoPlayer.time;
            }
            m_PauseBtn.gameObject.SetActive(false);
            m_PlayBtn.gameObject.SetActive(true);
        }

        /// <summary>
        /// Does nothing when no mark data exists for _selectedId. Otherwise it pauses the video,
        /// opens the link and minimizes the window.
        /// </summary>
        private void OnLinkBtnClickHandler()
        {
            var markData = SingletonMono<MarkController>.Instance.markInfo.GetMarkData(_selectedId);
            if (markData != null)
            {
                OnPauseBtnClickHandler();
                Application.OpenURL(markData.link);
                ApplicationWindowCustomizeMgr.SetWindowMinimized();
            }
        }
        #endregion
    }
}
