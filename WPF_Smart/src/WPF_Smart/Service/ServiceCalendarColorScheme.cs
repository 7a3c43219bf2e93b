using System.Windows;
using System.Windows.Media;
using Infragistics.Controls.Menus;
using Infragistics.Controls.Menus.Primitives;
using Infragistics.Controls.Schedules;
using Infragistics.Controls.Schedules.Primitives;
using Infragistics.Windows.Controls.Primitives;

namespace WPF_Smart.Service
{
    /// <summary>
    ///     Custom color scheme
    /// </summary>
    public class ServiceCalendarColorScheme : Office2010ColorScheme
    {
        /// <summary>
        ///     Create the brush for a component part
        /// </summary>
        /// <param name="id">Portion of UI that will be using the brush</param>
        /// <param name="baseColor">The selected base color</param>
        /// <returns></returns>
        protected override Brush CreateBrush(CalendarBrushId id, Color baseColor)
        {
            // Only the out-of-office background is overridden; every other brush id returns the
            // base scheme's brush directly.
            Color color;
            // brush for OutOfOfficeHoursBackground
            if (id == CalendarBrushId.OutOfOfficeHoursBackground)
            {
                // High contrast takes precedence so the shading follows the user's system window
                // colour instead of the fixed olive.
                if (IsHighContrast)
                    color = SystemColors.WindowColor;
                else
                    color = Color.FromArgb(255, 123, 122, 57);
            }
            else
                return base.CreateBrush(id, baseColor);
            SolidColorBrush solidColorBrush = new SolidColorBrush(color);
            // Freezing makes the brush read-only and usable across threads, and lets WPF skip
            // change tracking.
            solidColorBrush.Freeze();
            return solidColorBrush;
        }
    }
}
