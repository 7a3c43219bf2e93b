using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Infragistics.Controls.Schedules;
using Infragistics.Controls.Schedules.Primitives;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace WPF_Smart.Service
{
    /// <summary>
    ///     Service class for fetching a list of the activity categories
    /// </summary>
    public class CategoryService
    {
        /// <summary>
        /// The same collection instance is returned on every call, so changes made by any caller
        /// are seen by all callers. The three names are unique and fixed here.
        /// </summary>
        private ObservableCollection<ActivityCategory> Categories = new ObservableCollection<ActivityCategory>()
        {
            new ActivityCategory {Color = Colors.Red, Description = "Red", CategoryName = "Red"},
            new ActivityCategory {Color = Colors.Blue, Description = "Blue", CategoryName = "Blue"},
            new ActivityCategory {Color = Colors.Green, Description = "Green", CategoryName = "Green"}
        };

        public ObservableCollection<ActivityCategory> GetCategories()
        {
            // Hands out the shared field rather than a copy; callers adding or removing items
            // alter the list for everyone.
            return Categories;
        }
    }

    /// <summary>
    ///     Dialog factory for appointments that supplies no dialog of its own
    /// </summary>
    public class CustomAppointmentDialogFactory : ScheduleDialogFactoryBase
    {
        /// <summary>
        /// Only appointments are claimed by this factory; other activity types fall back to the
        /// schedule's own dialog handling.
        /// </summary>
        public override ActivityTypes SupportedActivityDialogTypes => ActivityTypes.Appointment;

        /// <summary>
        ///     Create activity dialog
        /// </summary>
        /// <param name="container">Container for loading content</param>
        /// <param name="dataManager">The dataManager for the activity</param>
        /// <param name="activity">The activity</param>
        /// <param name="allowModifications">Whether dialog has write permission</param>
        /// <param name="allowRemove">Whether dialog allows removing activity</param>
        /// <returns>Always null</returns>
        public override FrameworkElement CreateActivityDialog(FrameworkElement container, XamScheduleDataManager dataManager, ActivityBase activity, bool allowModifications, bool allowRemove)
        {
            ActivityTypes activityType = activity.ActivityType;
            // Returning null means no dialog is shown for an appointment. The activity type read
            // above goes unused.
            return null;
        }
    }
}
