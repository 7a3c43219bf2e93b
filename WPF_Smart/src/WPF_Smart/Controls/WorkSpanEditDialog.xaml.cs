using System.Windows;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Edits the start and end of one work span in place; the caller checks the result after OK.
    /// </summary>
    public partial class WorkSpanEditDialog : Window
    {
        private WorkSpan _editWorkSpan;

        public WorkSpanEditDialog()
        {
            InitializeComponent();
        }

        public WorkSpan EditWorkSpan
        {
            get { return _editWorkSpan; }
            set
            {
                _editWorkSpan = value;
                DataContext = value;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
