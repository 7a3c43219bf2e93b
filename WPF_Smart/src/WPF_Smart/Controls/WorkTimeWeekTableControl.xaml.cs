using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The week of a work time shift: its name and colours, and one day control per weekday (and
    /// holidays), whose edits go through model into the shift.
    /// </summary>
    public partial class WorkTimeWeekTableControl : UserControl
    {
        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register("Selection", typeof(WorkTimeSelection), typeof(WorkTimeWeekTableControl),
                new PropertyMetadata(null));

        public WorkTimeWeekTableControl()
        {
            // Saturday, Sunday and holidays are shown as free days.
            model = new WorkTimeWeekTableModel(true);
            InitializeComponent();
        }

        public WorkTimeWeekTableModel model { get; private set; }

        /// <summary>
        /// The span selection shared by the day controls.
        /// </summary>
        public WorkTimeSelection Selection
        {
            get { return (WorkTimeSelection)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }
    }
}
