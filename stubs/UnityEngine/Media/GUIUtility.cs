// Stand-in for UnityEngine.GUIUtility (the Unity engine is not available here): the system
// clipboard, kept as a string (cleared when the host resets the engine).
namespace UnityEngine
{
    public static class GUIUtility
    {
        private static string s_CopyBuffer = string.Empty;

        static GUIUtility()
        {
            Host.HostReset += () => s_CopyBuffer = string.Empty;
        }

        public static string systemCopyBuffer { get => s_CopyBuffer; set => s_CopyBuffer = value ?? string.Empty; }
    }
}
