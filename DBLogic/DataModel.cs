using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// The data of the client: the session (Client, CurrentUser), the lists the screens show, kept
    /// current by the DataCache, the lookups and the configuration. One instance for the
    /// program; the lists and the cache live as long as it, a sign-in fills them anew.
    /// </summary>
    public class DataModel
    {
        public delegate void DataLoadedHandler();

        #region Singleton

        static readonly object _instanceLock = new object();
        static DataModel _instance;

        public static DataModel Instance
        {
            get
            {
                lock (_instanceLock)
                    return _instance ?? (_instance = new DataModel());
            }
        }

        DataModel()
        {
            DataCache = new DataCache();
            AssetList = new EntityCollection<Asset>(DataCache);
            LocationList = new EntityCollection<Location>(DataCache);
            TrackerList = new EntityCollection<Tracker>(DataCache);
            UserList = new EntityCollection<User>(DataCache);
            UserGroupList = new EntityCollection<UserGroup>(DataCache);
            AttributeGroups = new EntityCollection<AttributeGroup>(DataCache);
            ServiceTypeList = new EntityCollection<ServiceType>(DataCache);
            AssetAvailabilities = new EntityCollection<AssetAvailability>(DataCache);
            FormList = new EntityCollection<Form>(DataCache);
            CrewList = new EntityCollection<Crew>(DataCache);
            EmployeeList = new EntityCollection<Employee>(DataCache);
            EnumerationsList = new EntityCollection<Enumerations>(DataCache);
            WorkTimeShiftList = new EntityCollection<WorkTimeShift>(DataCache);
            UserConfigurations = new EntityCollection<Configuration>(DataCache, c => c.UserID != null);
            Configurations = new EntityCollection<Configuration>(DataCache, c => c.UserID == null);
        }

        #endregion

        #region Events

        /// <summary>
        /// After a sign-in, when the first load of the lists is done.
        /// </summary>
        public event DataLoadedHandler OnDataLoaded;

        /// <summary>
        /// The first of the two shutdown events: screens hand their state to the configuration,
        /// which OnShutdown handlers then save.
        /// </summary>
        public event Action OnBeforeShutdown;

        public event Action OnShutdown;

        #endregion

        #region Session

        public DataCache DataCache { get; }

        /// <summary>
        /// The proxy of the session, null before the first sign-in.
        /// </summary>
        public CachedClient Client { get; private set; }

        public User CurrentUser { get; private set; }

        public UserRights CurrentUserRights { get; private set; }

        public bool DataLoaded { get; private set; }

        /// <summary>
        /// The server address, "host:port" or a URL.
        /// </summary>
        public string ServerSetting { get; set; }

        /// <summary>
        /// The server gives no lock state with its answers, so it is only what is set here.
        /// </summary>
        public bool ServerLocked { get; set; }

        /// <summary>
        /// The session handed over on the command line (/session, /exp, /server, /loader).
        /// </summary>
        public bool StartedByLoader { get; set; }

        public string StartupSessionID { get; set; }

        public DateTime StartupExpire { get; set; }

        public string LoaderPath { get; set; }

        /// <summary>
        /// Signs in with user name and password; the data loads in the background afterwards
        /// (DataCache.IsInitialRunDone, OnDataLoaded). False with the reason in
        /// Client.LastError_Status and LastError_Message.
        /// </summary>
        public bool Login(string server, string user, string password)
        {
            return SignIn(server, client => client.Login(user, password));
        }

        /// <summary>
        /// Continues a session opened elsewhere (StartupSessionID of a start by the loader).
        /// </summary>
        public bool ResumeSession(string server, string sessionId)
        {
            return SignIn(server, client => client.ResumeSession(sessionId));
        }

        /// <summary>
        /// Both proxies share one cookie container, and so the session.
        /// </summary>
        bool SignIn(string server, Func<CachedClient, bool> signIn)
        {
            DataCache.Stop();
            DataLoaded = false;
            ServerSetting = server;
            var cookies = new CookieContainer();
            var client = new CachedClient(server, cookies, DataCache);
            Client = client;
            if (!signIn(client))
                return false;
            CurrentUser = client.CurrentUser;
            CurrentUserRights = new UserRights(CurrentUser);
            CountryInfos = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => new RegionInfo(c.Name))
                .Where(r => r.TwoLetterISORegionName.All(char.IsLetter)).GroupBy(r => r.ThreeLetterISORegionName)
                .Select(g => new CountryInfo { ISO = g.Key, ShortDE = g.First().DisplayName }).OrderBy(c => c.ShortDE).ToList();
            BusinessObjects.Common.SetClientDBHelper(DataCache);
            DataCache.Start(new SmartDispoClientProxy(server, cookies), client, () =>
            {
                DataLoaded = true;
                OnDataLoaded?.Invoke();
            });
            return true;
        }

        /// <summary>
        /// Raises OnBeforeShutdown, then OnShutdown, and stops the sync. The session stays open
        /// either way: App.OnExit signs out, unless restarting hands it to the new process.
        /// </summary>
        public void AppShutdown(bool restarting)
        {
            OnBeforeShutdown?.Invoke();
            OnShutdown?.Invoke();
            DataCache.Stop();
            DataLoaded = false;
        }

        #endregion

        #region Lists

        public EntityCollection<Asset> AssetList { get; }
        public EntityCollection<Location> LocationList { get; }
        public EntityCollection<Tracker> TrackerList { get; }
        public EntityCollection<User> UserList { get; }
        public EntityCollection<UserGroup> UserGroupList { get; }
        public EntityCollection<AttributeGroup> AttributeGroups { get; }
        public EntityCollection<ServiceType> ServiceTypeList { get; }
        public EntityCollection<AssetAvailability> AssetAvailabilities { get; }
        public EntityCollection<Form> FormList { get; }
        public EntityCollection<Crew> CrewList { get; }
        public EntityCollection<Employee> EmployeeList { get; }
        public EntityCollection<Enumerations> EnumerationsList { get; }
        public EntityCollection<WorkTimeShift> WorkTimeShiftList { get; }

        /// <summary>
        /// The signed-in user's own configuration entries.
        /// </summary>
        public EntityCollection<Configuration> UserConfigurations { get; }

        /// <summary>
        /// The global configuration entries, the same for all users.
        /// </summary>
        public EntityCollection<Configuration> Configurations { get; }

        /// <summary>
        /// The countries .NET knows (the regions of the specific cultures), set at sign-in; the
        /// server sends no country data, so they have no territory.
        /// </summary>
        public List<CountryInfo> CountryInfos { get; set; }

        #endregion

        #region Shared selection of the screens

        public UserGroup SelectedUserGroup { get; set; }
        public UserGroup EditUserGroup { get; set; }
        public Form SelectedForm { get; set; }
        public ServiceType SelectedServiceType { get; set; }

        #endregion

        #region Lookups

        /// <summary>
        /// The tracker type whose Type is key ("qr"), in any case.
        /// </summary>
        public TrackerType GetTrackerType(string key)
        {
            return DataCache.Rows<TrackerType>(EntityTypes.etTrackerType).FirstOrDefault(t => string.Equals(t.Type, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The entries of the value list typeKey.
        /// </summary>
        public List<Enumerations> GetEnumerations(string typeKey)
        {
            return DataCache.Rows<Enumerations>(EntityTypes.etEnumerations).Where(e => e.EnumTypeKey == typeKey).ToList();
        }

        public List<AttributeType> GetAttributeTypes(EntityTypes type)
        {
            return DataCache.GetEntityAttributeTypes(type);
        }

        /// <summary>
        /// The attribute type with the key for the entity type, or null.
        /// </summary>
        public AttributeType GetFixAttributeType(string key, EntityTypes type)
        {
            return GetAttributeTypes(type).FirstOrDefault(a => a.Key == key);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// The signed-in user's configuration value, null when there is none.
        /// </summary>
        public string GetUserConfiguration(string name)
        {
            return CurrentUser == null ? null : DataCache.GetConfiguration(name, CurrentUser.UserID);
        }

        public bool GetUserConfigurationAsBool(string name, bool defaultValue)
        {
            return bool.TryParse(GetUserConfiguration(name), out bool value) ? value : defaultValue;
        }

        public long GetUserConfigurationAsInteger(string name, long defaultValue)
        {
            return long.TryParse(GetUserConfiguration(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : defaultValue;
        }

        public double GetUserConfigurationAsDouble(string name, double defaultValue)
        {
            return double.TryParse(GetUserConfiguration(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        public string GetUserConfigurationAsString(string name, string defaultValue = null)
        {
            return GetUserConfiguration(name) ?? defaultValue;
        }

        public bool SetUserConfiguration(string name, bool value) => SetUserConfiguration(name, value.ToString());

        public bool SetUserConfiguration(string name, long value) => SetUserConfiguration(name, value.ToString(CultureInfo.InvariantCulture));

        public bool SetUserConfiguration(string name, double value) => SetUserConfiguration(name, value.ToString("R", CultureInfo.InvariantCulture));

        /// <summary>
        /// Stores the value as the signed-in user's own; false without a user, when the value is
        /// unchanged or when the server refuses it.
        /// </summary>
        public bool SetUserConfiguration(string name, string value)
        {
            return CurrentUser != null && DataCache.SetConfiguration(name, value, CurrentUser.UserID);
        }

        public Task<bool> SetUserConfigurationAsync(string name, bool value) => Task.Run(() => SetUserConfiguration(name, value));

        public Task<bool> SetUserConfigurationAsync(string name, string value) => Task.Run(() => SetUserConfiguration(name, value));

        /// <summary>
        /// The global configuration value, null when there is none.
        /// </summary>
        public string GetConfiguration(string name)
        {
            return DataCache.GetConfigValue(name);
        }

        public long GetConfigurationAsInteger(string name, long defaultValue)
        {
            return long.TryParse(GetConfiguration(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : defaultValue;
        }

        public bool SetConfiguration(string name, string value)
        {
            return DataCache.SetConfiguration(name, value, null);
        }

        #endregion
    }

    /// <summary>
    /// A country of DataModel.CountryInfos, with the territory it lies in.
    /// </summary>
    public class CountryInfo
    {
        public string ISO { get; set; }
        public string ShortDE { get; set; }
        public TerritoryInfo Territory { get; set; }
    }

    public class TerritoryInfo
    {
        public long ID { get; set; }
        public string NameDE { get; set; }
        public TerritoryInfo ParentTerritory { get; set; }
    }
}
