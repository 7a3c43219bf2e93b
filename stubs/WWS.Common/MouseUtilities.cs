// Stand-in for the WWS.Common library (MouseUtilities), written from the client's calls.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace WWS.Common
{
    public static class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        /// <summary>
        /// Mouse position relative to the visual, read from the system cursor, so it is right
        /// during a drag and drop too (where Mouse.GetPosition is not updated). A visual that is
        /// not shown gives (0,0).
        /// </summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            if (PresentationSource.FromVisual(relativeTo) == null)
                return new Point();
            Win32Point pt = new Win32Point();
            GetCursorPos(ref pt);
            return relativeTo.PointFromScreen(new Point(pt.X, pt.Y));
        }
    }
}
