/*
 * A user control showing one service task, which switches between a read-only form and an edit
 * form. EditMode and IsMultiSelection are dependency properties bound two-way to a
 * ServiceDockModel the control owns. Setting EditMode disables the main window's UI and swaps the
 * forms. Entering edit mode loads the selected task again from the client into CurrentTask.
 * Leaving it reads that task again, makes it the selection and clears CurrentTask. The start,
 * finish, close, reopen, save and cancel buttons call the controller or client and leave edit mode
 * only when the call returns a non-null result. A PDF button fetches a server rendering and saves
 * it to a file the user picks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using ElneRel.SmartDispo.BusinessObjects;

using WPF_Smart.Service;

using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using StackPanel = System.Windows.Controls.StackPanel;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for ServiceTaskInfoControl.xaml
    /// </summary>
    public partial class ServiceTaskInfoControl : UserControl
    {
        /// <summary>
        /// Each property's change callback forwards to an instance method, which keeps panels and
        /// forms in step with the value.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(bool), typeof(ServiceTaskInfoControl), new PropertyMetadata(false, EditModeChangedIntern));
        public static readonly DependencyProperty IsMultiSelectionProperty = DependencyProperty.Register("IsMultiSelection", typeof(bool), typeof(ServiceTaskInfoControl), new PropertyMetadata(false, IsMultiSelectionChangedStatic));

        public static readonly DependencyProperty CurrentTaskProperty = DependencyProperty.Register("CurrentTask", typeof(ServiceTask), typeof(ServiceTaskInfoControl), new PropertyMetadata(null, TaskChanged));

        private readonly ServiceDockModel _model;

        public ServiceTaskInfoControl()
        {
            _model = new ServiceDockModel();
            InitializeComponent();
            // Bound after InitializeComponent so the named panels exist when the callbacks run;
            // TwoWay keeps the model and the control equal whichever side changes.
            SetBinding(EditModeProperty, new Binding("EditMode") { Source = _model, Mode = BindingMode.TwoWay });
            SetBinding(IsMultiSelectionProperty, new Binding("IsMultiSelection") { Source = _model, Mode = BindingMode.TwoWay });
        }

        public ServiceDockModel ServiceDockModel => _model;

        public bool EditMode
        {
            get => (bool)GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }

        private static void EditModeChangedIntern(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTaskInfoControl)d).EditModeChanged();
        }

        public bool IsMultiSelection
        {
            get => (bool)GetValue(IsMultiSelectionProperty);
             set => SetValue(IsMultiSelectionProperty, value);
        }

        private static void IsMultiSelectionChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTaskInfoControl)d).IsMultiSelectionChanged();
        }

        private void IsMultiSelectionChanged()
        {
            // With several tasks selected the single-task edit panel is hidden and the
            // multi-selection panel shown instead.
            EditPanel.Visibility = IsMultiSelection ? Visibility.Collapsed :  Visibility.Visible ;
            MultiPanel.Visibility = IsMultiSelection ? Visibility.Visible : Visibility.Collapsed;
        }

        private void EditModeChanged()
        {
            // The main UI stays disabled for as long as EditMode is true and is enabled again when
            // it turns false.
            Model.Instance.MainWindow.DisableMainUI(EditMode);
			
            EditTask(EditMode);
        }

        private void ButtonSetStartedService_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
            {
                return;
            }

            // The start button's panel is disabled for the length of the synchronous
            // StartServiceTask call and enabled again afterwards, whatever the result.
            StartButtonSafetyDock.IsEnabled = false;
            if (Model.Instance.Controller.StartServiceTask(Model.Instance.SelectedServiceTask) != null)
            {
                EditMode = false;
            }

            StartButtonSafetyDock.IsEnabled = true;
        }

        private void ButtonSetFinishedService_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
            {
                return;
            }

            // A null result counts as failure and leaves edit mode unchanged; closing below
            // follows the same rule.
            if (Model.Instance.Controller.FinishServiceTask(Model.Instance.SelectedServiceTask) != null)
            {
                EditMode = false;
            }
        }

        private void ButtonSetClosedService_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask == null)
            {
                return;
            }

            if (Model.Instance.Controller.CloseServiceTask(Model.Instance.SelectedServiceTask) != null)
            {
                EditMode = false;
            }
        }
        private void BtEditService_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.SelectedServiceTask != null)
            {
                // Only tasks with no FinalDate can be edited.
                if (!Model.Instance.SelectedServiceTask.FinalDate.HasValue)
                {
                    EditMode = true;
                }
            }
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
			// Cancel leaves edit mode only for a task that exists on the server; a task with ID 0,
			// or one the client cannot find, stays in edit mode.
			if (CurrentTask != null &&
				CurrentTask.ServiceTaskID != 0 &&
				Model.Instance.Client.GetServiceTask(CurrentTask.ServiceTaskID) != null)
			{
				EditMode = false;
			}
        }

        private void BtSaveService_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentTask != null && CurrentTask.ServiceTaskID != 0)
            {
                // A null result from UpdateServiceTask means the save failed; edit mode stays on
                // and a message box reports it.
                if (Model.Instance.Client.UpdateServiceTask(CurrentTask) != null)
                {
                    EditMode = false;
                }
                else
                {
                    _ = MessageBox.Show("Der Servicefall konnte nicht gespeichert werden!");
                }
            }
        }

        public ServiceTask CurrentTask
        {
            get => (ServiceTask)GetValue(CurrentTaskProperty);
             set => SetValue(CurrentTaskProperty, value);
        }
        private static void TaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTaskInfoControl)d).TaskHasChanged();
        }

        private void TaskHasChanged()
        {
        }

        /// <summary>
        /// Entering edit mode requires a selected task and leaving it requires CurrentTask to be
        /// set. The open tab index is copied between the two forms so the user stays on the same
        /// tab.
        /// </summary>
        public async void EditTask(bool edit)
        {
            serviceform.Visibility = !edit ? Visibility.Visible : Visibility.Collapsed;
            editform.Visibility = edit ? Visibility.Visible : Visibility.Collapsed;
            if (edit)
            {
                editform.tcServiceTask.SelectedIndex = serviceform.tcServiceTask.SelectedIndex;
                // The edit form works on a copy fetched by ID rather than on the selected list
                // item.
                var task = Model.Instance.Client.GetServiceTask(Model.Instance.SelectedServiceTask.ServiceTaskID);
                CurrentTask = task;
            }
            else
            {
                serviceform.tcServiceTask.SelectedIndex = editform.tcServiceTask.SelectedIndex;
                // The task is read again by ID, so the selection shows the server's state after
                // editing or cancelling.
                var task = Model.Instance.Client.GetServiceTask(CurrentTask.ServiceTaskID);

                Model.Instance.MainWindow.ServiceOverviewTab.ServiceListView.ClearSelection();
                Model.Instance.SelectedServiceTask = task;

                CurrentTask = null;
            }
        }

        private void ButtonReOpenService_Click(object sender, RoutedEventArgs e)
        {
            // On success the asset's summary state is recomputed from all its tasks before edit
            // mode is left.
            var st = Model.Instance.Controller.ReopenServiceTask(Model.Instance.SelectedServiceTask);
            if (st != null)
            {
                UpdateAsset(st);
                EditMode = false;
            }
        }

        /// <summary>
        /// Sets the asset's ServiceState to the highest State among its tasks; for example, tasks
        /// in states 1 and 3 give 3, and no tasks give 0. Only the first AssetList entry with a
        /// matching AssetID is updated.
        /// </summary>
        private void UpdateAsset(ServiceTask task)
        {
            if (task == null)
            {
                return;
            }
            if (task.Asset == null)
            {
                return;
            }
            var a = task.Asset;
            var tasks = Model.Instance.Client.GetServiceTasks(a.AssetID, true);
            var maxvalue = 0;
            foreach (var art in tasks)
            {
                if ((int)art.State > maxvalue)
                {
                    maxvalue = (int)art.State;
                }
            }
            for (var x = 0; x < Model.Instance.AssetList.Count; x++)
            {
                if (Model.Instance.AssetList[x].AssetID == a.AssetID)
                {
                    Model.Instance.AssetList[x].ServiceState = (ServiceStates)maxvalue;
                    break;
                }
            }
        }

        private async void BtPdfService_Click(object sender, RoutedEventArgs e)
        {
            byte[] rend = null;
            // The PDF is the server's rendering of the service task (the entity its form fills).
            // Without a form, nothing is exported and no dialog appears.
            if (Model.Instance.SelectedServiceTask.Form != null)
            {
                // The rendering is fetched before the dialog opens, so it is requested even if the
                // user cancels.
                rend = Model.Instance.Client.GetRenderEntityContent(EntityTypes.etServiceTask, Model.Instance.SelectedServiceTask.ServiceTaskID);
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
                {
                    Title = Model.GetSR("fileExportTitle"),
                    CheckFileExists = false,
                    Filter = "",
                    CheckPathExists = true,
                    DefaultExt = ".pdf",  // Default file extension
                    ValidateNames = true,
                    OverwritePrompt = true,
                };
                var result = dlg.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true saves the file.
                if (result == true)
                {
                    SaveToFile(dlg.FileName, rend);
                }
            }
        }

        /// <summary>
        /// Does nothing for null data. FileMode.Create replaces any existing file, and a failed
        /// write is reported in a message box instead of being thrown. Being async void, it returns
        /// to the caller before the write finishes.
        /// </summary>
        private async void SaveToFile(string filename, byte[] data)
        {
            if (data == null)
            {
                return;
            }
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    await fs.WriteAsync(data, 0, data.Length);
                }
            }
            catch(Exception e)
            {
                MessageBox.Show("Speichern fehlgeschlagen. Error: " + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
