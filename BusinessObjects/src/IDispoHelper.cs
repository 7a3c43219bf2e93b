/*
 * Declares the scheduling services that timestamp lists use, such as time cleaning and snapping,
 * pickup defaults and span types. It also declares a removable change-notifier handle and a write
 * cache that creates, updates and deletes asset timestamps for one TimeLineStampList.
 */
using System;
using System.Linq;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public interface IDispoHelper
    {
        ITimestampWriteCache CreateWriteCache(TimeLineStampList parent);

        bool DispoEnabled { get; }
        bool ServerLocked { get; }

        DateTime CleanTime(DateTime dt);

        bool DeleteAssetTimestamp(AssetTimestamp stamp);

        DateTime Snapped(DateTime from, int startEndOrAnything);

        long? DefaultPickupLocationID { get; }
        bool ImmediatePickup { get; }
        int PickupAfter { get; }

        SpanType GetSpanType(int index);


        int SpanTypeCount { get; }

        int MinLength();
    }
    public interface IEntityChangedNotifier
    {
        /// <summary>
        /// Ends the registration made through RegisterNotification or RegisterListNotification,
        /// which return this handle.
        /// </summary>
        void Unregister();

        bool InCacheUpdate { get; }

    }

    public interface ITimestampWriteCache
    {
        AssetTimestamp UpdateAssetTimestamp(AssetTimestamp stamp);
        bool DeleteAssetTimestamp(AssetTimestamp stamp);
        AssetTimestamp CreateAssetTimestamp(AssetTimestamp stamp);

        bool EmptyAddList();

    }
}
