using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;

namespace WPF_Smart
{
    /// <summary>
    /// The application's model: the singleton the screens and their XAML bind to. The data lives in
    /// DataModel, which this class hands on to; what only the user interface needs is kept here.
    /// The members each area of the program uses stand in the partial files beside this one.
    /// </summary>
    public partial class Model : PropertyNotifyBase
    {
        static Model _instance;

        public static Model Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Model();
                return _instance;
            }
        }

        private Model()
        {
            Controller = new AppController();
            Settings = AppSettings.Default;
            Config = new Config();
            UserConfig = new UserConfig();
            DataModel.Instance.OnDataLoaded += ReadColors;
        }

        /// <summary>
        /// Looks up a string of the application's resources; a key without an entry comes back as
        /// it is.
        /// </summary>
        public static string GetSR(string key)
        {
            var text = Application.Current == null ? null : Application.Current.TryFindResource(key) as string;
            return text ?? key;
        }

        #region parts of the application
        public AppController Controller { get; private set; }
        public AppSettings Settings { get; private set; }
        public Config Config { get; private set; }
        public UserConfig UserConfig { get; private set; }
        public MainWindow MainWindow { get; set; }

        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string ServerVersion { get; set; }
        #endregion

        #region licence
        /// <summary>
        /// False when the server gave no licence or its validity is past.
        /// </summary>
        public bool DateOK
        {
            get
            {
                var license = Client == null ? null : Client.License;
                return license != null && license.ValidUntil >= DateTime.Now;
            }
        }

        /// <summary>
        /// Whether the licence allows one more asset: false without a licence, or when the assets
        /// already reach its asset count.
        /// </summary>
        public bool NewAssetOK
        {
            get
            {
                var license = Client == null ? null : Client.License;
                return license != null && DataModel.Instance.AssetList.Count < license.AssetCount;
            }
        }
        #endregion

        #region data of the data model
        public CachedClient Client { get { return DataModel.Instance.Client; } }
        public DataCache DataCache { get { return DataModel.Instance.DataCache; } }
        public User CurrentUser { get { return DataModel.Instance.CurrentUser; } }
        public UserRights CurrentUserRights { get { return DataModel.Instance.CurrentUserRights; } }
        public EntityCollection<User> UserList { get { return DataModel.Instance.UserList; } }
        public bool DataLoaded { get { return DataModel.Instance.DataLoaded; } }
        public bool ServerLocked { get { return DataModel.Instance.ServerLocked; } }

        public string ServerSetting
        {
            get { return DataModel.Instance.ServerSetting; }
            set
            {
                DataModel.Instance.ServerSetting = value;
                OnPropertyChanged(nameof(ServerSetting));
            }
        }

        public EntityCollection<Configuration> UserConfigurations { get { return DataModel.Instance.UserConfigurations; } }

        /// <summary>
        /// The global configuration entries (those of no user).
        /// </summary>
        public EntityCollection<Configuration> Configurations { get { return DataModel.Instance.Configurations; } }

        public bool SetUserConfiguration(string name, bool value) { return DataModel.Instance.SetUserConfiguration(name, value); }
        public bool SetUserConfiguration(string name, long value) { return DataModel.Instance.SetUserConfiguration(name, value); }
        public bool SetUserConfiguration(string name, double value) { return DataModel.Instance.SetUserConfiguration(name, value); }
        public bool SetUserConfiguration(string name, string value) { return DataModel.Instance.SetUserConfiguration(name, value); }
        public Task<bool> SetUserConfigurationAsync(string name, bool value) { return DataModel.Instance.SetUserConfigurationAsync(name, value); }
        public Task<bool> SetUserConfigurationAsync(string name, string value) { return DataModel.Instance.SetUserConfigurationAsync(name, value); }
        public string GetUserConfiguration(string name) { return DataModel.Instance.GetUserConfiguration(name); }

        public string GetConfiguration(string name) { return DataModel.Instance.GetConfiguration(name); }
        public bool SetConfiguration(string name, string value) { return DataModel.Instance.SetConfiguration(name, value); }
        #endregion
    }
}
