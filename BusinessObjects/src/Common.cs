/*
 * Holds process-wide helpers shared by the business objects: the database helper used for lookups
 * such as parent categories and linked attribute types, a dispo helper, and a table of names for
 * ResourceTypes values. The static constructor turns that table into ResourceTypeStrings, a list
 * indexed by the numeric value of each ResourceTypes entry. DatabaseHelper prefers a client helper
 * set through SetClientDBHelper and otherwise returns the helper of the current thread.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public class Common
    {
        /// <summary>
        /// Pairs each ResourceTypes value with its German name, and some entries have an empty
        /// name. A repeated value would overwrite the earlier name in the static constructor.
        /// </summary>
        private static List<Tuple<ResourceTypes, string>> ResourceTypeInfos = new List<Tuple<ResourceTypes, string>>() {
            new Tuple<ResourceTypes, string>(ResourceTypes.rtInvalid, "Ungültig"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtAsset, "Betriebsmittel"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtAssetType, "Betriebsmitteltypen"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtAttributeType, "Attribute"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtCategory, "Kategorien"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtConfiguration, "Ungültig"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtLocation, "Einsatzorte"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtTracker, "Tracker"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtTrackerTimestamp, "Tracker-Meldungen / Erfassungen"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtTrackerType, "Trackertypen"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtUser, "Benutzer"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtHistory, "Logdaten"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtUserGroup, "Benutzergruppe"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtFileReference, "Dokumente"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtAttributeGroup, "Attributsgruppe"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtAssetTimestamp, "Planung / Dispo"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtOrder, "Bestellung"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtDelivery, "Lieferschein"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtSchedulerTask, ""),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtOrderItem, ""),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtDeliveryItem, ""),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtServiceType, "Servicetypen"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtServiceTask, "Servicefälle"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtForm, "Formulare"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtAssetAvailability, "Freimeldung"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtEvaluation, "Auswertung"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtEmployee, "Mitarbeiter"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtEmployeeTimestamp, "Mitarbeiter-Erfassungen"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtEmployeeAbsenceTimespan, "Abwesenheiten"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtEnumerations, "Auswahllisten"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtCrew, "Dispoplangruppen"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtServiceReport, "Meldungen"),
            new Tuple<ResourceTypes, string>(ResourceTypes.rtInventory, "Inventur"),
        };

        [ThreadStatic] // The serverside DatabaseHelper is thread static. Every thread has its own db connection
        static IDatabaseHelper _databaseHelper = null;
        /// <summary>
        /// A plain static field shared by all threads; once set, it overrides every thread's own
        /// helper.
        /// </summary>
        static IDatabaseHelper _clientDatabaseHelper = null;
        public static IDatabaseHelper DatabaseHelper
        {
            // We use _databaseHelper on the server side
            // and _clientDatabaseHelper on the client side
            get
            {
                // Falls back to the per-thread helper only while no client helper is set. It
                // returns null when neither is set, which callers such as ParentCategory check
                // for.
                return _clientDatabaseHelper == null ? _databaseHelper : _clientDatabaseHelper;
            }
        }

        /// <summary>
        /// Passing null switches back to the per-thread helper.
        /// </summary>
        public static void SetClientDBHelper(IDatabaseHelper value)
        {
            _clientDatabaseHelper = value;
        }

        public static IDispoHelper DispoHelper
        {
            get; set;
        }

        /// <summary>
        /// The static constructor replaces this list; it runs after this initializer.
        /// </summary>
        public static List<string> ResourceTypeStrings = new List<string>();

        static Common()
        {
            ResourceTypeStrings = new List<string>();
            // Presizes the list with one empty entry per table row, so each ResourceTypes value
            // must convert to an index below the row count. A larger value throws in the static
            // constructor, and the type then fails to initialize.
            for (int i = 0; i < ResourceTypeInfos.Count; i++)
                ResourceTypeStrings.Add("");

            // Writes each name at the index of its enum value, so the list order follows the enum,
            // not the table.
            foreach (var info in ResourceTypeInfos)
                ResourceTypeStrings[(int)info.Item1] = info.Item2;
        }
    }
}
