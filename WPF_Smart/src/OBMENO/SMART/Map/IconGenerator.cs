/*
 * Builds recolored vector icons from drawing resources and caches them by name and colors. GetIcon
 * layers a recolored "_plain" icon over a background drawing whose first shape is repainted,
 * falling back to the default icon; GetMenuIcon only recolors an icon. Both clone the looked-up
 * resources before changing them and share one static cache, so repeated requests with the same
 * names and colors return the same DrawingImage instance.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using WWS.Common;

namespace OBMENO.SMART.Map
{
    public static class IconGenerator
    {
        #region BackgroundNames
        public const string DefaultBackground = "backgrounds_rot";
        public const string MapBackground = "backgrounds_rot_mit_pfeil";

        /// <summary>
        /// Lists both background resource keys, the map variant first.
        /// </summary>
        public static readonly string[] BackgroundNames = new string[] { MapBackground, DefaultBackground };
        #endregion
        #region Colors
        public static readonly Color MapRedColor = Color.FromArgb(0xFF, 0xD1, 0x03, 0x18);
        public static readonly Color MapGrayColor = Color.FromArgb(0xFF, 0x67, 0x67, 0x67);
        public static readonly Color DefaultGrayColor = Color.FromArgb(0xFF, 0x3C, 0x44, 0x49);
        #endregion
        #region ImageCache
        /// <summary>
        /// Shared by GetIcon and GetMenuIcon. Entries are never removed, and only successful builds
        /// are stored, so a missing resource is looked up again on each call.
        /// </summary>
        private static Dictionary<string, DrawingImage> imageCache = new Dictionary<string, DrawingImage>();
        #endregion
        #region GetIcon
        public static DrawingImage GetIcon(string backgroundName, string iconName, Color background, Color foreground)
        {
            // The suffix is added before the key is built, so cached entries are keyed by the
            // suffixed name.
            iconName += "_plain";
            string key = generateIconKey(backgroundName, iconName, background, foreground);
            if (imageCache.ContainsKey(key))
                return imageCache[key];
            // Lookups go through Application.Current, so they need a running WPF application with
            // these resources reachable.
            DrawingGroup bg = Application.Current.TryFindResource(backgroundName) as DrawingGroup;
            if (bg != null)
            {
                DrawingGroup icon = Application.Current.TryFindResource(iconName) as DrawingGroup;
                if (icon != null)
                {
                    // Cloning leaves the shared resources unchanged while the copies are
                    // recolored.
                    DrawingGroup drawingIcon = icon.Clone();
                    changeColor(drawingIcon, foreground);
                    DrawingGroup result = bg.Clone();
                    // Only the background's first child is repainted, and only if it is a
                    // GeometryDrawing; other children keep their resource colors.
                    GeometryDrawing resultBg = result.Children[0] as GeometryDrawing;
                    if (resultBg != null)
                        resultBg.Brush = new SolidColorBrush(background);
                    // Added last so the icon is drawn on top of the background.
                    result.Children.Add(drawingIcon);
                    DrawingImage image = new DrawingImage(result);
                    imageCache[key] = image;
                    return image;
                }
            }
            // A missing icon falls back to "default", and that becomes "default_plain". If the
            // background or that fallback resource is missing too, null is returned.
            if (bg == null || iconName == "default_plain")
                return null;
            return GetIcon(backgroundName, "default", background, foreground);
        }
        #endregion
        #region GetMenusIcon
        public static DrawingImage GetMenuIcon(string iconName, Color foreground)
        {
            // No "_plain" suffix and no background here; the key joins the name and the foreground
            // color, written as eight hex digits, with a double underscore.
            string key = iconName + "__" + WWS.Common.Helper.ColorToUInt32(foreground).ToString("X8");
            if (imageCache.ContainsKey(key))
                return imageCache[key];
            DrawingGroup icon = Application.Current.TryFindResource(iconName) as DrawingGroup;
            if (icon != null)
            {
                DrawingGroup drawingIcon = icon.Clone();
                changeColor(drawingIcon, foreground);
                DrawingImage image = new DrawingImage(drawingIcon);
                imageCache[key] = image;
                return image;
            }
            return null;
        }
        #endregion

        #region Helper
        private static string generateIconKey(string bg, string icon, Color bgColor, Color fgColor)
        {
            return bg + "_" + icon + "_" + WWS.Common.Helper.ColorToUInt32(bgColor).ToString("X8") + "_" + WWS.Common.Helper.ColorToUInt32(fgColor).ToString("X8");
        }

        private static void changeColor(DrawingGroup dg, Color col)
        {
            // Walks nested groups recursively. Shapes without a fill stay unfilled, and shapes
            // without an outline stay without one.
            foreach (Drawing d in dg.Children)
            {
                GeometryDrawing gd = d as GeometryDrawing;
                if (gd != null)
                {
                    if (gd.Brush != null)
                        gd.Brush = new SolidColorBrush(col);
                    if (gd.Pen != null)
                    {
                        Pen p = gd.Pen;
                        // The cloned drawing's pen gets the new brush and is assigned back to the
                        // drawing.
                        p.Brush = new SolidColorBrush(col);
                        gd.Pen = p;
                    }
                }
                else
                {
                    DrawingGroup g = d as DrawingGroup;
                    if (g != null)
                        changeColor(g, col);
                }
            }
        }
        #endregion
    }
}
