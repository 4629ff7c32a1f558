namespace UnityEngine
{
    /// <summary>
    /// The project's logger over Debug.Log; the coloured forms mark their message with Unity's
    /// rich-text colour tags.
    /// </summary>
    public static class Debugger
    {
        public static void Log(object message) => Debug.Log(message);

        public static void LogGreen(object message) => Debug.Log("<color=green>" + message + "</color>");

        public static void LogRed(object message) => Debug.Log("<color=red>" + message + "</color>");

        public static void LogWarning(object message) => Debug.LogWarning(message);

        public static void LogError(object message) => Debug.LogError(message);

        public static void LogException(System.Exception exception) => Debug.LogException(exception);
    }
}
