using System;
using System.Windows;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// The application's controller, Model.Instance.Controller: sign-in, the navigation between the
    /// screens and the actions the screens hand on. The members each area of the program uses stand
    /// in the partial files beside this one.
    /// </summary>
    public partial class AppController
    {
        /// <summary>
        /// The session handed over on the command line is taken once only; a change of user
        /// signs in anew.
        /// </summary>
        bool _startupSessionTaken;

        public AppController()
        {
            // The password rules are global configuration, which is there once the data has
            // loaded.
            DataModel.Instance.OnDataLoaded += PWDPolicy.singleton.UpdateValues;
        }

        #region sign-in
        /// <summary>
        /// Signs in: with the session the program was handed when it is still valid, else with
        /// user and password in the login window (after asking for the server when none is
        /// set). A change of user ends the open session first. False when the user cancels.
        /// </summary>
        public bool Login()
        {
            DataModel dataModel = DataModel.Instance;
            if (dataModel.Client != null && dataModel.Client.CurrentUser != null)
            {
                // The screens save and clear their state while the old session still holds.
                dataModel.AppShutdown(false);
                dataModel.Client.Logout();
            }

            bool signedIn = false;
            if (dataModel.StartedByLoader && !_startupSessionTaken)
            {
                _startupSessionTaken = true;
                if (dataModel.StartupExpire > DateTime.Now)
                    signedIn = dataModel.ResumeSession(dataModel.ServerSetting, dataModel.StartupSessionID);
            }

            if (!signedIn)
            {
                if (string.IsNullOrEmpty(Model.Instance.ServerSetting))
                    Model.Instance.ServerSetting = Model.Instance.Settings.ServerSetting;
                if (string.IsNullOrEmpty(Model.Instance.ServerSetting) && !AskServer(null))
                    return false;
                if (new LoginWindow().ShowDialog() != true)
                    return false;
            }

            SignedIn();
            return true;
        }

        /// <summary>
        /// Asks for the server (ServerNameInputWindow checks it); on cancel the server stays as
        /// it was.
        /// </summary>
        public bool AskServer(Window owner)
        {
            string server = Model.Instance.ServerSetting;
            var window = new ServerNameInputWindow();
            if (owner != null)
                window.Owner = owner;
            if (window.ShowDialog() == true)
                return true;
            Model.Instance.ServerSetting = server;
            return false;
        }

        /// <summary>
        /// What follows every sign-in: the dispatch helper of the business objects, the server
        /// remembered, and the offer of a newer client when the server has one.
        /// </summary>
        void SignedIn()
        {
            ElneRel.SmartDispo.BusinessObjects.Common.DispoHelper = new Controls.DispoHelper();

            string server = Model.Instance.ServerSetting;
            using (var serviceClient = new ServiceClient(server, true))
            {
                Model.Instance.ServerVersion = serviceClient.GetVersion();
            }

            AppSettings settings = Model.Instance.Settings;
            settings.ServerSetting = server;
            settings.RememberServer(server);
            settings.SaveSettings();

            Version available;
            Version own;
            if (Version.TryParse(Model.Instance.Client.AvailableClientVersion ?? "", out available)
                && Version.TryParse(Model.Instance.AssemblyVersion, out own)
                && available > own)
            {
                new UpdateWindow().ShowDialog();
            }
        }
        #endregion
    }
}
