/*
 * Lets the user map each location field to a column of an imported table, then creates one
 * location per table row. The constructor builds one label and combo box per entry of Fields.
 * FileNameChanged must read a file and preset the combos before ImportButton_Click finds data. In
 * every combo, the selected index minus one is the table column, so index 0 means no column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Imports locations from the table file named in ImportControlModel.StaticInstance: each
    /// field of a location is taken from the column chosen for it, preset by the column titles of
    /// the location export. Rows without a name, and names that exist already, are skipped.
    /// </summary>
    public partial class ImportLocationDialog : Window
    {
        /// <summary>
        /// How each field is set from text, in the order of the export's columns (TableHeader).
        /// </summary>
        static readonly Action<Location, string>[] Fields =
        {
            (l, v) => l.Name = v,
            (l, v) => l.Description = v,
            (l, v) => l.AddressObject.Street = v,
            (l, v) => l.AddressObject.Zip = v,
            (l, v) => l.AddressObject.City = v,
            (l, v) => l.AddressObject.Country = v,
            (l, v) => l.AddressObject.Comment = v,
            (l, v) => l.StartDateLocal = ParseDate(v),
            (l, v) => l.EndDateLocal = ParseDate(v),
            (l, v) => l.LocationType = Math.Max(0, Model.Instance.LocationTypeList.IndexOf(v)),
            (l, v) => l.ContactPerson = v,
            (l, v) => l.CostCenter = v,
            (l, v) => l.Longitude = ParseDouble(v),
            (l, v) => l.Latitude = ParseDouble(v),
        };

        /// <summary>
        /// Must hold at least as many titles as Fields has entries, since title i labels field i.
        /// </summary>
        readonly string[] titles = (string[])Application.Current.FindResource("TableHeader");
        readonly List<ComboBox> combos = new List<ComboBox>();

        public ImportLocationDialog()
        {
            DataContext = ImportControlModel.StaticInstance;
            InitializeComponent();
            // The loop adds combos in Fields order, so combos[i] always belongs to Fields[i] and
            // titles[i].
            for (int i = 0; i < Fields.Length; i++)
            {
                ColumnGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new Label { Content = titles[i] };
                var combo = new ComboBox { Margin = new Thickness(2, 1, 2, 1), ItemsSource = ImportControlModel.StaticInstance.ImportColumnNames };
                // combos.Count is still i here, so label and combo share grid row i.
                Grid.SetRow(label, combos.Count);
                Grid.SetRow(combo, combos.Count);
                Grid.SetColumn(combo, 1);
                ColumnGrid.Children.Add(label);
                ColumnGrid.Children.Add(combo);
                combos.Add(combo);
            }
        }

        /// <summary>
        /// Reads the file named in ImportControlModel.StaticInstance; false when it is missing or
        /// cannot be read.
        /// </summary>
        public bool FileNameChanged()
        {
            string fileName = ImportControlModel.StaticInstance.ImportFileName;
            if (fileName == null || !File.Exists(fileName))
                return false;
            // Other extensions, and reader failures, leave the combos unchanged and return false.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".csv":
                    if (!importcontrol.importCSV(fileName, "auto"))
                        return false;
                    break;
                case ".xls":
                case ".xlsx":
                    if (!importcontrol.ReadXLS(fileName))
                        return false;
                    break;
                default:
                    return false;
            }
            for (int i = 0; i < Fields.Length; i++)
            {
                // The column list is set again here because reading the file refreshes
                // ImportColumnNames.
                combos[i].ItemsSource = ImportControlModel.StaticInstance.ImportColumnNames;
                combos[i].SelectedIndex = BestMatch(titles[i]);
            }
            return true;
        }

        /// <summary>
        /// The first column whose cleaned title equals the cleaned title given; 0 (no column)
        /// when there is none.
        /// </summary>
        private static int BestMatch(string title)
        {
            // Both sides pass through the same cleaning, so titles that differ only in what it
            // strips still match.
            title = CleanString.Radical(title, "", false);
            var names = ImportControlModel.StaticInstance.ImportColumnNames;
            for (int i = 0; i < names.Count; i++)
                if (CleanString.Radical(names[i], "", false).CompareTo(title) == 0)
                    return i;
            // Index 0 is the no-column entry, so an unmatched field stays unmapped.
            return 0;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            DataTable data = ImportControlModel.StaticInstance.ImportFileData;
            // combos[0] maps the name, which every location needs; without a name column, no row
            // could be imported.
            if (data == null || data.Rows.Count < 1 || combos[0].SelectedIndex < 1)
            {
                MessageBox.Show(Model.GetSR("ImportLocationsNoName"), Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The set also takes each name created below, so a name repeated in the file is
            // imported once and later rows are skipped.
            var names = new HashSet<string>(Model.Instance.LocationList.Select(l => l.Name));
            int created = 0, skipped = 0;
            foreach (DataRow row in data.Rows)
            {
                var location = new Location();
                for (int i = 0; i < Fields.Length; i++)
                {
                    // Index 0 gives column -1, and so an empty value.
                    int column = combos[i].SelectedIndex - 1;
                    // An index beyond the table's columns also gives an empty value. Empty,
                    // trimmed values leave the field at its default.
                    string value = column >= 0 && column < data.Columns.Count ? Convert.ToString(row[column]).Trim() : "";
                    if (value.Length > 0)
                        Fields[i](location, value);
                }
                // A row counts as skipped when it has no name, its name exists, or
                // DoCreateLocation returns null.
                if (string.IsNullOrEmpty(location.Name) || names.Contains(location.Name) || Model.Instance.Controller.DoCreateLocation(location) == null)
                {
                    skipped++;
                    continue;
                }
                names.Add(location.Name);
                created++;
            }
            MessageBox.Show(string.Format(Model.GetSR("ImportLocationsDone"), created, skipped), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
        }

        private static DateTime? ParseDate(string text)
        {
            DateTime date;
            // Uses the user's culture; text that does not parse leaves the date empty (null).
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
        }

        private static double ParseDouble(string text)
        {
            double value;
            // A comma becomes a decimal point, so "12,5" gives 12.5. "1.234,5" becomes "1.234.5",
            // fails and gives 0, as any unparseable text does.
            return double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
