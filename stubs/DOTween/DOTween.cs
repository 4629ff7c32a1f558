// Stand-in for DOTween (DG.Tweening): tweens run over the simulated time by a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only Linear and OutQuad exist in this stub, while DOTween's Ease defines many more curves;
    /// OutQuad matches DOTween's default ease.
    /// </summary>
    public enum Ease { Linear, OutQuad }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool started;

        /// <summary>Takes the start value, the first time the tween runs.</summary>
        internal abstract void Begin();
        internal abstract void Apply(float t);

        internal float Eased(float t) => ease == Ease.OutQuad ? 1f - (1f - t) * (1f - t) : t;
    }

    public abstract class Tweener : Tween { }

    internal sealed class Vector3Tweener : Tweener
    {
        private readonly Func<Vector3> _get;
        private readonly Action<Vector3> _set;
        private readonly Vector3 _end;
        private Vector3 _start;

        internal Vector3Tweener(Func<Vector3> get, Action<Vector3> set, Vector3 end) { _get = get; _set = set; _end = end; }

        internal override void Begin() => _start = _get();
        internal override void Apply(float t) => _set(Vector3.LerpUnclamped(_start, _end, t));
    }

    /// <summary>The running tweens and the hidden object whose Update steps them each frame.</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static TweenRunner s_Runner;

        static TweenRunner() { Host.HostReset += () => { s_Tweens.Clear(); s_Runner = null; }; }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (s_Runner == null)
            {
                var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<TweenRunner>();
            }
            s_Tweens.Add(tween);
            return tween;
        }

        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (var t in s_Tweens.ToArray())
            {
                if (!ReferenceEquals(t.target, target) || !s_Tweens.Remove(t)) continue;
                count++;
                if (complete) Finish(t);
            }
            return count;
        }

        private static void Finish(Tween t)
        {
            if (!t.started) { t.started = true; t.Begin(); }
            t.Apply(1f);
            t.onComplete?.Invoke();
        }

        private void Update()
        {
            foreach (var t in s_Tweens.ToArray())
            {
                if (!s_Tweens.Contains(t)) continue;
                if (t.target is UnityEngine.Object o && o == null) { s_Tweens.Remove(t); continue; }
                if (!t.started) { t.started = true; t.Begin(); }
                t.elapsed += Time.deltaTime;
                if (t.elapsed >= t.duration) { s_Tweens.Remove(t); Finish(t); }
                else t.Apply(t.Eased(t.elapsed / t.duration));
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => TweenRunner.Add(new Vector3Tweener(() => target.localScale, v => target.localScale = v, Vector3.one * endValue) { target = target, duration = duration });

        /// <summary>Kills the tweens of this target; complete = true first puts them at their end and calls OnComplete.</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenRunner.Kill(target, complete);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
