/*
 * Shows the tasks in Model.Instance.ClosedServiceTasks through an AsyncFilterCollection whose
 * predicate is ServiceFilter, and lets the user narrow them by responsible user, state, with or
 * without a service date, time period, location and free text. Each filter control's handler
 * copies its value into a private field and then awaits Refresh, so ServiceCurrentlyShown reads
 * only those fields and never the controls themselves. The collection exists only after DataModel
 * raises OnDataLoaded, which is why every refresh path checks ServiceTaskList for null first.
 * Context-menu actions call Model.Instance.Controller or Client on the selected task and then
 * refresh the list.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für ServiceDoneOverviewPage.xaml
    /// </summary>
    public partial class ServiceDoneOverviewPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null until Instance_OnDataLoaded builds it; each data load replaces it with a new
        /// collection.
        /// </summary>
        public AsyncFilterCollection<ServiceTask> ServiceTaskList
        {
            get { return (AsyncFilterCollection<ServiceTask>)GetValue(ServiceTaskListProperty); }
            set { SetValue(ServiceTaskListProperty, value); }
        }
        public static readonly DependencyProperty ServiceTaskListProperty = DependencyProperty.Register("ServiceTaskList", typeof(AsyncFilterCollection<ServiceTask>), typeof(ServiceDoneOverviewPage));

        /// <summary>
        /// Holds the model's selected task only for the length of ViewCollection_AfterRefresh.
        /// </summary>
        private ServiceTask tmpTask;

        #region Service Filter

        public ServiceDoneOverviewPage()
        {
            InitializeComponent();

            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
            Model.Instance.PropertyChanged += Instance_PropertyChanged;

            Model.Instance.UserList.CollectionChanged += UserList_CollectionChanged;
        }

        private void ViewCollection_BeforeRefresh(AsyncFilterCollection<ServiceTask> sender)
        {
        }

        /// <summary>
        /// The model's selection is read before the grid selection is cleared and written back
        /// after, so the model keeps the task it had before the refresh while the grid shows no
        /// selection.
        /// </summary>
        private void ViewCollection_AfterRefresh(AsyncFilterCollection<ServiceTask> sender)
        {
            tmpTask = Model.Instance.SelectedServiceTask;
            ServiceListView.SelectedDataItem = null;
            Model.Instance.SelectedServiceTask = tmpTask;
        }

        private void Serviceoverviewpage_Loaded(object sender, RoutedEventArgs e)
        {
            // The string picked here is passed to ServiceStateToStringConverter.ConvertBack in
            // ServiceCurrentlyShown, so these texts are what the state filter compares through.
            ServiceStateList = new string[]
            {
                "Service überfällig!",
                "Service anstehend.",
                "Servicestatus OK.",
                "Eingaben erforderlich.",
                "Servicetermin geplant.",
                "Servicetermin überfällig.",
                "Service in Bearbeitung.",
                "Zeitüberschreitung.",
                "Service beendet."
            };
            ComboStatus.ItemsSource = ServiceStateList;
            // The dock is switched to read-only, closed-service mode only while serviceContent is
            // actually on screen inside ServOverview.
            if (IsUserVisible(serviceContent, ServOverview))
            {
                serviceContent.MakeCurrent();
                WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.EditMode = false;
                WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.IsServicePerAsset = false;
                WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.IsServiceClosed = true;
                ServiceListView.ActiveRecord = null;
            }
        }

        /// <summary>
        /// Backed by SelectedTypeProperty, which is registered under the name "SelectedTask".
        /// </summary>
        public ServiceTask SelectedTask
        {
            get { return (ServiceTask)GetValue(SelectedTypeProperty); }
            set { SetValue(SelectedTypeProperty, value); }
        }
        public static readonly DependencyProperty SelectedTypeProperty = DependencyProperty.Register("SelectedTask", typeof(ServiceTask), typeof(ServiceDoneOverviewPage));

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }
        /// <summary>
        /// Every change to SearchText is routed to the instance method SearchTextChanged, which
        /// stores the text and refreshes.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(ServiceDoneOverviewPage), new PropertyMetadata(null, new PropertyChangedCallback(SearchTextChangedStatic)));

        static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceDoneOverviewPage)d).SearchTextChanged();
        }

        /// <summary>
        /// Zeit Filter
        /// </summary>
        DateTime? _startDate = null;
        /// <summary>
        /// Lower and upper bounds for FinalDateLocal; null means that side is open.
        /// </summary>
        DateTime? _endDate = null;

        /// <summary>
        /// The period is copied into fields first so the filter sees the new bounds when Refresh
        /// runs it.
        /// </summary>
        private async void SelectTime_TimeChanged(object sender, RoutedEventArgs e)
        {
            _startDate = this.SelectedPeriod.StartDate;
            _endDate = this.SelectedPeriod.EndDate;

            if (ServiceTaskList != null)
                await ServiceTaskList.Refresh();
        }

        /// <summary>
        /// Snapshot of SearchText read by the filter.
        /// </summary>
        string _SearchText = null;

        /// <summary>
        /// Also serves as the general "re-filter" call for the combo, button and menu handlers, so
        /// every refresh re-reads SearchText as well.
        /// </summary>
        private async void SearchTextChanged()
        {
            _SearchText = this.SearchText;
            if (ServiceTaskList != null)
                await ServiceTaskList.Refresh();
        }

        /// <summary>
        /// Items that are not ServiceTask are always hidden.
        /// </summary>
        private bool ServiceFilter(object item)
        {
            if (item is ServiceTask)
                return ServiceCurrentlyShown((ServiceTask)item);
            return false;
        }

        /// <summary>
        /// Checks run in order and the first failing one hides the task; a null filter field means
        /// that check is skipped.
        /// </summary>
        public bool ServiceCurrentlyShown(ServiceTask task)
        {
            if (task == null) return false;
            if (_currentUser != null)
            {
                // With a responsible user chosen, tasks that have no responsible user are hidden.
                if (task.ResponsibleUserID == null)
                    return false;
                if (task.ResponsibleUserID != _currentUser.UserID)
                    return false;
            }

            if (_comboStatus != null)
            {
                // A new converter is created for each task on each refresh, and its result is cast
                // to ServiceStates before comparing with task.State.
                if ((ServiceStates)new ServiceStateToStringConverter().ConvertBack(_comboStatus, null, null, null) != task.State)
                    return false;
            }
            if (_comboOrdered != null)
            {
                // Tag "CBI_With" keeps only tasks that have a ServiceDate, "CBI_Without" keeps
                // only those without one; any other tag leaves this check passing.
                if (_comboOrdered.Equals("CBI_With"))
                {
                    if (task.ServiceDate == null)
                    {
                        return false;
                    }
                }
                else if (_comboOrdered.Equals("CBI_Without"))
                {
                    if (task.ServiceDate != null)
                    {
                        return false;
                    }
                }
            }
            // Both bounds are exclusive: a task whose FinalDateLocal equals _startDate or _endDate
            // exactly is hidden.
            if (_startDate != null && task.FinalDateLocal <= _startDate)
            {
                return false;
            }
            if (_endDate != null && task.FinalDateLocal >= _endDate)
            {
                return false;
            }
            // With a location chosen, a task whose Asset is null has no location and is hidden.
            if (_currentLoc != null && (task.Asset == null || _currentLoc != task.Asset.Location))
            {
                return false;
            }

            // Empty or whitespace-only search text shows every task that passed the checks above.
            string filter = _SearchText;
            if (string.IsNullOrWhiteSpace(filter))
                return true;

            // The text searched is the row's values from ServiceListView joined with spaces, so
            // the search looks at what the grid row holds rather than at chosen task fields.
            string lookedAt = string.Join(" ", ServiceListView.GetRowValues(task));

            return Common.SearchCompare(filter, lookedAt);
        }

        /// <summary>
        /// Both refresh events are wired before the first Refresh, so AfterRefresh also runs after
        /// the initial fill.
        /// </summary>
        async void Instance_OnDataLoaded()
        {
            ServiceTaskList = new AsyncFilterCollection<ServiceTask>(Model.Instance.ClosedServiceTasks, ServiceFilter);
            ServiceTaskList.BeforeRefresh += ViewCollection_BeforeRefresh;
            ServiceTaskList.AfterRefresh += ViewCollection_AfterRefresh;
            await ServiceTaskList.Refresh();
        }

        /// <summary>
        /// Rebuilds the responsible-user list from DataModel.Instance.UserList: users who may write
        /// service tasks and are neither archived nor read-only, sorted by LegalName ignoring case
        /// in the current culture, with the current user first. Example: eligible users Bauer and
        /// Adler plus current user Weber gives Weber, Adler, Bauer.
        /// </summary>
        private void UserList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<User> ulist = new List<User>();

            User currUser = Model.Instance.CurrentUser;

            foreach (User user in DataModel.Instance.UserList)
            {
                if (new UserRights(user).CanWriteServiceTask && !user.IsArchived && !user.IsReadonly)
                {
                    // The current user is left out here so the insert below does not add them
                    // twice.
                    if ((currUser == null || (currUser != null && user.UserID != currUser.UserID)))
                    {
                        ulist.Add(user);
                    }
                }
            }
            ulist.Sort((a, b) => string.Compare(a.LegalName, b.LegalName, true, System.Globalization.CultureInfo.CurrentCulture));

            // The current user is added whenever they may write service tasks, without the
            // archived or read-only checks applied to the others.
            if (currUser != null)
                if (new UserRights(currUser).CanWriteServiceTask)
                    ulist.Insert(0, currUser);
            ServiceUserList = ulist;
        }

        /// <summary>
        /// No refresh here; _currentLoc changes only in LocationCombo_LocationChanged.
        /// </summary>
        private void ButtonClearLocation_Click(object sender, RoutedEventArgs e)
        {
            LocationCombo.SelectedLocation = null;
        }

        private async void LocationCombo_LocationChanged(object sender, RoutedEventArgs e)
        {
            _currentLoc = LocationCombo.SelectedLocation;
            if (ServiceTaskList != null)
                await ServiceTaskList.Refresh();
        }

        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        #endregion

        #region IsDone

        /// <summary>
        /// Changing IsDone puts the dock in the same read-only closed-service state as Loaded does,
        /// but leaves ActiveRecord untouched.
        /// </summary>
        public bool IsDone
        {
            get { return (bool)GetValue(IsDoneProperty); }
            set { SetValue(IsDoneProperty, value); }
        }
        public static readonly DependencyProperty IsDoneProperty = DependencyProperty.Register("IsDone", typeof(bool), typeof(ServiceDoneOverviewPage), new PropertyMetadata(false, new PropertyChangedCallback(IsDoneChangedIntern)));

        static void IsDoneChangedIntern(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceDoneOverviewPage)d).IsDoneChanged();
        }
        private void IsDoneChanged()
        {
            if (IsUserVisible(serviceContent, ServOverview))
            {
                serviceContent.MakeCurrent();
                WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.EditMode = false;
                WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.IsServicePerAsset = false;
                WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.IsServiceClosed = true;
            }
        }
        #endregion
        /// <summary>
        /// Re-runs the filter with the current field values.
        /// </summary>
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            SearchTextChanged();
        }

        private string[] ServiceStateList { get; set;  }

        /// <summary>
        /// Returns true when the element is visible and its top-left or bottom-right corner, mapped
        /// into container coordinates, lies inside the container. Example: a 100x100 container and
        /// an element spanning (-10,-10) to (50,50) gives true through the bottom-right corner; an
        /// element sticking out past both corners gives false. TransformToAncestor throws if
        /// container is not an ancestor of element.
        /// </summary>
        bool IsUserVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
                return false;

            Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
            Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }


        private void CheckHideOrdered_Click(object sender, RoutedEventArgs e)
        {
            SearchTextChanged();
        }
        private void MI_ShowAsset_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
                return;
            if (Model.Instance.SelectedServiceTask != null)
                if (Model.Instance.SelectedServiceTask.Asset != null)
                    Model.Instance.GoToAsset(Model.Instance.SelectedServiceTask.Asset, false);
        }
        private void MI_ShowServices_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
                return;
            if (Model.Instance.SelectedServiceTask != null)
                Model.Instance.GoToService(Model.Instance.SelectedServiceTask);
        }
        /// <summary>
        /// Only a Yes answer deletes; No and Cancel still refresh the list.
        /// </summary>
        private void MI_DeleteTask_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
                return;
            if (IsMultiSelection)
            {
                if (MessageBox.Show((string)FindResource("WirklichLoeschen2"), (string)FindResource("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The waiting state set here is ended by Finished once every selected task has
                    // been deleted.
                    Model.Instance.setWaiting("");

                    List<ServiceTask> removeList = new List<ServiceTask>();
                        // Service tasks are copied into removeList before any deletion, so nothing
                        // is deleted while SelectedDataItems is still being read.
                        object[] data = (object[])ServiceListView.SelectedDataItems;
                            foreach (object item in data)
                            {
                                if (item is ServiceTask)
                                {
                                    ServiceTask sdata = item as ServiceTask;
                                    removeList.Add(sdata);
                                }

                            }
                    foreach (ServiceTask item in removeList)
                    {
                        Model.Instance.Client.DeleteServiceTask(item);
                    }
                    Model.Instance.Finished();

                }
                // Refreshes whatever the dialog answer was.
                SearchTextChanged();
            }
            else
            if (Model.Instance.SelectedServiceTask != null)
            {
                if (MessageBox.Show((string)FindResource("WirklichLoeschen"), (string)FindResource("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Model.Instance.Client.DeleteServiceTask(Model.Instance.SelectedServiceTask);
                }
                SearchTextChanged();
            }
        }
        /// <summary>
        /// A null result from CloseServiceTask leaves the list unrefreshed.
        /// </summary>
        private void MI_CloseTask_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
                return;

            if (Model.Instance.Controller.CloseServiceTask(Model.Instance.SelectedServiceTask) != null)
                SearchTextChanged();
        }
        /// <summary>
        /// A double click puts the dock into edit mode for the selected task.
        /// </summary>
        private void ServiceListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask != null)
            {
                if (Model.Instance.SelectedServiceTask != null)
                {
                    WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.EditMode = true;
                }
            }
        }

        /// <summary>
        /// A task counts as closed when it has a Result and as started when ServiceStarted is set;
        /// with no selection every item is disabled because enableEntities is false.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            bool enableEntities = Model.Instance.SelectedServiceTask != null && Model.Instance.SelectedServiceTask.Asset != null;
            bool canWriteTask = DataModel.Instance.CurrentUserRights.CanWriteServiceTask;
            bool canDeleteTask = DataModel.Instance.CurrentUserRights.CanDeleteServiceTask;
            bool canCreateTask = DataModel.Instance.CurrentUserRights.CanCreateServiceTask;
            bool started = false;
            bool closed = true;

            if (Model.Instance.SelectedServiceTask != null)
            {
                closed = Model.Instance.SelectedServiceTask.Result != null;
                started = Model.Instance.SelectedServiceTask.ServiceStarted != null;
            }

            // Delete is the only item that stays enabled under multiple selection; the others act
            // on a single task.
            MI_ShowServices.IsEnabled = enableEntities && !IsMultiSelection;
            MI_ShowAsset.IsEnabled = enableEntities && !IsMultiSelection;
            MI_DeleteTask.IsEnabled = enableEntities && canDeleteTask;
            // Closing also needs the create and close rights, on top of write rights and an
            // unclosed task.
            MI_CloseTask.IsEnabled = enableEntities && canWriteTask && !closed && canCreateTask && Model.Instance.CurrentUserRights.CanCloseServiceTask && !IsMultiSelection;
            // Cancel needs a started task and Start an unstarted one, so at most one of the two is
            // enabled.
            MI_CancelService.IsEnabled = enableEntities && canWriteTask && !closed && started && !IsMultiSelection;
            MI_StartService.IsEnabled = enableEntities && canWriteTask && !closed && !started && !IsMultiSelection;
        }

        private void ComboOrdered_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An item whose Tag is null leaves _comboOrdered at its previous value; only an empty
            // selection clears it.
            ComboBoxItem item = (ComboBoxItem)ComboOrdered.SelectedItem;
            if (item != null)
            {
                if (item.Tag != null)
                    _comboOrdered = item.Tag.ToString();
            }
            else
                _comboOrdered = null;

            SearchTextChanged();
        }


        string _comboOrdered = null;
        /// <summary>
        /// Holds the displayed state text rather than a ServiceStates value.
        /// </summary>
        string _comboStatus = null;

        /// <summary>
        /// Filled by UserList_CollectionChanged whenever the model's user list changes.
        /// </summary>
        public List<User> ServiceUserList
        {
            get { return (List<User>)GetValue(ServiceUserListProperty); }
            set { SetValue(ServiceUserListProperty, value); }
        }
        public static readonly DependencyProperty ServiceUserListProperty = DependencyProperty.Register("ServiceUserList", typeof(List<User>), typeof(ServiceDoneOverviewPage), new PropertyMetadata(null));


        /// <summary>
        /// ButtonClearFilter_Click sets this to null; the filter itself uses _currentUser, which
        /// changes only in ComboResponsible_SelectionChanged.
        /// </summary>
        public User FilterUser
        {
            get { return (User)GetValue(FilterUserProperty); }
            set { SetValue(FilterUserProperty, value); }
        }
        public static readonly DependencyProperty FilterUserProperty = DependencyProperty.Register("FilterUser", typeof(User), typeof(ServiceDoneOverviewPage), new PropertyMetadata(null));

        /// <summary>
        /// Filter fields for the responsible user and the location; null means no filter on that
        /// field.
        /// </summary>
        User _currentUser = null;
        Location _currentLoc = null;

        private void ComboResponsible_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboResponsible.SelectedItem != null)
            {
                _currentUser = (User)ComboResponsible.SelectedItem;
            }
            else
                _currentUser = null;

            SearchTextChanged();
        }


        private void ButtonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            FilterUser = null;
        }

        private void ComboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboStatus.SelectedItem != null)
                _comboStatus = ComboStatus.SelectedItem.ToString();
            else
                _comboStatus = null;

            SearchTextChanged();
        }

        /// <summary>
        /// Clearing the combo raises ComboStatus_SelectionChanged, which resets _comboStatus and
        /// refreshes.
        /// </summary>
        private void ButtonClearState_Click(object sender, RoutedEventArgs e)
        {
            ComboStatus.SelectedItem = null;
        }
        
        /// <summary>
        /// The task returned by StartServiceTask replaces the model's selection before its asset is
        /// updated and the list refreshed.
        /// </summary>
        private void MI_StartService_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
                return;
            Model.Instance.SelectedServiceTask = Model.Instance.Controller.StartServiceTask(Model.Instance.SelectedServiceTask);
            Model.Instance.UpdateAssetOfTask(Model.Instance.SelectedServiceTask);
            WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.EditMode = false;
            SearchTextChanged();
        }

        /// <summary>
        /// Same sequence as starting, using StopServiceTask.
        /// </summary>
        private void MI_CancelService_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
                return;
            Model.Instance.SelectedServiceTask = Model.Instance.Controller.StopServiceTask(Model.Instance.SelectedServiceTask);
            Model.Instance.UpdateAssetOfTask(Model.Instance.SelectedServiceTask);
            WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.EditMode = false;
            SearchTextChanged();
        }
        #region Multiselection

        /// <summary>
        /// Mirrored into the global dock model on every change, and used by the context menu and
        /// the delete handler.
        /// </summary>
        public bool IsMultiSelection
        {
            get { return (bool)GetValue(IsMultiSelectionProperty); }
            set { SetValue(IsMultiSelectionProperty, value); }
        }
        public static readonly DependencyProperty IsMultiSelectionProperty = DependencyProperty.Register("IsMultiSelection", typeof(bool), typeof(ServiceDoneOverviewPage), new PropertyMetadata(false, new PropertyChangedCallback(IsMultiSelectionChangedStatic)));
        static void IsMultiSelectionChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceDoneOverviewPage)d).IsMultiSelectionChanged();
        }
        private void IsMultiSelectionChanged()
        {
            WPF_Smart.Service.ServiceDockModel.GlobalServiceDockModel.IsMultiSelection = IsMultiSelection;
        }
        /// <summary>
        /// More than one selected item counts as multiple selection; no items or exactly one does
        /// not.
        /// </summary>
        private void ServiceListViewSelectionChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
        {
            if (ServiceListView == null)
                return;
            if (ServiceListView.SelectedDataItems == null)
                IsMultiSelection = false;
            else
                IsMultiSelection = ServiceListView.SelectedDataItems.Length > 1;
        }

        #endregion

    }
}
