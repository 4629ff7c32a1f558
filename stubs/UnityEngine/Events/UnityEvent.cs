// Stand-in for UnityEngine.Events (UnityAction, UnityEvent and its generic forms): runtime
// listeners, called in the order they were added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// Listeners are runtime state: not serialized, so a copy made by Instantiate starts with none
    /// (the event classes are [Serializable], so the copy gets an event of its own).
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> m_Calls = new List<Delegate>();

        private List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());

        protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }
        protected void RemoveCall(Delegate call) => Calls.RemoveAll(c => c.Equals(call));

        /// <summary>A snapshot: listeners added or removed while the event runs take effect next time.</summary>
        protected Delegate[] Snapshot() => Calls.ToArray();

    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { foreach (UnityAction c in Snapshot()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Snapshot()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Snapshot()) c(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> c in Snapshot()) c(arg0, arg1, arg2); }
    }
}
