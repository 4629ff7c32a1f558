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
        /// The registered instance (still the same object after it was destroyed, as a static
        /// reference stays); read before any Awake registered one, the live one in the scene.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (ReferenceEquals(_instance, null))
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
