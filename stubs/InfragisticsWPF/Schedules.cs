// Stand-in for Infragistics.Controls.Schedules, written from the SmartDispo client's calls: the base
// classes of its activity dialog factory and colour scheme, and the activity categories.
// The data manager shows an activity's dialog from its dialog factory in a plain Window.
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

    /// <summary>
    /// Holds what the schedule's views share: the colour scheme that paints them and the factory of
    /// the dialogs for their activities.
    /// </summary>
    public class XamScheduleDataManager
    {
        public Office2010ColorScheme ColorScheme { get; set; } = new Office2010ColorScheme();

        public ScheduleDialogFactoryBase DialogFactory { get; set; }

        /// <summary>
        /// Shows the dialog the dialog factory makes for the activity in a modal window over owner.
        /// False when the factory does not take the activity's type or makes no dialog for it.
        /// </summary>
        public bool DisplayActivityDialog(ActivityBase activity, FrameworkElement owner, bool allowModifications, bool allowRemove)
        {
            if (DialogFactory == null || (DialogFactory.SupportedActivityDialogTypes & activity.ActivityType) == 0)
                return false;
            var window = new Window { Owner = Window.GetWindow(owner), SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            FrameworkElement dialog = DialogFactory.CreateActivityDialog(window, this, activity, allowModifications, allowRemove);
            if (dialog == null)
                return false;
            window.Content = dialog;
            window.ShowDialog();
            return true;
        }
    }

    public abstract class ActivityBase
    {
        public abstract ActivityTypes ActivityType { get; }

        /// <summary>
        /// The object of the host's data the activity shows.
        /// </summary>
        public object DataItem { get; set; }

        /// <summary>
        /// True when the activity lies outside office hours; its view paints it with the colour
        /// scheme's OutOfOfficeHoursBackground.
        /// </summary>
        public bool IsOutOfOfficeHours { get; set; }
    }

    public class Appointment : ActivityBase
    {
        public override ActivityTypes ActivityType => ActivityTypes.Appointment;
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
        /// The colour the brushes are made from.
        /// </summary>
        public Color BaseColor { get; } = Color.FromRgb(0xC5, 0xD7, 0xEE);

        /// <summary>
        /// The brush for the part of the schedule.
        /// </summary>
        public Brush GetBrush(CalendarBrushId id)
        {
            return CreateBrush(id, BaseColor);
        }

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
