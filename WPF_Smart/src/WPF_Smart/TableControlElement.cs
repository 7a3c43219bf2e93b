/*
 * Describes one configurable table column over Asset objects. Each column is a pair of a column
 * kind (TableControlElementType) and an attribute type id, and four derived members come from that
 * pair: a localized header text (Title), a property path string into an Asset (PropertyName), the
 * value read directly from a given asset (getValue), and the category of that value
 * (getValueType). Only Type and AttributeID go through the ISerializable round trip, so LastWidth
 * and Enabled start at their defaults after deserialization. The Attribute and TypeAttribute kinds
 * resolve their id through Model.Instance, so they yield null or VT_None until the model knows
 * that attribute type.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;

using ElneRel.SmartDispo.BusinessObjects;
using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace WPF_Smart
{
    /// <summary>
    /// Because the class implements ISerializable, GetObjectData and the protected
    /// (SerializationInfo, StreamingContext) constructor decide what is stored, not the field list.
    /// </summary>
    [Serializable()]
    public class TableControlElement : System.ComponentModel.INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// The numbers are persisted, since GetObjectData stores (int)Type, so renumbering or
        /// reusing a value changes the meaning of every element serialized earlier.
        /// </summary>
        public enum TableControlElementType
        {
            /// <summary>
            /// TCET_Attribute and TCET_TypeAttribute are the only kinds whose behaviour depends on
            /// AttributeID; every other case in the switches below ignores it.
            /// </summary>
            TCET_Attribute = 1,
            TCET_Symbol = 2,
            TCET_Name = 3,
            TCET_Manufacturer = 4,
            TCET_Type = 5,
            TCET_ERP = 6,
            TCET_Location = 7,
            TCET_AttributeGroup = 8,
            TCET_LastTimestamp = 9,
            TCET_LastTimestampBy = 10,
            TCET_LastMaintenance = 11,
            TCET_Category = 12,
            TCET_Path = 13,
            TCET_Amount = 14,
            TCET_Serial = 15,
            TCET_NoDispo = 16,
            TCET_NumAssignedTrackers = 17,
            TCET_NumAssignedQRTrackers = 18,
            TCET_NumAssignedNonQRTrackers = 19,
            TCET_AssignedQRTracker = 20,
            TCET_AssignedNonQRTracker = 21,
            TCET_DaysSinceLastTimestamp = 22,
            /// <summary>
            /// Reads the attribute value held by the asset's AssetType rather than by the asset
            /// itself, and its header gets an extra marker resource appended.
            /// </summary>
            TCET_TypeAttribute = 23,
            TCET_AssignedTrackerTypes = 24,
            TCET_CurrentCostPerHour = 25,
            TCET_CurrentCostType = 26,
            TCET_CurrentCostStartDate = 27,
            TCET_Created = 28,
            TCET_CreatedBy = 29,
            TCET_LastModified = 30,
            TCET_LastModifiedBy = 31,
            TCET_LocationCostCenter = 32,
            TCET_LocationContact = 33,
            TCET_Locked = 34,
            TCET_Available = 35,
            TCET_LastPosition = 36,
            TCET_LastPositionAt = 37,
            TCET_LastPositionBy = 38,
            TCET_CostCenter = 39,
            TCET_LocationMainResponsibles = 40,
            TCET_LocationDeputies = 41,
        };

        /// <summary>
        /// The category getValueType reports for a column on a given asset; VT_None covers a null
        /// asset and values that cannot be resolved.
        /// </summary>
        public enum TCE_ValueType
        {
            /// <summary>
            /// Returned whenever getValueType cannot resolve the value, for example a null asset, a
            /// non-positive AttributeID or a missing attribute.
            /// </summary>
            VT_None                 = 0,
            VT_Text                 = 1,
            VT_Integer              = 2,
            VT_Double               = 3,
            VT_Datetime             = 4,
        };

        /// <summary>
        /// Backing field for the column kind; every switch in the class branches on it.
        /// </summary>
        private TableControlElementType _Type;
        public TableControlElementType Type
        {
            get { return _Type; }
            set
            {
                // The equality check keeps no-op assignments from raising PropertyChanged, so
                // listeners only see real changes.
                if (_Type != value)
                {
                    _Type = value;
                    // The string must match the property name exactly, or bound listeners will not
                    // recognise which property changed.
                    NotifyPropertyChanged("Type");
                }
            }
        }
        
        /// <summary>
        /// Attribute type id used only by the Attribute and TypeAttribute kinds; any value of 0 or
        /// less is treated as "no attribute" and short-circuits those cases to null or VT_None.
        /// </summary>
        private long _AttributeID;
        public long AttributeID
        {
            get { return _AttributeID; }
            set
            {
                if (_AttributeID != value)
                {
                    _AttributeID = value;
                    NotifyPropertyChanged("AttributeID");
                }
            }
        }

        /// <summary>
        /// Not written by GetObjectData, so a deserialized element starts with a width of 0.
        /// </summary>
        private double _LastWidth;
        public double LastWidth
        {
            get { return _LastWidth; }
            set
            {
                if (_LastWidth != value)
                {
                    _LastWidth = value;
                    NotifyPropertyChanged("LastWidth");
                }
            }
        }

        /// <summary>
        /// Also not serialized, so it is false after deserialization and after construction through
        /// any of the constructors.
        /// </summary>
        private bool _Enabled;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    NotifyPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// Header text for the column, recomputed on every read with no caching. Its value depends
        /// on Type and AttributeID, but their setters only announce "Type" and "AttributeID", so a
        /// binding to Title is not refreshed when either changes. Every enum member has a case, so
        /// the final null is reached only for a Type number outside the enum.
        /// </summary>
        public string Title
        {
            get
            {
                switch (Type)
                {
                    case TableControlElementType.TCET_Attribute:
                        // The id check runs before the model lookup, so an element built with the
                        // default id of -1 yields no title without touching the model.
                        if (AttributeID <= 0)
                            return null;
                        // An id unknown to the model gives a null attribute type, and the title is
                        // then null as well.
                        AttributeType a = Model.Instance.GetAttributeType(AttributeID);
                        if (a == null)
                            return null;

                        return a.Name;
                    case TableControlElementType.TCET_ERP:
                        // FindResource throws when the key is not present in the application
                        // resources, and the cast throws if the resource is not a string. Both
                        // require Application.Current to exist.
                        return (string)Application.Current.FindResource("TableElementTitleInv");
                    case TableControlElementType.TCET_Location:
                        return (string)Application.Current.FindResource("TableElementTitleOrt");
                    case TableControlElementType.TCET_Manufacturer:
                        return (string)Application.Current.FindResource("TableElementTitleHersteller");
                    case TableControlElementType.TCET_Name:
                        return (string)Application.Current.FindResource("TableElementTitleName");
                    case TableControlElementType.TCET_Symbol:
                        return (string)Application.Current.FindResource("TableElementTitleSymbol");
                    case TableControlElementType.TCET_Type:
                        return (string)Application.Current.FindResource("TableElementTitleTyp");
                    case TableControlElementType.TCET_AttributeGroup:
                        return (string)Application.Current.FindResource("TableElementTitleAttr");
                    case TableControlElementType.TCET_LastTimestamp:
                        return (string)Application.Current.FindResource("TableElementTitleLastTimestamp");
                    case TableControlElementType.TCET_LastTimestampBy:
                        return (string)Application.Current.FindResource("TableElementTitleLastTimestampBy");
                    case TableControlElementType.TCET_LastMaintenance:
                        return (string)Application.Current.FindResource("TableElementTitleLastMaintenance");
                    case TableControlElementType.TCET_Category:
                        return (string)Application.Current.FindResource("TableElementTitleCategory");
                    case TableControlElementType.TCET_Path:
                        return (string)Application.Current.FindResource("TableElementTitlePath");
                    case TableControlElementType.TCET_Amount:
                        return (string)Application.Current.FindResource("TableElementTitleAmount");
                    case TableControlElementType.TCET_Serial:
                        return (string)Application.Current.FindResource("TableElementTitleSerial");
                    case TableControlElementType.TCET_NoDispo:
                        return (string)Application.Current.FindResource("TableElementTitleNoDispo");
                    case TableControlElementType.TCET_NumAssignedTrackers:
                        return (string)Application.Current.FindResource("TableElementTitleNumTracker");
                    case TableControlElementType.TCET_NumAssignedQRTrackers:
                        return (string)Application.Current.FindResource("TableElementTitleNumAssignedQRTracker");
                    case TableControlElementType.TCET_NumAssignedNonQRTrackers:
                        return (string)Application.Current.FindResource("TableElementTitleNumAssignedNonQRTracker");
                    case TableControlElementType.TCET_AssignedQRTracker:
                        return (string)Application.Current.FindResource("TableElementTitleAssignedQRTracker");
                    case TableControlElementType.TCET_AssignedNonQRTracker:
                        return (string)Application.Current.FindResource("TableElementTitleAssignedNonQRTracker");
                    case TableControlElementType.TCET_DaysSinceLastTimestamp:
                        return (string)Application.Current.FindResource("TableElementTitleDaysSinceLastTimestamp");
                    case TableControlElementType.TCET_AssignedTrackerTypes:
                        return (string)Application.Current.FindResource("TableElementTitleTrackerTypes");
                    case TableControlElementType.TCET_CurrentCostPerHour:
                        return (string)Application.Current.FindResource("TableElementTitleCurrentCostPerHour");
                    case TableControlElementType.TCET_CurrentCostType:
                        return (string)Application.Current.FindResource("TableElementTitleCurrentCostType");
                    case TableControlElementType.TCET_CurrentCostStartDate:
                        return (string)Application.Current.FindResource("TableElementTitleCurrentCostStartDate");
                    case TableControlElementType.TCET_Created:
                        return (string)Application.Current.FindResource("TableElementTitleCreated");
                    case TableControlElementType.TCET_CreatedBy:
                        return (string)Application.Current.FindResource("TableElementTitleCreatedBy");
                    case TableControlElementType.TCET_LastModified:
                        return (string)Application.Current.FindResource("TableElementTitleLastModified");
                    case TableControlElementType.TCET_LastModifiedBy:
                        return (string)Application.Current.FindResource("TableElementTitleLastModifiedBy");
                    case TableControlElementType.TCET_Locked:
                        return (string)Application.Current.FindResource("TableElementTitleLocked");
                    case TableControlElementType.TCET_Available:
                        return (string)Application.Current.FindResource("TableElementTitleAvailable");
                    case TableControlElementType.TCET_LocationCostCenter:
                        return (string)Application.Current.FindResource("TableElementTitleLocationCostCenter");
                    case TableControlElementType.TCET_LocationContact:
                        return (string)Application.Current.FindResource("TableElementTitleLocationContact");
                    case TableControlElementType.TCET_LastPosition:
                        return (string)Application.Current.FindResource("TableElementTitleLastPosition");
                    case TableControlElementType.TCET_LastPositionAt:
                        return (string)Application.Current.FindResource("TableElementTitleLastPositionAt");
                    case TableControlElementType.TCET_LastPositionBy:
                        return (string)Application.Current.FindResource("TableElementTitleLastPositionBy");
                    case TableControlElementType.TCET_CostCenter:
                        return (string)Application.Current.FindResource("TableElementTitleCostCenter");
                    case TableControlElementType.TCET_LocationMainResponsibles:
                        return (string)Application.Current.FindResource("TableElementTitleLocationMainResponsibles");
                    case TableControlElementType.TCET_LocationDeputies:
                        return (string)Application.Current.FindResource("TableElementTitleLocationDeputies");
                    case TableControlElementType.TCET_TypeAttribute:
                        // Uses the same id and model checks as TCET_Attribute; only the suffix
                        // differs.
                        if (AttributeID <= 0)
                            return null;
                        AttributeType aat = Model.Instance.GetAttributeType(AttributeID);
                        if (aat == null)
                            return null;

                        // The attribute type name and the marker resource are joined by a single
                        // space. For an attribute type named "Weight" the header is "Weight "
                        // followed by the marker text.
                        return aat.Name + " " + (string)Application.Current.FindResource("TableElementAssetTypeAttributeMarker");
                }

                return null;                
            }
        }

        /// <summary>
        /// Property path string relative to an Asset, built from Type and AttributeID. It is
        /// computed independently of getValue, so some kinds name a different member than the one
        /// getValue reads. TCET_Available names CurrentAvailable while getValue queries
        /// AvailabilityCache, and TCET_CurrentCostType names CurrentCostType while getValue maps it
        /// through Model.Instance.AssetCostTypes.
        /// </summary>
        public string PropertyName
        {
            get
            {
                switch (Type)
                {
                    case TableControlElementType.TCET_Attribute:
                    {
                        // Unlike the TypeAttribute case below, this kind consults the model,
                        // because the accessor in the path depends on the attribute's data type.
                        if (AttributeID <= 0)
                            return null;
                        AttributeType at = Model.Instance.GetAttributeType(AttributeID);
                        if (at == null)
                            return null;

                        // Picks the typed accessor of the indexed container entry. For AttributeID
                        // 42 with data type adtDouble, the path is
                        // "AttributeContainers[42].ValueAsDouble".
                        switch(at.DataType)
                        {
                            case AttributeDataTypes.adtText: return "AttributeContainers[" + AttributeID.ToString() + "].ValueAsString";
                            case AttributeDataTypes.adtDouble: return "AttributeContainers[" + AttributeID.ToString() + "].ValueAsDouble";
                            case AttributeDataTypes.adtInteger: return "AttributeContainers[" + AttributeID.ToString() + "].ValueAsInt";
                            case AttributeDataTypes.adtDateTime: return "AttributeContainers[" + AttributeID.ToString() + "].ValueAsDateTimeLocal";
                        }

                        // Any data type outside the four handled ones falls back to the string
                        // accessor rather than returning null.
                        return "AttributeContainers[" + AttributeID.ToString() + "].ValueAsString";
                    }
                    case TableControlElementType.TCET_ERP:
                        return"ErpID";
                    case TableControlElementType.TCET_Location:
                        return"Location.Name";
                    case TableControlElementType.TCET_Manufacturer:
                        return"AssetType.Manufacturer";
                    case TableControlElementType.TCET_Name:
                        return"Name";
                    case TableControlElementType.TCET_Symbol:
                        return"AssetType.Symbol";
                    case TableControlElementType.TCET_Type:
                        return"AssetType.Name";
                    case TableControlElementType.TCET_AttributeGroup:
                        return"AssetType.AttributeGroup.Name";
                    case TableControlElementType.TCET_LastTimestamp:
                        return"LastTimestampLocal";
                    case TableControlElementType.TCET_LastTimestampBy:
                        return"LastTimestampByUser.Username";
                    case TableControlElementType.TCET_LastMaintenance:
                        return"LastMaintenance";
                    case TableControlElementType.TCET_Category:
                        return"ParentCategory.Name";
                    case TableControlElementType.TCET_Path:
                        return"ParentCategory.CategoryPath";
                    case TableControlElementType.TCET_Amount:
                        return"Amount";
                    case TableControlElementType.TCET_Serial:
                        return "Identifier";
                    case TableControlElementType.TCET_NoDispo:
                        return"NotPlanable";
                    case TableControlElementType.TCET_NumAssignedTrackers:
                        return"AssignedTrackers.Count";
                    case TableControlElementType.TCET_NumAssignedQRTrackers:
                        return "AssignedQRTrackers.Count";
                    case TableControlElementType.TCET_NumAssignedNonQRTrackers:
                        return "AssignedNonQRTrackers.Count";
                    case TableControlElementType.TCET_AssignedQRTracker:
                        return "AssignedQRTrackerString";
                    case TableControlElementType.TCET_AssignedNonQRTracker:
                        return "AssignedNonQRTrackerString";
                    case TableControlElementType.TCET_DaysSinceLastTimestamp:
                        return "DaysSinceLastTimestamp";
                    case TableControlElementType.TCET_AssignedTrackerTypes:
                        return "AssignedTrackerTypesString";
                    case TableControlElementType.TCET_CurrentCostPerHour:
                        return "CurrentCostPerHour";
                    case TableControlElementType.TCET_CurrentCostType:
                        return "CurrentCostType";
                    case TableControlElementType.TCET_CurrentCostStartDate:
                        return "CurrentCostStartDateLocal";

                    case TableControlElementType.TCET_Created:
                        return "CreatedAtLocal";
                    case TableControlElementType.TCET_CreatedBy:
                        return "CreatedByUser.Username";

                    case TableControlElementType.TCET_LastModified:
                        return "ModifiedAtLocal";
                    case TableControlElementType.TCET_LastModifiedBy:
                        return "ModifiedByUser.Username";

                    case TableControlElementType.TCET_Locked:
                        return "IsLocked";

                    case TableControlElementType.TCET_Available:
                        return "CurrentAvailable";
                    // Binds the same member that getValue reads, Location.CostCenter.
                    case TableControlElementType.TCET_LocationCostCenter:
                        return "Location.CostCenter";
                    case TableControlElementType.TCET_LocationContact:
                        return "Location.ContactPerson";
                    case TableControlElementType.TCET_LastPosition:
                        return "LastPositionLocal";
                    case TableControlElementType.TCET_LastPositionAt:
                        return "LastPositionAtLocal";
                    case TableControlElementType.TCET_LastPositionBy:
                        return "LastPositionByUser.Username";
                    case TableControlElementType.TCET_CostCenter:
                        return "CostCenter";
                    case TableControlElementType.TCET_LocationMainResponsibles:
                        return "Location.MainResponsibles";
                    case TableControlElementType.TCET_LocationDeputies:
                        return "Location.Deputies";
                    // The TypeAttribute path does no model lookup and always uses ValueAsString,
                    // so a positive id yields a path even when the model has no such attribute
                    // type.
                    case TableControlElementType.TCET_TypeAttribute:
                        if (AttributeID <= 0)
                            return null;

                        return "AssetType.AttributeContainers[" + AttributeID.ToString() + "].ValueAsString";
                }

                return null;
            }
        }

        /// <summary>
        /// A public constructor that leaves AttributeID at -1 when none is given, which marks
        /// non-attribute columns. Both assignments go through the notifying setters, but no handler
        /// can be attached yet.
        /// </summary>
        public TableControlElement(TableControlElementType _type, long _AttributeID = -1)
        {
            Type = _type;
            AttributeID = _AttributeID;
        }

        /// <summary>
        /// Compares only Type and AttributeID, so width and enabled state do not matter. A null
        /// elem throws NullReferenceException. For example, a TCET_Name element from the public
        /// constructor (id -1) is not the same as a TCET_Name element whose id was left at 0 by the
        /// protected constructor, because the ids differ.
        /// </summary>
        public bool IsSame(TableControlElement elem)
        {
            if (Type != elem.Type)
                return false;

            if (AttributeID != elem.AttributeID)
                return false;

            return true;
        }

        /// <summary>
        /// A protected constructor that yields an Attribute column with id 0. Because 0 counts as
        /// "no attribute", Title, PropertyName and getValue return null until a positive
        /// AttributeID is assigned.
        /// </summary>
        protected TableControlElement()
        {
            Type = TableControlElementType.TCET_Attribute;
            AttributeID = 0;
        }

        /// <summary>
        /// Copies only the identity pair. LastWidth, Enabled and any PropertyChanged subscribers of
        /// org are not carried over. A null org throws.
        /// </summary>
        public TableControlElement(TableControlElement org)
        {
            Type = org.Type;
            AttributeID = org.AttributeID;
        }
        //Constructor for deserialization
        protected TableControlElement(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The keys must match those written by GetObjectData. Casting the stored int to the
            // enum does no range check, so an unknown number produces a Type that no switch
            // handles, and the derived members then return null or VT_None.
            Type = (TableControlElementType)info.GetInt32("Type");
            AttributeID = info.GetInt64("AttributeID");
        }


        //Function for serialisation
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
        {
            // The Type is stored as its int value, which ties saved data to the enum numbering.
            // Adding another stored field here requires a matching read in the deserialization
            // constructor.
            info.AddValue("Type", (int)Type);
            info.AddValue("AttributeID", AttributeID);
        }

        /// <summary>
        /// Reads the column's value straight from the asset's object graph rather than through
        /// PropertyName, returning it boxed as object. A null asset and every missing intermediate
        /// object, such as Location, AssetType or a user, give null instead of throwing.
        /// </summary>
        public object getValue(Asset asset)
        {
            if (asset == null)
                return null;

            switch (Type)
            {
                case TableControlElementType.TCET_Attribute:
                    {
                        // Guards run in a fixed order: the id, then the model lookup, then the
                        // scan. The data type comes from the attribute type, not from the
                        // attribute instance.
                        if (AttributeID <= 0)
                            return null;
                        AttributeType at = Model.Instance.GetAttributeType(AttributeID);
                        if (at == null)
                            return null;

                        // Linear scan of the asset's own attributes that returns on the first one
                        // whose AttributeTypeID matches. With data type adtInteger, the result is
                        // that attribute's IntAttribute. A data type outside the four handled ones
                        // gives null.
                        foreach (Attribute attr in asset.Attributes)
                        {
                            if (attr.AttributeTypeID == AttributeID)
                            {
                                switch (at.DataType)
                                {
                                    case AttributeDataTypes.adtText: return attr.TextAttribute;
                                    case AttributeDataTypes.adtDouble: return attr.DoubleAttribute;
                                    case AttributeDataTypes.adtInteger: return attr.IntAttribute;
                                    case AttributeDataTypes.adtDateTime: return attr.DateTimeAttributeLocal;
                                }

                                return null;
                            }
                        }
                    }                 
                    // Reached when the asset holds no attribute of the requested type.
                    return null;
                case TableControlElementType.TCET_ERP:
                    return asset.ErpID;
                case TableControlElementType.TCET_Location:
                    if (asset.Location == null)
                        return null;
                    return asset.Location.Name;
                case TableControlElementType.TCET_Manufacturer:
                    if (asset.AssetType == null)
                        return null;
                    return asset.AssetType.Manufacturer;
                case TableControlElementType.TCET_Name:
                    return asset.Name;
                case TableControlElementType.TCET_Symbol:
                    if (asset.AssetType == null)
                        return null;
                    return asset.AssetType.Symbol;
                case TableControlElementType.TCET_Type:
                    if (asset.AssetType == null)
                        return null;
                    return asset.AssetType.Name;
                case TableControlElementType.TCET_AttributeGroup:
                    if (asset.AssetType == null)
                        return null;
                    if (asset.AssetType.AttributeGroup == null)
                        return null;
                    return asset.AssetType.AttributeGroup.Name;
                case TableControlElementType.TCET_LastTimestamp:
                    return asset.LastTimestampLocal;
                case TableControlElementType.TCET_LastTimestampBy:
                    if (asset.LastTimestampByUser == null)
                        return null;
                    return asset.LastTimestampByUser.Username;
                case TableControlElementType.TCET_LastMaintenance:
                    return asset.LastMaintenance;
                case TableControlElementType.TCET_Category:
                    if (asset.ParentCategory == null)
                        return null;
                    return asset.ParentCategory.Name;
                case TableControlElementType.TCET_Path:
                    if (asset.ParentCategory == null)
                        return null;
                    return asset.ParentCategory.CategoryPath;
                case TableControlElementType.TCET_Amount:
                    return asset.Amount;
                case TableControlElementType.TCET_Serial:
                    return asset.Identifier;
                case TableControlElementType.TCET_NoDispo:
                    return asset.NotPlanable;
                case TableControlElementType.TCET_NumAssignedTrackers:
                    // A null tracker list counts as 0, so this kind yields a number instead of
                    // null for an asset without that list.
                    return (asset.AssignedTrackers != null) ? asset.AssignedTrackers.Count : 0;
                case TableControlElementType.TCET_NumAssignedQRTrackers:
                    return asset.AssignedQRTrackers.Count;
                case TableControlElementType.TCET_NumAssignedNonQRTrackers:
                    return asset.AssignedNonQRTrackers.Count;
                case TableControlElementType.TCET_AssignedQRTracker:
                    return asset.AssignedQRTrackerString;
                case TableControlElementType.TCET_AssignedNonQRTracker:
                    return asset.AssignedNonQRTrackerString;
                case TableControlElementType.TCET_DaysSinceLastTimestamp:
                    return asset.DaysSinceLastTimestamp;
                case TableControlElementType.TCET_AssignedTrackerTypes:
                    return asset.AssignedTrackerTypesString;
                case TableControlElementType.TCET_CurrentCostPerHour:
                    return asset.CurrentCostPerHour;
                case TableControlElementType.TCET_CurrentCostType:
                    // A null cost type yields null. Otherwise the enum's numeric value is used as
                    // an index into Model.Instance.AssetCostTypes, so that collection's order must
                    // follow the CalculationMethods numbering; a method numbered 2 reads
                    // AssetCostTypes[2].
                    CalculationMethods? m = asset.CurrentCostType;
                    if (m == null)
                        return null;

                    return Model.Instance.AssetCostTypes[(int)m];

                case TableControlElementType.TCET_CurrentCostStartDate:
                    return asset.CurrentCostStartDateLocal;

                case TableControlElementType.TCET_Created:
                    return asset.CreatedAtLocal;

                case TableControlElementType.TCET_CreatedBy:
                    // The null-conditional returns null when no creating user is set, matching the
                    // explicit null checks used in other cases.
                    return asset.CreatedByUser?.Username;

                case TableControlElementType.TCET_LastModified:
                    return asset.ModifiedAtLocal;

                case TableControlElementType.TCET_LastModifiedBy:
                    return asset.ModifiedByUser?.Username;

                case TableControlElementType.TCET_Locked:
                    return asset.IsLocked;

                case TableControlElementType.TCET_Available:
                    // Availability is not read from the asset; it is asked of the shared
                    // AvailabilityCache instance at the time of the call.
                    return WPF_Smart.Controls.AvailabilityCache.Instance.IsCurrentlyAvailable(asset);

                case TableControlElementType.TCET_LocationCostCenter:
                    if (asset.Location == null)
                        return null;
                    return asset.Location.CostCenter;

                case TableControlElementType.TCET_LocationContact:
                    if (asset.Location == null)
                        return null;
                    return asset.Location.ContactPerson;

                case TableControlElementType.TCET_LastPosition:
                    return asset.LastPositionLocal;

                case TableControlElementType.TCET_LastPositionAt:
                    return asset.LastPositionAtLocal;

                case TableControlElementType.TCET_LastPositionBy:
                    return asset.LastPositionByUser?.Username;

                case TableControlElementType.TCET_CostCenter:
                    return asset.CostCenter;

                case TableControlElementType.TCET_LocationMainResponsibles:
                    // Returns whatever MainResponsibles holds, or null when the asset has no
                    // location.
                    return asset.Location?.MainResponsibles;

                case TableControlElementType.TCET_LocationDeputies:
                    return asset.Location?.Deputies;

                case TableControlElementType.TCET_TypeAttribute:
                    // The id and AssetType checks come before the model lookup, so an asset
                    // without a type never reaches it.
                    if (AttributeID <= 0)
                        return null;
                    if (asset.AssetType == null)
                        return null;

                    AttributeType aat = Model.Instance.GetAttributeType(AttributeID);
                    if (aat == null)
                        return null;

                    // The same first-match scan as TCET_Attribute, but over the attributes stored
                    // on the asset's type. All assets sharing that type therefore show the same
                    // value in this column.
                    foreach (Attribute attr in asset.AssetType.Attributes)
                    {
                        if (attr.AttributeTypeID == AttributeID)
                        {
                            switch (aat.DataType)
                            {
                                case AttributeDataTypes.adtText: return attr.TextAttribute;
                                case AttributeDataTypes.adtDouble: return attr.DoubleAttribute;
                                case AttributeDataTypes.adtInteger: return attr.IntAttribute;
                                case AttributeDataTypes.adtDateTime: return attr.DateTimeAttributeLocal;
                            }

                            return null;
                        }
                    }
                    // Reached when the asset's type carries no attribute of the requested type.
                    return null;
            }

            return null;
        }

        /// <summary>
        /// Reports the category of the value getValue would produce, using the same switch layout.
        /// Not every case repeats getValue's null checks: Symbol, Category and Path report VT_Text
        /// even when a missing AssetType or ParentCategory makes getValue return null. A caller
        /// must therefore still handle a null value for a non-None category.
        /// </summary>
        public TCE_ValueType getValueType(Asset asset)
        {
            if (asset == null)
                return TCE_ValueType.VT_None;

            switch (Type)
            {
                case TableControlElementType.TCET_Attribute:
                    {
                        if (AttributeID <= 0)
                            return TCE_ValueType.VT_None;
                        AttributeType at = Model.Instance.GetAttributeType(AttributeID);
                        if (at == null)
                            return TCE_ValueType.VT_None;

                        // The category is known from the attribute type alone, but VT_None is
                        // still returned when the asset holds no attribute of that type. This
                        // keeps the result consistent with getValue returning null.
                        foreach (Attribute attr in asset.Attributes)
                        {
                            if (attr.AttributeTypeID == AttributeID)
                            {
                                switch (at.DataType)
                                {
                                    case AttributeDataTypes.adtText: return TCE_ValueType.VT_Text;
                                    case AttributeDataTypes.adtDouble: return TCE_ValueType.VT_Double;
                                    case AttributeDataTypes.adtInteger: return TCE_ValueType.VT_Integer;
                                    case AttributeDataTypes.adtDateTime: return TCE_ValueType.VT_Datetime;
                                }

                                return TCE_ValueType.VT_None;
                            }
                        }
                    }
                    return TCE_ValueType.VT_None;
                case TableControlElementType.TCET_ERP:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_Location:
                    if (asset.Location == null)
                        return TCE_ValueType.VT_None;
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_Manufacturer:
                    if (asset.AssetType == null)
                        return TCE_ValueType.VT_None;
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_Name:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_Symbol:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_Type:
                    if (asset.AssetType == null)
                        return TCE_ValueType.VT_None;
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_AttributeGroup:
                    if (asset.AssetType == null)
                        return TCE_ValueType.VT_None;
                    if (asset.AssetType.AttributeGroup == null)
                        return TCE_ValueType.VT_None;
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_LastTimestamp:
                    return TCE_ValueType.VT_Datetime;
                case TableControlElementType.TCET_LastTimestampBy:
                    if (asset.LastTimestampByUser == null)
                        return TCE_ValueType.VT_None;
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_LastMaintenance:
                    return TCE_ValueType.VT_Datetime;
                case TableControlElementType.TCET_Category:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_Path:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_Amount:
                    return TCE_ValueType.VT_Integer;
                case TableControlElementType.TCET_Serial:
                    return TCE_ValueType.VT_Text;
                // NoDispo, Locked and Available are all grouped under VT_Integer, together with
                // the counts and Amount.
                case TableControlElementType.TCET_NoDispo:
                    return TCE_ValueType.VT_Integer;
                case TableControlElementType.TCET_NumAssignedTrackers:
                    return TCE_ValueType.VT_Integer;
                case TableControlElementType.TCET_NumAssignedQRTrackers:
                    return TCE_ValueType.VT_Integer;
                case TableControlElementType.TCET_NumAssignedNonQRTrackers:
                    return TCE_ValueType.VT_Integer;
                case TableControlElementType.TCET_AssignedQRTracker:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_AssignedNonQRTracker:
                    return TCE_ValueType.VT_Text;
                // Reported as a double, whereas the tracker counts above are integers.
                case TableControlElementType.TCET_DaysSinceLastTimestamp:
                    return TCE_ValueType.VT_Double;
                case TableControlElementType.TCET_AssignedTrackerTypes:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_CurrentCostPerHour:
                    return TCE_ValueType.VT_Double;
                case TableControlElementType.TCET_CurrentCostType:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_CurrentCostStartDate:
                    return TCE_ValueType.VT_Datetime;

                case TableControlElementType.TCET_Created:
                    return TCE_ValueType.VT_Datetime;

                case TableControlElementType.TCET_CreatedBy:
                    return TCE_ValueType.VT_Text;

                case TableControlElementType.TCET_LastModified:
                    return TCE_ValueType.VT_Datetime;

                case TableControlElementType.TCET_LastModifiedBy:
                    return TCE_ValueType.VT_Text;

                case TableControlElementType.TCET_Locked:
                    return TCE_ValueType.VT_Integer;

                case TableControlElementType.TCET_Available:
                    return TCE_ValueType.VT_Integer;

                case TableControlElementType.TCET_LocationCostCenter:
                    if (asset.Location == null)
                        return TCE_ValueType.VT_None;
                    return TCE_ValueType.VT_Text;

                case TableControlElementType.TCET_LocationContact:
                    if (asset.Location == null)
                        return TCE_ValueType.VT_None;
                    return TCE_ValueType.VT_Text;
                // LastPosition is reported as text, while LastPositionAt, its time counterpart, is
                // reported as a date.
                case TableControlElementType.TCET_LastPosition:
                    return TCE_ValueType.VT_Text;

                case TableControlElementType.TCET_LastPositionAt:
                    return TCE_ValueType.VT_Datetime;

                case TableControlElementType.TCET_LastPositionBy:
                    return TCE_ValueType.VT_Text;

                case TableControlElementType.TCET_CostCenter:
                    return TCE_ValueType.VT_Text;

                case TableControlElementType.TCET_LocationMainResponsibles:
                    return TCE_ValueType.VT_Text;
                case TableControlElementType.TCET_LocationDeputies:
                    return TCE_ValueType.VT_Text;
                // The braces scope the local 'at', which reuses the name from the TCET_Attribute
                // block. The checks mirror getValue's TypeAttribute case in the same order.
                case TableControlElementType.TCET_TypeAttribute:
                    {
                        if (AttributeID <= 0)
                            return TCE_ValueType.VT_None;
                        if (asset.AssetType == null)
                            return TCE_ValueType.VT_None;

                        AttributeType at = Model.Instance.GetAttributeType(AttributeID);
                        if (at == null)
                            return TCE_ValueType.VT_None;

                        // Looks for the attribute on the asset's type, as getValue does, so
                        // VT_None follows when the type carries no such attribute.
                        foreach (Attribute attr in asset.AssetType.Attributes)
                        {
                            if (attr.AttributeTypeID == AttributeID)
                            {
                                switch (at.DataType)
                                {
                                    case AttributeDataTypes.adtText: return TCE_ValueType.VT_Text;
                                    case AttributeDataTypes.adtDouble: return TCE_ValueType.VT_Double;
                                    case AttributeDataTypes.adtInteger: return TCE_ValueType.VT_Integer;
                                    case AttributeDataTypes.adtDateTime: return TCE_ValueType.VT_Datetime;
                                }

                                return TCE_ValueType.VT_None;
                            }
                        }
                    }
                    return TCE_ValueType.VT_None;
            }

            return TCE_ValueType.VT_None;
        }
        /// <summary>
        /// Raised only by the property setters above and by direct calls to NotifyPropertyChanged;
        /// derived members such as Title are never announced.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so outside code can also raise notifications for this element. Handlers run
        /// synchronously on the calling thread, and the null check skips the call when nobody is
        /// subscribed.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

    }
}
