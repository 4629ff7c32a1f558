// Stand-in for UnityEngine.Video (the Unity engine is not available here): VideoPlayer, VideoClip
// and their enums. Nothing is decoded or drawn: a player prepares on a later frame (a url's file
// must exist; an MP4's header gives the length), and while it plays its time follows the
// simulated Time, raising loopPointReached at the end.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    /// <summary>
    /// A video asset. Scenes and prefabs are not written here, so a clip is a placeholder that a
    /// host or a prefab file makes: a name and a length, or the path of a file whose header gives them.
    /// </summary>
    public sealed class VideoClip : Object
    {
        public VideoClip(string name = null, double length = 0, float frameRate = 0, string originalPath = null)
        {
            this.name = name ?? (originalPath != null ? Path.GetFileNameWithoutExtension(originalPath) : string.Empty);
            this.originalPath = originalPath;
            var header = length <= 0 && originalPath != null ? Mp4Header.Read(originalPath) : null;
            this.length = header?.Length ?? length;
            this.frameRate = frameRate > 0 ? frameRate : header?.FrameRate > 0 ? header.FrameRate : 30f;
            frameCount = header?.FrameCount > 0 ? header.FrameCount : (ulong)Math.Round(this.length * this.frameRate);
            audioTrackCount = header?.AudioTrackCount ?? 0;
        }

        public string originalPath { get; }
        public double length { get; }
        public double frameRate { get; }
        public ulong frameCount { get; }
        public ushort audioTrackCount { get; }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        [SerializeField] private VideoSource m_Source = VideoSource.VideoClip;
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private string m_Url;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.RenderTexture;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        [SerializeField] private float m_PlaybackSpeed = 1f;

        // Runtime state: what has been asked for and how far it has got.
        private bool m_Preparing, m_Prepared, m_Playing, m_Paused;
        private int m_PrepareFrame, m_PlayFrame;
        private double m_Time, m_Length;
        private float m_FrameRate;
        private ulong m_FrameCount;
        private ushort m_AudioTrackCount;
        private readonly Dictionary<ushort, float> m_Volumes = new Dictionary<ushort, float>();

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoSource source { get => m_Source; set { if (m_Source != value) { Stop(); m_Source = value; } } }
        // Giving a clip or a url also makes it the source.
        public VideoClip clip { get => m_Clip; set { if (!ReferenceEquals(m_Clip, value) || m_Source != VideoSource.VideoClip) { Stop(); m_Clip = value; m_Source = VideoSource.VideoClip; } } }
        public string url { get => m_Url; set { if (m_Url != value || m_Source != VideoSource.Url) { Stop(); m_Url = value; m_Source = VideoSource.Url; } } }
        public VideoRenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool isLooping { get => m_Looping; set => m_Looping = value; }
        public float playbackSpeed { get => m_PlaybackSpeed; set => m_PlaybackSpeed = Mathf.Max(0f, value); }

        public bool isPlaying => m_Playing;
        public bool isPaused => m_Paused;

        /// <summary>Seconds into the video; a seek is immediate here.</summary>
        public double time
        {
            get => m_Time;
            set => m_Time = Math.Max(0d, m_Prepared && m_Length > 0 ? Math.Min(value, m_Length) : value);
        }

        /// <summary>Seconds; 0 until prepared (and for a file whose header gives none).</summary>
        public double length => m_Prepared ? m_Length : 0d;
        public float frameRate => m_Prepared ? m_FrameRate : 0f;
        public ulong frameCount => m_Prepared ? m_FrameCount : 0UL;
        public long frame => m_Prepared ? (long)Math.Floor(m_Time * m_FrameRate) : -1L;
        public ushort audioTrackCount => m_Prepared ? m_AudioTrackCount : (ushort)0;

        public float GetDirectAudioVolume(ushort trackIndex) => m_Volumes.TryGetValue(trackIndex, out var v) ? v : 1f;
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_Volumes[trackIndex] = Mathf.Clamp01(volume);

        private bool HasContent => m_Source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null;

        private bool CanRun(string what)
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("VideoPlayer." + what + ": cannot " + what.ToLowerInvariant() + " a disabled VideoPlayer (" + name + ")");
            return false;
        }

        /// <summary>Starts preparing; prepareCompleted (or errorReceived) comes on a later frame.</summary>
        public void Prepare()
        {
            if (!HasContent || !CanRun("Prepare")) return;
            if (!m_Prepared) BeginPrepare();
            else { m_Preparing = true; m_PrepareFrame = Time.frameCount; } // raised again, as a fresh preparation would
        }

        public void Play()
        {
            if (!HasContent || !CanRun("Play")) return;
            if (m_Prepared && m_Length > 0 && m_Time >= m_Length) m_Time = 0d; // played to the end: start over
            if (!m_Prepared && !m_Preparing) BeginPrepare();
            if (!m_Playing) m_PlayFrame = Time.frameCount;
            m_Playing = true;
            m_Paused = false;
        }

        public void Pause()
        {
            if (!HasContent || !CanRun("Pause")) return;
            if (!m_Prepared && !m_Preparing) BeginPrepare();
            m_Playing = false;
            m_Paused = true;
        }

        /// <summary>Stops, goes back to the start and lets the prepared content go.</summary>
        public void Stop()
        {
            m_Playing = m_Paused = m_Preparing = m_Prepared = false;
            m_Time = 0d;
        }

        private void BeginPrepare()
        {
            m_Preparing = true;
            m_PrepareFrame = Time.frameCount;
        }

        /// <summary>Finishes a preparation begun on an earlier frame: the content must be there.</summary>
        private void FinishPrepare()
        {
            m_Preparing = false;
            if (!m_Prepared)
            {
                if (m_Source == VideoSource.VideoClip)
                {
                    m_Length = m_Clip.length;
                    m_FrameRate = (float)m_Clip.frameRate;
                    m_FrameCount = m_Clip.frameCount;
                    m_AudioTrackCount = m_Clip.audioTrackCount;
                }
                else
                {
                    string path = LocalPath(m_Url);
                    if (path == null || !File.Exists(path))
                    {
                        Stop();
                        string message = "Cannot read file " + (path ?? m_Url);
                        if (errorReceived != null) errorReceived(this, message);
                        else Debug.LogWarning("VideoPlayer: " + message);
                        return;
                    }
                    var header = Mp4Header.Read(path);
                    m_Length = header?.Length ?? 0d;
                    m_FrameRate = header?.FrameRate ?? 0f;
                    m_FrameCount = header?.FrameCount ?? 0UL;
                    m_AudioTrackCount = header?.AudioTrackCount ?? 0;
                }
                m_Prepared = true;
                if (m_Length > 0 && m_Time > m_Length) m_Time = m_Length;
            }
            if (m_Playing) m_PlayFrame = Time.frameCount; // time runs from the next frame on
            prepareCompleted?.Invoke(this);
        }

        /// <summary>A url's local file: a path, or a file:// address; null for other schemes.</summary>
        private static string LocalPath(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && !uri.IsFile && uri.Scheme.Length > 1) return null;
            if (uri != null && uri.IsFile) return uri.LocalPath;
            return Path.GetFullPath(url);
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake && HasContent) Play();
        }

        private void OnDisable() => Stop();

        private void Update()
        {
            if (m_Preparing && Time.frameCount > m_PrepareFrame) FinishPrepare();
            if (!m_Playing || !m_Prepared || Time.frameCount <= m_PlayFrame) return;
            m_Time += Time.deltaTime * m_PlaybackSpeed;
            if (m_Length <= 0 || m_Time < m_Length) return;
            if (m_Looping) m_Time = m_Length > 0 ? m_Time % m_Length : 0d;
            else { m_Time = m_Length; m_Playing = false; }
            loopPointReached?.Invoke(this);
        }
    }
}
