// Stand-in for the SmartDispo server: the list queries and the write rules that the real server's
// SQL would carry.
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ElneRel.SmartDispo.StandInServer
{
    public partial class Server
    {
        /// <summary>
        /// One argument of a list call applied to the rows; a null argument leaves them as they are.
        /// </summary>
        delegate IEnumerable<object> Filter(IEnumerable<object> rows, object arg);

        #region Filters

        static object Prop(object row, string name) => row.GetType().GetProperty(name)?.GetValue(row);

        /// <summary>
        /// Dates are compared in UTC, whatever kind they came with.
        /// </summary>
        static int Compare(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (a is DateTime da && b is DateTime db)
                return Utc(da).CompareTo(Utc(db));
            return ((IComparable)a).CompareTo(b);
        }

        static DateTime Utc(DateTime d) => d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d;

        static Filter Eq(string p) => (rows, a) => a == null ? rows : rows.Where(r => Equals(Prop(r, p), a));
        static Filter From(string p) => (rows, a) => a == null ? rows : rows.Where(r => Prop(r, p) != null && Compare(Prop(r, p), a) >= 0);
        static Filter To(string p) => (rows, a) => a == null ? rows : rows.Where(r => Prop(r, p) != null && Compare(Prop(r, p), a) <= 0);
        static Filter In(string p) => (rows, a) => a is List<long> ids ? rows.Where(r => Prop(r, p) is long v && ids.Contains(v)) : rows;
        static Filter Contains(string p) => (rows, a) => a is string s ? rows.Where(r => (Prop(r, p) as string)?.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0) : rows;
        static readonly Filter Archived = (rows, a) => Equals(a, true) ? rows : rows.Where(r => !((EntityBase)r).IsArchived);
        static readonly Filter Limit = (rows, a) => a is SelectLimit l ? rows.Skip(l.Offset).Take(l.Limit) : rows;

        static readonly Filter Order = (rows, a) =>
        {
            var comparer = Comparer<object>.Create(Compare);
            IOrderedEnumerable<object> sorted = null;
            foreach (OrderByItem item in a as List<OrderByItem> ?? new List<OrderByItem>())
            {
                string column = item.CheckedColumn();
                Func<object, object> key = r => Prop(r, column);
                if (sorted == null)
                    sorted = item.Descending ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer);
                else
                    sorted = item.Descending ? sorted.ThenByDescending(key, comparer) : sorted.ThenBy(key, comparer);
            }
            return sorted ?? rows;
        };

        /// <summary>
        /// The rows of a type the caller may see, through the filters in the order of the call's
        /// arguments (null: an argument applied elsewhere).
        /// </summary>
        IEnumerable<object> Select(Call c, IEnumerable<object> rows, Filter[] filters)
        {
            for (int i = 0; i < filters.Length; i++)
                if (filters[i] != null)
                    rows = filters[i](rows, i < c.Args.Length ? c.Args[i] : null);
            return rows;
        }

        IEnumerable<object> Select(Call c, EntityTypes type, params Filter[] filters)
        {
            return Select(c, _store.Rows(type).Where(e => Visible(e, c)), filters);
        }

        /// <summary>
        /// A List&lt;T&gt; of the rows' own type, as the client's call declares it.
        /// </summary>
        static object TypedList(Type type, IEnumerable<object> rows)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (object r in rows)
                list.Add(r);
            return list;
        }

        #endregion

        #region Queries

        void AddQueries(Dictionary<string, Func<Call, object>> ops)
        {
            Action<string, EntityTypes, Filter[]> query = (op, type, filters) =>
                ops[op] = c => TypedList(EntityBase.CreateEntity(type).GetType(), Select(c, type, filters));

            query("GetAssetAvailabilities", EntityTypes.etAssetAvailability, new[] { Eq("AssetID"), Eq("LocationID"), Eq("GroupID"),
                From("StartDate"), To("StartDate"), From("EndDate"), To("EndDate"), Archived, Order, Limit });
            query("GetCategories", EntityTypes.etCategory, new[] { Eq("ParentID"), Contains("Name"), Archived });
            query("GetTrackerTimestamps", EntityTypes.etTrackerTimestamp, new[] { Eq("TrackerID"), Eq("AssetID"), From("Timestamp"), To("Timestamp"), Order, Limit });
            query("GetServiceTasks", EntityTypes.etServiceTask, new[] { Eq("AssetID"), Eq("IsActive"), Eq("ServiceTypeID"), Eq("State"), From("ServiceDate"), To("ServiceDate") });

            query("GetEmployeeTimestamps", EntityTypes.etEmployeeTimestamp, new[] { Eq("EmployeeID"), From("Timestamp"), To("Timestamp"), Limit });
            query("GetEmployeeAbsenceTimespans", EntityTypes.etEmployeeAbsenceTimespan, new[] { In("EmployeeAbsenceTimespanID") });
            query("GetEmployeeAbsenceTimespansOfEmployee", EntityTypes.etEmployeeAbsenceTimespan, new[] { Eq("EmployeeID"), From("End"), To("Start"), Limit });
            query("GetEmployeeLocationTimespans", EntityTypes.etEmployeeLocationTimespan, new[] { In("EmployeeLocationTimespanID") });
            query("GetServiceReports", EntityTypes.etServiceReport, new Filter[0]);

            ops["GetAssetTimestamps"] = c => Select(c, EntityTypes.etAssetTimestamp, Eq("AssetID"), Eq("OrderItemID"), Archived)
                .Cast<AssetTimestamp>().GroupBy(t => t.AssetID)
                .Select(g => new AssetTimestamps { AssetID = g.Key, Timestamps = g.ToList() }).ToList();
            ops["GetTrackerTimestampsReduced"] = c =>
            {
                var stamps = Select(c, EntityTypes.etTrackerTimestamp, In("AssetID"), From("Timestamp"), To("Timestamp")).Cast<TrackerTimestamp>().ToLookup(t => t.AssetID);
                return c.Arg<List<long>>(0).Distinct()
                    .Select(id => new TrackerTimestamps { AssetID = id, Timestamps = stamps[id].OrderBy(t => t.Timestamp).ToList() }).ToList();
            };
            ops["SearchAssetsWithNullLocations"] = c =>
            {
                long? trackerTypeID = c.Arg<long?>(0);
                return Select(c, EntityTypes.etTrackerTimestamp, null, From("Timestamp"), To("Timestamp")).Cast<TrackerTimestamp>()
                    .Where(t => t.AssetID.HasValue && !t.LocationID.HasValue
                        && (trackerTypeID == null || (_store.Find(EntityTypes.etTracker, t.TrackerID) as Tracker)?.TrackerTypeID == trackerTypeID))
                    .Select(t => t.AssetID.Value).Distinct().ToList();
            };

            ops["GetEmployeeLocationTimespanIndex"] = c => Select(c, EntityTypes.etEmployeeLocationTimespan).Cast<EmployeeLocationTimespan>()
                .Where(t => t.End == null || Compare(t.End, c.Args[0]) >= 0)
                .Select(t => new EmployeeLocationTimespanIndex { ID = t.EmployeeLocationTimespanID, EmpID = t.EmployeeID, Version = t.Version, Start = t.Start, End = t.End, LocID = t.LocationID, CrewID = t.CrewID })
                .ToList();
            ops["GetEmployeeAbsenceTimespanIndex"] = c => Select(c, EntityTypes.etEmployeeAbsenceTimespan).Cast<EmployeeAbsenceTimespan>()
                .Where(t => Compare(t.End, c.Args[0]) >= 0)
                .Select(t => new EmployeeAbsenceTimespanIndex { ID = t.EmployeeAbsenceTimespanID, EmpID = t.EmployeeID, Version = t.Version, Start = t.Start, End = t.End })
                .ToList();
            ops["GetServiceReportCounts"] = c =>
            {
                var reports = Select(c, EntityTypes.etServiceReport).Cast<ServiceReport>().ToList();
                int open = reports.Count(r => !r.ServiceTaskID.HasValue && !r.Closed);
                return new ServiceReportCounts { Open = open, Closed = reports.Count - open };
            };
            ops["GetInventory"] = c => Shape((Inventory)Get(c, EntityTypes.etInventory, c.Arg<long>(0)), c.Arg<bool>(1), c.Arg<bool>(2));
            ops["GetInventories"] = c => Select(c, EntityTypes.etInventory).Cast<Inventory>().Select(i => Shape(i, c.Arg<bool>(0), c.Arg<bool>(1))).ToList();

            Filter[] history = { Eq("ResourceType"), Eq("ResourceID"), Eq("MessageType"), Eq("Operation"), From("CreatedAt"), To("CreatedAt"), Eq("CreatedBy"), Order, Limit };
            ops["GetHistory"] = c => Select(c, _store.History, history).Cast<History>().ToList();
            ops["GetHistoryOperationNames"] = c => Select(c, _store.History, new[] { From("CreatedAt") }).Cast<History>()
                .Select(h => h.Operation).Distinct().ToList();
        }

        /// <summary>
        /// An inventory without its items, or with each item's Timestamps filled with the scans of
        /// its asset within the inventory's period (by trackers of the inventory's tracker types,
        /// when it names any) and its ReportedAmount counted from them.
        /// </summary>
        Inventory Shape(Inventory stored, bool withItems, bool withTimestamps)
        {
            var inventory = (Inventory)stored.Clone();
            if (!withItems)
                inventory.Items.Clear();
            var trackerTypes = inventory.TrackerTypes.Select(t => t.TrackerTypeID).ToList();
            foreach (InventoryItem item in inventory.Items)
            {
                item.Timestamps = !withTimestamps ? new List<TrackerTimestamp>() : _store.Rows(EntityTypes.etTrackerTimestamp).Cast<TrackerTimestamp>()
                    .Where(t => t.AssetID == item.AssetID && Compare(t.Timestamp, inventory.StartDate) >= 0 && Compare(t.Timestamp, inventory.EndDate) <= 0
                        && (trackerTypes.Count == 0 || trackerTypes.Contains((_store.Find(EntityTypes.etTracker, t.TrackerID) as Tracker)?.TrackerTypeID ?? 0)))
                    .OrderBy(t => t.Timestamp).ToList();
                if (withTimestamps)
                    item.ReportedAmount = Reported(item.Timestamps);
            }
            return inventory;
        }

        #endregion

        #region Rules

        /// <summary>
        /// Time spans of one type that must not overlap within their group (null: all rows of the
        /// type form one group); End null means open-ended.
        /// </summary>
        static readonly List<Tuple<EntityTypes, string, string, string, int>> OverlapRules = new List<Tuple<EntityTypes, string, string, string, int>>
        {
            Tuple.Create(EntityTypes.etInventory, (string)null, "StartDate", "EndDate", ErrorCodes.InventoryPeriodOverlap),
            Tuple.Create(EntityTypes.etCrewLocationTimespan, "CrewID", "Start", "End", ErrorCodes.OverlappingTimespans),
            Tuple.Create(EntityTypes.etEmployeeLocationTimespan, "EmployeeID", "Start", "End", ErrorCodes.OverlappingTimespans)
        };

        void CheckRules(EntityBase e)
        {
            foreach (var rule in OverlapRules.Where(r => r.Item1 == e.InheritEntityType))
            {
                object start = Prop(e, rule.Item3), end = Prop(e, rule.Item4);
                if (start == null || end != null && Compare(end, start) < 0)
                    throw new CallException(rule.Item5, "The time span is invalid");
                if (MayOverlap(e, rule.Item2))
                    continue;
                foreach (EntityBase other in _store.Rows(e.InheritEntityType))
                {
                    if (other.EntityID == e.EntityID || rule.Item2 != null && !Equals(Prop(other, rule.Item2), Prop(e, rule.Item2)))
                        continue;
                    object otherEnd = Prop(other, rule.Item4);
                    if ((end == null || Compare(Prop(other, rule.Item3), end) < 0) && (otherEnd == null || Compare(start, otherEnd) < 0))
                        throw new CallException(rule.Item5, "The time span overlaps " + e.InheritEntityType + " " + other.EntityID);
                }
            }
        }

        #endregion
    }
}
