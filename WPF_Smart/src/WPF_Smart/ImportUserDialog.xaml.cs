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
    public partial class ImportUserDialog : ImportMappingWindow
    {
        public ImportUserDialog()
        {
            InitializeComponent();
        }

        protected override ImportControl Importer { get { return importcontrol; } }

        protected override Grid Mapping { get { return MappingGrid; } }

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
