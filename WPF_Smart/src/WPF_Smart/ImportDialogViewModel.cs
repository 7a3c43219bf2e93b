/*
 * Imports the rows of the spreadsheet table held by ImportControlModel.StaticInstance as assets,
 * and creates or reuses categories, asset types, attribute groups and QR trackers along the way.
 * import() first copies the model's assets, types, trackers, locations and attribute groups into
 * local lookups (InitLists). It then matches each row to an existing asset by a lower-cased "name
 * / erpid" key and fills every field whose column index is mapped (index >= 0). Existing assets
 * are updated; new ones are saved through DoSaveAsset once a tracker is created for them. Counts
 * of created items are kept in public static fields, and catlist should be filled by getTree
 * beforehand, because getCatId only finds categories already in catlist.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Klasse ViewModel für den ImportDialog
    /// </summary>
    public class ImportDialogViewModel
    {
        /// <summary>
        /// Static counters shared by all instances; import resets all but numnewcats, which it
        /// instead assigns at the end from how much catlist grew.
        /// </summary>
        public static int numnewcats = 0;
        public static int numnewtypes = 0;
        public static int numnewassets = 0;
        public static int numnewservices = 0;
        public static int numnewtracker = 0;
        public static int numservicesdeleted = 0;
        /// <summary>
        /// When true, new assets get a tracker derived from the ERP ID even if a tracker column is
        /// mapped, and a non-empty tracker cell then adds a second tracker.
        /// </summary>
        public static bool createalso = false;

        /// <summary>
        /// Referenz auf den darstellenden Dialog. Wird benötigt um programmatischer Zugriff auf die
        /// vom XAML definierten Ressourcen zu haben.
        /// Kann null sein.
        /// </summary>
        public ImportDialog Parent
        {
            get;
            set;
        }

        /// <summary>
        /// Gibt die Übersetzung der übergebenen Schlüssels in aktueller Benutzersprache in einer app.xaml.cs
        /// definierten DictionaryResource zurück.
        /// </summary>
        /// <param name="key">Schlüssel.</param>
        /// <returns>Übersetzung abhängig von aktueller Benutzersprache oder null, wenn es die Resource nicht gibt.</returns>
        public string GetResource(string key)
        {
            // Without a dialog there is nowhere to look resources up, so every key resolves to
            // null.
            if (Parent == null)
            {
                return null;
            }

            // TryFindResource yields null for an unknown key, and casting null to string keeps it
            // null.
            return (string)Parent.TryFindResource(key);
        }

        /// <summary>
        /// Lookups filled from Model.Instance once per import; types, trackers and groups created
        /// during the run are added too, so later rows reuse them instead of creating them again.
        /// </summary>
        private Dictionary<long, Asset> AssetList = new Dictionary<long, Asset>();
        private Dictionary<long, AssetType> AssetTypeList = new Dictionary<long, AssetType>();
        private Dictionary<long, Tracker> TrackerList = new Dictionary<long, Tracker>();
        private List<Location> LocationList = new List<Location>();
        private List<AttributeGroup> AttributeGroupList = new List<AttributeGroup>();

        /// <summary>
        /// None of the collections is cleared first, and Dictionary.Add throws on an ID that is
        /// already present, so each instance expects a single import call.
        /// </summary>
        private void InitLists()
        {
            foreach (var item in Model.Instance.AssetList)
            {
                AssetList.Add(item.AssetID, item);
            }
            foreach (var item in Model.Instance.AssetTypes)
            {
                AssetTypeList.Add(item.AssetTypeID, item);
            }
            foreach (var item in Model.Instance.TrackerList)
            {
                TrackerList.Add(item.TrackerID, item);
            }
            // ToList makes local copies, so additions made during the import leave the model's own
            // collections unchanged.
            LocationList = Model.Instance.LocationList.ToList();
            AttributeGroupList = Model.Instance.AttributeGroups.ToList();
        }

        public List<ComboBox> combolist = new List<ComboBox>();
        /// <summary>
        /// Categories used for name matching; getCatId appends what it creates, and the growth of
        /// this list gives numnewcats.
        /// </summary>
        public List<Category> catlist = new List<Category>();

        /// <summary>
        /// Returns the ID of the category named catname (case-insensitive) under parentCatID,
        /// creating it through InternalClient when none matches. A parent of 0 means the root
        /// level: it matches categories whose ParentID is null and is stored as null. For example,
        /// getCatId(0, "Tools") returning 12 and then getCatId(12, "Drills") finds or creates
        /// "Drills" below "Tools".
        /// </summary>
        private long getCatId(long? parentCatID, String catname)
        {
            // An empty name gives 0, which the caller treats as "no category" and, if passed on as
            // a parent, as the root level.
            if (catname.Length < 1)
            {
                return 0;
            }
            foreach (Category cat in catlist)
            {
                // ParentID is nullable, so a root category (ParentID null) never equals
                // parentCatID 0 in the first comparison; the second clause covers that case.
                if (cat.ParentID == parentCatID || (cat.ParentID == null && parentCatID == 0))
                {
                    if (cat.Name.ToLower() == catname.ToLower())
                    {
                        return cat.CategoryID;
                    }
                }
            }
            Category newCat = new Category
            {
                Name = catname,
                ParentID = (parentCatID == 0) ? null : parentCatID
            };
            // Adding the created category to catlist lets later rows with the same path find it
            // instead of creating a duplicate.
            Category result = Model.Instance.DataCache.InternalClient.CreateCategory(newCat);
            catlist.Add(result);

            return result.CategoryID;
        }
        /// <summary>
        /// Replaces catlist with the full category list from the client; this is the list that
        /// getCatId searches.
        /// </summary>
        public void getTree()
        {
            catlist.Clear();
            catlist = Model.Instance.Client.GetCategories(null, null, true);
        }


        /// <summary>
        /// Null or empty names give 0. Otherwise it returns the ID of the first group with that
        /// name (case-insensitive), or creates a group holding every attribute type in
        /// ImportAttribList.
        /// </summary>
        private long getGroupID(string groupname)
        {
            if (groupname != null && groupname.Length > 0)
            {
                foreach (AttributeGroup aGrp in AttributeGroupList)
                {
                    if (aGrp.Name.ToLower() == groupname.ToLower())
                    {
                        return aGrp.AttributeGroupID;
                    }
                }
            }
            else
            {
                return 0;
            }
            AttributeGroup newGroup = new AttributeGroup
            {
                Name = groupname
            };
            // The new group receives all attribute types the import maps, not only those with
            // values in the current row.
            foreach (AttributeType grpatt in ImportControlModel.StaticInstance.ImportAttribList)
            {
                newGroup.AttributeTypes.Add(new AttributeGroup_AttributeType() { AttributeTypeID = grpatt.AttributeTypeID });
            }
            AttributeGroup result = Model.Instance.DataCache.InternalClient.CreateAttributeGroup(newGroup);
            // Only a group that was actually created is cached for later rows.
            if (result != null)
            {
                AttributeGroupList.Add(result);
            }
            return result.AttributeGroupID;
        }

        /// <summary>
        /// Matches an existing type by trimmed, lower-cased name and manufacturer; the arguments
        /// are expected non-null, which import ensures by passing ToString results or "". If the
        /// matched type has a different group and the row names a non-empty group, the type is
        /// updated. Otherwise a new type is created, with the symbol resolved against
        /// AssetIconList; null is returned if creation fails.
        /// </summary>
        private AssetType getType(string typename, string manufacturer, string symbolname, string groupname)
        {
            // atg stays null when no group column is mapped and becomes 0 for an empty cell; both
            // leave an existing type's group unchanged.
            long? atg = null;
            if (groupname != null)
            {
                atg = (getGroupID(groupname.Trim()));
            }
            string atLower = typename.ToLower().Trim();
            string manufacturerLower = manufacturer.ToLower().Trim();
            string symbolTag = symbolname.Trim();

            foreach (AssetType at in AssetTypeList.Values)
            {
                if (at.Name.ToLower().Trim() == atLower && at.Manufacturer.ToLower().Trim() == manufacturerLower)
                {
                    if ((atg != null) && (atg != 0) && (at.AttributeGroupID != atg))
                    {
                        // Update atg with value from excel
                        at.AttributeGroupID = atg;
                        Model.Instance.DataCache.InternalClient.UpdateAssetType(at);
                    }
                    return at;
                }
            }

            // A case-insensitive match takes the icon's own spelling, e.g. "drill" becomes "Drill"
            // if such an icon exists; unmatched text is kept as trimmed.
            foreach (AssetIcon ai in Model.Instance.AssetIconList)
            {
                if (ai.Tag.ToLower() == symbolTag.ToLower())
                {
                    symbolTag = ai.Tag;
                    break;
                }
            }

            // New types start with a maintenance interval of 0 and the resolved group, which may
            // be null or 0.
            AssetType newAssetType = new AssetType() { Name = typename, Manufacturer = manufacturer, Symbol = symbolTag, MaintenanceIntervall = 0, AttributeGroupID = atg };
            AssetType result = Model.Instance.DataCache.InternalClient.CreateAssetType(newAssetType);
            if (result != null)
            {
                // numnewtypes counts only types the client actually created, and caching them lets
                // later rows with the same name and manufacturer match.
                numnewtypes++;
                AssetTypeList.Add(result.AssetTypeID, result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Exact, case-insensitive, trimmed match against the location snapshot. Empty or unknown
        /// names give null, so a mapped location column with an unknown name clears the asset's
        /// location.
        /// </summary>
        private Location MatchLocation(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string namelower = name.ToLower().Trim();

            foreach (Location l in LocationList)
            {
                if (l.Name.ToLower().Trim().CompareTo(namelower) == 0)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the cell with the localized text "CalculationMethods_&lt;member&gt;" for each
        /// enum value and returns that member's int value, or -1 if none matches. For example, if
        /// GetSR("CalculationMethods_X") yields "Per Hour", a cell " per hour " returns (int)X.
        /// </summary>
        private int MatchAssetCostType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }
            string namelower = name.ToLower().Trim();

            foreach (CalculationMethods cm in Enum.GetValues(typeof(CalculationMethods)))
            {
                if (Model.GetSR("CalculationMethods_" + cm.ToString()).ToLower().Trim().CompareTo(namelower) == 0)
                {
                    return (int)cm;
                }
            }
            return -1;
        }

        /// <summary>
        /// if new asset do have one single tracker and asset amount is 1 with location
        /// create location timestamp, to represent the asset location.
        /// </summary>
        /// <param name="asset"></param>
        private void CheckCreateLocationTimestamp(Asset asset)
        {
            // Only assets with at least one tracker, an amount of at most 1 and a location get a
            // location timestamp.
            if (asset.AssignedTrackers.Count < 1)
            { return; }

            if (asset.Amount > 1)
            { return; }

            if (asset.Location == null)
            { return; }

            // If the asset has no timestamps loaded, it uses those from the pre-import snapshot,
            // or starts with an empty collection for assets unknown there.
            if (asset.Timestamps == null)
            {
                Asset dbAsset;
                AssetList.TryGetValue(asset.AssetID, out dbAsset);
                if (dbAsset == null)
                {
                    asset.Timestamps = new ObservableCollection<TrackerTimestamp>();
                }
                else
                {
                    asset.Timestamps = dbAsset.Timestamps;
                }
            }

            // Finds the newest timestamp that has a location; when two share the newest time, the
            // first one seen is kept.
            if (asset.Timestamps != null)
            {
                TrackerTimestamp lastTS = null;
                foreach (var ts in asset.Timestamps)
                {
                    if (ts.Location != null)
                    {
                        if (lastTS == null)
                        {
                            lastTS = ts;
                        }
                        else if (ts.Timestamp > lastTS.Timestamp)
                        {
                            lastTS = ts;
                        }
                    }
                }

                // If the newest located timestamp already names the asset's location, nothing is
                // added, so repeated imports do not stack identical entries.
                if (lastTS != null)
                {
                    if (lastTS.LocationID == asset.Location.LocationID)
                    {
                        return;     // there is already a timestamp with same location
                    }
                }
            }

            // The new entry is an absolute position at the current UTC time, with amount 1.
            TrackerTimestamp ti = new TrackerTimestamp();
            ti.AssetID = asset.AssetID;
            ti.Location = asset.Location;
            ti.Timestamp = DateTime.UtcNow;
            ti.TrackerStatus = (int)TrackerStatus.tsDefault;
            ti.Amount = 1;
            ti.RelationEnum = RelationType.rtAbsolute;
            // A QR tracker is preferred; otherwise the first assigned tracker is used, which
            // exists because of the count check above.
            ti.Tracker = (asset.AssignedQRTrackers.Count > 0) ? asset.AssignedQRTrackers[0] : asset.AssignedTrackers[0];

            TrackerTimestamp result = Model.Instance.DataCache.InternalClient.AddTrackerTimestamp(ti);
        }

        /// <summary>
        /// Saves the asset 
        /// </summary>
        /// <param name="asset"></param>
        public Asset DoSaveAsset(Asset asset)
        {
            // AssetID 0 marks an unsaved asset. The client's returned object replaces the local
            // one, so callers must continue with the returned asset.
            if (asset.AssetID == 0)
            { 
                asset = Model.Instance.DataCache.InternalClient.CreateAsset(asset);
            }
            else
            {
                asset = Model.Instance.DataCache.InternalClient.UpdateAsset(asset);
            }

            Model.Instance.GetSpanList(asset);

            CheckCreateLocationTimestamp(asset);

            return asset;
        }

        /// <summary>
        /// konstruieren das Dict mit assetname + " / " + erpId als Schlüssel und 
        /// assetID als Wert für alle Assets mit name
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, long> GetAssetSearchDictionary()
        {
            // Keys are "name / erpid", trimmed and lower-cased, e.g. "Drill A" with ERP ID "E-7"
            // becomes "drill a / e-7". Assets without a name are skipped, and when two assets
            // share a key the first one wins.
            Dictionary<string, long> dict = new Dictionary<string, long>();

            foreach (var item in AssetList.Values)
            {
                if (item.Name != null)
                {
                    string key = item.Name.ToLower().Trim();
                    key += " / ";
                    if (item.ErpID != null)
                    {
                        key += item.ErpID.ToLower().Trim();
                    }
                    if (!dict.ContainsKey(key))
                    {
                        dict.Add(key, item.AssetID);
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Runs one pass over ImportFileData2 and reports progress through ImportCurrentIndex and
        /// ImportCurrentAsset. ImportIndices holds column positions, with negative values meaning
        /// unmapped: 0 name, 1 ERP ID, 2–6 category levels, 7 type, 8 manufacturer, 9 symbol, 10
        /// amount, 11 attribute group, 12 identifier, 13 not planable, 14 last maintenance, 15
        /// location, 16 tracker, 17 cost type, 18 price, 19 cost date, 20 cost center, 21 default
        /// location, 22 rental flag, 23/24 rental period.
        /// </summary>
        public void import()
        {
            InitLists();
            Dictionary<string, long> SearchDict = GetAssetSearchDictionary(); // Such Dictionary wie im AssignControll

            // Baseline count used to compute numnewcats once all rows are done.
            int nnc = catlist.Count();
            numnewtypes = 0;
            numnewassets = 0;
            numnewservices = 0;
            numnewtracker = 0;
            numservicesdeleted = 0;

            for (int i = 0; i < ImportControlModel.StaticInstance.ImportFileData2.Rows.Count; i++)
            {
                // A full garbage collection runs after every 50th row, at i = 49, 99, 149 and so
                // on.
                if (((i + 1) % 50) == 0)
                {
                    GC.Collect();
                }

                ImportControlModel.StaticInstance.ImportCurrentIndex = i;

                DataRow r = ImportControlModel.StaticInstance.ImportFileData2.Rows[i];

                // The name column is read without a mapping check, so index 0 must point to a real
                // column.
                string name = r[ImportControlModel.StaticInstance.ImportIndices[0]].ToString().Trim();
                int indx = ImportControlModel.StaticInstance.ImportIndices[1];
                string erpid = ((indx >= 0) ? r[indx].ToString() : "").Trim();

                if (erpid.Length < 1)
                {
                    // important to have an ERPID to find existing asset by that info from excel file
                    continue;
                }

                indx = ImportControlModel.StaticInstance.ImportIndices[12];
                // null when unmapped, so an existing identifier is kept; a mapped but empty cell
                // overwrites it with "".
                string assetIdentifier = (indx >= 0) ? r[indx].ToString().Trim() : null;

                if (name.Length < 1)
                {
                    continue;
                }
                int ndx = ImportControlModel.StaticInstance.ImportIndices[2];
                int cat1ndx = ndx;
                string cat1 = (ndx >= 0) ? r[ndx].ToString() : "";
                ndx = ImportControlModel.StaticInstance.ImportIndices[3];
                string cat2 = (ndx >= 0) ? r[ndx].ToString() : "";
                ndx = ImportControlModel.StaticInstance.ImportIndices[4];
                string cat3 = (ndx >= 0) ? r[ndx].ToString() : "";
                ndx = ImportControlModel.StaticInstance.ImportIndices[5];
                string cat4 = (ndx >= 0) ? r[ndx].ToString() : "";
                ndx = ImportControlModel.StaticInstance.ImportIndices[6];
                string cat5 = (ndx >= 0) ? r[ndx].ToString() : "";

                // A row is skipped only when the first category column is mapped and empty; with
                // that column unmapped, rows are imported without that level.
                if ((cat1ndx >= 0) && (cat1.Length < 1))
                {
                    continue;
                }

                // Uses the same key format as GetAssetSearchDictionary, so a row matches an
                // existing asset only when both name and ERP ID agree.
                string searchKey = name.ToLower().Trim() + " / " + erpid.ToLower().Trim();
                Asset a = null;
                long aid;
                if (SearchDict.TryGetValue(searchKey, out aid))
                {
                    AssetList.TryGetValue(aid, out a);
                }
                // newAsset decides whether attributes and trackers are processed; aOldType keeps
                // the type from before this row for the service plan check at the end.
                bool newAsset = (a == null);
                AssetType aOldType = a?.AssetType;

                if (a == null)
                {
                    a = new Asset();
                    numnewassets++;
                }

                // import the initial data
                a.Name = name;
                ImportControlModel.StaticInstance.ImportCurrentAsset = name;
                a.ErpID = erpid;
                if (assetIdentifier != null) {
                    a.Identifier = assetIdentifier;
                }

                // import notPlaneable property
                indx = ImportControlModel.StaticInstance.ImportIndices[13];
                if (indx >= 0)
                {
                    a.NotPlanable = ImportControl.GetBoolFromObject(r[indx]);
                }

                // import LastMaintenance property
                indx = ImportControlModel.StaticInstance.ImportIndices[14];
                DateTime testDate;
                // testDate is shared by all date columns; a value that does not parse leaves the
                // property unchanged.
                if ((indx >= 0) && (DateTime.TryParse(r[indx].ToString(), out testDate)))
                {
                    a.LastMaintenance = testDate;
                }

                // import the location from a field within the excel-import-file
                indx = ImportControlModel.StaticInstance.ImportIndices[15];
                // Mapped but unknown location names set the location to null.
                if (indx >= 0)
                {
                    string loc = r[indx].ToString();
                    Location locM = MatchLocation(loc);
                    a.Location = locM;
                }

                // import the default location from a field within the excel-import-file
                indx = ImportControlModel.StaticInstance.ImportIndices[21];
                if (indx >= 0)
                {
                    string loc = r[indx].ToString();
                    Location locM = MatchLocation(loc);
                    a.DefaultLocation = locM;
                }

                // import RentalEquipment
                indx = ImportControlModel.StaticInstance.ImportIndices[22];
                if (indx >= 0)
                {
                    a.RentalEquipment = ImportControl.GetBoolFromObject(r[indx]) == true;
                }

                // import RentalPeriodStartLocal
                indx = ImportControlModel.StaticInstance.ImportIndices[23];
                if ((indx >= 0) && (DateTime.TryParse(r[indx].ToString(), out testDate)))
                {
                    a.RentalPeriodStartLocal = testDate;
                }

                // import RentalPeriodEndLocal
                indx = ImportControlModel.StaticInstance.ImportIndices[24];
                if ((indx >= 0) && (DateTime.TryParse(r[indx].ToString(), out testDate)))
                {
                    a.RentalPeriodEndLocal = testDate;
                }
                
                // import the costcenter from a field within the excel-import-file
                indx = ImportControlModel.StaticInstance.ImportIndices[20];
                if (indx >= 0)
                {
                    a.CostCenter = r[indx].ToString();
                }

                // at starts as the asset's current type and is replaced only when the type column
                // is mapped.
                AssetType at = a.AssetType;

                // import the assettype from a field within the excel-import-file
                indx = ImportControlModel.StaticInstance.ImportIndices[7];
                if (indx >= 0)
                {
                    // Group, manufacturer and symbol columns are read only when the type column is
                    // mapped; unmapped ones become null or "".
                    int gindx = ImportControlModel.StaticInstance.ImportIndices[11]; // attributeGrouping
                    string attributeGroupName = (gindx >= 0) ? r[gindx].ToString() : null;

                    string gattype = (indx >= 0) ? r[indx].ToString() : "";
                    indx = ImportControlModel.StaticInstance.ImportIndices[8];
                    string gatman = (indx >= 0) ? r[indx].ToString() : "";
                    indx = ImportControlModel.StaticInstance.ImportIndices[9];
                    string gatsym = (indx >= 0) ? r[indx].ToString() : "";

                    at = getType(gattype, gatman, gatsym, attributeGroupName);
                    a.AssetType = at;
                }

                String AssetCost_CostType, AssetCost_Price;
                int AssetCost_ct_int;
                double AssetCost_price_double;
                DateTime AssetCost_date;

                // import the asset costs from fields within the excel-import-file
                indx = ImportControlModel.StaticInstance.ImportIndices[17];
                int indx2 = ImportControlModel.StaticInstance.ImportIndices[18];
                // A cost entry is added only when both cost type and price are mapped, the type
                // matches a localized calculation method and the price parses as a double; its
                // date falls back to the local current time.
                if ((indx >= 0) && (indx2 >= 0))
                {
                    AssetCost_CostType = r[indx].ToString();
                    AssetCost_Price = r[indx2].ToString();
                    AssetCost_ct_int = MatchAssetCostType(AssetCost_CostType);
                    if ((AssetCost_ct_int >= 0) && Double.TryParse(AssetCost_Price, out AssetCost_price_double))
                    {
                        AssetCost_date = DateTime.Now;
                        indx = ImportControlModel.StaticInstance.ImportIndices[19];
                        DateTime costDate;
                        if ((indx >= 0) && (DateTime.TryParse(r[indx].ToString(), out costDate)))
                        {
                            AssetCost_date = costDate;
                        }
                        AssetCosts newCost = new AssetCosts { CalculationMethodInt = AssetCost_ct_int, CostPerHour = AssetCost_price_double, DateLocal = AssetCost_date };
                        a.AddCosts(newCost);
                    }
                }

                // default Anzahl auf 1 setzen
                a.Amount = 1;

                // import the amount from a field within the excel-import-file
                indx = ImportControlModel.StaticInstance.ImportIndices[10];
                // Amount was just set to 1 for every row, including existing assets, so it stays 1
                // unless the cell parses as a positive integer; "0", "-3" or "abc" all leave 1.
                if (indx >= 0)
                {
                    string s = r[indx].ToString();
                    int num;
                    if (s != null && int.TryParse(s, out num))
                    {
                        if (num > 0)
                        {
                            a.Amount = num;
                        }
                    }
                }

                // import ganzen Baum
                long lastcat = 0;
                // Each non-empty level is resolved under the previous one; empty levels are
                // skipped. For example, cat1 "A", cat2 "" and cat3 "C" put "C" directly under "A",
                // and with cat1 unmapped, cat2 starts at the root.
                if (cat1ndx >= 0)
                {
                    lastcat = getCatId(0, cat1);
                }
                if (cat2.Length > 0)
                {
                    lastcat = getCatId(lastcat, cat2);
                }
                if (cat3.Length > 0)
                {
                    lastcat = getCatId(lastcat, cat3);
                }
                if (cat4.Length > 0)
                {
                    lastcat = getCatId(lastcat, cat4);
                }
                if (cat5.Length > 0)
                {
                    lastcat = getCatId(lastcat, cat5);
                }

                // letzte kat zuweisen
                if (lastcat > 0)
                {
                    a.CategoryID = lastcat;
                }

                // Attributes are written only for new assets. Asset-type attributes go onto at,
                // and the type is saved once after the loop rather than once per attribute.
                bool isAttribUpdate = false;
                if (newAsset)
                {
                    for (int atrb = 0; atrb < ImportControlModel.StaticInstance.ImportNumAttribs; atrb++)
                    {
                        int atx = ImportControlModel.StaticInstance.ImportAttribIndices[atrb];
                        if (atx >= 0)
                        {
                            bool isAssetTypeAttrib = (ImportControlModel.StaticInstance.ImportAttribList[atrb].EntityType == EntityTypes.etAssetType);

                            if (isAssetTypeAttrib && a.AssetTypeID == null)
                            { 
                                continue; // no updating of AssetType Attributes is allowed if the AssetType is not set !!
                            }

                            if (isAssetTypeAttrib)
                            {
                                ImportControl.UpdateAttrib(at, ImportControlModel.StaticInstance.ImportAttribList[atrb], ImportControlModel.StaticInstance.ImportAttribList[atrb].AttributeTypeID, r[atx]);
                            }
                            else
                            {
                                ImportControl.UpdateAttrib(a, ImportControlModel.StaticInstance.ImportAttribList[atrb], ImportControlModel.StaticInstance.ImportAttribList[atrb].AttributeTypeID, r[atx]);
                            }

                            if (isAssetTypeAttrib)
                            {
                                isAttribUpdate = true;
                            }
                        }
                    }

                    if (isAttribUpdate)
                    {
                        // isAttribUpdate is set only after the AssetTypeID null check, so .Value
                        // is safe to read here.
                        Model.Instance.DataCache.InternalClient.UpdateAssetType(a.AssetType);
                        AssetTypeList[a.AssetTypeID.Value] = a.AssetType;
                    }
                }

                // Cancellation is checked after the row is prepared but before it is saved, so the
                // current row is dropped and progress jumps to the end.
                if (ImportControlModel.StaticInstance.ImportCanceled)
                {
                    ImportControlModel.StaticInstance.ImportCurrentIndex = ImportControlModel.StaticInstance.ImportNumAssets;
                    ImportControlModel.StaticInstance.ImportCurrentAsset = null;
                    return;
                }

                if (!newAsset)
                {
                    // Existing assets are saved directly, without DoSaveAsset, so no location
                    // timestamp is added for them.
                    Model.Instance.DataCache.InternalClient.UpdateAsset(a);
                }
                else
                {
                    // Without a "qr" tracker type, import returns here before this row and any
                    // later rows are saved.
                    TrackerType qrType = DataModel.Instance.GetTrackerType("qr");
                    if (qrType == null)
                    {
                        return;
                    }

                    // import the tracker number
                    int indx2a = ImportControlModel.StaticInstance.ImportIndices[16];
                    Tracker trk;
                    // When the tracker column is unmapped, a tracker derived from the ERP ID is
                    // generated. With createalso set, this tracker is
                    // created in addition to one from the tracker column.
                    if (indx2a < 0 || createalso)
                    {
                        // Generate Tracker Number from ID in Excel
                        trk = new Tracker
                        {
                            TrackerIdentifier = CreateUniqueTrackerIdentifier(a.ErpID),
                            Name = string.Format(GetResource("TrackerName"), a.Name, a.ErpID),
                            TrackerTypeID = qrType.TrackerTypeID
                        };

                        // A new asset is saved only if a tracker is created for it. At this point
                        // AssetID is still 0, and the link is stored when DoSaveAsset creates the
                        // asset.
                        Tracker tr = Model.Instance.DataCache.InternalClient.CreateTracker(trk);
                        if (tr != null)
                        {
                            // Adding the tracker to TrackerList lets later
                            // CreateUniqueTrackerIdentifier calls see this identifier.
                            TrackerList.Add(tr.TrackerID, tr);
                            a.Tracker.Add(new TrackerAsset() { TrackerID = tr.TrackerID, AssetID = a.AssetID });
                            numnewtracker++;

                            // After this call the asset has an ID, so a second tracker added below
                            // saves through UpdateAsset instead of CreateAsset.
                            a = DoSaveAsset(a);

                            if (a != null) 
                            {
                                if (!SearchDict.ContainsKey(searchKey))
                                {
                                    SearchDict.Add(searchKey, a.AssetID);
                                }
                            }
                        }
                    }
                    if (indx2a >= 0)
                    {
                        // Semicolons become spaces in both identifier and name, e.g. "QR;123"
                        // becomes "QR 123".
                        string trackerTag = r[indx2a].ToString().Trim();
                        if (string.IsNullOrEmpty(trackerTag))
                        {
                            // create tracker from ID in Excel unless it was already created above
                            trk = null;
                            // With createalso false, an empty tracker cell yields a tracker whose
                            // identifier is the ERP ID exactly as given, with no uniqueness
                            // suffix; with createalso true, the tracker made above is enough.
                            if (!createalso)
                            {
                                // Generate Tracker Number from ID in Excel
                                trk = new Tracker
                                {
                                    TrackerIdentifier = a.ErpID,
                                    Name = string.Format(GetResource("TrackerName"), a.Name, a.ErpID),
                                    TrackerTypeID = qrType.TrackerTypeID
                                };
                            }
                        }
                        else
                        {
                            trk = new Tracker
                            {
                                TrackerIdentifier = trackerTag.Replace(";", " "),
                                Name = string.Format(GetResource("TrackerName"), a.Name, trackerTag.Replace(";", " ")),
                                TrackerTypeID = qrType.TrackerTypeID
                            };
                        }
                        if (trk != null)
                        {
                            Tracker tr = Model.Instance.DataCache.InternalClient.CreateTracker(trk);
                            if (tr != null)
                            {
                                TrackerList.Add(tr.TrackerID, tr);
                                a.Tracker.Add(new TrackerAsset() { TrackerID = tr.TrackerID, AssetID = a.AssetID });
                                numnewtracker++;

                                a = DoSaveAsset(a);

                                if (a != null)
                                {
                                    if (!SearchDict.ContainsKey(searchKey))
                                    {
                                        SearchDict.Add(searchKey, a.AssetID);
                                    }
                                }
                            }
                        }
                    }
                }

                // Service plans are handled only for saved assets whose type has a service plan.
                // If the type changed, tasks whose service type appears in the old type's plan are
                // deleted first, and then FillServicePlan adds tasks for the new type.
                if ((a != null) && (at != null) && (a.AssetID != 0) && (a.AssetType != null) && (a.AssetType.ServicePlan != null))
                {
                    if (at.ServicePlan.Count > 0)
                    {
                        if (aOldType != null)
                        {
                            if (aOldType.AssetTypeID != a.AssetTypeID)
                            {
                                if ((aOldType.ServicePlan != null) && (aOldType.ServicePlan.Count > 0))
                                {
                                    foreach (ServiceTask serT in Model.Instance.Client.GetServiceTasks(a.AssetID, null, null, null, null, null))
                                    {
                                        foreach (AssetType_Serviceplan servp in aOldType.ServicePlan)
                                        {
                                            if (serT.ServiceTypeID == servp.ServiceTypeID)
                                            {
                                                Model.Instance.DataCache.InternalClient.DeleteServiceTask(serT);
                                                numservicesdeleted++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        numnewservices += Model.Instance.Controller.FillServicePlan(a, true);
                    }
                }
            }
            // Setting the index to ImportNumAssets and clearing the name marks the run as
            // finished.
            ImportControlModel.StaticInstance.ImportCurrentIndex = ImportControlModel.StaticInstance.ImportNumAssets;
            ImportControlModel.StaticInstance.ImportCurrentAsset = null;

            // For example, 40 categories before and 43 after gives numnewcats = 3.
            numnewcats = catlist.Count() - nnc;

        }

        /// <summary>
        /// Case-insensitive check against the tracker snapshot plus the trackers created during
        /// this run.
        /// </summary>
        private bool TrackerIdentifierExists(string identifier)
        {
            string upperIdentifier = identifier.ToUpper();
            foreach (Tracker tr in TrackerList.Values)
            {
                if (tr.TrackerIdentifier.ToUpper().CompareTo(upperIdentifier) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private string CreateUniqueTrackerIdentifier(string erpID)
        {
            // hülle drumm herum:, solange erpid existiert, mach erpid_n
            string tracker = erpID;
            // The counter starts at 1, so if "E-7" and "E-7_1" are taken, the result is "E-7_2".
            int ctr = 1;
            while (TrackerIdentifierExists(tracker))
            {
                tracker = erpID + "_" + ctr.ToString();
                ctr++;
            }
            return tracker;
        }

    }
}
