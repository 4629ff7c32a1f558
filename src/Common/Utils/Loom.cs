using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.Unity.Common.Utils
{
    /// <summary>
    /// Main-thread dispatcher: actions queued from any thread run in a later Update of the Loom
    /// object, which Initialize makes once on the main thread (kept across scenes).
    /// </summary>
    public class Loom : MonoBehaviour
    {
        private static Loom _current;
        private static readonly List<(Action action, float delay)> _queue = new List<(Action, float)>();

        private readonly List<(Action action, float time)> _delayed = new List<(Action, float)>();

        public static void Initialize()
        {
            if (_current != null)
            {
                return;
            }
            var go = new GameObject("Loom");
            DontDestroyOnLoad(go);
            _current = go.AddComponent<Loom>();
        }

        /// <summary>
        /// Runs the action on the main thread once delaySeconds of game time have passed (counted
        /// from the frame that picks it up).
        /// </summary>
        public static void QueueOnMainThread(Action action, float delaySeconds = 0f)
        {
            if (action == null)
            {
                return;
            }
            lock (_queue)
            {
                _queue.Add((action, delaySeconds));
            }
        }

        private void Update()
        {
            lock (_queue)
            {
                foreach (var item in _queue)
                {
                    _delayed.Add((item.action, Time.time + item.delay));
                }
                _queue.Clear();
            }
            var due = new List<Action>();
            for (int i = 0; i < _delayed.Count; i++)
            {
                if (_delayed[i].time <= Time.time)
                {
                    due.Add(_delayed[i].action);
                    _delayed.RemoveAt(i--);
                }
            }
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debugger.LogException(e);
                }
            }
        }

        private void OnDestroy()
        {
            if (_current == this)
            {
                _current = null;
                lock (_queue)
                {
                    _queue.Clear();
                }
            }
        }
    }
}
