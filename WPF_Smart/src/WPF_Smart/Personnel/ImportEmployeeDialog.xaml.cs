/*
 * Builds one new employee from each row of the file data held by the import control's shared model
 * and creates them on the server one after another. It then reports the counts and closes the
 * dialog. Which column feeds each field comes from the matching combo box, read through Cell.
 */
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
    /// Imports employees from a CSV or Excel file: each field takes the column picked for it (at
    /// first the column named like the field), and every row with a last name becomes a new
    /// employee.
    /// </summary>
    public partial class ImportEmployeeDialog : ImportMappingWindow
    {
        public ImportEmployeeDialog()
        {
            InitializeComponent();
        }

        protected override ImportControl Importer { get { return importcontrol; } }

        protected override Grid Mapping { get { return MappingGrid; } }

        private async void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // With no file data there is nothing to import, and the dialog stays open.
            DataTable data = ImportControlModel.StaticInstance.ImportFileData;
            if (data == null)
                return;

            // The button stays disabled so a second click cannot start another run during the
            // awaited calls; the dialog closes at the end.
            ImportButton.IsEnabled = false;
            int created = 0;
            int failed = 0;
            foreach (DataRow row in data.Rows)
            {
                string lastName = Cell(row, ComboLastName);
                // Rows without a last name count as neither created nor failed.
                if (string.IsNullOrEmpty(lastName))
                    continue;

                Employee employee = new Employee()
                {
                    LastName = lastName,
                    FirstName = Cell(row, ComboFirstName),
                    CostCenter = Cell(row, ComboCostCenter),
                    EMail = Cell(row, ComboEMail),
                    Phone = Cell(row, ComboPhone),
                    Role = Cell(row, ComboRole),
                };
                // Each create is awaited before the next row, and a null result counts as a
                // failure.
                if (await DataModel.Instance.Client.CreateEmployeeAsync(employee) != null)
                    created++;
                else
                    failed++;
            }

            string message = string.Format("{0} Mitarbeiter importiert.", created);
            // The error text is read once after the loop, so only the last failure's message
            // shows; for example, 8 created and 2 failed gives two lines with that one message.
            if (failed > 0)
                message += Environment.NewLine + string.Format("{0} Mitarbeiter konnten nicht angelegt werden: {1}", failed, DataModel.Instance.Client.LastError_Message);
            MessageBox.Show(message, Title);
            Close();
        }
    }
}
