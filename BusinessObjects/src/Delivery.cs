/*
 * Holds one delivery as an observable, serializable entity: its type, UTC time, source and
 * destination, completion and confirmation stamps and a collection of DeliveryItem lines. Source
 * and destination locations are kept as nullable IDs. They are resolved lazily through
 * Common.DatabaseHelper, and the loaded Location is cached until the ID no longer matches it. Each
 * setter raises OnPropertyChanged for its own name and for any derived property that reads the
 * same field, such as the local-time views. Table name, column list and primary key are exposed
 * both as statics and through the overrides the base type calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Lieferungen werden in der Regel aus Bestellungen von der Einsatzverwaltung erzeugt.
    /// Bei einer Lieferung gibt es immer ein Ursprungsort und einen Zielort.
    /// Daher werden der Ursprungsort und der Zielort aus der Bestellung in der Lieferung verdoppelt, 
    /// da sich diese beiden Attribute ggf. im Verlauf der Disposition ändern können.
    /// Für den Fall, dass es sich um eine Lieferung handelt, bei der der Ursprungsort bzw. Zielort
    /// nicht in der Datenbank angelegt ist, jedoch über die Standortbestimmung ein Adresse bestimmt 
    /// werden kann, die bei der Lieferung übergeben werden muss, wurden noch die Felder 
    /// SourceAddress bzw. DestinationAddress vorgesehen, in der diese Adressen gespeichert 
    /// werden können.
    ///
    /// Über die DeliveryItems kann der Inhalt einer Lieferung bestimmt werden.
    /// </summary>
    [DataContract]
    public class Delivery : EntityBase
    {
        /// <summary>
        /// Table, columns and key used for persistence; GetTableName, GetColumns and GetPrimaryKey
        /// return these same static objects.
        /// </summary>
        public static string TableName = "delivery";

        /// <summary>
        /// The list has no entry for DeliveryItems; items are stored in their own table and point
        /// back to their delivery through that table's DeliveryID column.
        /// </summary>
        public static List<string> Columns = new List<string>() {
            "DeliveryID",
            "DeliveryType",
            "DeliveryTime",
            "Name",
            "SourceLocationID",
            "DestinationLocationID",
            "SourceAddressID",
            "DestinationAddressID",
            "CompletedOn",
            "CompletedBy",
            "ConfirmedOn",
            "ConfirmedBy",
            "Comment",
            "ImportKey",
            "Status",
            "Version",
            "CreatedAt",
            "CreatedBy",
            "DeletedAt",
            "DeletedBy",
            "ModifiedAt",
            "ModifiedBy"
        };

        public static string PrimaryKey = "DeliveryID";

        private long _deliveryID;
        private DeliveryType _deliveryType;
        private DateTime _deliveryTime;
        private string _name;
        /// <summary>
        /// The nullable ID is the persisted value; _sourceLocation is only a cache filled by the
        /// SourceLocation getter and is never serialized.
        /// </summary>
        private long? _sourceLocationID;
        private Location _sourceLocation;
        private long? _destinationLocationID;
        private Location _destinationLocation;
        /// <summary>
        /// Unlike the locations, addresses are held and serialized as whole objects, not resolved
        /// by ID.
        /// </summary>
        private Address _sourceAddress;
        private Address _destinationAddress;
        /// <summary>
        /// Completion and confirmation each pair a UTC time with a nullable Int64 in the matching
        /// By field; both stay null until set.
        /// </summary>
        private DateTime? _completedOn;
        private Int64?    _completedBy;
        private DateTime? _confirmedOn;
        private Int64?    _confirmedBy;
        private string _comment;
        private ObservableCollection<DeliveryItem> _deliveryItems;

        /// <summary>
        /// Starts as a plain delivery with empty name and comment and an empty item list, so
        /// callers can add items without a null check. The ID stays 0, so Equals falls back to ==
        /// until an ID is assigned, and both location getters return null because no location IDs
        /// are set.
        /// </summary>
        public Delivery()
        {
            this._deliveryType        = DeliveryType.dtDelivery;

            this._name                = "";
            this._comment             = "";
            this._deliveryItems = new ObservableCollection<DeliveryItem>();

            this._sourceAddress     = null;
            this._destinationAddress = null;
        }

        /// <summary>
        /// Makes a deep copy: both addresses and each item are copied through their own copy
        /// constructors, so editing the copy leaves d unchanged. The cached Location objects are
        /// not taken over; the copy's getters load them again from the IDs. A null item list in d
        /// gives an empty list here, not null.
        /// </summary>
        public Delivery(Delivery d) : base(d)
        {
            this._deliveryID          = d._deliveryID;
            this._deliveryType        = d._deliveryType;
            this._deliveryTime        = d._deliveryTime;

            this._name                = d._name;
            this._sourceLocationID     = d._sourceLocationID;
            this._destinationLocationID = d._destinationLocationID;

            this._sourceAddress      = ((d.SourceAddress != null) ? new Address(d.SourceAddress) : null);
            this._destinationAddress  = ((d.DestinationAddress != null) ? new Address(d.DestinationAddress) : null);
            this._completedBy       = d._completedBy;
            this._completedOn       = d._completedOn;
            this._confirmedBy       = d._confirmedBy;
            this._confirmedOn       = d._confirmedOn;
            this._comment           = d._comment;

            this._deliveryItems = new ObservableCollection<DeliveryItem>();
            if (d._deliveryItems != null)
            {
                foreach (DeliveryItem n in d._deliveryItems)
                {
                    this._deliveryItems.Add(new DeliveryItem(n));
                }
            }
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone is deep in the same way.
        /// </summary>
        public override EntityBase Clone() { return new Delivery(this); }

        protected override Int64 GetEntityID()        { return this._deliveryID; }
        protected override EntityTypes GetEntityType()  { return EntityTypes.etDelivery; }

        /// <summary>
        /// The hash is taken from DeliveryID alone, so assign the ID before putting the instance in
        /// a hash-based collection; all deliveries with ID 0 share one hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this._deliveryID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Delivery))
            {
                return false;
            }

            return Equals((Delivery) obj);
        }

        /// <summary>
        /// Two deliveries with the same positive ID are equal even if every other field differs,
        /// e.g. a clone with ID 42 equals its source with ID 42. With ID 0 or below only ==
        /// decides.
        /// </summary>
        public bool Equals(Delivery other)
        {
            if (this._deliveryID > 0)
            {
                return (this._deliveryID == other._deliveryID);
            }
            else
            {
                return (this == other);
            }
        }

        protected override string GetName()        { return this._name;             }

        protected override string GetTableName()    { return Delivery.TableName;    }
        protected override List<string> GetColumns()  { return Delivery.Columns;      }
        protected override string GetPrimaryKey()   { return Delivery.PrimaryKey; }

        [DataMember]
        public Int64 DeliveryID
        {
            get { return this._deliveryID; }
            set
            {
                this._deliveryID = value;
                this.OnPropertyChanged("DeliveryID");
            }
        }

        [DataMember]
        /// <summary>
        /// die Art der Lieferung
        /// </summary>
        public DeliveryType DeliveryType
        {
            get { return this._deliveryType; }
            set
            {
                this._deliveryType = value;
                this.OnPropertyChanged("DeliveryType");
            }
        }

        [DataMember]
        public DateTime DeliveryTime
        {
            get { return this._deliveryTime; }
            set
            {
                this._deliveryTime = value;
                this.OnPropertyChanged("DeliveryTime");
                // DeliveryTimeLocal reads the same field, so its bindings are told to refresh too.
                this.OnPropertyChanged("DeliveryTimeLocal");
            }
        }
        /// <summary>
        /// Local view of the UTC DeliveryTime: the setter converts back with ToUniversalTime and
        /// goes through DeliveryTime, so both change events fire. It is excluded from
        /// serialization, so only the UTC value travels.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime DeliveryTimeLocal { get { return this._deliveryTime.ToLocalTime(); } set { this.DeliveryTime = value.ToUniversalTime(); } }

        [DataMember]
        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        [DataMember]
        public Int64? SourceLocationID
        {
            get { return this._sourceLocationID; }
            set
            {
                this._sourceLocationID = value;
                this.OnPropertyChanged("SourceLocationID");
                // Raising SourceLocation as well makes bound views call its getter, which notices
                // the changed ID and reloads.
                this.OnPropertyChanged("SourceLocation");
            }
        }
        [XmlIgnore]
        [IgnoreDataMember]
        public Location SourceLocation
        {
            // Returns null when no ID is set or no DatabaseHelper is available. Otherwise it
            // reuses the cached Location while its LocationID equals the ID and calls GetLocation
            // only when they differ: after SourceLocationID changes from 5 to 7, the cached
            // location 5 no longer matches and location 7 is loaded.
            get
            {
                if ((this._sourceLocationID != null) && (Common.DatabaseHelper != null))
                {
                    if ((this._sourceLocation == null) || (this._sourceLocation.LocationID != this._sourceLocationID))
                    {
                        this._sourceLocation = Common.DatabaseHelper.GetLocation(this._sourceLocationID.Value);
                    }

                    return this._sourceLocation;
                }
                else
                {
                    return null;
                }
            }
            // Only the ID is taken from value; the object itself isn't cached, so the next get
            // loads it through GetLocation. Null clears the ID, and events fire only when the ID
            // actually changes.
            set
            {
                if (value == null)
                {
                    if (this._sourceLocationID != null)
                    {
                        this._sourceLocationID = null;
                        this.OnPropertyChanged("SourceLocationID");
                        this.OnPropertyChanged("SourceLocation");
                    }
                }
                else
                {
                    if (this._sourceLocationID != value.LocationID)
                    {
                        this._sourceLocationID = value.LocationID;
                        this.OnPropertyChanged("SourceLocationID");
                        this.OnPropertyChanged("SourceLocation");
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the source: the ID is persisted and raises change events for both
        /// properties, and the object is loaded on demand.
        /// </summary>
        [DataMember]
        public Int64? DestinationLocationID
        {
            get { return this._destinationLocationID; }
            set
            {
                this._destinationLocationID = value;
                this.OnPropertyChanged("DestinationLocationID");
                this.OnPropertyChanged("DestinationLocation");
            }
        }
        /// <summary>
        /// Null when no ID or no DatabaseHelper; reloads through GetLocation whenever the cached
        /// location's ID differs, and the setter stores only the ID.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public Location DestinationLocation
        {
            get
            {
                if ((this._destinationLocationID != null) && (Common.DatabaseHelper != null))
                {
                    if ((this._destinationLocation == null) || (this._destinationLocation.LocationID != this._destinationLocationID))
                    {
                        this._destinationLocation = Common.DatabaseHelper.GetLocation(this._destinationLocationID.Value);
                    }

                    return this._destinationLocation;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    if (this._destinationLocationID != null)
                    {
                        this._destinationLocationID = null;
                        this.OnPropertyChanged("DestinationLocationID");
                        this.OnPropertyChanged("DestinationLocation");
                    }
                }
                else
                {
                    if (this._destinationLocationID != value.LocationID)
                    {
                        this._destinationLocationID = value.LocationID;
                        this.OnPropertyChanged("DestinationLocationID");
                        this.OnPropertyChanged("DestinationLocation");
                    }
                }
            }
        }

        /// <summary>
        /// Serialized with the delivery itself; the copy constructor duplicates it rather than
        /// sharing it, which also holds for DestinationAddress.
        /// </summary>
        [DataMember]
        public Address SourceAddress
        {
            get { return this._sourceAddress; }
            set
            {
                this._sourceAddress = value;
                this.OnPropertyChanged("SourceAddress");
            }
        }

        [DataMember]
        public Address DestinationAddress
        {
            get { return this._destinationAddress; }
            set
            {
                this._destinationAddress = value;
                this.OnPropertyChanged("DestinationAddress");
            }
        }
        
        [DataMember]
        public DateTime? CompletedOn
        {
            get { return this._completedOn; }
            set
            {
                this._completedOn = value;
                this.OnPropertyChanged("CompletedOn");
                this.OnPropertyChanged("CompletedOnLocal");
            }
        }
        /// <summary>
        /// Null stays null in both directions; otherwise converts between the stored UTC value and
        /// local time as DeliveryTimeLocal does, and the setter routes through CompletedOn so both
        /// events fire.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? CompletedOnLocal { get { return this._completedOn != null ? (DateTime?)this._completedOn.Value.ToLocalTime() : null; } set { this.CompletedOn = value != null ? (DateTime?)value.Value.ToUniversalTime() : null; } }

        [DataMember]
        public Int64? CompletedBy
        {
            get { return this._completedBy; }
            set
            {
                this._completedBy = value;
                this.OnPropertyChanged("CompletedBy");
            }
        }

        [DataMember]
        public DateTime? ConfirmedOn
        {
            get { return this._confirmedOn; }
            set
            {
                this._confirmedOn = value;
                this.OnPropertyChanged("ConfirmedOn");
                this.OnPropertyChanged("ConfirmedOnLocal");
            }
        }
        /// <summary>
        /// Same conversion as CompletedOnLocal, applied to ConfirmedOn.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime? ConfirmedOnLocal { get { return this._confirmedOn != null ? (DateTime?)this._confirmedOn.Value.ToLocalTime() : null; } set { this.ConfirmedOn = value != null ? (DateTime?)value.Value.ToUniversalTime() : null; } }

        [DataMember]
        public Int64? ConfirmedBy
        {
            get { return this._confirmedBy; }
            set
            {
                this._confirmedBy = value;
                this.OnPropertyChanged("ConfirmedBy");
            }
        }

        [DataMember]
        public string Comment
        {
            get { return this._comment; }
            set
            {
                this._comment = value;
                this.OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// The setter replaces the whole collection and may store null; the tooltip and the copy
        /// constructor both check for a null list.
        /// </summary>
        [DataMember]
        public ObservableCollection<DeliveryItem> DeliveryItems
        {
            get { return this._deliveryItems; }
            set
            {
                this._deliveryItems = value;
                this.OnPropertyChanged("DeliveryItems");
            }
        }

        /// <summary>
        /// Builds one line per item whose Asset can be resolved: ErpID, a space and Name, then "
        /// (type name, manufacturer)" when the asset has a type. Items without a resolvable Asset
        /// are skipped. Each n.Item access may query the database, so the string is rebuilt on
        /// every read.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public string DeliveryItemToolTipString
        {
            get
            {
                string result = "";

                if (this.DeliveryItems != null)
                {
                    foreach (DeliveryItem n in this.DeliveryItems)
                    {
                        Asset asset = n.Item;

                        if (asset != null)
                        {
                            // Adds a separator only once result already holds text, so the first
                            // line has no leading newline.
                            if (result.Length > 1) result += Environment.NewLine;
                            result += asset.ErpID + " " + asset.Name;

                            if (asset.AssetType != null)
                            {
                                result += " (" + asset.AssetType.Name + ", " + asset.AssetType.Manufacturer + ")";
                            }
                        }
                    }
                }

                return result;
            }
        }
        
    }
}
