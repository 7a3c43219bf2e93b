using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Edits times, type and location of a timeline span; the caller hands in a copy and applies
    /// it after OK.
    /// </summary>
    public partial class EditTimeLineSpanWindow : Window
    {
        private TimeLineSpan _span;

        public EditTimeLineSpanWindow()
        {
            InitializeComponent();
            TypeCombo.ItemsSource = Model.Instance.SpanTypes;
        }

        public TimeLineSpan Span
        {
            get { return _span; }
            set
            {
                _span = value;
                FromPicker.SelectedDateTime = value.from;
                UntilPicker.SelectedDateTime = value.until;
                TypeCombo.SelectedItem = value.spantype;
                LocationCombo.SelectedLocation = value.location;
            }
        }

        /// <summary>
        /// Both times are needed; a span keeps its type and location when none is chosen.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (FromPicker.SelectedDateTime == null || UntilPicker.SelectedDateTime == null)
                return;
            _span.from = FromPicker.SelectedDateTime.Value;
            _span.until = UntilPicker.SelectedDateTime.Value;
            if (TypeCombo.SelectedItem is SpanType)
                _span.spantype = (SpanType)TypeCombo.SelectedItem;
            if (LocationCombo.SelectedLocation != null)
                _span.location = LocationCombo.SelectedLocation;
            DialogResult = true;
        }
    }
}
