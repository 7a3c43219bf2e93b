/*
 * Drives the shared DataModel.Instance against a LoopbackServer: the first load of its lists, the
 * sync that brings in another client's writes, user and global configuration, the shutdown events,
 * QR templates, service thresholds and tracker timestamps. Most tests write their data through the
 * second proxy first and only then call SignIn, so the model's first load already holds it. SignIn
 * clears the synchronization context around Login, and WaitForSync counts OnCacheSyncEnded events
 * to know that a fresh run has passed. Dispose shuts the model down and clears the library's
 * static database helper, as both outlive a single test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.QRCreator;
using Xunit;

namespace SmartDispo.Tests
{
    /// <summary>
    /// The data model sets the business objects' database helper, a static of the library, so its
    /// tests run alone.
    /// </summary>
    [CollectionDefinition(nameof(DataModelTests), DisableParallelization = true)]
    public class DataModelCollection
    {
    }

    /// <summary>
    /// DataModel.Instance signed in to the server stand-in, with a second client ("other") that
    /// writes beside it. The model signs in without a synchronization context unless a test signs
    /// in on one, so the cache changes its lists and raises its events on its own thread.
    /// </summary>
    [Collection(nameof(DataModelTests))]
    public class DataModelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// server, port and data folder.
        /// </summary>
        readonly LoopbackServer _loopback = new LoopbackServer();
        readonly SmartDispoClientProxy _other;
        /// <summary>
        /// Not a new model: Instance is shared by every test, which is why the collection runs
        /// these tests one at a time and Dispose resets it.
        /// </summary>
        readonly DataModel _model;

        public DataModelTests()
        {
            _model = DataModel.Instance;
            _other = _loopback.SignIn();
        }

        public void Dispose()
        {
            // The model is shut down before the static helper is cleared and before the server
            // goes away; the helper goes back to null so business objects of a later test do not
            // look things up through this test's cache.
            _model.AppShutdown(false);
            ElneRel.SmartDispo.BusinessObjects.Common.SetClientDBHelper(null);
            _loopback.Dispose();
        }

        void SignIn()
        {
            // The handler is attached before Login, so a load that ends while Login is still
            // running is not missed.
            using (var loaded = new ManualResetEventSlim())
            {
                DataModel.DataLoadedHandler handler = loaded.Set;
                _model.OnDataLoaded += handler;
                // The caller's context is saved and put back afterwards, so only Login itself runs
                // with no context current.
                SynchronizationContext context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                bool signedIn = _model.Login(_loopback.Url, "admin", "admin");
                SynchronizationContext.SetSynchronizationContext(context);
                Assert.True(signedIn, _model.Client.LastError_Message);
                // After a successful Login the test still blocks up to 15 seconds for OnDataLoaded
                // before anything reads the lists.
                Assert.True(loaded.Wait(15000));
                _model.OnDataLoaded -= handler;
            }
        }

        /// <summary>
        /// Waits for a sync run that began after the call.
        /// </summary>
        void WaitForSync()
        {
            // Each OnCacheSyncEnded releases one count, and two ends are awaited: if a run is
            // already going when the handler is attached, its end comes first and the second
            // belongs to a run begun after the call; if none is going, both began after it. Either
            // way one full run has seen the writes made before the call.
            using (var ended = new SemaphoreSlim(0))
            {
                DataCache.CacheSyncEndedHandler handler = () => ended.Release();
                _model.DataCache.OnCacheSyncEnded += handler;
                Assert.True(ended.Wait(15000) && ended.Wait(15000));
                _model.DataCache.OnCacheSyncEnded -= handler;
            }
        }

        [Fact]
        public async Task SignInLoadsTheListsAndWritesShowAtOnce()
        {
            // Created before SignIn, so the crew comes in with the first load.
            Crew crew = await _other.CreateCrewAsync(new Crew { Name = "Crew A" });
            SignIn();
            Assert.True(_model.DataCache.IsInitialRunDone);
            Assert.Equal("admin", Assert.Single(_model.UserList).Username);
            Assert.Equal("Crew A", _model.CrewList.Get(crew.CrewID).Name);
            Assert.True(_model.CurrentUserRights.IsAdmin);
            // The data cache is installed as the library's static DatabaseHelper; Dispose sets it
            // back to null.
            Assert.Same(_model.DataCache, ElneRel.SmartDispo.BusinessObjects.Common.DatabaseHelper);

            UserGroup group = _model.Client.CreateUserGroup(new UserGroup { Name = "Drivers" });
            // Writes through _model.Client go into the lists at once: the list holds the very
            // object the create returned, and the delete removes it without waiting for a sync.
            Assert.Same(group, _model.UserGroupList.Get(group.UserGroupID));
            Assert.True(_model.Client.DeleteUserGroup(group));
            Assert.Null(_model.UserGroupList.Get(group.UserGroupID));

            // The plain proxy leaves the lists to the sync.
            UserGroup plain = _model.DataCache.InternalClient.CreateUserGroup(new UserGroup { Name = "Import" });
            Assert.Null(_model.UserGroupList.Get(plain.UserGroupID));
        }

        /// <summary>
        /// Runs what is posted to it in order on one thread of its own, as the dispatcher does, and
        /// keeps what that throws.
        /// </summary>
        class OneThreadContext : SynchronizationContext
        {
            readonly BlockingCollection<Action> _posted = new BlockingCollection<Action>();
            /// <summary>
            /// Exceptions of posted actions, added under a lock on the list; tests read it after
            /// their own wait.
            /// </summary>
            public readonly List<Exception> Thrown = new List<Exception>();

            public OneThreadContext()
            {
                // A background thread, so its loop, still waiting for posts, does not keep the
                // test process alive. It makes this context its own current one before running
                // anything, so code in a posted action that captures the current context posts
                // back to this same thread.
                new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (Action action in _posted.GetConsumingEnumerable())
                        try { action(); }
                        catch (Exception e) { lock (Thrown) Thrown.Add(e); }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Post only queues the callback with its state and returns; the thread runs callbacks
            /// in the order they were posted.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _posted.Add(() => d(state));
        }

        [Fact]
        public void AFirstSignInLoadsTheDataWhenTheResetWritesAConfiguration()
        {
            var context = new OneThreadContext();
            // Writes a user configuration from within the load: when the configurations collection
            // is reset, this handler calls SetUserConfiguration on the context's thread while the
            // collection is still raising its Reset event.
            NotifyCollectionChangedEventHandler write = (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                    _model.SetUserConfiguration(Configuration.HIDECOMPLETEDDNOTES, false);
            };
            NotifyCollectionChangedEventHandler listen = (s, e) => { };
            _model.UserConfigurations.CollectionChanged += write;
            _model.UserConfigurations.CollectionChanged += listen;
            using (var loaded = new ManualResetEventSlim())
            {
                DataModel.DataLoadedHandler handler = loaded.Set;
                _model.OnDataLoaded += handler;
                try
                {
                    // Login is posted rather than called, so it runs on the context's thread with
                    // that context current, as a sign-in from the UI would.
                    context.Post(_ => _model.Login(_loopback.Url, "admin", "admin"), null);
                    // If the load never finishes, the exceptions kept by the context thread become
                    // the failure message.
                    Assert.True(loaded.Wait(15000), string.Join("\n", context.Thrown));
                    Assert.Empty(context.Thrown);
                    Assert.Equal("False", _model.GetUserConfiguration(Configuration.HIDECOMPLETEDDNOTES));
                }
                finally
                {
                    // Removed in finally because the model is shared; a handler left attached
                    // would fire again on a later test's load.
                    _model.OnDataLoaded -= handler;
                    _model.UserConfigurations.CollectionChanged -= write;
                    _model.UserConfigurations.CollectionChanged -= listen;
                }
            }
        }

        [Fact]
        public async Task ChangesOfAnotherClientArriveThroughTheSync()
        {
            // Type, asset and tracker exist before SignIn, so the first load holds all three.
            AssetType type = _other.CreateAssetType(new AssetType { Name = "Crane" });
            Asset asset = _other.CreateAsset(new Asset { Name = "C1", AssetTypeID = type.AssetTypeID });
            Tracker tracker = _other.CreateTracker(new Tracker { TrackerIdentifier = "T1" });
            SignIn();

            // The business object looks its type up through Common.DatabaseHelper, the cache.
            Asset cached = _model.AssetList.Get(asset.AssetID);
            Assert.Equal("Crane", cached.AssetType.Name);
            var raised = new List<string>();
            cached.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            var notified = new List<string>();
            _model.Client.EntityUpdatedNotification += (t, id, v) => notified.Add(t + " " + id);
            List<EntityBase> changedAssets = null;
            _model.DataCache.OnAssetsChanged += list => changedAssets = list;

            // Three writes by the other client, a type rename, an asset rename and a tracker
            // delete, for the sync to pick up.
            type.Name = "Tower crane";
            _other.UpdateAssetType(type);
            asset.Name = "C1b";
            _other.UpdateAsset(asset);
            Assert.True(await _other.DeleteTrackerAsync2(tracker));
            WaitForSync();

            Assert.Equal("Tower crane", cached.AssetType.Name);
            // Exactly these two names, in this order; no Name is among them, and the asset's own
            // rename is checked below through the list.
            Assert.Equal(new[] { "AssetTypeID", "AssetType" }, raised);
            Assert.Equal("C1b", _model.AssetList.Get(asset.AssetID).Name);
            Assert.Equal(asset.AssetID, Assert.Single(changedAssets).EntityID);
            // Updates are announced in the order the other client made them, type first; the
            // deleted tracker adds no update.
            Assert.Equal(new[] { "etAssetType " + type.AssetTypeID, "etAsset " + asset.AssetID }, notified);
            Assert.Null(_model.TrackerList.Get(tracker.TrackerID));
        }

        /// <summary>
        /// A bare INotifyPropertyChanged owner standing in for a view model; the test listens to
        /// its PropertyChanged to see what is announced for the followed entity. The empty delegate
        /// keeps the event from being null.
        /// </summary>
        class Owner : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
        }

        [Fact]
        public void AFollowedEntityThatIsReplacedIsAnnounced()
        {
            // As the tracker screen follows its tracker (TrackerViewModel) and "Gerät zuordnen" stores it.
            Tracker tracker = _other.CreateTracker(new Tracker { TrackerIdentifier = "T1" });
            SignIn();
            var owner = new Owner();
            var raised = new List<string>();
            owner.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            ObservedEntity<Tracker> followed = _model.TrackerList.GetObservedEntity(owner, "FormTracker");
            followed.Entity = _model.TrackerList.Get(tracker.TrackerID);

            // A copy made through the Tracker copy constructor, with a new asset list linking
            // asset 5.
            var linked = new Tracker(followed.Entity) { Assets = new List<TrackerAsset> { new TrackerAsset { TrackerID = tracker.TrackerID, AssetID = 5 } } };
            // Written through the model's proxy; the asserts below show the followed entity now
            // carries the stored asset list and the owner announced "FormTracker".
            Assert.NotNull(_model.Client.UpdateTracker(linked));

            Assert.Contains("FormTracker", raised);
            Assert.Equal(5, Assert.Single(followed.Entity.Assets).AssetID);
        }

        [Fact]
        public async Task UserConfigurationRoundTrips()
        {
            SignIn();
            Assert.Equal(14.0, _model.GetUserConfigurationAsDouble(Configuration.FONTSIZE, 14.0));
            Assert.True(_model.SetUserConfiguration(Configuration.FONTSIZE, 16.5));
            // A second write with another value replaces the first rather than adding an entry.
            Assert.True(_model.SetUserConfiguration(Configuration.FONTSIZE, 18.0));
            Assert.True(await _model.SetUserConfigurationAsync(Configuration.SHOWSERVER, false));
            // A global setting, stored without a user, so it stays out of UserConfigurations.
            Assert.True(_model.SetConfiguration("PWDLength", "8"));
            Assert.Contains(_model.UserConfigurations, c => c.Name == Configuration.FONTSIZE && c.Value == "18");
            Assert.DoesNotContain(_model.UserConfigurations, c => c.Name == "PWDLength");

            // A fresh load reads them back from the server.
            SignIn();
            Assert.Equal(18.0, _model.GetUserConfigurationAsDouble(Configuration.FONTSIZE, 14.0));
            Assert.False(_model.GetUserConfigurationAsBool(Configuration.SHOWSERVER, true));
            Assert.Equal(8, _model.GetConfigurationAsInteger("PWDLength", 6));
            Assert.Null(_model.GetUserConfiguration("PWDLength"));
        }

        [Fact]
        public void AnUnchangedConfigurationIsNoWrite()
        {
            SignIn();
            Assert.True(_model.SetUserConfiguration(Configuration.FONTSIZE, 16.5));
            long version = Assert.Single(_model.UserConfigurations).Version;
            // The same value again returns false and leaves the stored Version where it was, so
            // the entry was not stored again.
            Assert.False(_model.SetUserConfiguration(Configuration.FONTSIZE, 16.5));
            Assert.Equal(version, Assert.Single(_model.UserConfigurations).Version);
        }

        [Fact]
        public void AppShutdownRaisesItsEventsInOrderWithTheSessionOpen()
        {
            SignIn();
            var order = new List<string>();
            Action before = () => order.Add("before");
            Action shutdown = () => order.Add(_model.SetUserConfiguration(Configuration.DISPO_CONFIG, "<config/>") ? "saved" : "not saved");
            _model.OnBeforeShutdown += before;
            _model.OnShutdown += shutdown;
            _model.AppShutdown(false);
            _model.OnBeforeShutdown -= before;
            _model.OnShutdown -= shutdown;

            // "saved" shows the session is still usable while OnShutdown runs.
            Assert.Equal(new[] { "before", "saved" }, order);
            // After AppShutdown(false) the data is marked unloaded, yet the proxy still answers
            // for the current user.
            Assert.False(_model.DataLoaded);
            Assert.NotNull(_model.Client.GetUser(_model.CurrentUser.UserID));
        }

        [Fact]
        public void AQrTemplateOpensUnderTheNameThePrintPageLists()
        {
            SignIn();
            Assert.True(Templates.Instance.Write(Templates.FolderPath + "/Palette.qrjs", "{}"));

            // The print page lists FileReference.Name and opens FolderPath/Name.qrjs (Print.xaml.cs).
            string name = Assert.Single(Templates.Instance.LabelTemplates).FileReference.Name;
            // Rebuilding the path from the listed name and FileEnd finds the file written above.
            Assert.Equal("{}", Templates.Instance.Read(Templates.FolderPath + "/" + name + Templates.FileEnd));
        }

        [Fact]
        public void ServiceThresholdDateReadsTheConfiguredDays()
        {
            // One time condition of 30 days, given ID 1 so the task's condition below can refer to
            // it.
            ServiceType type = _other.CreateServiceType(new ServiceType
            {
                Name = "Inspection",
                Conditions = new List<ServiceType_Condition>
                {
                    new ServiceType_Condition { ServiceTypeConditionID = 1, ConditionType = ConditionTypes.ctTime, Intervall = 30, IntervallUnit = IntervallUnits.iuDays }
                }
            });
            Assert.NotNull(_other.CreateConfiguration(new Configuration { Name = ConfigurationNames.ServiceThresholdDays, Value = "5" }));
            SignIn();

            var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var condition = new ServiceTask_Condition { ServiceTypeConditionID = 1, BaseDate = start, ServiceTask = new ServiceTask { ServiceTypeID = type.ServiceTypeID } };
            // Threshold date is the base date plus the 30 day interval minus the 5 configured
            // threshold days: start plus 25 days.
            Assert.Equal(start.AddDays(25), condition.ThresholdDate);
            // A condition whose type condition is gone has no dates.
            var orphan = new ServiceTask_Condition { ServiceTypeConditionID = 2, BaseDate = start, ServiceTask = condition.ServiceTask };
            Assert.Null(orphan.ThresholdDate);
            Assert.Null(orphan.TargetDate);
        }

        [Fact]
        public void ATrackerTimestampMovesItsAsset()
        {
            // The change location window, the maps and the location tracking read these fields.
            Asset asset = _other.CreateAsset(new Asset { Name = "Bagger" });
            Location yard = _other.CreateLocation(new Location { Name = "Hof" }), site = _other.CreateLocation(new Location { Name = "Baustelle" });
            SignIn();
            var day = new DateTime(2026, 5, 4, 8, 0, 0, DateTimeKind.Utc);
            // Only the first stamp carries coordinates; the later one has a location but none.
            TrackerTimestamp first = _other.AddTrackerTimestamp(new TrackerTimestamp { AssetID = asset.AssetID, TrackerID = 1, Timestamp = day, LocationID = yard.LocationID, Longitude = 9.5, Latitude = 48.1 });
            TrackerTimestamp later = _other.AddTrackerTimestamp(new TrackerTimestamp { AssetID = asset.AssetID, TrackerID = 1, Timestamp = day.AddHours(2), LocationID = site.LocationID });
            WaitForSync();
            Asset moved = _model.DataCache.GetAsset(asset.AssetID);
            // The newest stamp is the last timestamp, while the last position stays the earlier
            // one, the only one with coordinates; the location follows the newest stamp.
            Assert.Equal(later.TrackerTimestampID, moved.LastTimestampID);
            Assert.Equal(first.TrackerTimestampID, moved.LastPositionID);
            Assert.True(moved.LastPosition.Valid);
            Assert.Equal(site, moved.Location);

            Assert.True(_other.DeleteTrackerTimestamp(later));
            WaitForSync();
            // With the newer stamp deleted, the location falls back to the remaining stamp's yard.
            Assert.Equal(yard, _model.DataCache.GetAsset(asset.AssetID).Location);
            // The import stores the asset again after its location stamp, from the copy it had before.
            Assert.Equal(first.TrackerTimestampID, _other.UpdateAsset(asset).LastTimestampID);
        }

        [Fact]
        public void AnHourReadingOnATimestampIsReadBackByItsTrackerType()
        {
            // InsertOPHDialog stores the reading; its check and TrackerTimeline read it back.
            Asset asset = _other.CreateAsset(new Asset { Name = "Bagger" });
            SignIn();
            AttributeType hours = _model.GetFixAttributeType("OPHOURS", EntityTypes.etTracker);
            var ts = new TrackerTimestamp { AssetID = asset.AssetID, TrackerID = 1, Timestamp = DateTime.UtcNow, IsCorrection = true };
            ts.Attributes.Add(new ElneRel.SmartDispo.BusinessObjects.Attribute { AttributeType = hours, DoubleAttribute = 123.5 });
            Assert.NotNull(_model.Client.AddTrackerTimestamp(ts));

            // Filtered by asset only; the single stamp found is read back with its attribute by
            // type ID.
            TrackerTimestamp read = Assert.Single(_model.Client.GetTrackerTimestamps(null, asset.AssetID, null, null, null));
            Assert.Equal(123.5, read.GetAttribute(hours.AttributeTypeID).DoubleAttribute);
        }
    }
}
