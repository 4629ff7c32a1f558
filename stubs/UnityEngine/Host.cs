// The host side of the Unity stand-in (the engine is not available here): what the player and
// the tests call to start the engine, build a scene, run frames and clear everything again.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Runs await continuations on the main thread: the player loop pumps it each frame.</summary>
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private static readonly ConcurrentQueue<(SendOrPostCallback, object)> s_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal static UnitySynchronizationContext Instance = new UnitySynchronizationContext();
        internal static int MainThreadId;

        public override void Post(SendOrPostCallback d, object state) => s_Queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == MainThreadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        internal static void Pump()
        {
            int count = s_Queue.Count;
            while (count-- > 0 && s_Queue.TryDequeue(out var item))
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Clear()
        {
            while (s_Queue.TryDequeue(out _)) { }
        }
    }

    public static class Host
    {
        /// <summary>Answers a question of the OS, such as a file dialog: (question) => answer, null for a cancel.</summary>
        public static Func<string, string> AskHost { get; set; }

        /// <summary>Starts a fresh engine on this thread: no objects, time zero, the given persistentDataPath.</summary>
        public static void Start(string persistentDataPath = null)
        {
            Clear();
            if (persistentDataPath != null) Application.HostSetPersistentDataPath(persistentDataPath);
            UnitySynchronizationContext.MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
        }

        /// <summary>Builds a scene: objects made in build get Awake/OnEnable only after all exist.</summary>
        public static void BuildScene(Action build)
        {
            Engine.DeferAwake = true;
            try { build(); }
            finally { Engine.RunDeferredAwake(); }
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Tick()
        {
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            Engine.Frame();
        }

        /// <summary>Runs frames until that much simulated time has passed or the program quits.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            do { Tick(); } while (Time.time < end - 1e-5f && !Application.HostQuitRequested);
        }

        /// <summary>
        /// Runs frames until the condition holds or the time limit passes (in simulated time, and at
        /// least two seconds of real time, so work on other threads gets its turn); returns whether
        /// it held.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            float end = Time.time + maxSeconds;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (Time.time >= end && clock.ElapsedMilliseconds >= 2000 || Application.HostQuitRequested) return condition();
                Tick();
                Thread.Sleep(Time.frameCount % 10 == 0 ? 1 : 0);
            }
            return true;
        }

        /// <summary>Destroys every object and clears the engine's state (time, input, caches, events).</summary>
        public static void Clear()
        {
            foreach (var go in Engine.LiveObjects())
            {
                if (go.transform.parent == null) Engine.DestroyGameObject(go);
            }
            Engine.Reset();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            Application.Reset();
            HostWindow.Reset();
            UnitySynchronizationContext.Clear();
            HostReset?.Invoke();
        }

        /// <summary>Other stand-in parts clear their statics through this.</summary>
        internal static event Action HostReset;

        /// <summary>
        /// Adds a component the way a scene file holds it: the given serialized fields (by name) are set
        /// first, the other references are filled as usual, then it wakes.
        /// </summary>
        public static T AddComponent<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            return (T)Engine.AddComponent(go, typeof(T), true, null, c => { foreach (var (f, v) in fields) SetField(c, f, v); });
        }

        /// <summary>Sets a serialized field of a component the way a scene file would (by field name).</summary>
        public static void SetField(Object target, string fieldName, object value)
        {
            foreach (var f in Engine.SerializedFields(target.GetType()))
            {
                if (f.Name == fieldName) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }
    }
}
