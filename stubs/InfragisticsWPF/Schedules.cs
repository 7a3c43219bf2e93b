// Stand-in for Infragistics.Controls.Schedules, written from the SmartDispo client's calls: the base
// classes of its activity dialog factory and colour scheme, and the activity categories.
using System;
using System.Windows;
using System.Windows.Media;

namespace Infragistics.Controls.Schedules
{
    [Flags]
    public enum ActivityTypes
    {
        None = 0,
        Appointment = 1
    }

    public enum CalendarBrushId
    {
        OutOfOfficeHoursBackground
    }

    public class XamScheduleDataManager
    {
    }

    public abstract class ActivityBase
    {
        public abstract ActivityTypes ActivityType { get; }
    }

    public class ActivityCategory
    {
        public string CategoryName { get; set; }
        public string Description { get; set; }
        public Color? Color { get; set; }
    }

    /// <summary>
    /// Creates the dialogs a schedule shows for its activities; this base creates none.
    /// </summary>
    public abstract class ScheduleDialogFactoryBase
    {
        /// <summary>
        /// The activity types this factory makes dialogs for.
        /// </summary>
        public virtual ActivityTypes SupportedActivityDialogTypes => ActivityTypes.None;

        public virtual FrameworkElement CreateActivityDialog(FrameworkElement container, XamScheduleDataManager dataManager, ActivityBase activity, bool allowModifications, bool allowRemove)
        {
            return null;
        }
    }

    /// <summary>
    /// Makes the brushes of the schedule's parts from a base colour.
    /// </summary>
    public class Office2010ColorScheme
    {
        /// <summary>
        /// True while Windows runs in high contrast.
        /// </summary>
        protected bool IsHighContrast => SystemParameters.HighContrast;

        /// <summary>
        /// A frozen brush of the base colour.
        /// </summary>
        protected virtual Brush CreateBrush(CalendarBrushId id, Color baseColor)
        {
            var brush = new SolidColorBrush(baseColor);
            brush.Freeze();
            return brush;
        }
    }
}
