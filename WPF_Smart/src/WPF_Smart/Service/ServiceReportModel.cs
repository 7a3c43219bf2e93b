/*
 * Shows service reports in two filtered views, open and closed, and runs edit, save, delete, close
 * and create-task actions on the report shown in the form. All reports sit in one collection tied
 * to the data cache. Each view applies its own filter and an optional search text that is matched
 * against grid row values. Loading needs both the data load event and the view's LoadedCommand, in
 * either order, and runs once until shutdown resets it. Editing works on a report fetched from the
 * server instead of the selection. EditMode decides which report FormReport returns and which
 * commands can run.
 */
using System.Windows;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;
using WWS.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Linq;
using System.IO;
using static ElneRel.SmartDispo.Client.ServiceClient;
using static ElneRel.SmartDispo.DBLogic.DataCache;

namespace WPF_Smart.Service
{
    public class ServiceReportModel : ViewModelBase
    {
        /// <summary>
        /// Holds every loaded report; both filtered lists are built over this one collection.
        /// </summary>
        private EntityCollection<ServiceReport> _reports;
        private AsyncFilterCollection<ServiceReport> _reportList;
        private AsyncFilterCollection<ServiceReport> _closedReportList;
        private ObservedEntity<ServiceReport> _selectedReport;
        private ObservedEntity<ServiceReport> _selectedClosedReport;
        private ServiceReport _editReport = null;
        /// <summary>
        /// 0 is the open-report tab and 1 the closed one; any other value makes FormReport return
        /// null outside edit mode.
        /// </summary>
        private int _activeTab = 0;
        private bool _editMode = false;
        /// <summary>
        /// These counts come from the server after a cache sync, not from the filtered lists.
        /// </summary>
        private int _openReports;
        private int _closedReports;

        public AsyncFilterCollection<ServiceReport> ReportList
        {
            get
            {
                return _reportList;
            }
        }

        public AsyncFilterCollection<ServiceReport> ClosedReportList
        {
            get
            {
                return _closedReportList;
            }
        }

        public ServiceReport SelectedReport
        {
            get
            {
                return _selectedReport.Entity;
            }
            set
            {
                if (_selectedReport.Entity != value)
                {
                    _selectedReport.Entity = value;
                    OnPropertyChanged("SelectedReport", false);
                    // Makes WPF ask every command's CanExecute again, since several of them depend
                    // on the selection.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public ServiceReport SelectedClosedReport
        {
            get
            {
                return _selectedClosedReport.Entity;
            }
            set
            {
                if (_selectedClosedReport.Entity != value)
                {
                    _selectedClosedReport.Entity = value;
                    OnPropertyChanged("SelectedClosedReport", false);
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// In edit mode the report fetched for editing is returned whatever the tab. Otherwise the
        /// active tab's selection is used; for example, EditMode false and tab 1 give
        /// SelectedClosedReport.
        /// </summary>
        public ServiceReport FormReport
        {
            get
            {
                if (EditMode == true)
                    return _editReport;
                ServiceReport result = null;
                if (_activeTab == 0)
                    result = SelectedReport;
                else if (_activeTab == 1)
                    result = SelectedClosedReport;
                return result;
            }
        }

        public int ActiveTabIndex
        {
            get
            {
                return _activeTab;
            }
            set
            {
                // There is no equality check, so each set raises both notifications; FormReport is
                // announced because it depends on the tab.
                _activeTab = value;
                OnPropertyChanged("ActiveTabIndex", false);
                OnPropertyChanged("FormReport", false);
            }
        }

        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                _editMode = value;
                // The main window stays disabled for the whole edit and is enabled again when this
                // is set back to false.
                AppModel.MainWindow.DisableMainUI(_editMode);
                OnPropertyChanged("EditMode", false);
                OnPropertyChanged("FormIsReadOnly", false);
                OnPropertyChanged("FormReport", false);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool FormIsReadOnly
        {
            get
            {
                return !EditMode;
            }
        }

        public int OpenReports
        {
            get
            {
                return _openReports;
            }
            private set
            {
                _openReports = value;
                OnPropertyChanged("OpenReports", false);
            }
        }

        public int ClosedReports
        {
            get
            {
                return _closedReports;
            }
            private set
            {
                _closedReports = value;
                OnPropertyChanged("ClosedReports", false);
            }
        }

        /// <summary>
        /// dataLoaded stops a second load from starting; viewIsLoaded records that LoadedCommand
        /// has run.
        /// </summary>
        private bool dataLoaded = false;
        private bool viewIsLoaded = false;

        public ServiceReportModel()
        {
            DataModel.Instance.OnShutdown += Instance_OnShutdown;
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;

            _reports = new EntityCollection<ServiceReport>(DataModel.DataCache);
            _reportList = new AsyncFilterCollection<ServiceReport>(_reports, ReportFilter);
            _closedReportList = new AsyncFilterCollection<ServiceReport>(_reports, ClosedReportFilter);

            _selectedReport = _reports.GetObservedEntity(this, "SelectedReport");
            _selectedClosedReport = _reports.GetObservedEntity(this, "SelectedClosedReport");

            // Selection changes are forwarded as FormReport changes by the handler below.
            PropertyChanged += ServiceReportModel_PropertyChanged;

            DataModel.DataCache.OnCacheSyncEnded += DataCache_OnCacheSyncEnded;
        }

        private async void DataCache_OnCacheSyncEnded()
        {
            // Counts are fetched only once data is loaded, and a null result keeps the previous
            // counts.
            if (DataModel.DataLoaded)
            {
                var counts = await DataModel.Client.GetServiceReportCountsAsync();
                if (counts != null)
                {
                    OpenReports = counts.Open;
                    ClosedReports = counts.Closed;
                }
            }
        }

        private void ServiceReportModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedReport" || e.PropertyName == "SelectedClosedReport")
                OnPropertyChanged("FormReport", false);
        }

        private void Instance_OnShutdown()
        {
            // Resetting the flag lets the next data load fill the collection again.
            _reports.Clear();
            dataLoaded = false;
        }

        private async void LoadServiceReports()
        {
            if (DataModel.Instance.DataLoaded)
            {
                if (!dataLoaded)
                {
                    // The flag is set before the await, so a call that arrives while the request
                    // is pending returns without loading again.
                    dataLoaded = true;
                    List<ServiceReport> data = await Client.GetServiceReportsAsync2();
                    _reports.Clear();
                    // Tracks the highest report Version and stores it in the cache: versions 3, 7
                    // and 5 store 7, and a null or empty result stores 0.
                    long version = 0;
                    if (data != null)
                        foreach (ServiceReport report in data)
                        {
                            _reports.Add(report);
                            if (report.Version > version)
                                version = report.Version;
                        }
                    DataModel.DataCache.CurrentServiceReportVersion = version;
                }
            }
        }

        private void Instance_OnDataLoaded()
        {
            // If the view has not loaded yet, LoadedCommand starts the load later.
            if (viewIsLoaded)
                LoadServiceReports();
        }

        private String _ReportSearchText = "";
        private String _ClosedReportSearchText = "";

        /// <summary>
        /// A report that has a service task or has Closed set to true is never listed as open.
        /// Search text narrows the list only while the grid is set; otherwise every remaining
        /// report passes.
        /// </summary>
        private bool ReportFilter(ServiceReport report)
        {
            if (report.ServiceTaskID.HasValue || report.Closed == true)
                return false;
            if (!String.IsNullOrWhiteSpace(_ReportSearchText))
            {
                if (ReportDataGrid != null)
                {
                    // The grid's row values are joined with spaces before the comparison, so
                    // "Pump" and "Leak" become "Pump Leak".
                    var rowValues = ReportDataGrid.GetRowValues(report);
                    string value = string.Join(" ", rowValues);
                    return Common.SearchCompare(_ReportSearchText, value);
                }
            }
            return true;
        }

        private bool ClosedReportFilter(ServiceReport report)
        {
            // Reports with no service task and Closed false stay out of this list; the search
            // works as in ReportFilter but uses the closed grid.
            if (!report.ServiceTaskID.HasValue && report.Closed == false)
                return false;
            if (!String.IsNullOrWhiteSpace(_ClosedReportSearchText))
            {
                if (ClosedReportDataGrid != null)
                {
                    var rowValues = ClosedReportDataGrid.GetRowValues(report);
                    string value = string.Join(" ", rowValues);
                    return Common.SearchCompare(_ClosedReportSearchText, value);
                }
            }
            return true;
        }

        public ISmartDataGrid ReportDataGrid { get; set; }
        public ISmartDataGrid ClosedReportDataGrid { get; set; }

        public String ReportSearchText
        {
            get
            {
                return _ReportSearchText;
            }
            set
            {
                _ReportSearchText = value;
                // Refreshing runs ReportFilter again with the new text.
                _reportList?.Refresh();
            }
        }

        public String ClosedReportSearchText
        {
            get
            {
                return _ClosedReportSearchText;
            }
            set
            {
                _ClosedReportSearchText = value;
                _closedReportList?.Refresh();
            }
        }

        public ICommand LoadedCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Marks the view as loaded so that later data-load events can also start a
                    // load.
                    viewIsLoaded = true;
                    LoadServiceReports();
                });
            }
        }

        public ICommand EditReportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    EditReport();
                }, (param) =>
                {
                    return CanEditReport();
                });
            }
        }

        public bool CanEditReport()
        {
            // Editing is allowed only on the open tab, outside edit mode and with write rights;
            // null rights count as no right.
            return !EditMode && FormReport != null && ActiveTabIndex == 0 && DataModel.CurrentUserRights?.CanWriteServiceReport == true;
        }

        public void EditReport()
        {
            // Refresh the complete object from the server and not only from the cache.
            if (CanEditReport())
            {
                _editReport = Client.GetServiceReport(FormReport.ServiceReportID);
                // If the server returns nothing, edit mode is not entered and the form keeps
                // showing the selection.
                if (_editReport != null)
                    EditMode = true;
            }
        }

        private ICommand _showAssetInTreeMenuCommand;

        public ICommand ShowAssetInTreeMenuCommand
        {
            get
            {
                // Built once and reused, unlike the other commands, which create a new
                // RelayCommand on each read.
                if (_showAssetInTreeMenuCommand == null)
                    _showAssetInTreeMenuCommand = new RelayCommand(
                        (param) =>
                        {
                            ShowAssetInTreeMenu();
                        },
                        (param) =>
                        {
                            return (FormReport != null);
                        }
                    );
                return _showAssetInTreeMenuCommand;
            }
        }

        public void ShowAssetInTreeMenu()
        {
            if (FormReport != null)
                AppController.GoToAsset(FormReport.Asset);
        }

        public ICommand StoreReportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    StoreReport();
                }, (param) =>
                {
                    return CanStoreReport();
                });
            }
        }

        public bool CanStoreReport()
        {
            return EditMode && _editReport != null;
        }

        public ServiceReport StoreReport()
        {
            // Only reports with a positive ID are saved; in every other case null is returned.
            if (CanStoreReport() && _editReport.ServiceReportID > 0)
            {
                ServiceReport result = Client.UpdateServiceReport(_editReport);

                if (result != null)
                {
                    _editReport = null;
                    EditMode = false;
                    return result;
                }
                else
                {
                    // After a failed save, edit mode and the edited report stay as they are, so
                    // the user can try again or abort.
                    MessageBox.Show(string.Format(GetSR("ServiceReport_ServerSaveError"), Client.LastError_Message));
                }
            }
            return null;
        }

        public ICommand AbortEditCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    AbortEdit();
                }, (param) =>
                {
                    return EditMode;
                }
                );
            }
        }

        public void AbortEdit()
        {
            // Drops the fetched report without sending anything to the server.
            _editReport = null;
            EditMode = false;
        }

        public ICommand DeleteReportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    DeleteReport();
                }, (param) =>
                {
                    return !EditMode && FormReport != null && DataModel.CurrentUserRights?.CanDeleteServiceReport == true;
                }
                );
            }
        }

        public void DeleteReport()
        {
            // Delete Report if required
            if (!EditMode && FormReport != null && DataModel.CurrentUserRights?.CanDeleteServiceReport == true)
            {
                if (MessageBox.Show(string.Format(GetSR("ServiceReport_DeleteMsg"), FormReport.Subject), GetSR("ServiceReport_DeleteCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (!Client.DeleteServiceReport(FormReport))
                    {
                        // Only a failed delete is reported, and the collection is not changed
                        // here.
                        MessageBox.Show(string.Format(GetSR("ServiceReport_ServerDeleteError"), Client.LastError_Message));
                    }
                }
            }
        }

        public ICommand CreateServiceTaskCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    CreateServiceTask();
                }, (param) =>
                {
                    return CanCreateServiceTask();
                }
                );
            }
        }

        private bool CanCreateServiceTask()
        {
            // A task can be created only from an open report, and the user needs both the
            // create-task right and the write-report right.
            if (FormReport != null && (FormReport.ServiceTaskID.HasValue == false && FormReport.Closed == false) && DataModel.CurrentUserRights?.CanCreateServiceTask == true)
            {
                return DataModel.CurrentUserRights?.CanWriteServiceReport == true;
            }
            return false;
        }

        private void CreateServiceTask()
        {
            if (!CanCreateServiceTask())
                return;
            NewServiceTaskWindow newServiceWindow = new NewServiceTaskWindow();

            // Nothing happens if the service type dialog is cancelled.
            if (newServiceWindow.ShowDialog() == true)
            {
                ServiceTask newTask = Model.Instance.Controller.NewServiceTask(newServiceWindow.SelectedServiceType, FormReport.Asset, false);

                if (newTask != null)
                {
                    // When the creator is known, the description starts with the report's local
                    // creation time and the creator's name on one line, followed by the report
                    // description.
                    newTask.Description = "";
                    if (FormReport.CreatedByUser != null)
                        newTask.Description = FormReport.CreatedAtLocal.ToString() + " " + FormReport.CreatedByUser.LegalName + Environment.NewLine;
                    newTask.Description += FormReport.Description;
                    newTask.FreeText = FormReport.Subject;
                    newTask.Name = newServiceWindow.SelectedServiceType.Name;
                    // Each document is downloaded, uploaded again under a new file reference and
                    // attached to the task; a document is skipped without a message if the
                    // download, the reference creation or the upload fails.
                    foreach (var document in FormReport.Documents)
                    {
                        var content = Client.GetFileContent(document.FileReferenceID, false);
                        if (content != null)
                        {
                            var fileReference = Client.PreCreateFileReference(document.FileReference.FileName, document.FileReference.CreatedAt, document.FileReference.FileLastWriteTime);
                            if (fileReference != null)
                            {
                                if (Client.UploadStream(new MemoryStream(content), fileReference.FileReferenceID))
                                {
                                    Document doc = new Document();
                                    doc.FileReferenceID = fileReference.FileReferenceID;
                                    doc.DocumentType = document.DocumentType;
                                    newTask.Documents.Add(doc);
                                }
                            }
                        }
                    }

                    // The task is saved before the report is changed, so a failed save leaves the
                    // report open and unlinked.
                    ElneRel.SmartDispo.Client.ServiceClient.UpdateServiceTaskResult result = Model.Instance.Client.UpdateServiceTask(newTask);
                    if (result != null)
                        newTask = result.ServiceTask;
                    else
                        newTask = null;

                    if (newTask == null)
                    {
                        MessageBox.Show(GetSR("ServiceReport_FailedUpdateServiceTask"), GetSR("ServiceReport_ServiceTaskCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The user is asked here whether to open the new task, before the report is
                    // updated; the answer is acted on only at the end.
                    MessageBoxResult goTo = MessageBox.Show(string.Format(GetSR("ServiceReport_CreatedTask"), newTask.Ticketnumber), GetSR("ServiceReport_Success"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                    // With a task ID and Closed set to true, the report now matches
                    // ClosedReportFilter instead of ReportFilter.
                    FormReport.ServiceTaskID = newTask.ServiceTaskID;
                    FormReport.Closed = true;
                    if (Model.Instance.Client.UpdateServiceReport(FormReport) != null)
                    {
                        EditMode = false;
                        SelectedReport = null;
                    }
                    else
                    {
                        MessageBox.Show(GetSR("ServiceReport_FailedUpdateReport"), GetSR("ServiceReport_ServiceTaskCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // Navigation follows a Yes answer even when the report update failed, because
                    // the task itself was saved.
                    if (goTo == MessageBoxResult.Yes)
                        Model.Instance.GoToService(newTask);
                }
                else
                {
                    MessageBox.Show(GetSR("ServiceReport_FailedCreateServiceTask"), GetSR("ServiceReport_ServiceTaskCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public ICommand CloseServiceReportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    CloseServiceReport();
                }, param =>
                {
                    return CanCloseServiceReport();
                });
            }
        }

        private bool CanCloseServiceReport()
        {
            // Closing needs an open report and write rights; null rights block it.
            if (FormReport != null && (FormReport.ServiceTaskID == null && FormReport.Closed == false) && DataModel.CurrentUserRights != null)
            {
                return DataModel.CurrentUserRights.CanWriteServiceReport;
            }
            return false;
        }

        private void CloseServiceReport()
        {
            if (!CanCloseServiceReport())
                return;

            string result = TextDialog.GetText(GetSR("ServiceReport_CloseCaption"), string.Format(GetSR("ServiceReport_CloseMessage"), FormReport.Subject), FormReport.Comment);
            // A null result leaves the report unchanged; any other text, even an empty one,
            // becomes the comment and closes the report.
            if (result != null)
            {
                FormReport.Comment = result;
                FormReport.Closed = true;
                if (Model.Instance.Client.UpdateServiceReport(FormReport) != null)
                {
                    EditMode = false;
                    SelectedReport = null;
                }
                else
                    MessageBox.Show(GetSR("ServiceReport_FailedUpdateReport"), GetSR("ServiceReport_ServiceTaskCaption"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
