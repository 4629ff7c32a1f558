using UnityEngine;

namespace Com.Unity.Common.Utils
{
    /// <summary>
    /// The main-thread dispatcher object, which Initialize makes once on the main thread (kept
    /// across scenes).
    /// </summary>
    public class Loom : MonoBehaviour
    {
        private static Loom _current;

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
    }
}
