using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.StandInServer;
using Xunit;

namespace SmartDispo.Tests
{
    /// <summary>
    /// The client proxy against the server stand-in, on a free loopback port with a fresh data
    /// folder per test.
    /// </summary>
    public class ServerProxyTests : IDisposable
    {
        /// <summary>
        /// A new server per test, since xUnit creates the class anew for each.
        /// </summary>
        readonly LoopbackServer _loopback = new LoopbackServer();
        readonly SmartDispoClientProxy _admin;

        public ServerProxyTests()
        {
            _admin = _loopback.SignIn();
        }

        public void Dispose()
        {
            _loopback.Dispose();
        }

        [Fact]
        public void SignInResumeAndSignOutWithTheLicenceRefused()
        {
            var proxy = new SmartDispoClientProxy(_loopback.Url);
            Assert.False(proxy.Login("admin", "wrong"));
            Assert.Equal(ErrorCodes.Refused, proxy.LastError_Status);

            // The user name is given in another case than on the failed try, and the sign-in still
            // works.
            Assert.True(proxy.Login("Admin", "admin"));
            Assert.True(proxy.CurrentUser.IsAdmin);
            Assert.Empty(proxy.License.Features);
            Assert.False(proxy.License.DispoEnabled);
            Assert.True(proxy.License.ValidUntil < DateTime.UtcNow);

            // App.Restart splits the cookie on ';' and '=' and parses the date in the "de" culture.
            var cookie = proxy.SessionCookie.Split(';').Select(p => p.Split('=')).ToDictionary(p => p[0].Trim(), p => p[1]);
            Assert.True(DateTime.TryParse(cookie["expires"], new CultureInfo("de"), DateTimeStyles.None, out DateTime expires));
            Assert.True(expires > DateTime.Now);
            var resumed = new SmartDispoClientProxy(_loopback.Url);
            // Only the session value of the cookie is handed over; the second proxy then acts as
            // the same user.
            Assert.True(resumed.ResumeSession(cookie["SmartDispoSession"]));
            long userID = proxy.CurrentUser.UserID;
            Assert.Equal(userID, resumed.CurrentUser.UserID);

            // Signing out through the first proxy ends the shared session, so the resumed proxy is
            // refused with NotSignedIn.
            proxy.Logout();
            Assert.Null(resumed.GetUser(userID));
            Assert.Equal(ErrorCodes.NotSignedIn, resumed.LastError_Status);
        }

        [Fact]
        public async Task EntitiesAreStoredVersionedAndLogged()
        {
            var created = _admin.CreateAttributeGroup(new AttributeGroup { Name = "Tools" });
            var copy = _admin.GetAttributeGroup(created.AttributeGroupID);
            copy.Name = "Tools 2";
            var updated = _admin.UpdateAttributeGroup(copy);
            // Each update raises the entity's Version.
            Assert.True(updated.Version > created.Version);

            // The data folder keeps it over a restart of the server.
            _loopback.Server.Dispose();
            _loopback.Start();
            var proxy = _loopback.SignIn();
            Assert.Equal("Tools 2", proxy.GetAttributeGroup(created.AttributeGroupID).Name);

            // created still carries the version from its creation, older than the stored one, so
            // the update is refused.
            created.Name = "stale";
            Assert.Null(proxy.UpdateAttributeGroup(created));
            Assert.Equal(ErrorCodes.VersionConflict, proxy.LastError_Status);

            // updated carries the current version, so its delete goes through.
            Assert.True(proxy.DeleteAttributeGroup(updated));
            Assert.Null(proxy.GetAttributeGroup(created.AttributeGroupID));
            Assert.Equal(ErrorCodes.NotFound, proxy.LastError_Status);

            // History since five minutes ago, in HistoryID order, lists the three operations in
            // the order they were made.
            var history = await proxy.GetHistoryAsync2(ResourceTypes.rtAttributeGroup, created.AttributeGroupID, null, null,
                DateTime.UtcNow.AddMinutes(-5), null, null, OrderByItem.GetDefault(nameof(History.HistoryID)), null);
            Assert.Equal(new[] { "CreateAttributeGroup", "UpdateAttributeGroup", "DeleteAttributeGroup" }, history.Select(h => h.Operation));
        }

        [Fact]
        public void ListQueryFiltersSortsAndPages()
        {
            var start = new DateTime(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);
            // i % 2 alternates trackers: even hours go to tracker 1, odd ones to tracker 2.
            for (int i = 0; i < 8; i++)
                Assert.NotNull(_admin.AddTrackerTimestamp(new TrackerTimestamp { TrackerID = 1 + i % 2, Timestamp = start.AddHours(i) }));

            // Tracker 1 has hours 0, 2, 4, 6; from hour 1 on, newest first, the second one is hour 4.
            var page = _admin.GetTrackerTimestamps(1, null, start.AddHours(1).ToLocalTime(), null,
                OrderByItem.GetDefaultDescending("Timestamp"), new SelectLimit(1, 1));
            Assert.Equal(start.AddHours(4), Assert.Single(page).Timestamp);
        }

        [Fact]
        public void ChangeFeedRaisesTheNotificationsAndLocksHoldOffOthers()
        {
            // A second signed-in proxy, the one the lock holds off.
            var other = _loopback.SignIn();
            // The feed's version before this test's writes, so GetChanges(since) returns only what
            // follows.
            long since = _admin.GetChanges(0).CurrentVersion;

            var group = _admin.CreateAttributeGroup(new AttributeGroup { Name = "Locked" });
            var reference = new EntityReference(group);
            // While _admin holds the lock, the other proxy can neither lock nor update the group.
            Assert.True(_admin.LockEntity(reference));
            Assert.False(other.LockEntity(reference));
            group.Name = "Changed";
            Assert.Null(other.UpdateAttributeGroup(group));
            Assert.Equal(ErrorCodes.Refused, other.LastError_Status);
            Assert.True(_admin.UnlockEntity(reference));
            // The delete is given the update's result, with its new version.
            Assert.True(other.DeleteAttributeGroup(other.UpdateAttributeGroup(group)));

            var seen = new List<string>();
            _admin.EntityCreatedNotification += (t, id, v) => seen.Add("created " + t + " " + id);
            _admin.EntityUpdatedNotification += (t, id, v) => seen.Add("updated");
            _admin.EntityDeletedNotification += (t, id, v) => seen.Add("deleted");
            _admin.EntityLockedNotification += (t, id, v) => seen.Add("locked");
            _admin.EntityUnlockedNotification += (t, id, v) => seen.Add("unlocked");
            ChangeSet changes = _admin.GetChanges(since);
            // RaiseNotifications fires the handlers in the feed's order; the refused update of the
            // other proxy left no entry, so just one "updated" appears.
            _admin.RaiseNotifications(changes);
            Assert.Equal(new[] { "created etAttributeGroup " + group.AttributeGroupID, "locked", "unlocked", "updated", "deleted" }, seen);
            // From the returned CurrentVersion on, nothing is left.
            Assert.Empty(_admin.GetChanges(changes.CurrentVersion).Changes);
        }

        [Fact]
        public void UserConfigurationBelongsToItsUser()
        {
            long me = _admin.CurrentUser.UserID;
            Assert.NotNull(_admin.CreateConfiguration(new Configuration { Name = Configuration.FONTSIZE, Value = "14", UserID = me }));
            Assert.NotNull(_admin.CreateConfiguration(new Configuration { Name = "PWDLength", Value = "8" }));
            // Even an admin cannot store a configuration for another user.
            Assert.Null(_admin.CreateConfiguration(new Configuration { Name = Configuration.FONTSIZE, Value = "9", UserID = me + 1 }));
            Assert.Equal(ErrorCodes.Refused, _admin.LastError_Status);
            // The refused one was not stored: two entries.
            Assert.Equal(2, _admin.GetAll(EntityTypes.etConfiguration).Count);
        }

        [Fact]
        public async Task OverlapsAreRefusedWithTheirCodes()
        {
            var day = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);
            // Crew 1 holds the five days from day on.
            Assert.NotNull(await _admin.CreateCrewLocationTimespanAsync(new CrewLocationTimespan { CrewID = 1, Start = day, End = day.AddDays(5) }));
            // Another crew on the same day is no overlap.
            Assert.NotNull(await _admin.CreateCrewLocationTimespanAsync(new CrewLocationTimespan { CrewID = 2, Start = day }));
            // An open span from day 4 falls inside crew 1's five day span and is refused with its
            // own code.
            Assert.Null(await _admin.CreateCrewLocationTimespanAsync(new CrewLocationTimespan { CrewID = 1, Start = day.AddDays(4) }));
            Assert.Equal(-514, _admin.LastError_Status);

            // An end before the start gets another code.
            Assert.Null(_admin.CreateInventory(new Inventory { Name = "Q1", StartDate = day.AddDays(9), EndDate = day.AddDays(8) }));
            Assert.Equal(-510, _admin.LastError_Status);
        }

        [Fact]
        public async Task FileUploadAndDownload()
        {
            var content = new byte[200000];
            // Seeded, so the content is the same on every run; the file lies in the server's data
            // folder, which Dispose removes.
            new Random(1).NextBytes(content);
            string path = Path.Combine(_loopback.Folder, "upload.bin");
            File.WriteAllBytes(path, content);

            // The progress callback is ignored here.
            FileReference file = await _admin.UploadFile2Async(path, null, null, (pos, length) => { });
            // Only the file name, not its folder, is kept.
            Assert.Equal("upload.bin", file.FileName);
            Assert.Equal(content.Length, file.FileLength);
            Assert.Equal(content, _admin.GetFileContent(file.FileReferenceID));
        }

        [Fact]
        public void AnOrdersItemsBecomeRowsOfTheirOwn()
        {
            var order = new Order { OrderItems = new System.Collections.ObjectModel.ObservableCollection<OrderItem> { new OrderItem { Position = "1" } } };
            Order created = _admin.CreateOrder(order);
            OrderItem item = created.OrderItems.Single();
            Assert.True(item.OrderItemID > 0);
            // Items are stored as entities of their own, with their order's ID.
            var stored = (OrderItem)_admin.GetEntity(EntityTypes.etOrderItem, item.OrderItemID);
            Assert.Equal(created.OrderID, stored.OrderID);
        }

        [Fact]
        public void AUserSignsInWithTheRightsOfItsGroups()
        {
            var readers = _admin.CreateUserGroup(new UserGroup { Name = "Lesen", ResourceRights = new List<ResourceRights> { new ResourceRights((int)ResourceTypes.rtAsset, (uint)UserRightTypes.urtRead) } });
            var writers = _admin.CreateUserGroup(new UserGroup { Name = "Schreiben", ResourceRights = new List<ResourceRights> { new ResourceRights((int)ResourceTypes.rtAsset, (uint)UserRightTypes.urtWrite) } });
            Assert.NotNull(_admin.CreateUser(new User { Username = "anna", Password = "pw", UserGroups = new List<long> { readers.UserGroupID, writers.UserGroupID } }));

            var anna = new SmartDispoClientProxy(_loopback.Url);
            Assert.True(anna.Login("anna", "pw"));
            var rights = new UserRights(anna.CurrentUser);
            // A user in two groups gets the rights of both, read from one and write from the
            // other, but nothing neither group grants.
            Assert.True(rights.Can(ResourceTypes.rtAsset, UserRightTypes.urtRead) && rights.Can(ResourceTypes.rtAsset, UserRightTypes.urtWrite));
            Assert.False(rights.IsAdmin || rights.Can(ResourceTypes.rtAsset, UserRightTypes.urtDelete));
        }

        [Fact]
        public void AServiceTypesConditionsGetIDsOfTheirOwn()
        {
            var type = _admin.CreateServiceType(new ServiceType { Name = "Prüfung", Conditions = new List<ServiceType_Condition> { new ServiceType_Condition(), new ServiceType_Condition() } });
            var ids = type.Conditions.Select(c => c.ServiceTypeConditionID).ToList();
            // Both new conditions get positive IDs that differ, and the type's own ID.
            Assert.True(ids.All(id => id > 0) && ids.Distinct().Count() == 2);
            Assert.All(type.Conditions, c => Assert.Equal(type.ServiceTypeID, c.ServiceTypeID));

            type.Conditions.Add(new ServiceType_Condition());
            var updated = _admin.UpdateServiceType(type);
            // On update, the first two keep their IDs and the added one gets a new non-zero ID.
            Assert.Equal(ids, updated.Conditions.Take(2).Select(c => c.ServiceTypeConditionID));
            Assert.DoesNotContain(updated.Conditions[2].ServiceTypeConditionID, ids.Concat(new[] { 0L }));
        }

        [Fact]
        public void NewOrdersAreNumberedAfterTheScheme()
        {
            Assert.NotNull(_admin.CreateConfiguration(new Configuration { Name = ConfigurationNames.OrderNumberScheme, Value = "A%%%YY%-%L3%" }));
            // As the expected names show, "%%" gives a literal percent sign, "%YY%" the two-digit
            // year and "%L3%" a running number of three digits: 001, then 002.
            Assert.Equal("A%" + DateTime.Now.ToString("yy") + "-001", _admin.CreateOrder(new Order { Name = "" }).Name);
            Assert.Equal("A%" + DateTime.Now.ToString("yy") + "-002", _admin.CreateOrder(new Order { Name = "" }).Name);
            // An order created with a name keeps it and is not numbered.
            Assert.Equal("Eigene", _admin.CreateOrder(new Order { Name = "Eigene" }).Name);
        }

        [Fact]
        public async Task ACrewWithMultipleLocationsMayHaveParallelPlans()
        {
            var day = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);
            Crew crew = await _admin.CreateCrewAsync(new Crew { Name = "Parallel", MultipleLocations = true });
            // With MultipleLocations set, the kind of overlap refused for crew 1 in
            // OverlapsAreRefusedWithTheirCodes is allowed.
            Assert.NotNull(await _admin.CreateCrewLocationTimespanAsync(new CrewLocationTimespan { CrewID = crew.CrewID, Start = day, End = day.AddDays(5) }));
            Assert.NotNull(await _admin.CreateCrewLocationTimespanAsync(new CrewLocationTimespan { CrewID = crew.CrewID, Start = day.AddDays(1) }));
        }
    }
}
