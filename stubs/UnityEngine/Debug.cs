// Stand-in for UnityEngine.Debug (the Unity engine is not available here): messages go to
// Application.logMessageReceived and, when the host asks for it, to standard error.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>Set by the host: echo every message to standard error.</summary>
        public static bool HostEcho { get; set; }

        public static void Log(object message) => Write(message, LogType.Log);
        public static void Log(object message, Object context) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);
        public static void LogException(Exception exception, Object context) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string stack = message is Exception ex ? ex.StackTrace ?? string.Empty : string.Empty;
            if (HostEcho) Console.Error.WriteLine("[" + type + "] " + text + (stack.Length > 0 ? "\n" + stack : string.Empty));
            Application.RaiseLog(text, stack, type);
        }
    }
}
