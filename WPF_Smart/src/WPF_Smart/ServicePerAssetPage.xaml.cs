/*
 * Shows the service tasks of CurrentAsset and adds tasks to it, either one task of a type picked
 * in a dialog or the tasks of its service plan. The task list is refreshed after either. On load
 * the page takes over the shared service control in the per-asset mode.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// The service tasks of one asset: new tasks, the asset type's service plan, and the task
    /// selected in the service panel below the list.
    /// </summary>
    public partial class ServicePerAssetPage : UserControl
    {
        public static readonly DependencyProperty CurrentAssetProperty = DependencyProperty.Register("CurrentAsset", typeof(Asset), typeof(ServicePerAssetPage));

        public ServicePerAssetPage()
        {
            InitializeComponent();
        }

        public Asset CurrentAsset
        {
            get { return (Asset)GetValue(CurrentAssetProperty); }
            set { SetValue(CurrentAssetProperty, value); }
        }

        private void ServicePerAssetPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Moves the shared service control into this page's dock and switches the dock model
            // to the per-asset view of open tasks.
            serviceContent.MakeCurrent();
            Service.ServiceDockModel.GlobalServiceDockModel.IsServicePerAsset = true;
            Service.ServiceDockModel.GlobalServiceDockModel.IsServiceClosed = false;
        }

        private void ShowTasks_Click(object sender, RoutedEventArgs e)
        {
            TaskList.UpdateList();
        }

        private void ButtonNewTask_Click(object sender, RoutedEventArgs e)
        {
            // Without an asset no dialog opens and nothing is created.
            if (CurrentAsset == null)
                return;
            NewServiceTaskWindow window = new NewServiceTaskWindow() { Owner = Window.GetWindow(this) };
            // Only a confirmed dialog with a chosen service type creates a task; cancelling or
            // choosing no type leaves everything unchanged.
            if (window.ShowDialog() == true && window.SelectedServiceType != null)
            {
                ServiceTask task = Model.Instance.Controller.NewServiceTask(window.SelectedServiceType, CurrentAsset);
                // The asset is updated with the new task before the list refreshes.
                Model.Instance.UpdateAssetOfTask(task);
                TaskList.Update();
            }
        }

        private void ButtonFillPlan_Click(object sender, RoutedEventArgs e)
        {
            // Without an asset there is no plan to fill.
            if (CurrentAsset == null)
                return;
            Model.Instance.Controller.FillServicePlan(CurrentAsset, false);
            // The list is refreshed so the tasks added from the plan show.
            TaskList.Update();
        }
    }
}
