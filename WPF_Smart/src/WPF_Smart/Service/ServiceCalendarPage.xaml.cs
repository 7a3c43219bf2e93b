using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using Infragistics.Controls.Schedules;

namespace WPF_Smart.Service
{
    /// <summary>
    /// The service appointments of the days chosen in the calendar, painted by the data manager's
    /// colour scheme; a double click opens the appointment's dialog from the data manager's dialog
    /// factory or, where that shows none, the task in the service overview.
    /// </summary>
    public partial class ServiceCalendarPage : UserControl
    {
        public static readonly DependencyProperty TasksProperty = DependencyProperty.Register("Tasks", typeof(List<Appointment>), typeof(ServiceCalendarPage));

        private readonly XamScheduleDataManager DataManager = new XamScheduleDataManager { ColorScheme = new ServiceCalendarColorScheme(), DialogFactory = new CustomAppointmentDialogFactory() };

        public ServiceCalendarPage()
        {
            InitializeComponent();
            Resources[nameof(CalendarBrushId.OutOfOfficeHoursBackground)] = DataManager.ColorScheme.GetBrush(CalendarBrushId.OutOfOfficeHoursBackground);
            Model.Instance.PropertyChanged += Instance_PropertyChanged;
            DayCalendar.SelectedDate = DateTime.Today;
        }

        public List<Appointment> Tasks
        {
            get { return (List<Appointment>)GetValue(TasksProperty); }
            set { SetValue(TasksProperty, value); }
        }

        /// <summary>
        /// The open tasks whose appointment lies on one of the chosen days, by time; those that begin
        /// outside the working time are out of office hours.
        /// </summary>
        private void DayCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            List<DateTime> days = DayCalendar.SelectedDates.Select(d => d.Date).ToList();
            Tasks = Model.Instance.AllServiceTasks
                .Where(t => t.IsActive && t.ServiceDateLocal.HasValue && days.Contains(t.ServiceDateLocal.Value.Date))
                .OrderBy(t => t.ServiceDate)
                .Select(t => new Appointment { DataItem = t, IsOutOfOfficeHours = Workdays.global.ClipDay(t.ServiceDateLocal.Value, 0) != t.ServiceDateLocal.Value })
                .ToList();
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.AllServiceTasks))
                DayCalendar_SelectedDatesChanged(null, null);
        }

        private void DayTasks_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var appointment = DayTasks.SelectedItem as Appointment;
            if (appointment == null || !DataManager.DisplayActivityDialog(appointment, this, false, false))
                Model.Instance.GoToService(appointment?.DataItem as ServiceTask);
        }
    }
}
