/*
 * Holds one link row that assigns an asset to a tracker, as three IDs whose setters each raise a
 * change notification through the NotifyBase base. The static table name, column list and key name
 * describe the matching server table. Equality and hashing go by the row ID alone, so a saved link
 * equals any copy of itself whatever its tracker and asset IDs hold.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContractAttribute]
    public class TrackerAsset : NotifyBase
    {
        #region Constructors
        public TrackerAsset()
        {
        }

        /// <summary>
        /// Copies the three IDs only, giving a separate object with the same identity; a copy of a
        /// saved link compares equal to its source.
        /// </summary>
        public TrackerAsset(TrackerAsset node)
        {
            this._trackerAssetID = node._trackerAssetID;
            this._trackerID = node._trackerID;
            this._assetID = node._assetID;
        }
        #endregion

        #region Properties
        /// <summary>
        /// -1 marks a link not yet saved; Equals treats any value of 0 or below as having no
        /// identity.
        /// </summary>
        private long _trackerAssetID = -1;
        [DataMemberAttribute()]
        public long TrackerAssetID
        {
            get { return _trackerAssetID; }
            set 
            {
                _trackerAssetID = value;
                OnPropertyChanged("TrackerAssetID");
            }
        }

        private long _trackerID;
        /// <summary>
        /// ID des Trackers.
        /// </summary>
        [DataMemberAttribute()]
        public long TrackerID
        {
            get { return _trackerID; }
            set 
            {
                _trackerID = value;
                OnPropertyChanged("TrackerID");
            }
        }

        private long _assetID;
        /// <summary>
        /// ID des einem Tracker zugewiesenen Assets
        /// </summary>
        [DataMemberAttribute()]
        public long AssetID
        {
            get { return _assetID; }
            set 
            {
                _assetID = value;
                OnPropertyChanged("AssetID");
            }
        }

        #endregion

        #region Database
        /// <summary>
        /// Der Name der korrespondierenden Datenbank Tabelle auf Serverseite.
        /// </summary>
        public static string TableName = "trackerasset";

        /// <summary>
        /// Liste der Eigenschaften die referenziert auf die Datenbank zugreifen muessen (im exakt richtigen Reihenfolge).
        /// </summary>
        public static List<string> Columns = new List<string>
        {
            "TrackerAssetID", 
            "TrackerID", 
            "AssetID"
        };

        /// <summary>
        /// Name der Primary Key Spalte auf Serverseite.
        /// </summary>
        public static string PrimaryKey = "TrackerAssetID";

        #endregion

        #region Overrides

        public override int GetHashCode()
        {
            return _trackerAssetID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is TrackerAsset))
                return false;
            return Equals((TrackerAsset)obj);
        }

        /// <summary>
        /// An unsaved link (ID 0 or below) equals only the same reference, so two new links with
        /// matching tracker and asset IDs still differ; once saved, two instances with ID 5 are
        /// equal and share a hash code from GetHashCode.
        /// </summary>
        public bool Equals(TrackerAsset other)
        {
            if (_trackerAssetID <= 0)
                return object.ReferenceEquals(this, other);
            return _trackerAssetID == other._trackerAssetID;
        }

        #endregion
    }
}
