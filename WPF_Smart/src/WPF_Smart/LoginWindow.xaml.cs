using System.Windows;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Sign-in with user and password at the server of Model.Instance.ServerSetting. The logins
    /// remembered per server (PWDSafe) are kept in the local settings.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            DataContext = Model.Instance;
            InitializeComponent();
            string safe = Model.Instance.Settings.LoginSafe;
            PWDSafe.Instance.SetData(string.IsNullOrEmpty(safe) ? null : safe);
            FillRemembered();
        }

        /// <summary>
        /// Fills in what is remembered for the server; a login kept without password ticks no
        /// "remember".
        /// </summary>
        private void FillRemembered()
        {
            string server = Model.Instance.ServerSetting;
            if (string.IsNullOrEmpty(server) || !PWDSafe.Instance.HasEntry(server))
                return;
            UserBox.Text = PWDSafe.Instance.GetLogin(server);
            PasswordBox.Password = PWDSafe.Instance.GetPWD(server);
            RememberBox.IsChecked = PasswordBox.Password.Length > 0;
        }

        private void ServerButton_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Instance.Controller.AskServer(this))
                FillRemembered();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            string server = Model.Instance.ServerSetting;
            if (!DataModel.Instance.Login(server, UserBox.Text, PasswordBox.Password))
            {
                string message = DataModel.Instance.Client == null ? null : DataModel.Instance.Client.LastError_Message;
                MessageBox.Show(string.IsNullOrEmpty(message) ? "Die Anmeldung ist fehlgeschlagen." : message, "Anmelden", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Without "remember" only the user name is kept for the server.
            PWDSafe.Instance.Write(server, UserBox.Text, RememberBox.IsChecked == true ? PasswordBox.Password : "");
            Model.Instance.Settings.LoginSafe = PWDSafe.Instance.GetData();
            DialogResult = true;
        }
    }
}
