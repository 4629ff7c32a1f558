// Stand-in for UnityEngine.Animator, Animation and AnimationClip (the Unity engine is not
// available here). Nothing is sampled or skinned: the Animator keeps the parameters and the state
// it is asked for; the legacy Animation plays a clip for its length in simulated time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        /// <summary>Seconds. There are no curves here: whoever makes the clip gives its length.</summary>
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, int fullPathHash) { this.shortNameHash = shortNameHash; this.fullPathHash = fullPathHash; }

        public int shortNameHash { get; }
        public int fullPathHash { get; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
    }

    public class Animator : Behaviour
    {
        private const string BaseLayer = "Base Layer.";

        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        private AnimatorStateInfo m_State;

        public float speed { get; set; } = 1f;

        /// <summary>A stable id for a parameter or state name (FNV-1a of its UTF-16 units).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? string.Empty) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetBool(string name, bool value) => m_Parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Parameters.TryGetValue(id, out var v) && v is bool b && b;

        public void SetFloat(string name, float value) => m_Parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Parameters.TryGetValue(id, out var v) && v is float f ? f : 0f;

        public void SetInteger(string name, int value) => m_Parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Parameters.TryGetValue(id, out var v) && v is int i ? i : 0;

        /// <summary>A trigger stays set until reset (there is no state machine here to use it up).</summary>
        public void SetTrigger(string name) => m_Parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_Parameters[id] = true;
        public void ResetTrigger(string name) => m_Parameters[StringToHash(name)] = false;
        public void ResetTrigger(int id) => m_Parameters[id] = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_State = new AnimatorStateInfo(StringToHash(stateName), StringToHash(stateName.Contains('.') ? stateName : BaseLayer + stateName));
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_State = new AnimatorStateInfo(stateNameHash, stateNameHash);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) => Play(stateName, layer);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1) => Play(stateHashName, layer);

        /// <summary>The state last asked for by Play or CrossFade.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_State;
    }

    /// <summary>The legacy animation component: named clips, one playing at a time.</summary>
    public sealed class Animation : Behaviour
    {
        [SerializeField] private AnimationClip m_Animation;
        [SerializeField] private List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField] private List<string> m_Names = new List<string>();
        [SerializeField] private bool m_PlayAutomatically = true;
        [SerializeField] private WrapMode m_WrapMode;

        private AnimationClip m_Playing;
        private float m_Time;

        public AnimationClip clip { get => m_Animation; set => m_Animation = value; }
        public bool playAutomatically { get => m_PlayAutomatically; set => m_PlayAutomatically = value; }
        public WrapMode wrapMode { get => m_WrapMode; set => m_WrapMode = value; }
        public bool isPlaying => m_Playing != null;

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = m_Names.IndexOf(newName);
            if (i >= 0) m_Clips[i] = clip;
            else { m_Clips.Add(clip); m_Names.Add(newName); }
        }

        public AnimationClip GetClip(string name)
        {
            int i = m_Names.IndexOf(name);
            return i >= 0 ? m_Clips[i] : m_Animation != null && m_Animation.name == name ? m_Animation : null;
        }

        public int GetClipCount() => m_Clips.Count;

        public bool IsPlaying(string name) => m_Playing != null && m_Playing == GetClip(name);

        public bool Play() => Begin(m_Animation);
        public bool Play(string animation) => Begin(GetClip(animation));

        public void Stop()
        {
            m_Playing = null;
            m_Time = 0f;
        }

        private bool Begin(AnimationClip clip)
        {
            if (clip == null) return false;
            m_Playing = clip;
            m_Time = 0f;
            return true;
        }

        private void Start()
        {
            if (m_PlayAutomatically) Play();
        }

        private void Update()
        {
            if (m_Playing == null) return;
            m_Time += Time.deltaTime;
            var mode = m_WrapMode != WrapMode.Default ? m_WrapMode : m_Playing.wrapMode;
            if (m_Time < m_Playing.length || mode == WrapMode.ClampForever) return;
            if (mode == WrapMode.Loop || mode == WrapMode.PingPong) m_Time = m_Playing.length > 0 ? m_Time % m_Playing.length : 0f;
            else Stop();
        }
    }
}
