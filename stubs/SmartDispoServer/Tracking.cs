// Stand-in for the SmartDispo server: what a write of a tracker timestamp does to its asset, as the
// real server's database keeps the asset's last position, last timestamp and location.
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElneRel.SmartDispo.StandInServer
{
    public partial class Server
    {
        /// <summary>
        /// Adding, changing and deleting a tracker timestamp move its asset, and a changed
        /// timestamp also the asset it was on before; updating an asset keeps where they put it.
        /// </summary>
        void AddTracking(Dictionary<string, Func<Call, object>> ops)
        {
            foreach (string op in new[] { "AddTrackerTimestamp", "UpdateTrackerTimestamp", "DeleteTrackerTimestamp" })
                ops[op] = c =>
                {
                    var stamp = c.Arg<TrackerTimestamp>(0);
                    long? before = (_store.Find(EntityTypes.etTrackerTimestamp, stamp?.TrackerTimestampID ?? 0) as TrackerTimestamp)?.AssetID;
                    object result = Crud(c);
                    foreach (long assetID in new[] { before, stamp.AssetID }.Where(id => id.HasValue).Select(id => id.Value).Distinct())
                        MoveAsset(assetID);
                    return result;
                };
            ops["UpdateAsset"] = c =>
            {
                var asset = c.Arg<Asset>(0);
                if (_store.Find(EntityTypes.etAsset, asset?.AssetID ?? 0) is Asset stored)
                    KeepPosition(asset, stored);
                return Crud(c);
            };
        }

        /// <summary>
        /// The asset's last timestamp is its latest one, its last position that of its latest
        /// timestamp with a valid position, and its location that of its latest timestamp naming
        /// one (the whole amount there); without such a timestamp the location stays as it is.
        /// These are the server's own columns, not an edit of the asset: they go in without a new
        /// Version (Store.Refresh), so a copy of the asset being edited can still be stored.
        /// </summary>
        void MoveAsset(long assetID)
        {
            var stored = _store.Find(EntityTypes.etAsset, assetID) as Asset;
            if (stored == null)
                return;
            List<TrackerTimestamp> stamps = _store.Rows(EntityTypes.etTrackerTimestamp).Cast<TrackerTimestamp>().Where(t => t.AssetID == assetID)
                .OrderBy(t => Utc(t.Timestamp)).ThenBy(t => t.TrackerTimestampID).ToList();
            TrackerTimestamp last = stamps.LastOrDefault(), placed = stamps.LastOrDefault(t => t.Position.Valid), located = stamps.LastOrDefault(t => t.LocationID.HasValue);
            var asset = (Asset)stored.Clone();
            KeepPosition(asset, new Asset
            {
                LastTimestampID = last?.TrackerTimestampID,
                LastTimestamp = last == null ? (DateTime?)null : Utc(last.Timestamp),
                LastTimestampBy = last?.UserID > 0 ? last.UserID : null,
                LastPositionID = placed?.TrackerTimestampID,
                LastPositionAt = placed == null ? (DateTime?)null : Utc(placed.Timestamp),
                LastPositionBy = placed?.UserID > 0 ? placed.UserID : null,
                LastPositionLongitude = placed?.Longitude ?? 0,
                LastPositionLatitude = placed?.Latitude ?? 0
            });
            if (located != null)
                asset.Locations = new List<AssetLocations> { new AssetLocations { AssetID = assetID, LocationID = located.LocationID.Value, Amount = asset.Amount } };
            if (!Position(asset).SequenceEqual(Position(stored)))
                _store.Refresh(asset);
        }

        /// <summary>
        /// The columns the server keeps from the timestamps; an update of the asset leaves them
        /// as they are stored, whatever the client's copy holds.
        /// </summary>
        static void KeepPosition(Asset to, Asset from)
        {
            to.LastTimestampID = from.LastTimestampID;
            to.LastTimestamp = from.LastTimestamp;
            to.LastTimestampBy = from.LastTimestampBy;
            to.LastPositionID = from.LastPositionID;
            to.LastPositionAt = from.LastPositionAt;
            to.LastPositionBy = from.LastPositionBy;
            to.LastPositionLongitude = from.LastPositionLongitude;
            to.LastPositionLatitude = from.LastPositionLatitude;
        }

        static IEnumerable<object> Position(Asset a) => new object[] { a.LastTimestampID, a.LastTimestamp, a.LastTimestampBy, a.LastPositionID,
            a.LastPositionAt, a.LastPositionBy, a.LastPositionLongitude, a.LastPositionLatitude }
            .Concat((a.Locations ?? new List<AssetLocations>()).Select(l => (object)(l.LocationID + "x" + l.Amount)));
    }
}
