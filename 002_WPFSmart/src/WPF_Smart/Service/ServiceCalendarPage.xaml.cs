using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Service
{
    /// <summary>
    /// The service appointments of the days chosen in the calendar; a double click shows the
    /// task in the service overview.
    /// </summary>
    public partial class ServiceCalendarPage : UserControl
    {
        public static readonly DependencyProperty TasksProperty = DependencyProperty.Register("Tasks", typeof(List<ServiceTask>), typeof(ServiceCalendarPage));

        public ServiceCalendarPage()
        {
            InitializeComponent();
            Model.Instance.PropertyChanged += Instance_PropertyChanged;
            DayCalendar.SelectedDate = DateTime.Today;
        }

        public List<ServiceTask> Tasks
        {
            get { return (List<ServiceTask>)GetValue(TasksProperty); }
            set { SetValue(TasksProperty, value); }
        }

        /// <summary>
        /// The open tasks whose appointment lies on one of the chosen days, by time.
        /// </summary>
        private void DayCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            List<DateTime> days = DayCalendar.SelectedDates.Select(d => d.Date).ToList();
            Tasks = Model.Instance.AllServiceTasks
                .Where(t => t.IsActive && t.ServiceDateLocal.HasValue && days.Contains(t.ServiceDateLocal.Value.Date))
                .OrderBy(t => t.ServiceDate).ToList();
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Model.AllServiceTasks))
                DayCalendar_SelectedDatesChanged(null, null);
        }

        private void DayTasks_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Model.Instance.GoToService(DayTasks.SelectedItem as ServiceTask);
        }
    }
}
