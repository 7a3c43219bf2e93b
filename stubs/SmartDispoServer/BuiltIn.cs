// Stand-in for the SmartDispo server: the rows the client expects every server to hold from the
// start and finds by their keys.
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Linq;

namespace ElneRel.SmartDispo.StandInServer
{
    public partial class Server
    {
        /// <summary>
        /// An attribute type that the client finds by Key and entity type (GetFixAttributeType).
        /// </summary>
        static AttributeType Fix(string key, string name, EntityTypes type, AttributeDataTypes dataType)
        {
            return new AttributeType { Key = key, Name = name, EntityType = type, DataType = dataType };
        }

        /// <summary>
        /// The fixed attribute types with the data types their callers read: hours as numbers
        /// (GetAttributeDoubleValue, ValueAsDouble), the kinds of an extended tracker message as
        /// integers (GetAttributeIntValue), the inventory note as text.
        /// </summary>
        static AttributeType[] FixAttributeTypes()
        {
            return new[]
            {
                Fix("ACTIVITYHOURS", "Betriebsstunden", EntityTypes.etAsset, AttributeDataTypes.adtDouble),
                Fix("INVENTORYNOTE", "Inventurnotiz", EntityTypes.etAsset, AttributeDataTypes.adtText),
                Fix("ACTIVITYHOURS", "Aktivitätsstunden", EntityTypes.etTracker, AttributeDataTypes.adtDouble),
                Fix("ACTIVITYHOURSDAILY", "Aktivitätsstunden am Tag", EntityTypes.etTracker, AttributeDataTypes.adtDouble),
                Fix("OPHOURS", "Betriebsstundenzähler", EntityTypes.etTracker, AttributeDataTypes.adtDouble),
                Fix("EXTENDEDTYPE", "Erweiterte Meldung", EntityTypes.etTrackerTimestamp, AttributeDataTypes.adtInteger),
                Fix("POSITIONACCURACY", "Positionsgenauigkeit", EntityTypes.etTrackerTimestamp, AttributeDataTypes.adtDouble),
                Fix("REPORTTYPE", "Meldungsart", EntityTypes.etTrackerTimestamp, AttributeDataTypes.adtInteger)
            };
        }

        /// <summary>
        /// Creates those built-in rows that the data folder does not hold yet, as the start user
        /// is created: the tracker type "qr" of the QR labels and the fixed attribute types.
        /// </summary>
        void CreateBuiltInRows()
        {
            var start = new Call { Op = "CreateTrackerType", Session = new Session() };
            if (!_store.Rows(EntityTypes.etTrackerType).Cast<TrackerType>().Any(t => string.Equals(t.Type, "qr", StringComparison.OrdinalIgnoreCase)))
                Write(start, new TrackerType { Name = "QR-Code", Type = "qr", IsPassive = true }, false);
            start.Op = "CreateAttributeType";
            foreach (AttributeType fix in FixAttributeTypes())
                if (!_store.Rows(EntityTypes.etAttributeType).Cast<AttributeType>().Any(a => a.Key == fix.Key && a.EntityType == fix.EntityType))
                    Write(start, fix, false);
        }
    }
}
