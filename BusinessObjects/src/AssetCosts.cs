/*
 * Holds an hourly cost rate for an asset from a given date, mapped to the assetcosts table. The
 * date is stored as UTC with a local-time view. The calculation method is kept as an int for
 * serialization and exposed as the CalculationMethods enum. It derives from NotifyBase rather than
 * EntityBase, so the table name, columns and key are plain statics here and there is no Clone
 * override; the copy constructor copies the five fields.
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
    public class AssetCosts : NotifyBase
    {
        public static string TableName = "assetcosts";
        public static List<string> Columns = new List<string>() { "AssetCostsID", "AssetID", "Date", "CostPerHour", "CalculationMethod" };
        public static string PrimaryKey = "AssetCostsID";

        private long _assetCostsID;
        private long _assetID;
        private DateTime _date;
        private double _costPerHour;
        private int _calculationMethod;

        public AssetCosts()
        {
            // The default is whichever CalculationMethods member has the value 0.
            _calculationMethod = 0;
        }

        public AssetCosts(AssetCosts node)
        {
            _assetCostsID = node._assetCostsID;
            _assetID = node._assetID;
            _date = node._date;
            _costPerHour = node._costPerHour;
            _calculationMethod = node._calculationMethod;
        }

        #region Properties

        [DataMember]
        public long AssetCostsID
        {
            get { return _assetCostsID; }
            set
            {
                _assetCostsID = value;
                OnPropertyChanged("AssetCostsID");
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
        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
                // DateLocal reads the same field, so it is announced too.
                OnPropertyChanged("DateLocal");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime DateLocal
        {
            get { return _date.ToLocalTime(); }
            // The local value is converted back to UTC before storing. The Date setter then raises
            // both Date and DateLocal.
            set { Date = value.ToUniversalTime(); }
        }

        [DataMember]
        public double CostPerHour
        {
            get { return _costPerHour; }
            set
            {
                _costPerHour = value;
                OnPropertyChanged("CostPerHour");
            }
        }

        [DataMember]
        public int CalculationMethodInt
        {
            get { return _calculationMethod; }
            set
            {
                _calculationMethod = value;
                OnPropertyChanged("CalculationMethodInt");
                // The enum view reads the same field, so it is announced too.
                OnPropertyChanged("CalculationMethod");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public CalculationMethods CalculationMethod
        {
            // This is a plain cast, so any stored int becomes an enum value, including one with no
            // named member.
            get { return (CalculationMethods)_calculationMethod; }
            // Goes through CalculationMethodInt so that both notifications fire.
            set { CalculationMethodInt = (int)value; }
        }

        #endregion
        #region IEquatable<AssetCosts>

        public override int GetHashCode()
        {
            return _assetCostsID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AssetCosts)) return false;
            return Equals((AssetCosts)obj);
        }

        public bool Equals(AssetCosts other)
        {
            // Saved rows match by AssetCostsID. Unsaved rows, with an ID of 0 or below, match only
            // themselves.
            if (_assetCostsID > 0)
                return _assetCostsID == other._assetCostsID;
            return ReferenceEquals(this, other);
        }

        #endregion
    }
}
