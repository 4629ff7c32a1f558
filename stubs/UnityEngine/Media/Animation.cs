// Stand-in for UnityEngine.Animator and Animation (the Unity engine is not available here).
// Nothing is sampled or skinned: the Animator keeps the parameters it is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();

        /// <summary>A stable id for a parameter or state name (FNV-1a of its UTF-16 units).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? string.Empty) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetBool(int id, bool value) => m_Parameters[id] = value;
    }

    /// <summary>The legacy animation component of a loaded model; only switched on and off here.</summary>
    public sealed class Animation : Behaviour
    {
    }
}
