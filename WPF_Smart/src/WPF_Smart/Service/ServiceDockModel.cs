/*
 * Moves one shared service task info control between an embedded dock and a separate service
 * window. Static fields hold that control, the dock that should host it and the window. The
 * control is created on the first read of GlobalServiceDockModel or the first DockServiceControl
 * call. Opening the window takes the control from the dock, and closing the window gives it back.
 * A dock registered while the window is open gets the control only after the window closes. The
 * instance properties are flags for binding and raise a change only when their value differs.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Windows;
using WWS.Common;

namespace WPF_Smart.Service
{
    public class ServiceDockModel : PropertyNotifyBase
    {
        /// <summary>
        /// The one control shared by the dock and the window; GlobalServiceDockModel returns this
        /// control's model, so all static callers work on the same flags.
        /// </summary>
        private static WPF_Smart.Controls.ServiceTaskInfoControl _globalServiceControl;
        /// <summary>
        /// Dock that should host the control while no window is open; null means undocked.
        /// </summary>
        private static ServiceDockControl _currentDock;

        public static ServiceDockModel GlobalServiceDockModel
        {
            get
            {
                if (_globalServiceControl == null)
                    _globalServiceControl = new WPF_Smart.Controls.ServiceTaskInfoControl();
                return _globalServiceControl.ServiceDockModel;
            }
        }

        /// <summary>
        /// Returns null until GlobalServiceDockModel or DockServiceControl has created the control.
        /// </summary>
        public static WPF_Smart.Controls.ServiceTaskInfoControl GlobalServiceTaskInfoControl
        {
            get
            {
                return _globalServiceControl;
            }
        }

        private static ServiceWindow _serviceWindow;
        public static void OpenServiceWindow()
        {
            // An existing window is reused, so repeated calls bring the same window forward
            // instead of opening another.
            if (_serviceWindow == null)
                _serviceWindow = new ServiceWindow();
            // _serviceWindow is already set at this point, so listeners that read
            // IsServiceWindowOpen now get true.
            GlobalServiceDockModel.OnPropertyChanged("IsServiceWindowOpen", false);
            // The dock releases the control before the window takes it, so the single control has
            // only one host at a time.
            if (_currentDock != null)
                _currentDock.ServiceControl = null;
            _serviceWindow.service.ServiceControl = _globalServiceControl;
            _serviceWindow.Show();
            if (_serviceWindow.WindowState == WindowState.Minimized)
                _serviceWindow.WindowState = WindowState.Normal;
            _serviceWindow.Activate();
            // Switching Topmost on and straight off raises the window above others without leaving
            // it pinned on top.
            _serviceWindow.Topmost = true;
            _serviceWindow.Topmost = false;
            _serviceWindow.Focus();
        }

        /// <summary>
        /// Does nothing unless the window exists and still holds the control, so a second call has
        /// no effect; callClose decides whether the window itself is closed here, and the close
        /// command passes true.
        /// </summary>
        public static void CloseServiceWindow(bool callClose = false)
        {
            if (_serviceWindow != null && _serviceWindow.service.ServiceControl != null)
            {
                _serviceWindow.service.ServiceControl = null;
                if (_currentDock != null)
                    _currentDock.ServiceControl = _globalServiceControl;
                if (callClose)
                    _serviceWindow.Close();
                // Cleared before the notification so IsServiceWindowOpen reads false, and so the
                // next OpenServiceWindow builds a new window.
                _serviceWindow = null;
                GlobalServiceDockModel.OnPropertyChanged("IsServiceWindowOpen", false);
                // The main UI is enabled again and edit mode ends whenever the window is released.
                Model.Instance.MainWindow.DisableMainUI(false);
                GlobalServiceDockModel.EditMode = false;
            }
        }

        /// <summary>
        /// Passing the current dock again returns early; passing null detaches the control from the
        /// old dock and leaves it undocked.
        /// </summary>
        public static void DockServiceControl(ServiceDockControl target)
        {
            if (_globalServiceControl == null)
                _globalServiceControl = new WPF_Smart.Controls.ServiceTaskInfoControl();

            if (_currentDock == target)
                return;
            if (_currentDock != null)
                _currentDock.ServiceControl = null;
            // While the window is open the target is only recorded, and CloseServiceWindow hands
            // it the control later.
            if (target != null && _serviceWindow == null)
                target.ServiceControl = _globalServiceControl;
            _currentDock = target;
        }

        public static bool IsCurrentDock(ServiceDockControl target)
        {
            return _currentDock == target;
        }

        public bool IsServiceWindowOpen
        {
            get
            {
                return _serviceWindow != null;
            }
        }

        public System.Windows.Input.ICommand OpenServiceWindowCommand
        {
            get
            {
                // A new command is built on every read; it only forwards to the static method.
                return new RelayCommand((param) =>
                {
                    OpenServiceWindow();
                });
            }
        }

        public System.Windows.Input.ICommand CloseServiceWindowCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    CloseServiceWindow(true);
                });
            }
        }

        private bool _editMode = false;
        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                if (_editMode != value)
                {
                    _editMode = value;
                    OnPropertyChanged("EditMode", false);
                }
            }
        }

        private bool _selectedDataItem = false;
        public bool SelectedDataItem
        {
            get
            {
                return _selectedDataItem;
            }
            set
            {
                if (_selectedDataItem != value)
                {
                    _selectedDataItem = value;
                    OnPropertyChanged("SelectedDataItem", false);
                }
            }
        }

        private bool _isMultiSelection;
        public bool IsMultiSelection
        {
            get
            {
                return _isMultiSelection;
            }
            set
            {
                if (_isMultiSelection != value)
                {
                    _isMultiSelection = value;
                    OnPropertyChanged("IsMultiSelection", false);
                }
            }
        }

        private bool _isServicePerAsset;
        public bool IsServicePerAsset
        {
            get
            {
                return _isServicePerAsset;
            }
            set
            {
                if (_isServicePerAsset != value)
                {
                    _isServicePerAsset = value;
                    OnPropertyChanged("IsServicePerAsset", false);
                }
            }
        }

        private bool _isServiceClosed;
        public bool IsServiceClosed
        {
            get
            {
                return _isServiceClosed;
            }
            set
            {
                if (_isServiceClosed != value)
                {
                    _isServiceClosed = value;
                    OnPropertyChanged("IsServiceClosed", false);
                }
            }
        }
    }
}
