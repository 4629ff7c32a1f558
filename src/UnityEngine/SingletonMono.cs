namespace UnityEngine
{
    /// <summary>
    /// Base of the scene's managers and controllers: one live instance of T, which the subclass
    /// registers in its Awake (Instance = this).
    /// </summary>
    public class SingletonMono<T> : MonoBehaviour where T : SingletonMono<T>
    {
        private static T _instance;

        /// <summary>
        /// The registered instance; read before its Awake ran (or after it was destroyed), the live
        /// one in the scene, else null.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
    }
}
