/*
 * Implements IDispoHelper by forwarding each call to the shared Model, DataModel and SnapTo
 * singletons, so the helper keeps no state of its own. Every property reads the current singleton
 * state at the moment it is called, which means results can change between calls as configuration,
 * licensing or snap settings change.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Windows;

namespace WPF_Smart.Controls
{
	public class DispoHelper : IDispoHelper
	{
        /// <summary>
        /// Each call builds a new cache bound to the given parent list, so separate lists never
        /// share one.
        /// </summary>
        public ITimestampWriteCache CreateWriteCache(TimeLineStampList parent)
        {
            return new TimestampWriteCache(parent);
        }
        public bool DispoEnabled
        {
            // A missing license counts as dispo disabled rather than failing.
            get { return Model.Instance.Client.License == null ? false : Model.Instance.Client.License.DispoEnabled; }
        }
        public bool ServerLocked
        {
            get { return DataModel.Instance.ServerLocked; }
        }
        public DateTime CleanTime(DateTime dt)
        {
            return Model.CleanTime(dt);
        }
        public bool DeleteAssetTimestamp(AssetTimestamp stamp)
        {
            return Model.Instance.Client.DeleteAssetTimestamp(stamp);
        }
        public DateTime Snapped(DateTime from, int startEndOrAnything)
        {
            return SnapTo.Instance.Snapped(from, startEndOrAnything);
        }
        public long? DefaultPickupLocationID
        {
            get { return Model.Instance.Config.DefaultPickupLocationID; }
        }
        public bool ImmediatePickup
        {
            get { return Model.Instance.Config.ImmediatePickup; }
        }
        public Int32 PickupAfter
        {
            get { return Model.Instance.Config.PickupAfter; }
        }
        /// <summary>
        /// Meant to be used together with SpanTypeCount, with indexes from zero up to one less than
        /// the count.
        /// </summary>
        public SpanType GetSpanType(int index)
        {
            return Model.Instance.SpanTypes[index];
        }
        public int SpanTypeCount
        {
            get { return Model.Instance.SpanTypes.Count; }
        }
        /// <summary>
        /// The result depends on the current snap setting. Every snap type finer than four hours
        /// yields 60, and coarser types scale up to 1440 for days.
        /// </summary>
        public int MinLength()
        {
            switch (SnapTo.Instance.Type)
            {
                // The default label sits with the finest group, so any snap type not listed here
                // also gets the smallest value, 60.
                default:
                case SnapTo.SnapToType.STT_FREE:
                case SnapTo.SnapToType.STT_MINUTES:
                case SnapTo.SnapToType.STT_5MIN:
                case SnapTo.SnapToType.STT_10MIN:
                case SnapTo.SnapToType.STT_15MIN:
                case SnapTo.SnapToType.STT_30MIN:
                case SnapTo.SnapToType.STT_HOURS:
                case SnapTo.SnapToType.STT_WORKTIME:
                    return 60;
                case SnapTo.SnapToType.STT_4HOURS:
                    return 240;
                case SnapTo.SnapToType.STT_HALFDAY:
                    return 720;
                case SnapTo.SnapToType.STT_DAYS:
                    return 1440;
            }
        }
	}
}
