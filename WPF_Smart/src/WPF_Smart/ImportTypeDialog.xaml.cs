/*
 * Maps the columns of a CSV or Excel file onto asset-type fields and attributes, then creates or
 * updates asset types row by row. FileNameChanged must run first: it loads the file into the
 * shared ImportControlModel, preselects the fixed combos, and builds one label and combo per live
 * attribute type, recording each pair in attributeCombos. ImportButton_Click then reads each data
 * row through Cell and those pairs, matches existing types by trimmed name and manufacturer, and
 * sends a create or an update to the client, counting the outcomes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Imports asset types from the file in ImportControlModel.StaticInstance: name,
    /// manufacturer, symbol, attribute group (by name) and the type attributes, each from the
    /// column chosen for it. A type with the same name and manufacturer (any case) is updated,
    /// others are created.
    /// </summary>
    public partial class ImportTypeDialog : Window
    {
        /// <summary>
        /// Rebuilt on every successful file read, so the import only uses the attribute combos of
        /// the grid now shown.
        /// </summary>
        private readonly List<Tuple<AttributeType, ComboBox>> attributeCombos = new List<Tuple<AttributeType, ComboBox>>();

        public ImportTypeDialog()
        {
            DataContext = ImportControlModel.StaticInstance;
            InitializeComponent();
        }

        /// <summary>
        /// Reads the chosen file and proposes the columns whose names match the fields; false when
        /// it cannot be read.
        /// </summary>
        public bool FileNameChanged()
        {
            string fileName = ImportControlModel.StaticInstance.ImportFileName;
            if (fileName == null || !File.Exists(fileName))
                return false;
            // Only a ".csv" extension (any case) goes to the CSV reader; every other extension is
            // handed to the Excel reader.
            bool read = Path.GetExtension(fileName).ToLower() == ".csv"
                ? importcontrol.importCSV(fileName, "auto")
                : importcontrol.ReadXLS(fileName);
            if (!read)
                return false;

            ComboName.SelectedIndex = BestMatch("Name");
            ComboManu.SelectedIndex = BestMatch("Hersteller");
            ComboIcon.SelectedIndex = BestMatch("Symbol");
            ComboGroup.SelectedIndex = BestMatch("Attributgruppe");

            // Rows, children and pairs are all cleared together, so reading a second file leaves
            // no stale attribute rows behind.
            AttributeGrid.Children.Clear();
            AttributeGrid.RowDefinitions.Clear();
            attributeCombos.Clear();
            foreach (AttributeType type in Model.Instance.GetAttributeTypes(EntityTypes.etAssetType).Where(t => !t.DeletedAt.HasValue).OrderBy(t => t.Name))
            {
                int row = AttributeGrid.RowDefinitions.Count;
                AttributeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new Label { Content = type.Name };
                var combo = new ComboBox { Margin = new Thickness(2, 1, 2, 1), ItemsSource = ImportControlModel.StaticInstance.ImportColumnNames, SelectedIndex = BestMatch(type.Name) };
                Grid.SetRow(label, row);
                Grid.SetRow(combo, row);
                Grid.SetColumn(combo, 1);
                AttributeGrid.Children.Add(label);
                AttributeGrid.Children.Add(combo);
                attributeCombos.Add(Tuple.Create(type, combo));
            }
            return true;
        }

        /// <summary>
        /// The position of the column named like the title (compared as CleanString.Radical
        /// does), 0 ("not mapped") when there is none.
        /// </summary>
        private int BestMatch(string title)
        {
            string wanted = CleanString.Radical(title, "", false);
            var names = ImportControlModel.StaticInstance.ImportColumnNames;
            // Starts at 1 because position 0 is the "not mapped" entry and must never be chosen as
            // a match; the first matching column wins.
            for (int i = 1; i < names.Count; i++)
            {
                if (CleanString.Radical(names[i], "", false) == wanted)
                    return i;
            }
            return 0;
        }

        private static string Cell(DataRow row, ComboBox combo)
        {
            // Combo position n is file column n - 1, so position 3 reads column 2. A cell whose
            // value is not a string reads as "".
            return combo.SelectedIndex > 0 ? (row[combo.SelectedIndex - 1] as string ?? "").Trim() : null;
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // The name is the key for matching and creating, so nothing is imported until its
            // column is picked.
            if (ComboName.SelectedIndex < 1)
            {
                MessageBox.Show(Model.GetSR("ErrorMessageTyp"), Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var client = Model.Instance.Client;
            int created = 0, updated = 0, failed = 0;
            foreach (DataRow row in ImportControlModel.StaticInstance.ImportFileData.Rows)
            {
                string name = Cell(row, ComboName);
                if (string.IsNullOrEmpty(name))
                    continue;
                string manufacturer = Cell(row, ComboManu) ?? "";
                // Stored names and manufacturers are trimmed and compared ignoring case, so "Pump
                // " by "ACME" matches a row with "pump" and "acme"; a missing manufacturer only
                // matches an empty one.
                AssetType known = Model.Instance.AssetTypes.FirstOrDefault(t => string.Equals((t.Name ?? "").Trim(), name, StringComparison.CurrentCultureIgnoreCase)
                    && string.Equals((t.Manufacturer ?? "").Trim(), manufacturer, StringComparison.CurrentCultureIgnoreCase));
                // A known type is fetched fresh from the client before it is changed; if that
                // fetch returns null, the row counts as failed.
                AssetType type = known == null ? new AssetType { Name = name, Manufacturer = manufacturer } : client.GetAssetType(known.AssetTypeID);
                if (type == null)
                {
                    failed++;
                    continue;
                }
                string symbol = Cell(row, ComboIcon);
                // An empty symbol cell keeps the stored symbol rather than clearing it.
                if (!string.IsNullOrEmpty(symbol))
                    type.Symbol = symbol;
                string group = Cell(row, ComboGroup);
                AttributeGroup attributeGroup = string.IsNullOrEmpty(group) ? null
                    : Model.Instance.AttributeGroups.FirstOrDefault(g => string.Equals(g.Name, group, StringComparison.CurrentCultureIgnoreCase));
                // A group name that matches no attribute group leaves the type's group unchanged.
                if (attributeGroup != null)
                    type.AttributeGroupID = attributeGroup.AttributeGroupID;
                foreach (var attribute in attributeCombos.Where(a => a.Item2.SelectedIndex > 0))
                    ImportControl.UpdateAttrib(type, attribute.Item1, attribute.Item1.AttributeTypeID, row[attribute.Item2.SelectedIndex - 1]);

                // A null result from either create or update counts the row as failed.
                AssetType stored = known == null ? client.CreateAssetType(type) : client.UpdateAssetType(type);
                if (stored == null)
                    failed++;
                else if (known == null)
                    created++;
                else
                    updated++;
            }
            MessageBox.Show(this, string.Format(Model.GetSR("ImportTypeResult"), created, updated, failed), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
        }
    }
}
