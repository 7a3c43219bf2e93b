/*
 * Collects, in a modal window owned by the main window, the date from which an asset's costs
 * apply, the cost per hour and the calculation method. AddCosts and EditCosts build the dialog
 * with proposed values and show it. Only when OK closes it do they copy the inputs into an
 * AssetCosts through WriteTo, which relies on the cost that OKButton_Click parsed beforehand.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Asks for the date from which an asset's costs apply, the cost per hour and the cost type.
    /// </summary>
    public partial class NewCostDialog : Window
    {
        private NewCostDialog(DateTime date, double costPerHour, CalculationMethods method)
        {
            InitializeComponent();
            Owner = Model.Instance.MainWindow;
            DatePicker.SelectedDate = date;
            CostBox.Text = costPerHour.ToString(CultureInfo.CurrentCulture);
            MethodCombo.ItemsSource = Enum.GetValues(typeof(CalculationMethods)).Cast<CalculationMethods>()
                .Select(m => new CostTypeItem(m, Model.GetSR("CalculationMethods_" + m))).ToList();
            MethodCombo.DisplayMemberPath = "Name";
            // Selects by position, which matches the method only while the enum values run 0, 1,
            // 2… in the order Enum.GetValues lists them.
            MethodCombo.SelectedIndex = (int)method;
        }

        private class CostTypeItem
        {
            public CostTypeItem(CalculationMethods method, string name)
            {
                Method = method;
                Name = name;
            }

            public CalculationMethods Method { get; }

            public string Name { get; }
        }

        /// <summary>
        /// Set by the parse in OKButton_Click and read by WriteTo after the dialog returned true.
        /// </summary>
        private double cost;

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the dialog open when the date or method is missing or the text is no number;
            // with a comma-decimal culture "12,5" gives 12.5.
            if (!DatePicker.SelectedDate.HasValue || MethodCombo.SelectedItem == null
                || !double.TryParse(CostBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out cost))
                return;
            DialogResult = true;
        }

        private void WriteTo(AssetCosts costs)
        {
            costs.DateLocal = DatePicker.SelectedDate.Value;
            costs.CostPerHour = cost;
            costs.CalculationMethodInt = (int)((CostTypeItem)MethodCombo.SelectedItem).Method;
        }

        /// <summary>
        /// New costs for the asset from today, with the cost type proposed; null when cancelled.
        /// </summary>
        public static AssetCosts AddCosts(Asset asset, CalculationMethods method)
        {
            var dialog = new NewCostDialog(DateTime.Now.Date, 0, method);
            if (dialog.ShowDialog() != true)
                return null;
            var costs = new AssetCosts { AssetID = asset.AssetID };
            dialog.WriteTo(costs);
            return costs;
        }

        /// <summary>
        /// Changes the given costs; null when cancelled, which leaves them as they were.
        /// </summary>
        public static AssetCosts EditCosts(Asset asset, AssetCosts costs)
        {
            var dialog = new NewCostDialog(costs.DateLocal, costs.CostPerHour, costs.CalculationMethod);
            if (dialog.ShowDialog() != true)
                return null;
            // Changes the passed object in place and also returns it.
            dialog.WriteTo(costs);
            return costs;
        }
    }
}
