/*
 * Lists the service tasks through a filtered collection that is rebuilt over the model's tasks
 * each time the data loads and refreshed when the search text changes. The selected task lives in
 * Model.Instance.SelectedServiceTask, which the double click and context menu handlers read. The
 * menu items are enabled from that task and the user's rights when the menu opens. Each action
 * that changes a task hands its result to Model.Instance.UpdateAssetOfTask.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// The open service tasks of all assets, the closed ones on a second tab; the selected task
    /// shows in the service panel below the list.
    /// </summary>
    public partial class ServiceOverviewPage : UserControl
    {
        /// <summary>
        /// Null until the first data load event; SearchTextChanged checks for that.
        /// </summary>
        public static readonly DependencyProperty ServiceTaskListProperty = DependencyProperty.Register("ServiceTaskList", typeof(AsyncFilterCollection<ServiceTask>), typeof(ServiceOverviewPage));

        /// <summary>
        /// The callback runs on every change of SearchText, copying it to _searchText and
        /// re-filtering.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(ServiceOverviewPage),
            new PropertyMetadata(null, (d, e) => ((ServiceOverviewPage)d).SearchTextChanged()));

        /// <summary>
        /// Plain copy of SearchText that ServiceFilter reads; it is set only in SearchTextChanged.
        /// </summary>
        private string _searchText;

        public ServiceOverviewPage()
        {
            InitializeComponent();
            // Every later data load replaces the list as well.
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
        }

        public AsyncFilterCollection<ServiceTask> ServiceTaskList
        {
            get { return (AsyncFilterCollection<ServiceTask>)GetValue(ServiceTaskListProperty); }
            set { SetValue(ServiceTaskListProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        private void Instance_OnDataLoaded()
        {
            // A new collection replaces the old one, so the bound list follows the reloaded
            // AllServiceTasks.
            ServiceTaskList = new AsyncFilterCollection<ServiceTask>(Model.Instance.AllServiceTasks, ServiceFilter);
        }

        private void SearchTextChanged()
        {
            _searchText = SearchText;
            // Before the first load the text is only stored, and the filter uses it once the list
            // exists.
            if (ServiceTaskList != null)
                ServiceTaskList.Refresh();
        }

        /// <summary>
        /// Open tasks whose name, ticket, asset or description match the search.
        /// </summary>
        private bool ServiceFilter(ServiceTask task)
        {
            // Closed tasks never pass, whatever the search.
            if (!task.IsActive)
                return false;
            // An empty or whitespace search shows every open task.
            if (string.IsNullOrWhiteSpace(_searchText))
                return true;
            // Null parts join as empty strings: name "Check", ticket "17", asset "Crane" and no
            // description give "Check 17 Crane ".
            string text = string.Join(" ", task.Name, task.Ticketnumber, task.Asset != null ? task.Asset.Name : null, task.Description);
            return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_searchText, text);
        }

        /// <summary>
        /// Shows the task on the tab of its list.
        /// </summary>
        public void ShowTask(ServiceTask task)
        {
            // Tab 0 holds the open tasks and tab 1 the closed ones, matching task.IsActive.
            tcOverview.SelectedIndex = task.IsActive ? 0 : 1;
            Model.Instance.SelectedServiceTask = task;
        }

        private void OpenPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the shared service control into this page's dock and sets the dock model to
            // the all-assets view of open tasks.
            serviceContent.MakeCurrent();
            Service.ServiceDockModel.GlobalServiceDockModel.IsServicePerAsset = false;
            Service.ServiceDockModel.GlobalServiceDockModel.IsServiceClosed = false;
        }

        private void ServiceListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click turns on edit mode only while a task is selected.
            if (Model.Instance.SelectedServiceTask != null)
                Service.ServiceDockModel.GlobalServiceDockModel.EditMode = true;
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ServiceTask task = Model.Instance.SelectedServiceTask;
            UserRights rights = DataModel.Instance.CurrentUserRights;
            // Every item needs a task that has an asset.
            bool available = task != null && task.Asset != null;
            bool started = task != null && task.ServiceStarted != null;
            MI_ShowAsset.IsEnabled = available;
            // Start and cancel exclude each other: start only while ServiceStarted is null, cancel
            // only once it is set.
            MI_StartService.IsEnabled = available && rights.CanWriteServiceTask && !started;
            MI_CancelService.IsEnabled = available && rights.CanWriteServiceTask && started;
            // Closing needs both the write and the close right.
            MI_CloseTask.IsEnabled = available && rights.CanWriteServiceTask && rights.CanCloseServiceTask;
            MI_DeleteTask.IsEnabled = available && rights.CanDeleteServiceTask;
        }

        private void MI_ShowAsset_Click(object sender, RoutedEventArgs e)
        {
            // The menu handlers rely on the enabled states set when the menu opened and read the
            // selected task without a null check.
            Model.Instance.GoToAsset(Model.Instance.SelectedServiceTask.Asset, false);
        }

        private void MI_StartService_Click(object sender, RoutedEventArgs e)
        {
            // The controller's returned task, not the selected one, goes to UpdateAssetOfTask.
            Model.Instance.UpdateAssetOfTask(Model.Instance.Controller.StartServiceTask(Model.Instance.SelectedServiceTask));
        }

        private void MI_CancelService_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UpdateAssetOfTask(Model.Instance.Controller.StopServiceTask(Model.Instance.SelectedServiceTask));
        }

        private void MI_CloseTask_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UpdateAssetOfTask(Model.Instance.Controller.CloseServiceTask(Model.Instance.SelectedServiceTask));
        }

        private void MI_DeleteTask_Click(object sender, RoutedEventArgs e)
        {
            ServiceTask task = Model.Instance.SelectedServiceTask;
            // The server delete runs only after a Yes, and the asset is updated only when the
            // delete succeeded.
            if (MessageBox.Show(Model.GetSR("WirklichLoeschen"), Model.GetSR("Rueckfrage"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes
                && Model.Instance.Client.DeleteServiceTask(task))
            {
                Model.Instance.UpdateAssetOfTask(task);
            }
        }
    }
}
