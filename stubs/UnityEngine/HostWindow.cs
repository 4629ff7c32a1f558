// Stand-in for the operating system's window of the program (the Unity player's OS window is
// not available here): the host keeps its state and raises the files dropped on it.
using System;

namespace UnityEngine
{
    public static class HostWindow
    {
        public const int DefaultWidth = 1920;
        public const int DefaultHeight = 1080;

        public static int X { get; private set; }
        public static int Y { get; private set; }
        public static int Width { get; private set; } = DefaultWidth;
        public static int Height { get; private set; } = DefaultHeight;
        public static bool Minimized { get; private set; }
        public static bool Maximized { get; private set; }

        /// <summary>Size of the desktop the window lives on.</summary>
        public static int DesktopWidth => 2560;
        public static int DesktopHeight => 1440;

        public static event Action<string[]> FilesDropped;

        public static void Minimize() { Minimized = true; }

        public static void Maximize()
        {
            Minimized = false;
            Maximized = true;
            X = 0; Y = 0; Width = DesktopWidth; Height = DesktopHeight;
        }

        /// <summary>Back to the default size, at the given top-left corner.</summary>
        public static void Restore(int x, int y)
        {
            Minimized = false;
            Maximized = false;
            X = x; Y = y; Width = DefaultWidth; Height = DefaultHeight;
        }

        public static void MoveTo(int x, int y) { X = x; Y = y; }

        /// <summary>Host side: files dropped on the window.</summary>
        public static void DropFiles(params string[] paths) => FilesDropped?.Invoke(paths);

        public static string Describe() => $"window x={X} y={Y} {Width}x{Height}" + (Minimized ? " minimized" : string.Empty) + (Maximized ? " maximized" : string.Empty);

        internal static void Reset()
        {
            Restore(0, 0);
            FilesDropped = null;
        }
    }
}
