// Stand-in for the WWS.Common library (Helper), written from the client's calls.
using System;
using System.Windows;
using System.Windows.Media;

namespace WWS.Common
{
    public static class Helper
    {
        /// <summary>
        /// Colour from a 0xAARRGGBB value.
        /// </summary>
        public static Color UInt32ToColor(uint color)
        {
            return Color.FromArgb((byte)(color >> 24), (byte)(color >> 16), (byte)(color >> 8), (byte)color);
        }

        /// <summary>
        /// 0xAARRGGBB value of a colour.
        /// </summary>
        public static uint ColorToUInt32(Color color)
        {
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }

        /// <summary>
        /// Queues the delegate on the application's dispatcher, so it runs on the UI thread after
        /// the current work, whichever thread calls. Without an application it runs at once.
        /// </summary>
        public static void callDispatcherDelegate(Delegate method, params object[] args)
        {
            Application app = Application.Current;
            if (app != null)
                app.Dispatcher.BeginInvoke(method, args ?? new object[0]);
            else
                method.DynamicInvoke(args);
        }
    }
}
