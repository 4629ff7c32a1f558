/*
 * Replaces the system cursor with an aim marker that follows the mouse every frame. When enabled,
 * it also shows a magnifier that enlarges part of the camera image through a HoleEffect. A show
 * can be delayed through a coroutine that HideCrosspointer cancels by clearing _showTask, and
 * _showed blocks a second show until a hide. While the magnifier is enabled, the marker switches
 * between a dark and a light colour based on the brightness sampled under the mouse, at most every
 * 0.1 seconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.Common.PostEffect;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.UI.View
{
    public class CrosspointerView : BaseView
    {
        public const string PATH = "ui/crosspointer/crosspointer_view";

        /// <summary>
        /// Reference resolution; only its height is used to convert between UI units and screen
        /// pixels.
        /// </summary>
        [SerializeField] private Vector2 m_Resolution = new Vector2(1920, 1080);

        /// <summary>
        /// Magnifier offsets from the cursor in UI units: the long one is used when the cross is
        /// shown, the short one otherwise.
        /// </summary>
        [SerializeField] private Vector2 m_HoleOffsetLong = new Vector2(0, 240);
        [SerializeField] private Vector2 m_HoleOffsetShort = new Vector2(0, 120);
        /// <summary>
        /// Above this UI height, the magnifier flips to below the cursor.
        /// </summary>
        [SerializeField] private float m_MaxHoleFollowHeight = 150;

        [SerializeField] private Color m_LightColor = Color.white;
        [SerializeField] private Color m_DarkColor = Color.black;

        [SerializeField] private Transform m_AimPointRoot;
        [SerializeField] private Transform m_MagnifyRoot;
        [SerializeField] private RawImage m_MagnifyingGlassImg;
        [SerializeField] private Image m_CrossImg;
        [SerializeField] private Image m_CircleImg;
        [SerializeField] private Image m_MagnifyImg;
        [SerializeField] private HoleEffect m_HoleEffect;
        [SerializeField] private Material m_MouseColorMat;

        private bool _magnifyingGlassable = true;

        public bool MagnifyingGlassable
        {
            set
            {
                _magnifyingGlassable = value;
                // The flag is also read at show time and on every frame by MouseFollow.
                m_HoleEffect.enabled = value;
            }
        }

        private Vector2 _holeOffset;

        public Vector2 HoleOffset
        {
            get
            {
                return _holeOffset;
            }

            set
            {
                _holeOffset = value;
            }
        }

        public float MaxHoleFollowHeight
        {
            set
            {
                m_MaxHoleFollowHeight = value;
            }
        }

        public float ZoomFactor
        {
            set
            {
                m_HoleEffect.zoomFactor = value;
            }
        }

        public float HoleRadius
        {
            set
            {
                m_HoleEffect.holeRadius = value;
            }
        }

        public float EdgeFactor
        {
            set
            {
                m_HoleEffect.edgeFactor = value;
            }
        }

        public static CrosspointerView OpenView()
        {
            return Open<CrosspointerView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        void Start()
        {
        }

        protected override void Initialize()
        {
            base.Initialize();

            // One-pixel texture reused for every colour read; it is created here and destroyed in
            // OnDestroy.
            _texture2DTemp = new Texture2D(1, 1, TextureFormat.RGB24, false);
        }

        private void OnDestroy()
        {
            Destroy(_texture2DTemp);
        }

        public void CrosspointerToggleAnim()
        {
            // Completes any running tween on the cross before starting the pulse up to 1.1 over
            // 0.3 s and back to 1 over 0.5 s.
            m_CrossImg.rectTransform.DOKill(true);
            m_CrossImg.rectTransform.DOScale(1.1f, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                m_CrossImg.rectTransform.DOScale(1f, 0.5f);
            });
        }


        private Texture2D _texture2DTemp;

        private Color GetColorAtMouse(RenderTexture rt)
        {
            // ReadPixels copies from the active render texture, so rt is made active for the read
            // and the active target is cleared afterwards.
            RenderTexture.active = rt;

            // Only the pixel at (0,0) is read, so the blit with m_MouseColorMat decides which
            // colour ends up there.
            _texture2DTemp.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
            _texture2DTemp.Apply();

            RenderTexture.active = null;

            return _texture2DTemp.GetPixel(0, 0);
        }

        private void RefreshColor(Color color)
        {
            // Brightness uses the 0.299/0.587/0.114 luma weights, and a value above 0.6 picks the
            // dark colour. Example: white gives 1.0 and the dark colour, while mid grey gives 0.5
            // and the light colour.
            var pickedColor = Mathf.Clamp01(0.299f * color.r + 0.587f * color.g + 0.114f * color.b) > 0.6f ? m_DarkColor : m_LightColor;

            m_CrossImg.color = pickedColor;
            m_CircleImg.color = pickedColor;
            m_MagnifyImg.color = pickedColor;
        }

        private bool _showTask;
        private bool _showed;

        /// <param name="delay">大于0有加载延迟，添加协程便于销毁控制；减少进入界面时候的帧数消耗</param>
        public void ShowCrosspointer(bool showCross, float delay = 0.5f)
        {
            // A positive delay defers the show through a coroutine, and further delayed calls are
            // ignored while one is pending, even with a different showCross. A delay of 0 or less
            // shows at once.
            if (delay > 0)
            {
                if (_showTask)
                {
                    return;
                }
                _showTask = true;
                StartCoroutine(ShowCrosspointerCoroutine(showCross, delay));
            }
            else
            {
                InternalShowCrosspointer(showCross);
            }
        }

        private IEnumerator ShowCrosspointerCoroutine(bool showCross, float delay)
        {
            float time = Time.time;
            // Waits until more than delay seconds of Time.time have passed, checking every frame
            // whether a hide or an immediate show has cleared _showTask.
            while (Time.time - time <= delay)
            {
                if (!_showTask)
                {
                    yield break;
                }

                yield return null;
            }

            if (_showTask)
            {
                _showTask = false;
                InternalShowCrosspointer(showCross);
            }
        }

        private void InternalShowCrosspointer(bool showCross)
        {
            // Once shown, further calls do nothing until HideCrosspointer resets _showed, so the
            // cross and the offset cannot be switched while shown.
            if (_showed)
            {
                return;
            }

            Cursor.visible = false;

            _showTask = false;
            m_AimPointRoot.gameObject.SetActive(true);
            if (showCross)
            {
                m_CrossImg.enabled = true;
                _holeOffset = m_HoleOffsetLong;
            }
            else
            {
                m_CrossImg.enabled = false;
                _holeOffset = m_HoleOffsetShort;
            }
            if (_magnifyingGlassable)
            {
                m_MagnifyRoot.gameObject.SetActive(true);
                m_MagnifyingGlassImg.gameObject.SetActive(true);
                // Turning on AppMgr's frame buffer lets CameraTexture feed both the magnifier
                // image and the colour sampling.
                SingletonMono<AppMgr>.Instance.FrameBufferable = true;
                m_MagnifyingGlassImg.texture = SingletonMono<AppMgr>.Instance.CameraTexture;
                m_MagnifyingGlassImg.material = m_HoleEffect.mat;
                m_HoleEffect.workable = true;
            }

            _showed = true;
            // The coroutine is started and stopped by name; stopping it first prevents two
            // listeners from running at once.
            StopCoroutine("MouseListenerCoroutine");
            StartCoroutine("MouseListenerCoroutine");
        }

        public void HideCrosspointer()
        {
            Cursor.visible = true;
            _showTask = false;
            m_MagnifyRoot.gameObject.SetActive(false);
            m_AimPointRoot.gameObject.SetActive(false);
            SingletonMono<AppMgr>.Instance.FrameBufferable = false;
            m_MagnifyingGlassImg.gameObject.SetActive(false);
            // Swaps the magnifier image to a texture loaded from resources, so it no longer shows
            // the camera texture.
            m_MagnifyingGlassImg.texture = SingletonMono<ResMgr>.Instance.Load<Texture>("textures/transparent@4x4");
            m_HoleEffect.workable = false;
            _showed = false;
            StopCoroutine("MouseListenerCoroutine");
        }

        private IEnumerator MouseListenerCoroutine()
        {
            while (true)
            {
                MouseFollow(Input.mousePosition);

                yield return null;
            }
        }

        private void MouseFollow(Vector2 screenPos)
        {
            Vector3 pos = SingletonMono<UIMgr>.Instance.ScreenToUIPos(screenPos);
            m_AimPointRoot.transform.localPosition = pos;

            if (_magnifyingGlassable)
            {
                // rate converts screen pixels into reference UI units. Example: on a screen 2160
                // pixels high, rate is 0.5, so a 240-unit offset becomes 480 pixels for the hole
                // effect while the magnifier root moves 240 UI units.
                float rate = m_Resolution.y / Screen.height;
                // The offset is mirrored so the magnifier sits below the cursor when the cursor is
                // high on the screen.
                if (pos.y > m_MaxHoleFollowHeight)
                {
                    m_HoleEffect.offset = new Vector2(_holeOffset.x, _holeOffset.y * -1 / rate);
                    m_MagnifyRoot.localPosition = new Vector3(_holeOffset.x, _holeOffset.y * -1, 0);
                }
                else
                {
                    m_HoleEffect.offset = new Vector2(_holeOffset.x, _holeOffset.y / rate);
                    m_MagnifyRoot.localPosition = new Vector3(_holeOffset.x, _holeOffset.y, 0);
                }
                // Sizes the magnifier image to the whole screen in reference units, for example
                // 1920 by 1080 on any 16:9 screen.
                m_MagnifyingGlassImg.rectTransform.sizeDelta = new Vector2(Screen.width * rate, m_Resolution.y);

                // Sampling costs a full-screen blit and a GPU read, so it runs at most every 0.1
                // seconds.
                if (Time.time - _lastColorSampleTime > 0.1f)
                {
                    var rt = RenderTexture.GetTemporary(Screen.width, Screen.height);

                    // The mouse position is passed to the material in 0-to-1 screen coordinates.
                    m_MouseColorMat.SetVector("_MousePosition", new Vector4(screenPos.x / Screen.width, screenPos.y / Screen.height, 0, 0));
                    Graphics.Blit(SingletonMono<AppMgr>.Instance.CameraTexture, rt, m_MouseColorMat);
                    var color = GetColorAtMouse(rt);

                    RefreshColor(color);
                    RenderTexture.ReleaseTemporary(rt);
                    _lastColorSampleTime = Time.time;
                }
            }
        }

        private float _lastColorSampleTime;
    }
}
