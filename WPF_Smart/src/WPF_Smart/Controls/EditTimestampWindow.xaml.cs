using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Edits the time, location and amount of a tracker timestamp; the caller saves it when the
    /// dialog returns true.
    /// </summary>
    public partial class EditTimestampWindow : Window
    {
        public EditTimestampWindow()
        {
            InitializeComponent();
        }

        public TrackerTimestamp CurrentTimestamp
        {
            get { return ((ViewTimestampModel)DataContext).CurrentTimestamp; }
            set { ((ViewTimestampModel)DataContext).CurrentTimestamp = value; }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
