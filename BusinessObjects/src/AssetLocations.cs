/*
 * Records how many units of an asset are at one location, mapped to the assetlocations table. A
 * cached Location object sits beside LocationID. The ID setter drops the cache, the getter refills
 * it lazily through Common.DatabaseHelper, and the Location setter writes both. Equality and
 * hashing go by AssetLocationsID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ElneRel.SmartDispo.BusinessObjects.Services;
using ElneRel.SmartDispo.BusinessObjects.MSSql;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class AssetLocations : NotifyBase
    {
        public static string TableName = "assetlocations";
        public static List<string> Columns = new List<string>() { "AssetLocationsID", "AssetID", "LocationID", "Amount" };
        public static string PrimaryKey = "AssetLocationsID";

        private long _assetLocationsID;
        private long _assetID;
        private long _locationID;
        private int _amount;

        /// <summary>
        /// Cache for the Location property. It is not serialized and is reset whenever LocationID
        /// changes.
        /// </summary>
        private Location _location;

        public AssetLocations()
        { }

        #region Properties

        [DataMember]
        public long AssetLocationsID
        {
            get { return _assetLocationsID; }
            set
            {
                _assetLocationsID = value;
                OnPropertyChanged("AssetLocationsID");
            }
        }

        [DataMember]
        public long AssetID
        {
            get { return _assetID; }
            set
            {
                _assetID = value;
                OnPropertyChanged("AssetID");
            }
        }

        [DataMember]
        public long LocationID
        {
            get { return _locationID; }
            set
            {
                _locationID = value;
                // Clears the cached Location so the next read loads the one for the new ID. This
                // also raises the Location notification.
                Location = null;
                OnPropertyChanged("LocationID");
            }
        }

        [DataMember]
        public int Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged("Amount");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public Location Location
        {
            get
            {
                // Loads once and keeps the result. If the lookup gives null or no helper is set,
                // it is tried again on the next read.
                if (_location == null && Common.DatabaseHelper != null)
                    _location = Common.DatabaseHelper.GetLocation(_locationID);
                return _location;
            }
            set
            {
                // Setting LocationID clears _location first, so the cache has to be assigned after
                // it. A null value clears the cache but leaves LocationID as it was.
                if (value != null)
                    LocationID = value.LocationID;
                _location = value;
                OnPropertyChanged("Location");
            }
        }

        #endregion
        #region IEquatable<AssetLocations>

        public override int GetHashCode()
        {
            return _assetLocationsID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AssetLocations)) return false;
            return Equals((AssetLocations)obj);
        }

        public bool Equals(AssetLocations other)
        {
            // Positive IDs compare by value, and unsaved rows fall back to reference identity.
            if (_assetLocationsID > 0)
                return _assetLocationsID == other._assetLocationsID;
            return ReferenceEquals(this, other);
        }

        #endregion
    }
}
