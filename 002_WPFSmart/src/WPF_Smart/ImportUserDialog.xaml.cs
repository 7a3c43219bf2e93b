using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Imports users from a CSV or Excel file: each field takes the column picked for it (at
    /// first the column named like the field), and every row with a user name becomes a new user
    /// without a password; the password is set later in the user form.
    /// </summary>
    public partial class ImportUserDialog : Window
    {
        public ImportUserDialog()
        {
            // Shares the file model with the import control, like the other imports.
            DataContext = ImportControlModel.StaticInstance;
            InitializeComponent();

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
                ? importcontrol.importCSV(fileName, "auto")
                : importcontrol.ReadXLS(fileName);
            if (!read)
                return false;

            foreach (UIElement element in MappingGrid.Children)
            {
                ComboBox combo = element as ComboBox;
                if (combo != null)
                    combo.SelectedIndex = BestMatch(LabelOf(combo));
            }
            return true;
        }

        private string LabelOf(ComboBox combo)
        {
            foreach (UIElement element in MappingGrid.Children)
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
        private static string Cell(DataRow row, ComboBox combo)
        {
            int column = combo.SelectedIndex - 1;
            if (column < 0 || column >= row.Table.Columns.Count)
                return null;
            return row[column].ToString().Trim();
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            DataTable data = ImportControlModel.StaticInstance.ImportFileData;
            if (data == null)
                return;

            ImportButton.IsEnabled = false;
            int created = 0;
            int failed = 0;
            foreach (DataRow row in data.Rows)
            {
                string username = Cell(row, ComboUsername);
                if (string.IsNullOrEmpty(username))
                    continue;

                User user = new User()
                {
                    Username = username,
                    Surname = Cell(row, ComboSurname) ?? "",
                    Firstname = Cell(row, ComboFirstname),
                    EMail = Cell(row, ComboEMail),
                    Mobile = Cell(row, ComboMobile),
                };
                user.FillResourceRights();
                if (DataModel.Instance.Client.CreateUser(user) != null)
                    created++;
                else
                    failed++;
            }

            string message = string.Format("{0} Benutzer importiert.", created);
            if (failed > 0)
                message += Environment.NewLine + string.Format("{0} Benutzer konnten nicht angelegt werden: {1}", failed, DataModel.Instance.Client.LastError_Message);
            MessageBox.Show(message, Title);
            Close();
        }
    }
}
