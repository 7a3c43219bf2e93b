/*
 * Handles creating and editing tracker types, which are held in the shared
 * Model.Instance.SelectedTrackerType. The createMode flag selects the behaviour. Adding puts a new
 * TrackerType into the selection and locks the main UI and the list. Saving in create mode unlocks
 * them only if the controller reports success, while cancelling drops the selection and unlocks.
 * Each edit of the name text box disables saving when the name is empty or already taken by
 * another type, ignoring case.
 */
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für TrackerTypeControl.xaml
    /// </summary>
    public partial class TrackerTypeControl : UserControl
    {
        /// <summary>
        /// True from Add until a successful create or Cancel. While it is true, list selection
        /// changes do not touch the buttons.
        /// </summary>
        private bool createMode;

        public TrackerTypeControl()
        {
            InitializeComponent();
            lvTrackerTypes.SelectionChanged += LvTrackerTypes_SelectionChanged;
        }

        private void LvTrackerTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!createMode)
            {
                btSaveTrackerType.Visibility = Model.Instance.SelectedTrackerType != null ? Visibility.Visible : Visibility.Collapsed;
                // Outside create mode, Save and Cancel are shown only while a tracker type is
                // selected.
                btCancel.Visibility = Model.Instance.SelectedTrackerType != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void btAddType_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.SelectedTrackerType = new TrackerType();
            createMode = true;
            Model.Instance.MainWindow.DisableMainUI(true);
            lvTrackerTypes.IsEnabled = false;
            btSaveTrackerType.Visibility = Visibility.Visible;
            btCancel.Visibility = Visibility.Visible;
            btAddType.IsEnabled = false;
        }

        private void btSaveTrackerType_Click(object sender, RoutedEventArgs e)
        {
            if (createMode)
            {
                // If the create fails, create mode and the UI lock stay in place so the entry can
                // be corrected or cancelled.
                if (Model.Instance.Controller.CreateTrackerType())
                {
                    createMode = false;
                    Model.Instance.MainWindow.DisableMainUI(false);
                    lvTrackerTypes.IsEnabled = true;
                    btAddType.IsEnabled = true;
                }
            }
            else
            {
                Model.Instance.Controller.SaveTrackerType();
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            createMode = false;
            // This clears the selection in edit mode as well, not only when a new type is being
            // created.
            Model.Instance.SelectedTrackerType = null;
            lvTrackerTypes.IsEnabled = true;
            btAddType.IsEnabled = true;
            Model.Instance.MainWindow.DisableMainUI(false);
        }

        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool enableSave = true;
            if (string.IsNullOrEmpty(tbName.Text))
            {
                enableSave = false;
            }
            else
            {
                foreach (TrackerType tt in Model.Instance.TrackerTypes)
                {
                    // ReferenceEquals skips the type being edited, so keeping its own name is not
                    // counted as a duplicate. Typing "alpha" while another type is named "Alpha"
                    // disables Save.
                    if (!ReferenceEquals(tt, Model.Instance.SelectedTrackerType) && string.Compare(tt.Name, tbName.Text, true) == 0)
                    {
                        enableSave = false;
                        break;
                    }
                }
            }

            btSaveTrackerType.IsEnabled = enableSave;
        }
    }

    public class TrackerTimestampType
    {
        /// <summary>
        /// Each value is nullable, so one that is not set holds null rather than zero.
        /// </summary>
        public int? TrackerStatus { get; set; }

        public int? ExtendedType { get; set; }

        public int? ReportType { get; set; }

        public string Name { get; set; }
    }
}
