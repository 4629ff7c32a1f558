// Stand-in for the Unity engine's player loop (the engine is not available here): object
// registry, life cycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// coroutines, Invoke, deferred Destroy, serialized-field filling and copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static readonly List<CoroutineState> s_Coroutines = new List<CoroutineState>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, float time)> s_Destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly List<Behaviour> s_PendingAwake = new List<Behaviour>();

        internal static bool BuildingAsset;
        internal static int SceneIndex;
        internal static bool DeferAwake;
        internal static event Action EndOfFrame;

        internal static IEnumerable<GameObject> LiveObjects() => s_Objects.Where(o => !o.m_Destroyed && !o.m_IsAsset).ToList();

        internal static void Register(GameObject go)
        {
            if (!go.m_IsAsset) s_Objects.Add(go);
        }

        internal static void Reset()
        {
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_PendingAwake.Clear();
            EndOfFrame = null;
            BuildingAsset = false;
            DeferAwake = false;
            SceneIndex = 0;
        }

        // ---------------------------------------------------------------- reflection helpers

        internal static MethodInfo FindMethod(Type type, string name, int argCount = 0)
        {
            if (s_Methods.TryGetValue((type, name + argCount), out var cached)) return cached;
            MethodInfo found = null;
            for (var t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(Flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            }
            s_Methods[(type, name + argCount)] = found;
            return found;
        }

        internal static object Call(Behaviour b, string name, params object[] args)
        {
            var m = FindMethod(b.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(b, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Fields that Unity would serialize: public or [SerializeField], not static, not [NonSerialized].</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    list.Add(f);
                }
            }
            return s_Fields[type] = list.ToArray();
        }

        // ---------------------------------------------------------------- components

        internal static Component AddComponent(GameObject go, Type type, bool fill, HashSet<Type> chain = null, Action<Component> preset = null)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) SwapToRectTransform(go);
                return go.m_Transform;
            }
            foreach (var req in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (r != null && go.GetComponent(r) == null) AddComponent(go, r, fill);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            preset?.Invoke(c);
            if (fill) FillSerializedFields(c, chain ?? new HashSet<Type> { type });
            if (c is Behaviour b)
            {
                s_Behaviours.Add(b);
                if (!go.m_IsAsset) WakeIfActive(b);
            }
            return c;
        }

        private static void SwapToRectTransform(GameObject go)
        {
            var old = go.m_Transform;
            var rt = new RectTransform { m_GameObject = go, m_LocalPosition = old.m_LocalPosition, m_LocalRotation = old.m_LocalRotation, m_LocalScale = old.m_LocalScale };
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (var child in old.m_Children) { child.m_Parent = rt; rt.m_Children.Add(child); }
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
        }

        private static void WakeIfActive(Behaviour b)
        {
            if (DeferAwake) { s_PendingAwake.Add(b); return; }
            if (b.m_GameObject.activeInHierarchy) RefreshBehaviour(b);
        }

        /// <summary>Runs the Awake/OnEnable calls that a scene build put off, in creation order.</summary>
        internal static void RunDeferredAwake()
        {
            DeferAwake = false;
            var pending = s_PendingAwake.ToList();
            s_PendingAwake.Clear();
            foreach (var b in pending)
            {
                if (!b.m_Destroyed && b.m_GameObject.activeInHierarchy) RefreshBehaviour(b);
            }
        }

        /// <summary>
        /// Puts a component's life cycle in line with its state: Awake the first time its object is
        /// active, OnEnable/OnDisable when "active and enabled" changes.
        /// </summary>
        internal static void RefreshBehaviour(Behaviour b)
        {
            var go = b.m_GameObject;
            if (go == null || go.m_IsAsset || b.m_Destroyed) return;
            if (DeferAwake && s_PendingAwake.Contains(b)) return;
            bool active = go.activeInHierarchy;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                Call(b, "Awake");
            }
            bool run = active && b.m_Enabled && !b.m_Destroyed;
            if (run && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                Call(b, "OnEnable");
            }
            else if (!run && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Call(b, "OnDisable");
                if (!active && b is MonoBehaviour mb) StopAllCoroutines(mb);
            }
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (go.m_IsAsset) return;
            foreach (var c in go.m_Components.ToList())
            {
                if (c is Behaviour b) RefreshBehaviour(b);
            }
            foreach (var child in go.m_Transform.m_Children.ToList()) RefreshActivation(child.gameObject);
        }

        // ---------------------------------------------------------------- serialized fields

        /// <summary>
        /// What the scene file or prefab would have held: each null serialized reference gets a
        /// child object named after the field carrying that component; lists and arrays get empty ones.
        /// </summary>
        internal static void FillSerializedFields(object target, HashSet<Type> chain)
        {
            var owner = target as Component;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value is Object uo ? (bool)uo : value != null) continue;
                if (t == typeof(string)) { f.SetValue(target, string.Empty); continue; }
                if (t.IsArray) { f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0)); continue; }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(target, Activator.CreateInstance(t)); continue; }
                // Unity leaves a serialized reference that the scene or prefab did not assign as
                // null, but this stub fills it. A component type the owner requires becomes the
                // owner's own sibling. Otherwise the field gets the nearest descendant named after
                // it, created as a child when there is none, and that object's component of the
                // field's type, which is itself filled in turn. The chain set holds the types
                // already on this path, so a type that refers to itself is skipped instead of
                // being built without end.
                if (owner != null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                {
                    if (t.IsAbstract || t.IsInterface || chain.Contains(t)) continue;
                    // A toggle's group is another object: one the prefab names, else none.
                    if (t == typeof(UI.ToggleGroup)) continue;
                    // A component the owner requires is the one on its own object.
                    var required = owner.GetType().GetCustomAttributes<RequireComponent>(true).Any(r => r.m_Type0 == t || r.m_Type1 == t || r.m_Type2 == t);
                    if (required && owner.GetComponent(t) is Component sibling) { f.SetValue(target, sibling); continue; }
                    var child = FindDescendant(owner.transform, f.Name)?.gameObject;
                    if (child == null)
                    {
                        bool rect = t == typeof(RectTransform) || owner.transform is RectTransform;
                        child = new GameObject(f.Name) { m_IsAsset = owner.m_GameObject.m_IsAsset, layer = owner.m_GameObject.layer };
                        if (rect) SwapToRectTransform(child);
                        child.m_Transform.SetParent(owner.transform, false);
                    }
                    if (t == typeof(GameObject)) { f.SetValue(target, child); continue; }
                    var comp = child.GetComponent(t);
                    if (comp == null) comp = AddComponent(child, t, true, new HashSet<Type>(chain) { t });
                    f.SetValue(target, comp);
                    continue;
                }
                if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.GetCustomAttribute<SerializableAttribute>() != null
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var inner = Activator.CreateInstance(t, true);
                    if (!chain.Contains(t)) FillSerializedFields(inner, new HashSet<Type>(chain) { t });
                    f.SetValue(target, inner);
                }
            }
        }

        /// <summary>The nearest descendant of that name (a prefab may nest a field's object deeper).</summary>
        private static Transform FindDescendant(Transform root, string name)
        {
            var queue = new Queue<Transform>(root.m_Children);
            while (queue.Count > 0)
            {
                var t = queue.Dequeue();
                if (t.name == name) return t;
                foreach (var child in t.m_Children) queue.Enqueue(child);
            }
            return null;
        }

        // ---------------------------------------------------------------- instantiate

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = CloneObjects(source, null, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    foreach (var f in SerializedFields(src.GetType()))
                    {
                        f.SetValue(pair.Value, CopyValue(f.GetValue(src), f.FieldType, map, 0));
                    }
                }
            }
            return clone;
        }

        private static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            bool building = BuildingAsset;
            BuildingAsset = true; // no life cycle until the whole copy exists
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, m_ActiveSelf = source.m_ActiveSelf };
            BuildingAsset = building;
            go.m_IsAsset = true;
            map[source] = go;
            if (source.m_Transform is RectTransform srt)
            {
                SwapToRectTransform(go);
                var rt = (RectTransform)go.m_Transform;
                rt.sizeDelta = srt.sizeDelta; rt.pivot = srt.pivot;
            }
            var t = go.m_Transform;
            t.m_LocalPosition = source.m_Transform.m_LocalPosition;
            t.m_LocalRotation = source.m_Transform.m_LocalRotation;
            t.m_LocalScale = source.m_Transform.m_LocalScale;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); }
            map[source.m_Transform] = t;
            foreach (var c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.m_Transform.m_Children)
            {
                if (!child.m_Destroyed) CloneObjects(child.gameObject, t, map);
            }
            return go;
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object uo) return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            var vt = value.GetType();
            if (vt.IsValueType || value is string) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(vt.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), vt.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (var item in (IList)value) list.Add(CopyValue(item, vt.GetGenericArguments()[0], map, depth + 1));
                return list;
            }
            if (depth < 8 && vt.GetCustomAttribute<SerializableAttribute>() != null && vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = Activator.CreateInstance(vt, true);
                foreach (var f in SerializedFields(vt)) f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
                return copy;
            }
            return value;
        }

        /// <summary>Registers a finished copy and runs its life cycle (unless it is part of an asset).</summary>
        internal static void ActivateClone(GameObject root)
        {
            bool asset = BuildingAsset;
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (var go in all)
            {
                go.m_IsAsset = asset;
                go.m_SceneIndex = SceneIndex;
                if (!asset) s_Objects.Add(go);
                foreach (var c in go.m_Components)
                {
                    if (c is Behaviour b) s_Behaviours.Add(b);
                }
            }
            if (asset) return;
            foreach (var go in all)
            {
                foreach (var c in go.m_Components.ToList())
                {
                    if (c is Behaviour b) WakeIfActive(b);
                }
            }
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.m_Transform.m_Children) Collect(child.gameObject, all);
        }

        // ---------------------------------------------------------------- destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var child in go.m_Transform.m_Children.ToList()) DestroyGameObject(child.gameObject);
            foreach (var c in go.m_Components.ToList())
            {
                if (c is Behaviour b) EndBehaviour(b);
            }
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Destroyed = true;
            s_Objects.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is Transform) { DestroyGameObject(c.gameObject); return; }
            if (c is Behaviour b) EndBehaviour(b);
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
        }

        private static void EndBehaviour(Behaviour b)
        {
            if (b.m_Destroyed) return;
            if (b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Call(b, "OnDisable");
            }
            if (b is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
            }
            if (b.m_Awoken) Call(b, "OnDestroy");
            b.m_Destroyed = true;
            s_Behaviours.Remove(b);
        }

        // ---------------------------------------------------------------- coroutines

        internal enum Wait { None, Frame, Seconds, EndOfFrame, Fixed, Routine, Async, Custom }

        internal sealed class CoroutineState
        {
            public MonoBehaviour Owner;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public IEnumerator Root;
            public Wait Wait;
            public float Until;
            public object WaitOn;
            public bool Done;
            public Coroutine Handle;
            public string MethodName;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var state = new CoroutineState { Owner = owner, Root = routine };
            state.Handle = new Coroutine(state);
            state.Stack.Push(routine);
            s_Coroutines.Add(state);
            Step(state);
            return state.Handle;
        }

        internal static bool IsDone(Coroutine c) => c.m_State == null || c.m_State.Done;

        private static void Step(CoroutineState s)
        {
            while (!s.Done)
            {
                var top = s.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(s);
                    return;
                }
                if (s.Done) return;
                if (!moved)
                {
                    s.Stack.Pop();
                    if (s.Stack.Count == 0) { Finish(s); return; }
                    continue;
                }
                var current = top.Current;
                switch (current)
                {
                    case null:
                        s.Wait = Wait.Frame; return;
                    case WaitForSeconds w:
                        s.Wait = Wait.Seconds; s.Until = Time.time + w.m_Seconds; return;
                    case WaitForSecondsRealtime wr:
                        // WaitForSecondsRealtime is timed here on Time.time plus waitTime, the
                        // same clock as WaitForSeconds, so its keepWaiting and m_Until are never
                        // read on this path; Unity waits it out on unscaled real time.
                        s.Wait = Wait.Seconds; s.Until = Time.time + wr.waitTime; return;
                    case WaitForEndOfFrame _:
                        s.Wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _:
                        s.Wait = Wait.Fixed; return;
                    case Coroutine c:
                        s.Wait = Wait.Routine; s.WaitOn = c; return;
                    case AsyncOperation op:
                        s.Wait = Wait.Async; s.WaitOn = op; return;
                    case CustomYieldInstruction custom:
                        s.Wait = Wait.Custom; s.WaitOn = custom; return;
                    case IEnumerator nested:
                        s.Stack.Push(nested); continue;
                    default:
                        s.Wait = Wait.Frame; return;
                }
            }
        }

        private static void Finish(CoroutineState s)
        {
            s.Done = true;
            s_Coroutines.Remove(s);
        }

        private static bool Ready(CoroutineState s, Wait phase)
        {
            switch (s.Wait)
            {
                case Wait.Frame: return phase == Wait.Frame;
                case Wait.Seconds: return phase == Wait.Frame && Time.time >= s.Until - 1e-5f;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.Fixed: return phase == Wait.Fixed;
                case Wait.Routine: return phase == Wait.Frame && IsDone((Coroutine)s.WaitOn);
                case Wait.Async: return phase == Wait.Frame && ((AsyncOperation)s.WaitOn).isDone;
                case Wait.Custom: return phase == Wait.Frame && !((CustomYieldInstruction)s.WaitOn).keepWaiting;
            }
            return false;
        }

        private static void RunCoroutines(Wait phase, List<CoroutineState> started)
        {
            foreach (var s in s_Coroutines.ToList())
            {
                if (s.Done || started.Contains(s) || !Ready(s, phase)) continue;
                s.Wait = Wait.None;
                Step(s);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine c)
        {
            if (c?.m_State != null && c.m_State.Owner == owner) Finish(c.m_State);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var s in s_Coroutines.ToList())
            {
                if (s.Owner == owner && s.Root == routine) Finish(s);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (var s in s_Coroutines.ToList())
            {
                if (s.Owner == owner && s.MethodName == methodName) Finish(s);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var s in s_Coroutines.ToList())
            {
                if (s.Owner == owner) Finish(s);
            }
        }

        // ---------------------------------------------------------------- invoke

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + delay, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method) => s_Invokes.Any(e => e.Owner == (object)owner && (method == null || e.Method == method));

        private static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToList())
            {
                if (Time.time < e.Time - 1e-5f || !s_Invokes.Contains(e)) continue;
                if (e.Owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (e.Repeat > 0f) e.Time += e.Repeat; else s_Invokes.Remove(e);
                if (e.Owner.m_GameObject.activeInHierarchy || e.Repeat <= 0f) Call(e.Owner, e.Method);
            }
        }

        // ---------------------------------------------------------------- frame

        /// <summary>One frame of the player loop.</summary>
        internal static void Frame()
        {
            Input.BeginFrame();
            var started = new List<CoroutineState>();
            // Coroutines waiting on WaitForFixedUpdate resume here once per frame, before Start
            // and FixedUpdate; Unity resumes them after each fixed step, that is after
            // FixedUpdate.
            RunCoroutines(Wait.Fixed, started);
            foreach (var b in s_Behaviours.ToList())
            {
                if (!b.m_Started && b.m_Awoken && b.isActiveAndEnabled)
                {
                    b.m_Started = true;
                    if (Call(b, "Start") is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }
            // FixedUpdate runs exactly once per frame, right before Update, however much time has
            // passed; Unity runs it zero or more times a frame to keep a fixed timestep.
            ForEachRunning("FixedUpdate");
            ForEachRunning("Update");
            RunInvokes();
            RunCoroutines(Wait.Frame, started);
            UnitySynchronizationContext.Pump();
            ForEachRunning("LateUpdate");
            RunDestroys();
            EndOfFrame?.Invoke();
            RunCoroutines(Wait.EndOfFrame, started);
            Input.EndFrame();
            Time.Advance();
        }

        private static void ForEachRunning(string method)
        {
            foreach (var b in s_Behaviours.ToList())
            {
                if (b.m_Started && b.isActiveAndEnabled && FindMethod(b.GetType(), method) != null) Call(b, method);
            }
        }

        private static void RunDestroys()
        {
            foreach (var d in s_Destroys.ToList())
            {
                if (Time.time + 1e-5f < d.time) continue;
                s_Destroys.Remove(d);
                if (d.obj) d.obj.DestroyNow();
            }
        }

        internal static void BroadcastToAll(string method, params object[] args)
        {
            foreach (var b in s_Behaviours.ToList())
            {
                if (b.isActiveAndEnabled && b.m_Awoken) Call(b, method, args);
            }
        }

        /// <summary>Destroys every object of the scene being left, keeping DontDestroyOnLoad ones.</summary>
        internal static void UnloadScene()
        {
            foreach (var go in s_Objects.ToList())
            {
                if (go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad && !go.m_Destroyed) DestroyGameObject(go);
            }
        }
    }
}
