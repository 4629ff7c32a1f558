// Stand-in for Unity's coroutine types (the Unity engine is not available here); Engine runs them.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Engine.CoroutineState m_State;
        internal Coroutine(Engine.CoroutineState state) { m_State = state; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_Until;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_Until;
    }

    /// <summary>An operation that finishes on a later frame; its owner sets progress and completes it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;
        private Action<AsyncOperation> m_Completed;

        public bool isDone => m_IsDone;
        public float progress { get; set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        /// <summary>
        /// Unity's AsyncOperation has no Complete, and there only the engine sets progress and
        /// isDone; here the owner calls it to set progress to 1, mark the operation done and raise
        /// completed once, and later calls do nothing.
        /// </summary>
        public void Complete()
        {
            if (m_IsDone) return;
            progress = 1f;
            m_IsDone = true;
            m_Completed?.Invoke(this);
        }
    }
}
