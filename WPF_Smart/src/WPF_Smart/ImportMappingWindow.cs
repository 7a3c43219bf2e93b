using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// What the user and employee imports share: the file is read by the dialog's import control
    /// into ImportControlModel.StaticInstance, and each combo of the mapping grid picks the column
    /// its field takes.
    /// </summary>
    public abstract class ImportMappingWindow : Window
    {
        protected abstract ImportControl Importer { get; }

        protected abstract Grid Mapping { get; }

        protected ImportMappingWindow()
        {
            // Shares the file model with the import control, like the other imports.
            DataContext = ImportControlModel.StaticInstance;
            if (ImportControlModel.StaticInstance.ImportColumnNames == null)
                ImportControlModel.StaticInstance.ImportColumnNames = new ObservableCollection<String>();
            else
                ImportControlModel.StaticInstance.ImportColumnNames.Clear();
        }

        /// <summary>
        /// Reads the file named in ImportControlModel.StaticInstance.ImportFileName; false when it
        /// is missing or cannot be read.
        /// </summary>
        public bool FileNameChanged()
        {
            string fileName = ImportControlModel.StaticInstance.ImportFileName;
            if (fileName == null || !File.Exists(fileName))
                return false;

            bool read = Path.GetExtension(fileName).ToLower() == ".csv"
                ? Importer.importCSV(fileName, "auto")
                : Importer.ReadXLS(fileName);
            if (!read)
                return false;

            foreach (UIElement element in Mapping.Children)
            {
                ComboBox combo = element as ComboBox;
                if (combo != null)
                    combo.SelectedIndex = BestMatch(LabelOf(combo));
            }
            return true;
        }

        private string LabelOf(ComboBox combo)
        {
            foreach (UIElement element in Mapping.Children)
            {
                if (element is Label label && Grid.GetRow(label) == Grid.GetRow(combo))
                    return (string)label.Content;
            }
            return "";
        }

        /// <summary>
        /// Position of the column whose name is the title (compared as CleanString.Radical); 0,
        /// "not mapped", without one.
        /// </summary>
        private int BestMatch(string title)
        {
            title = CleanString.Radical(title, "", false);
            for (int i = 0; i < ImportControlModel.StaticInstance.ImportColumnNames.Count; i++)
            {
                if (CleanString.Radical(ImportControlModel.StaticInstance.ImportColumnNames[i], "", false).CompareTo(title) == 0)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// The cell of the column picked in the combo; null when none is picked. Combo position 0
        /// is "not mapped", so position n is file column n - 1.
        /// </summary>
        protected static string Cell(DataRow row, ComboBox combo)
        {
            int column = combo.SelectedIndex - 1;
            if (column < 0 || column >= row.Table.Columns.Count)
                return null;
            return row[column].ToString().Trim();
        }
    }
}
