using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;
using Xunit;

namespace SmartDispo.Tests
{
    /// <summary>
    /// The calls the screens make for their jobs, through the proxy against the server stand-in.
    /// </summary>
    public class ClientJobsTests : System.IDisposable
    {
        readonly LoopbackServer _loopback = new LoopbackServer();
        readonly SmartDispoClientProxy _admin;

        public ClientJobsTests()
        {
            _admin = _loopback.SignIn();
        }

        public void Dispose()
        {
            _loopback.Dispose();
        }

        [Fact]
        public void ANewUserSignsInWithThePasswordGivenOnCreation()
        {
            // The new user window hands the password on with the user (UserPageModel, NewUserWindow).
            User created = _admin.CreateUser(new User { Username = "max", Password = "Geheim1" });
            Assert.Null(created.Password);

            var proxy = new SmartDispoClientProxy(_loopback.Url);
            Assert.False(proxy.Login("max", "geheim1"));
            Assert.True(proxy.Login("max", "Geheim1"));
            Assert.False(proxy.CurrentUser.IsAdmin);
        }

        [Fact]
        public void ANewServiceTaskIsListedForItsAsset()
        {
            Asset asset = _admin.CreateAsset(new Asset { Name = "Bagger" });
            Asset other = _admin.CreateAsset(new Asset { Name = "Walze" });
            ServiceTask task = _admin.CreateServiceTask(new ServiceTask { AssetID = asset.AssetID, Name = "Prüfung" });

            Assert.Equal(task.ServiceTaskID, _admin.GetServiceTasks(asset.AssetID).Single().ServiceTaskID);
            Assert.Empty(_admin.GetServiceTasks(other.AssetID));
        }

        [Fact]
        public async Task AnAssetWithoutTimestampsGetsItsEmptyEntry()
        {
            // TimestampCache waits on each asked asset's entry until an answer brings it.
            var entry = Assert.Single(await _admin.GetTrackerTimestampsReducedAsync(new List<long> { 7 }, null, null));
            Assert.Equal(7, entry.AssetID);
            Assert.Empty(entry.Timestamps);
        }

        [Fact]
        public void TheTimelinesTimestampCacheCompletesTheEntriesItLoadsInABlock()
        {
            // As the timeline loads its assets in a block and then asks for one (ScrollListControl).
            Assert.NotNull(_admin.AddTrackerTimestamp(new TrackerTimestamp { TrackerID = 1, AssetID = 7, Timestamp = System.DateTime.UtcNow }));
            WPF_Smart.Model.Instance.Client = _admin;
            var cache = new TimestampCache();
            Task block = cache.BlockLoadTimestampsAsync(new List<long> { 7, 8 }, null, null);
            Task<List<TrackerTimestamp>> stamps = cache.GetTimestampsAsync(7, null, null), none = cache.GetTimestampsAsync(8, null, null);

            Assert.True(Task.WaitAll(new Task[] { block, stamps, none }, 5000));
            Assert.Equal(7, Assert.Single(stamps.Result).AssetID);
        }

        [Fact]
        public async Task TheTimestampCacheLoadsAgainForARangeItDoesNotCover()
        {
            System.DateTime now = System.DateTime.UtcNow;
            Assert.NotNull(_admin.AddTrackerTimestamp(new TrackerTimestamp { TrackerID = 1, AssetID = 7, Timestamp = now }));
            Assert.NotNull(_admin.AddTrackerTimestamp(new TrackerTimestamp { TrackerID = 1, AssetID = 7, Timestamp = now.AddYears(1) }));
            WPF_Smart.Model.Instance.Client = _admin;
            var cache = new TimestampCache();

            Assert.Single(await cache.GetTimestampsAsync(7, now.AddDays(-1), now.AddDays(1)));
            // A start without an end reaches past the cached end.
            Assert.Equal(2, (await cache.GetTimestampsAsync(7, now.AddDays(-1), null)).Count);
            // A request while a wider load runs waits for it.
            Task<List<TrackerTimestamp>> wider = cache.GetTimestampsAsync(7, null, null);
            Assert.Equal(2, (await cache.GetTimestampsAsync(7, now.AddDays(-1), null)).Count);
            Assert.Equal(2, (await wider).Count);

            // The blocking call returns on a thread that runs nothing posted to it, as a UI thread.
            Task<List<TrackerTimestamp>> blocking = Task.Run(() =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                return cache.GetTimestamps(8, null, null);
            });
            Assert.Same(blocking, await Task.WhenAny(blocking, Task.Delay(5000)));
        }

        /// <summary>
        /// The context of a thread that waits: what is posted to it never runs.
        /// </summary>
        class BlockedContext : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state)
            {
            }
        }

        [Fact]
        public void ATimestampWriteTheServerRefusesStaysQueuedUntilItIsSent()
        {
            // As the timeline's stamp list sends its writes (TimeLineStampList, DispoHelper).
            Asset asset = _admin.CreateAsset(new Asset { Name = "Bagger" });
            var cache = new TimestampWriteCache(new TimeLineStampList { Asset = asset });
            WPF_Smart.Model.Instance.Client = new SmartDispoClientProxy(_loopback.Url);
            cache.CreateAssetTimestamp(new AssetTimestamp { AssetID = asset.AssetID, Timestamp = System.DateTime.Now });

            Assert.False(cache.EmptyAddList());
            WPF_Smart.Model.Instance.Client = _admin;
            Assert.True(cache.EmptyAddList());
            Assert.Single(Assert.Single(_admin.GetAssetTimestamps(asset.AssetID)).Timestamps);
        }
    }
}

namespace WPF_Smart
{
    /// <summary>
    /// What TimestampCache and TimestampWriteCache, compiled in here, read of the client's Model
    /// (which needs WPF): its proxy.
    /// </summary>
    class Model
    {
        public static readonly Model Instance = new Model();
        public SmartDispoClientProxy Client;
    }
}
