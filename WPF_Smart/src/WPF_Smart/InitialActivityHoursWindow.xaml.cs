using System.Globalization;
using System.Windows;

namespace WPF_Smart
{
    /// <summary>
    /// Asks for the operating hours an asset has when an active tracker is linked to it, which
    /// the tracker's counts go on from. An empty field answers null.
    /// </summary>
    public partial class InitialActivityHoursWindow : Window
    {
        public InitialActivityHoursWindow()
        {
            InitializeComponent();
            HoursBox.Focus();
        }

        /// <summary>
        /// The hours shown at the start and, after OK, the hours entered.
        /// </summary>
        public double? ActivityHours
        {
            get
            {
                double hours;
                if (double.TryParse(HoursBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out hours))
                    return hours;
                return null;
            }
            set { HoursBox.Text = value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : ""; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(HoursBox.Text) && ActivityHours == null)
            {
                MessageBox.Show(Model.GetSR("KeineZahl"), Model.GetSR("Warnung"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }
}
