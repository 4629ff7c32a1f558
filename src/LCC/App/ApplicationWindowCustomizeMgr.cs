using UnityEngine;

namespace DordaTra.LCC.App
{
    /// <summary>
    /// The borderless window's own title bar: minimize, maximize, restore to the default size
    /// centred on the desktop, and moving the window by dragging.
    /// </summary>
    public static class ApplicationWindowCustomizeMgr
    {
        /// <summary>
        /// Pixels per unit of the "Mouse X"/"Mouse Y" axes (their default sensitivity is 0.1).
        /// </summary>
        private const float MOUSE_AXIS_PIXELS = 10f;

        public static void SetWindowMinimized()
        {
            HostWindow.Minimize();
        }

        public static void SetWindowMaximized()
        {
            HostWindow.Maximize();
        }

        /// <summary>
        /// The default size, centred on the desktop.
        /// </summary>
        public static void SetDefaultWindow()
        {
            HostWindow.Restore((HostWindow.DesktopWidth - HostWindow.DefaultWidth) / 2, (HostWindow.DesktopHeight - HostWindow.DefaultHeight) / 2);
        }

        /// <summary>
        /// One step of a drag on the title bar: the window moves by the mouse's movement in this
        /// frame (the screen's y grows upwards, the desktop's downwards).
        /// </summary>
        public static void DragWindow()
        {
            if (HostWindow.Maximized)
            {
                return;
            }
            int dx = Mathf.RoundToInt(Input.GetAxis("Mouse X") * MOUSE_AXIS_PIXELS);
            int dy = Mathf.RoundToInt(Input.GetAxis("Mouse Y") * MOUSE_AXIS_PIXELS);
            if (dx != 0 || dy != 0)
            {
                HostWindow.MoveTo(HostWindow.X + dx, HostWindow.Y - dy);
            }
        }

        /// <summary>
        /// Restores a maximized window to the default size when a drag starts on its title bar:
        /// the cursor, x pixels from the window's left edge, keeps its share of the width, so it
        /// stays over the restored title bar; the top edge stays where it is.
        /// </summary>
        public static void SetDragDefaultWindow(int x)
        {
            int width = Mathf.Max(1, HostWindow.Width);
            int cursorX = HostWindow.X + x;
            int left = cursorX - Mathf.RoundToInt((float)x * HostWindow.DefaultWidth / width);
            HostWindow.Restore(left, HostWindow.Y);
        }
    }
}
