/*
 * Shows the service tasks of one asset in a grid whose bottom row totals their cost, and offers a
 * context menu to start, cancel, close, reopen or delete the selected task. UpdateList is the
 * single refresh path: it reloads the asset's tasks through Model.Instance.Client and refills
 * ServiceList, filtered by the search text and by the open/closed flags. It runs when CurrentAsset
 * or SearchText changes, and when the model reports a change to AllServiceTasks. After a reload,
 * CurrentTask is pointed at the matching task in the new list. Menu actions call
 * Model.Instance.Controller or Client, then Update, which reloads and raises the bubbling
 * TaskChanged event.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für ServiceTaskListControl.xaml
    /// </summary>
    public partial class ServiceTaskListControl : UserControl
    {
        #region Attributes

        /// <summary>
        /// Copy of SearchText taken in SearchTextChanged, and the value ServiceCurrentlyShown
        /// filters by.
        /// </summary>
        string _SearchText;
        public static readonly DependencyProperty ServiceListProperty = DependencyProperty.Register("ServiceList", typeof(ObservableCollection<ServiceTask>), typeof(ServiceTaskListControl), new PropertyMetadata(null));
        /// <summary>
        /// Changing the asset triggers a reload through AssetChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentAssetProperty = DependencyProperty.Register("CurrentAsset", typeof(Asset), typeof(ServiceTaskListControl), new PropertyMetadata(null, new PropertyChangedCallback(AssetChanged)));
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(ServiceTaskListControl), new PropertyMetadata(null, new PropertyChangedCallback(SearchTextChangedStatic)));
        /// <summary>
        /// With the defaults (closed false, open true), only tasks without a Result are listed.
        /// </summary>
        public static readonly DependencyProperty ShowClosedOnesProperty = DependencyProperty.Register("ShowClosedOnes", typeof(bool), typeof(ServiceTaskListControl), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowOpenOnesProperty = DependencyProperty.Register("ShowOpenOnes", typeof(bool), typeof(ServiceTaskListControl), new PropertyMetadata(true));
        public static readonly DependencyProperty CurrentTaskProperty = DependencyProperty.Register("CurrentTask", typeof(ServiceTask), typeof(ServiceTaskListControl), new PropertyMetadata(null, new PropertyChangedCallback(CurrentTaskChanged)));

        #endregion Attributes

        #region Constructor    

        public ServiceTaskListControl()
        {
            InitializeComponent();
            // From here on, a model change notification for AllServiceTasks reloads the list
            // whenever an asset is set.
            Model.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
            ServiceListView.OnConfigLoaded += ServiceListView_OnConfigLoaded;
        }

        /// <summary>
        /// Forces the grid's summary row to the fixed bottom area and gives the first field layout
        /// exactly one summary: the sum of the Cost field, shown under that column and formatted as
        /// currency for the current culture. The existing definitions are cleared first, so raising
        /// the event more than once still leaves a single total.
        /// </summary>
        private void ServiceListView_OnConfigLoaded(object sender, EventArgs e)
        {
            //Summenzeile anzeigen
            if (!ServiceListView.FieldSettings.SummaryDisplayArea.HasValue ||
                ServiceListView.FieldSettings.SummaryDisplayArea.Value != Infragistics.Windows.DataPresenter.SummaryDisplayAreas.BottomFixed)
            {
                ServiceListView.FieldSettings.SummaryDisplayArea = Infragistics.Windows.DataPresenter.SummaryDisplayAreas.BottomFixed;
            }

            var fieldLayout = ServiceListView.FieldLayouts.FirstOrDefault();
            if (fieldLayout != null)
            {
                var summaryDefQty = new Infragistics.Windows.DataPresenter.SummaryDefinition()
                {
                    SourceFieldName = "Cost",
                    Calculator = Infragistics.Windows.DataPresenter.SummaryCalculator.Sum,
                    Position = Infragistics.Windows.DataPresenter.SummaryPosition.UseSummaryPositionField,
                    PositionFieldName = "Cost",
                    StringFormat = "{0:C}"
                };

                fieldLayout.SummaryDefinitions.Clear();
                fieldLayout.SummaryDefinitions.Add(summaryDefQty);
            }
        }

        #endregion Constructor

        #region PropertyChanges

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name triggers a reload; without an asset there is nothing to
            // fetch.
            if (e.PropertyName.Equals("AllServiceTasks") && CurrentAsset != null)                
            {
                UpdateList();
            }
        }

        public ObservableCollection<ServiceTask> ServiceList
        {
            get { return (ObservableCollection<ServiceTask>)GetValue(ServiceListProperty); }
            set { SetValue(ServiceListProperty, value); }
        }

        public Asset CurrentAsset
        {
            get { return (Asset)GetValue(CurrentAssetProperty); }
            set { SetValue(CurrentAssetProperty, value); }
        }

        private static void AssetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null asset returns early, so the tasks of the previous asset stay in ServiceList.
            if (((ServiceTaskListControl)d).CurrentAsset == null)
            {
                return;
            }

            ((ServiceTaskListControl)d).UpdateList();
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        private static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTaskListControl)d).SearchTextChanged();
        }

        private void SearchTextChanged()
        {
            _SearchText = SearchText;
            UpdateList();
        }

        /// <summary>
        /// Returns false for null and true for every task while the search text is null, empty or
        /// whitespace. Otherwise the task's row values from the grid are joined with single spaces
        /// into one string, and the match is decided by Common.SearchCompare against that string.
        /// </summary>
        public bool ServiceCurrentlyShown(ServiceTask task)
        {
            if (task == null) return false;

            var st = _SearchText;
            if (string.IsNullOrWhiteSpace(st))
                return true;

            var values = ServiceListView.GetRowValues(task);
            var str = string.Join(" ", values);
            return Common.SearchCompare(st, str);
        }

        /// <summary>
        /// Does nothing unless both a client and an asset are present, and leaves the list
        /// unchanged if the client returns null. Otherwise it reuses the existing ServiceList
        /// instance, clearing it, so anything holding that collection sees the refill; a new
        /// collection is created only the first time.
        /// </summary>
        public void UpdateList()
        {
            if (Model.Instance.Client != null)
            {
                if (CurrentAsset != null)
                {
                    var list = Model.Instance.Client.GetServiceTasks(CurrentAsset.AssetID);
                    if (list != null)
                    {
                        if (ServiceList == null)
                            ServiceList = new ObservableCollection<ServiceTask>();
                        else
                            ServiceList.Clear();

                        foreach (var task in list)
                        {
                            if (task != null && ServiceCurrentlyShown(task))
                            {
                                // The two checks exclude each other on Result.HasValue, so a task
                                // is never added twice. With both flags true every matching task
                                // is listed; with both false the list stays empty.
                                if (ShowClosedOnes)
                                {
                                    if (task.Result.HasValue)
                                        ServiceList.Add(task);
                                }
                                if (ShowOpenOnes)
                                {
                                    if (!task.Result.HasValue)
                                        ServiceList.Add(task);
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool ShowClosedOnes
        {
            get { return (bool)GetValue(ShowClosedOnesProperty); }
            set { SetValue(ShowClosedOnesProperty, value); }
        }

        public bool ShowOpenOnes
        {
            get { return (bool)GetValue(ShowOpenOnesProperty); }
            set { SetValue(ShowOpenOnesProperty, value); }
        }

        public ServiceTask CurrentTask
        {
            get { return (ServiceTask)GetValue(CurrentTaskProperty); }
            set { SetValue(CurrentTaskProperty, value); }
        }

        private static void CurrentTaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTaskListControl)d).TaskChangedIntern(e.OldValue, e.NewValue);
        }


        /// <summary>
        /// Reentrancy guard: setting CurrentTask inside TaskChangedIntern raises CurrentTaskChanged
        /// again, and this flag makes that nested call return at once.
        /// </summary>
        private bool block;
        /// <summary>
        /// Keeps the selection pointing at an instance from the freshly loaded list. For example,
        /// if a task with ID 5 is replaced by another object with ID 5, the list reloads and
        /// CurrentTask is set to the new ID 5 entry, or to null if the filters now hide it. If old
        /// and new IDs differ, or the old value is null, nothing happens.
        /// </summary>
        private void TaskChangedIntern(object oldTask, object newTask)
        {
            if (block || ServiceList == null) return;

            block = true;

            if (oldTask != null && newTask != null)
            {
                if (((ServiceTask)oldTask).ServiceTaskID == ((ServiceTask)newTask).ServiceTaskID)
                {
                    UpdateList();
                    var task = ServiceList.AsParallel().FirstOrDefault(x => x.ServiceTaskID == ((ServiceTask)oldTask).ServiceTaskID);
                    if (task != CurrentTask)
                        CurrentTask = task;
                }
            }
            else if (oldTask != null)
            {
                UpdateList();
                var task = ServiceList.AsParallel().FirstOrDefault(x => x.ServiceTaskID == ((ServiceTask)oldTask).ServiceTaskID);
                if (task != CurrentTask)
                    CurrentTask = task;
            }

            block = false;
        }

        /// <summary>
        /// Refresh used after every menu action: reload first, so handlers of TaskChanged see the
        /// updated list.
        /// </summary>
        public void Update()
        {
            UpdateList();
            RaiseTaskChangedEvent();
        }

        public static readonly RoutedEvent TaskChangedEvent = EventManager.RegisterRoutedEvent("TaskChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ServiceTaskListControl));
        public event RoutedEventHandler TaskChanged
        {
            add { AddHandler(TaskChangedEvent, value); }
            remove { RemoveHandler(TaskChangedEvent, value); }
        }

        private void RaiseTaskChangedEvent()
        {
            var args = new RoutedEventArgs(TaskChangedEvent);
            RaiseEvent(args);
        }

        #endregion PropertyChanges

        #region Menu

        private void MI_StartService_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentTask == null)
                return;

            // The controller's return value replaces the selection, which also runs
            // TaskChangedIntern. The asset is then updated before the list reloads.
            CurrentTask = Model.Instance.Controller.StartServiceTask(CurrentTask);
            Model.Instance.UpdateAssetOfTask(CurrentTask);
            Update();
        }

        private void MI_CancelService_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentTask == null)
                return;

            CurrentTask = Model.Instance.Controller.StopServiceTask(CurrentTask);
            Model.Instance.UpdateAssetOfTask(CurrentTask);
            Update();
        }

        private void MI_DeleteTask_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentTask == null)
                return;

            // Update below also runs when the user answers No or Cancel, so the list is refreshed
            // either way.
            if (MessageBox.Show((string)FindResource("WirklichLoeschen"),
                (string)FindResource("Rueckfrage"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Model.Instance.Client.DeleteServiceTask(CurrentTask);
            }
            Update();
        }

        private void MI_CloseTask_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentTask == null)
                return;

            // The controller's result serves only as a success check; on null nothing is
            // refreshed, and CurrentTask stays the object passed in.
            if (Model.Instance.Controller.CloseServiceTask(CurrentTask) != null)
            {
                Model.Instance.UpdateAssetOfTask(CurrentTask);
                Update();
            }
        }

        private void MI_ReturnTask_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentTask == null)
                return;

            if (Model.Instance.Controller.ReopenServiceTask(CurrentTask) != null)
            {
                Model.Instance.UpdateAssetOfTask(CurrentTask);
                Update();
            }
        }

        /// <summary>
        /// Enables each menu item from the selected task's state and the user's rights. With no
        /// selected task, taskAvailable is false and every item is disabled.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var taskAvailable = CurrentTask != null && CurrentTask.Asset != null;
            var canWrite = DataModel.Instance.CurrentUserRights.CanWriteServiceTask;
            var canAdd = DataModel.Instance.CurrentUserRights.CanCreateServiceTask;
            var canDelete = DataModel.Instance.CurrentUserRights.CanDeleteServiceTask;

            bool canStop = false;
            // Defaults to true, so the finished/unfinished tests below start from a state that
            // enables none of the items.
            bool finished = true;
            if (CurrentTask != null)
            {
                finished = CurrentTask.Result != null;
                canStop = CurrentTask.ServiceStarted != null;
            }
            MI_DeleteTask.IsEnabled = taskAvailable && canDelete;
            // Example: a task with ServiceStarted set and no Result, for a user with write rights.
            // Cancel is enabled and Start is disabled. Close also needs the create right and the
            // model's CanCloseServiceTask, and Return needs a Result.
            MI_CloseTask.IsEnabled = taskAvailable && canWrite && !finished && canAdd && Model.Instance.CurrentUserRights.CanCloseServiceTask;
            MI_CancelService.IsEnabled = taskAvailable && canWrite && !finished && canStop;
            MI_StartService.IsEnabled = taskAvailable && canWrite && !finished && !canStop;
            MI_ReturnTask.IsEnabled = taskAvailable && canWrite && finished;
        }

        #endregion Menu

        private void ServiceListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
