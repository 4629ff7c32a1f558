// Stand-in for UnityEngine.Object (the Unity engine is not available here): identity, the
// "destroyed equals null" rule, Instantiate (deep copy of a hierarchy) and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only three of Unity's HideFlags exist in this stub, with the same values as in Unity.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }

    public class Object
    {
        private static int s_NextId = 1;
        private int m_InstanceId = s_NextId++;
        private string m_Name = string.Empty;
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Called when the object is destroyed; GameObject and Component override it.</summary>
        internal virtual void DestroyNow() { m_Destroyed = true; }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // Given a child object, this stub marks its root so the whole hierarchy is kept, while
            // Unity only accepts root objects (or their components) and logs a warning for any
            // other.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) return go;
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                list.AddRange(go.GetComponents<T>());
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Instantiate(original, null, false, null, null);

        private static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original is Component comp ? comp.gameObject : original as GameObject;
            if (sourceGo == null)
            {
                // Plain assets (materials, textures, meshes): a member-wise copy.
                var copy = (Object)original.MemberwiseCloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = Engine.CloneTree(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            Transform t = clone.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else
            {
                t.SetParent(parent, worldPositionStays);
            }
            Engine.ActivateClone(clone);
            return original is Component ? map[original] : clone;
        }

        internal object MemberwiseCloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceId = s_NextId++;
            return copy;
        }
    }
}
