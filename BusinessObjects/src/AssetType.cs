/*
 * Describes a kind of asset (name, manufacturer, symbol, maintenance interval, optional attribute
 * group and a list of service-plan links), stored in the assettype table through EntityBase. The
 * copy constructor deep-copies the service plan, so Clone returns an independent list.
 * AttributeGroup resolves its ID through Common.DatabaseHelper and registers a change notifier on
 * first use, which the finalizer later unregisters. Its setter is muted while that notifier
 * reports a cache update. combinedName and combinedName2 build display strings from Manufacturer
 * and Name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ElneRel.SmartDispo.BusinessObjects.MSSql;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AssetType : EntityBase
    {
        public static string TableName = "assettype";
        public static List<string> Columns = new List<string>() { "AssetTypeID", "Name", "Manufacturer", "Symbol", "MaintenanceIntervall", "AttributeGroupID", "ImportKey", "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt", "DeletedBy", "ModifiedAt", "ModifiedBy" };
        public static string PrimaryKey = "AssetTypeID";

        private long _assetTypeID;
        private string _name;
        private string _manufacturer;
        private string _symbol;
        private int _maintenanceIntervall;
        private long? _attributeGroupID;
        private List<AssetType_Serviceplan> _servicePlan;
        /// <summary>
        /// Created lazily by the AttributeGroup getter and kept for the object's lifetime so the
        /// finalizer can unregister it.
        /// </summary>
        private IEntityChangedNotifier _attributeGroupNotifier;

        public AssetType()
        {
            _name = "";
            _manufacturer = "";
            _symbol = "";
            // Code-created instances start with empty strings and an empty list instead of nulls.
            _servicePlan = new List<AssetType_Serviceplan>();
        }

        public AssetType(AssetType at) : base(at)
        {
            _assetTypeID = at._assetTypeID;
            _name = at._name;
            _manufacturer = at._manufacturer;
            _symbol = at._symbol;
            _maintenanceIntervall = at._maintenanceIntervall;
            _attributeGroupID = at._attributeGroupID;
            // Each service-plan link is copied, so changes to the clone's list or its items leave
            // the source untouched. The notifier is not copied, so the clone registers its own
            // when needed.
            _servicePlan = new List<AssetType_Serviceplan>();
            foreach (var item in at._servicePlan)
                _servicePlan.Add(new AssetType_Serviceplan(item));
        }

        public override EntityBase Clone()
        {
            return new AssetType(this);
        }

        ~AssetType()
        {
            // Releases the registration made by the AttributeGroup getter. It runs on the
            // finalizer thread at some unspecified time after the object becomes unreachable.
            if (_attributeGroupNotifier != null)
                _attributeGroupNotifier.Unregister();
            _attributeGroupNotifier = null;
        }

        protected override long GetEntityID()
        {
            return _assetTypeID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etAssetType;
        }

        #region Properties

        [DataMember]
        public long AssetTypeID
        {
            get { return _assetTypeID; }
            set
            {
                _assetTypeID = value;
                OnPropertyChanged("AssetTypeID");
            }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
                // combinedName depends on Name and Manufacturer, so both setters announce it.
                OnPropertyChanged("combinedName");
            }
        }

        [DataMember]
        public string Manufacturer
        {
            get { return _manufacturer; }
            set
            {
                _manufacturer = value;
                OnPropertyChanged("Manufacturer");
                OnPropertyChanged("combinedName");
            }
        }

        [DataMember]
        public string Symbol
        {
            get { return _symbol; }
            set
            {
                _symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        [DataMember]
        public int MaintenanceIntervall
        {
            get { return _maintenanceIntervall; }
            set
            {
                _maintenanceIntervall = value;
                OnPropertyChanged("MaintenanceIntervall");
            }
        }

        [DataMember]
        public long? AttributeGroupID
        {
            get { return _attributeGroupID; }
            set
            {
                _attributeGroupID = value;
                OnPropertyChanged("AttributeGroupID");
                // AttributeGroup is derived from this ID and is announced with it.
                OnPropertyChanged("AttributeGroup");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public AttributeGroup AttributeGroup
        {
            get
            {
                if (_attributeGroupID != null && Common.DatabaseHelper != null)
                {
                    // Registers at most once per instance, and only once a non-null ID is read
                    // with a helper present. The group itself is fetched fresh on every read.
                    if (_attributeGroupNotifier == null)
                        _attributeGroupNotifier = Common.DatabaseHelper.RegisterNotification(this, EntityTypes.etAttributeGroup, "AttributeGroupID", "AttributeGroup");
                    return Common.DatabaseHelper.GetAttributeGroup(_attributeGroupID.Value);
                }
                return null;
            }
            set
            {
                // While the notifier reports a cache update, assignments are dropped and
                // AttributeGroupID keeps its value.
                if (_attributeGroupNotifier != null && _attributeGroupNotifier.InCacheUpdate)
                    return;
                // Null clears the ID; otherwise only the group's ID is stored.
                if (value == null)
                    AttributeGroupID = null;
                else
                    AttributeGroupID = value.AttributeGroupID;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public string combinedName
        {
            get
            {
                // Manufacturer X with Name Y gives (X, Y). Only X gives (X), only Y gives (Y), and
                // neither gives an empty string.
                if (!String.IsNullOrEmpty(Manufacturer))
                {
                    if (!String.IsNullOrEmpty(Name))
                        return "(" + Manufacturer + ", " + Name + ")";
                    return "(" + Manufacturer + ")";
                }
                if (!String.IsNullOrEmpty(Name))
                        return "(" + Name + ")";
                return "";
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public string combinedName2
        {
            get
            {
                // Makes the same choices as combinedName but without parentheses, for example X, Y
                // or just X.
                if (!String.IsNullOrEmpty(Manufacturer))
                {
                    if (!String.IsNullOrEmpty(Name))
                        return Manufacturer + ", " + Name;
                    return Manufacturer ?? "";
                }
                if (!String.IsNullOrEmpty(Name))
                    return Name ?? "";
                return "";
            }
        }

        [DataMember]
        public List<AssetType_Serviceplan> ServicePlan
        {
            get
            {
                return _servicePlan;
            }
            set
            {
                // Replacing the list raises ServicePlan. Adding to or removing from the existing
                // list raises nothing, because List<T> has no change events.
                _servicePlan = value;
                OnPropertyChanged("ServicePlan");
            }
        }

        #endregion
        #region IEquatable<AssetType>

        public override int GetHashCode()
        {
            return _assetTypeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AssetType)) return false;
            return Equals((AssetType)obj);
        }

        public bool Equals(AssetType other)
        {
            // Saved types compare by AssetTypeID. Unsaved ones equal only themselves, although
            // they all hash to the same value.
            if (_assetTypeID > 0)
                return _assetTypeID == other._assetTypeID;
            return ReferenceEquals(this, other);
        }

        #endregion

        protected override string GetName()
        {
            return _name;
        }

        protected override string GetTableName()
        {
            return TableName;
        }

        protected override List<string> GetColumns()
        {
            return Columns;
        }

        protected override string GetPrimaryKey()
        {
            return PrimaryKey;
        }
    }
}
