/*
 * Wraps the VideoPlayer on this object and, in RenderTexture mode, draws its frames into the
 * sibling RawImage through a RenderTexture it creates and reuses. Callers load a source with
 * Prepare or one of the Play overloads, then drive it with Pause, Resume, Stop or ManualFinish.
 * The player's prepare, loop-point and error callbacks are relayed as this component's own events
 * from Start until OnDestroy. Update reports time and length each frame until ManualFinish is
 * called.
 */
using UnityEngine.Experimental.Rendering;
using UnityEngine.Video;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(VideoPlayer))]
    [RequireComponent(typeof(RawImage))]
    public class MVideoPlayer : MonoBehaviour
    {
        #region 视频播放

        public delegate void OnPrepareCompleteHandler();

        public delegate void OnVideoCompleteHandler(VideoPlayer videoPlayer);

        public delegate void OnVideoCurrentTimeHandler(double currentTime, double allTime);

        public delegate void OnErrorReceivedHandler(string message);

        /// <summary>
        /// Raised from the player's prepareCompleted callback, so it only fires for preparations
        /// that complete after Start has subscribed.
        /// </summary>
        public event OnPrepareCompleteHandler onPrepareCompleteHandler;
        public event OnVideoCompleteHandler onVideoCompleteHandler;
        /// <summary>
        /// Raised from Update with the position and length in seconds, once both are above zero.
        /// </summary>
        public event OnVideoCurrentTimeHandler onVideoCurrentTimeHandler;
        public event OnErrorReceivedHandler onErrorReceivedHandler;

        private VideoPlayer _videoPlayer;
        private double _currentPlayTime = 0;
        /// <summary>
        /// Set by ManualFinish to stop Update's progress reports; cleared again by every Play
        /// overload.
        /// </summary>
        private bool _manualFinish;
        /// <summary>
        /// Set by the Prepare overloads and checked only by the parameterless Play.
        /// </summary>
        private bool _prepare;

        /// <summary>
        /// 视频播放器
        /// </summary>
        public VideoPlayer videoPlayer => _videoPlayer;

        /// <summary>
        /// 是否在播放中
        /// </summary>
        public bool isPlaying => _videoPlayer.isPlaying;

        public bool isPaused => _videoPlayer.isPaused;

        public bool isLooping
        {
            get => _videoPlayer.isLooping;
            set => _videoPlayer.isLooping = value;
        }

        public float volume
        {
            // Reads the direct volume of track 0 only, and reports 0 when the source has no audio
            // tracks.
            get
            {
                if (_videoPlayer.audioTrackCount > 0)
                {
                    return _videoPlayer.GetDirectAudioVolume(0);
                }
                return 0;
            }
            set
            {
                // Writes the same volume to every audio track; with no tracks the value is
                // dropped.
                if (_videoPlayer.audioTrackCount > 0)
                {
                    for (ushort i = 0; i < _videoPlayer.audioTrackCount; i++)
                    {
                        _videoPlayer.SetDirectAudioVolume(i, value);
                    }
                }
            }
        }

        public float frameRate => _videoPlayer.frameRate;

        public float frame => _videoPlayer.frame;

        public double time
        {
            get => _videoPlayer.time;
            set => _videoPlayer.time = value;
        }

        public double length => _videoPlayer.length;

        public ulong frameCount => _videoPlayer.frameCount;

        public float playbackSpeed
        {
            get => _videoPlayer.playbackSpeed;
            set => _videoPlayer.playbackSpeed = value;
        }

        public RenderTexture targetTexture
        {
            get => _videoPlayer.targetTexture;
            set => _videoPlayer.targetTexture = value;
        }

        public VideoRenderMode renderMode
        {
            get => _videoPlayer.renderMode;
            set => _videoPlayer.renderMode = value;
        }

        /// <summary>
        /// Clip length cached by Update; -1 means not read yet, and each Play resets it so the new
        /// source's length is fetched.
        /// </summary>
        private double _videoAllTime = -1;

        /// <summary>
        /// Render mode copied into the player in Start; only RenderTexture mode also builds the
        /// target texture there.
        /// </summary>
        [SerializeField] private VideoRenderMode videoRenderMode = VideoRenderMode.RenderTexture;

        [Tooltip("视频大小")] public Vector2 size = new Vector2(1920, 1080);
        [Tooltip("深度值，默认不需要")] public int depth = 0;
        /// <summary>
        /// Pixel size of the RenderTexture, truncated to int, while size sets the RawImage's
        /// sizeDelta independently.
        /// </summary>
        [Tooltip("分辨率")] public Vector2 resolution = new Vector2(1920, 1080);

        [Tooltip("压缩格式")] public GraphicsFormat graphicsFormat = GraphicsFormat.R8G8B8A8_UNorm;

        private void Awake()
        {
            // Every property and method reads _videoPlayer, so none of them can be used before
            // Awake has run.
            _videoPlayer = GetComponent<VideoPlayer>();
        }

        private void Start()
        {
            switch (videoRenderMode)
            {
                case VideoRenderMode.CameraFarPlane:
                    renderMode = VideoRenderMode.CameraFarPlane;
                    break;
                case VideoRenderMode.RenderTexture:
                    renderMode = VideoRenderMode.RenderTexture;
                    GenerateTargetRenderTexture();
                    break;
                case VideoRenderMode.MaterialOverride:
                    renderMode = VideoRenderMode.MaterialOverride;
                    break;
                case VideoRenderMode.APIOnly:
                    renderMode = VideoRenderMode.APIOnly;
                    break;
                case VideoRenderMode.CameraNearPlane:
                    renderMode = VideoRenderMode.CameraNearPlane;
                    break;
            }

            _videoPlayer.prepareCompleted += PrepareCompleteHandler;
            _videoPlayer.loopPointReached += VideoPlayCompleteHandler;
            _videoPlayer.errorReceived += VideoPlayerOnErrorReceived;
        }

        private void PrepareCompleteHandler(VideoPlayer source)
        {
            onPrepareCompleteHandler?.Invoke();
        }

        private void VideoPlayCompleteHandler(VideoPlayer videoPlayer)
        {
            onVideoCompleteHandler?.Invoke(videoPlayer);
        }

        private void VideoPlayerOnErrorReceived(VideoPlayer videoPlayer, string message)
        {
            onErrorReceivedHandler?.Invoke(message);
        }

        private void Update()
        {
            if (_manualFinish)
            {
                return;
            }

            // Sampled every frame, including while paused, so _currentPlayTime holds the pause
            // position that Resume seeks back to.
            _currentPlayTime = _videoPlayer.time;

            // Re-read each frame while not positive, so a length that only becomes known later is
            // picked up.
            if (_videoAllTime <= 0)
            {
                _videoAllTime = _videoPlayer.length;
            }

            // Skips the report while the time is still 0, e.g. right after Play with the default
            // start time.
            if (_currentPlayTime > 0 && _videoAllTime > 0)
            {
                onVideoCurrentTimeHandler?.Invoke(_currentPlayTime, _videoAllTime);
            }
        }

        /// <summary>
        /// 预加载
        /// </summary>
        /// <param name="clip"></param>
        public void Prepare(VideoClip clip)
        {
            _videoPlayer.clip = clip;
            _videoPlayer.source = VideoSource.VideoClip;
            _videoPlayer.Prepare();
            _prepare = true;
        }

        /// <summary>
        /// 预加载
        /// </summary>
        /// <param name="url"></param>
        public void Prepare(string url)
        {
            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.url = url;
            _videoPlayer.Prepare();
            _prepare = true;
        }

        public void Prepare()
        {
            _videoPlayer.Prepare();
            _prepare = true;
        }

        /// <summary>
        /// 播放首帧
        /// </summary>
        public void SeekFirstFrame()
        {
            // Goes through the parameterless Play, so nothing is shown unless Prepare was called
            // and a clip or URL is set; Pause then holds the frame at time 0.
            Play();
            Pause();
        }

        /// <summary>
        /// 播放
        /// </summary>
        [ContextMenu("Play")]
        public void Play(float startTime = 0)
        {
            // Requires a prior Prepare and a clip or URL; otherwise the call returns without doing
            // anything.
            if (!_prepare) return;
            if (_videoPlayer.clip == null && string.IsNullOrEmpty(_videoPlayer.url)) return;
            if (renderMode == VideoRenderMode.RenderTexture)
            {
                GenerateTargetRenderTexture();
            }

            _manualFinish = false;
            _videoPlayer.Play();
            // The start time is set after Play is called, and defaults to 0 so a replay starts
            // from the beginning.
            _videoPlayer.time = startTime;

            _videoAllTime = -1;
            switch (_videoPlayer.source)
            {
                case VideoSource.VideoClip:
                    Debugger.Log("Play Video=" + _videoPlayer.clip.name);
                    break;
                case VideoSource.Url:
                    Debugger.Log("Play Video= " + _videoPlayer.url);
                    break;
            }
        }

        /// <summary>
        /// Unlike the parameterless Play, this overload and the URL one need no prior Prepare: they
        /// set the source and start playback directly.
        /// </summary>
        public void Play(VideoClip clip, float startTime = 0)
        {
            if (clip == null) return;
            if (renderMode == VideoRenderMode.RenderTexture)
            {
                GenerateTargetRenderTexture();
            }

            _videoPlayer.clip = clip;
            _videoPlayer.source = VideoSource.VideoClip;
            _manualFinish = false;
            _videoPlayer.Play();
            _videoPlayer.time = startTime;

            _videoAllTime = -1;
        }

        public void Play(string url, float startTime = 0)
        {
            // A null or empty URL is ignored, leaving the current source untouched.
            if (string.IsNullOrEmpty(url)) return;
            if (renderMode == VideoRenderMode.RenderTexture)
            {
                GenerateTargetRenderTexture();
            }

            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.url = url;
            _manualFinish = false;
            _videoPlayer.Play();
            _videoPlayer.time = startTime;

            _videoAllTime = -1;
            Debugger.Log("Play " + url);
        }

        /// <summary>
        /// 暂停
        /// </summary>
        [ContextMenu("Pause")]
        public void Pause()
        {
            _videoPlayer.Pause();
        }

        /// <summary>
        /// 继续
        /// </summary>
        [ContextMenu("Resume")]
        public void Resume()
        {
            if (_videoPlayer.clip == null && string.IsNullOrEmpty(_videoPlayer.url)) return;

            _videoPlayer.Play();
            // Seeks to the last position Update sampled, so playback continues from where it was
            // paused.
            _videoPlayer.time = _currentPlayTime;

            switch (_videoPlayer.source)
            {
                case VideoSource.VideoClip:
                    Debugger.Log("Resume " + _videoPlayer.clip.name);
                    break;
                case VideoSource.Url:
                    Debugger.Log("Resume " + _videoPlayer.url);
                    break;
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        [ContextMenu("Stop")]
        public void Stop()
        {
            _videoPlayer.Stop();
            // Clears the RenderTexture to transparent so the last frame is not left showing on the
            // RawImage.
            Clear();
        }

        public void ManualFinish()
        {
            // Set before Stop so Update stops reporting progress; the completion event is then
            // raised as if the clip had reached its end.
            _manualFinish = true;
            Stop();
            onVideoCompleteHandler?.Invoke(_videoPlayer);
        }

        /// <summary>
        /// 通过RenderTexture播，生成视频贴图
        /// </summary>
        public void GenerateTargetRenderTexture()
        {
            // Unity's bool conversion treats a destroyed texture as missing, so a released texture
            // is rebuilt here.
            if (!_rt)
            {
                GenerateRenderTexture();
            }
            else
            {
                // Reuses the texture when its size matches; e.g. a 1920x1080 texture with
                // resolution set to (1280, 720) is destroyed and rebuilt at 1280x720.
                if (_rt.width != (int) resolution.x || _rt.height != (int) resolution.y)
                {
                    Destroy(_rt);
                    GenerateRenderTexture();
                }
            }

            _videoPlayer.targetTexture = _rt;
            // RequireComponent keeps a RawImage on this same object, which then shows the texture
            // at the configured size.
            RawImage rawImage = _videoPlayer.GetComponent<RawImage>();
            rawImage.texture = _rt;
            rawImage.rectTransform.sizeDelta = size;
        }

        private RenderTexture _rt;

        /// <summary>
        /// Builds the texture without mipmaps and stores it in _rt, which the rest of the class
        /// reuses and destroys.
        /// </summary>
        private RenderTexture GenerateRenderTexture()
        {
            _rt = new RenderTexture((int) resolution.x, (int) resolution.y, depth, graphicsFormat);
            _rt.useMipMap = false;
            _rt.autoGenerateMips = false;
            return _rt;
        }

        public void Clear()
        {
            if (_rt)
            {
                // Saves and restores RenderTexture.active around the clear so other rendering is
                // not redirected to _rt; both color and depth are cleared.
                RenderTexture currentRT = RenderTexture.active;
                RenderTexture.active = _rt;
                GL.Clear(true, true, Color.clear);
                RenderTexture.active = currentRT;
            }
        }

        public void ReleaseTargetRenderTexture()
        {
            if (_rt)
            {
                Destroy(_rt);
            }

            // Nulling the field makes the next GenerateTargetRenderTexture build a fresh texture.
            _rt = null;
        }

        private void OnDestroy()
        {
            // Stops playback and destroys the texture this component created, then removes the
            // handlers added in Start.
            Stop();
            ReleaseTargetRenderTexture();
            _prepare = false;
            _videoPlayer.prepareCompleted -= PrepareCompleteHandler;
            _videoPlayer.loopPointReached -= VideoPlayCompleteHandler;
            _videoPlayer.errorReceived -= VideoPlayerOnErrorReceived;
        }

        #endregion
    }
}
