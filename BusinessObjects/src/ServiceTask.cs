/*
 * Holds one service job on an asset as a change-notifying EntityBase data contract, with its
 * dates, users, result, cost and a list of conditions. The protected overrides give EntityBase its
 * ID, entity type, name, table, columns and key, and Clone builds a copy through the copy
 * constructor. The form, asset and users are looked up through Common.DatabaseHelper on each read
 * and return null when that helper is not set, while the service type is cached. Dates are kept as
 * UTC with Local twins that convert on access, and IsActive and IsRepeating are derived from
 * Result and from the conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;




namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class ServiceTask : EntityBase
    {
        #region initializing
        /// <summary>
        /// Strings start empty and the condition list starts empty rather than null; the service
        /// type cache starts empty, so the first read loads it.
        /// </summary>
        public ServiceTask()
            : base()
        {
            _Name = "";
            _Description = "";
            _WhereText = "";
            _Ticketnumber = "";
            _freeText = "";
            _conditions = new List<ServiceTask_Condition>();

            _serviceType = null;
        }
        /// <summary>
        /// Copies fields directly and deep-copies each condition through its own copy constructor,
        /// so the two tasks share no condition objects. The cached service type is cleared, so the
        /// copy reloads it on first read. This constructor does not call SetConditionsServiceTask.
        /// </summary>
        public ServiceTask(ServiceTask st)
            : base(st)
        {
            _ServiceTaskID = st._ServiceTaskID;
            _ServiceTypeID = st._ServiceTypeID;
            _AssetID = st._AssetID;
            _Name = st._Name;
            _Description = st._Description;
            _Form = st._Form;
            _State = st._State;
            _ServiceDate = st._ServiceDate;
            _Result = st._Result;
            _ResponsibleUserID = st._ResponsibleUserID;
            _FinalUserID = st._FinalUserID;
            _FinalDate = st._FinalDate;
            _WhereText = st._WhereText;
            _Ticketnumber = st._Ticketnumber;
            _freeText = st._freeText;
            _ServiceStarted = st._ServiceStarted;
            _EstimatedEnd = st._EstimatedEnd;
            _StartedBy = st._StartedBy;
            _Cost = st._Cost;

            // A null list on the source gives an empty list on the copy, not null.
            _conditions = new List<ServiceTask_Condition>();
            if (st._conditions != null)
                foreach (var cond in st._conditions)
                    _conditions.Add(new ServiceTask_Condition(cond));

            _serviceType = null;
        }

        /// <summary>
        /// Builds the clone through the copy constructor, so conditions are deep-copied and the
        /// service type cache starts empty.
        /// </summary>
        public override EntityBase Clone()
        {
            return new ServiceTask(this);
        }
        /// <summary>
        /// These overrides give EntityBase what it needs from this class: the ID, the entity type
        /// tag, the name and the static table metadata.
        /// </summary>
        protected override long GetEntityID()
        {
            return _ServiceTaskID;
        }
        protected override EntityTypes GetEntityType()
        {
            return ElneRel.SmartDispo.BusinessObjects.EntityTypes.etServiceTask;
        }
        protected override string GetName()
        {
            return _Name;
        }
        protected override string GetTableName()
        {
            return ServiceTask.TableName;
        }
        protected override List<string> GetColumns()
        {
            return Columns;
        }
        protected override string GetPrimaryKey()
        {
            return PrimaryKey;
        }
        #endregion initializing

        #region overwritten

        /// <summary>
        /// Hashes only the ID, so the hash changes if ServiceTaskID is assigned after the task has
        /// been put into a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return _ServiceTaskID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ServiceTask))
                return false;

            return Equals((ServiceTask)obj);
        }

        public bool Equals(ServiceTask other)
        {
            // Compares by ID only when this ID is positive; otherwise the == operator on the two
            // objects decides.
            if (this._ServiceTaskID > 0)
                return _ServiceTaskID == other._ServiceTaskID;
            else
                return this == other;
        }
        #endregion overwritten

        #region db access
        public static string TableName = "servicetask";
        /// <summary>
        /// Also lists columns with no property declared in this class, such as ImportKey, Status,
        /// Version and the created, deleted and modified stamps. Conditions has no column here.
        /// </summary>
        public static List<string> Columns = new List<string> { "ServiceTaskID", "ServiceTypeID", "AssetID", "Name", "Description", "Form", "State", "ServiceDate", "Result", "ResponsibleUserID", "FinalUserID", "FinalDate", "WhereText", "Ticketnumber", "FreeText", "ServiceStarted", "StartedBy", "EstimatedEnd", "Cost", "ImportKey", "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt", "DeletedBy", "ModifiedAt", "ModifiedBy" };
        public static string PrimaryKey = "ServiceTaskID";
        #endregion db access

        #region properties

        #region serializablePropteries
        [DataMember]
        public Int64 ServiceTaskID { get { return _ServiceTaskID; } set { _ServiceTaskID = value; OnPropertyChanged(nameof(ServiceTaskID)); } }
        [DataMember]
        public Int64 ServiceTypeID { get { return _ServiceTypeID; } set { _ServiceTypeID = value; OnPropertyChanged(nameof(ServiceTypeID)); } }
        [DataMember]
        public Int64 AssetID { get { return _AssetID; } set { _AssetID = value; OnPropertyChanged(nameof(AssetID)); } }
        [DataMember]
        public String Name { get { return _Name; } set { _Name = value; OnPropertyChanged(nameof(Name)); } }
        [DataMember]
        public String Description { get { return _Description; } set { _Description = value; OnPropertyChanged(nameof(Description)); } }
        [DataMember]
        public Int64? Form
        {
            get { return _Form; }
            // Also notifies FormObject, because that object is looked up from this ID.
            set { _Form = value; OnPropertyChanged(nameof(Form)); OnPropertyChanged(nameof(FormObject)); }
        }
        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore]
        public ElneRel.SmartDispo.BusinessObjects.Form FormObject
        {
            get
            {
                // Looks the form up on every read without caching, and returns null when there is
                // no database helper or no form assigned.
                if (BusinessObjects.Common.DatabaseHelper == null)
                    return null;

                if (Form == null)
                    return null;

                return (ElneRel.SmartDispo.BusinessObjects.Form)Common.DatabaseHelper.GetEntity(ElneRel.SmartDispo.BusinessObjects.EntityTypes.etForm, (Int64)Form);
            }
            set
            {
                // Stores only the form's ID; assigning null clears it.
                if (value == null)
                    Form = null;
                else
                    Form = value.FormID;
            }
        }
        [DataMember]
        public ServiceStates State { get { return _State; } set { _State = value; OnPropertyChanged(nameof(State)); } }
        [DataMember]
        public DateTime? ServiceDate
        {
            get { return _ServiceDate; }
            set { _ServiceDate = value; OnPropertyChanged(nameof(ServiceDate)); OnPropertyChanged(nameof(ServiceDateLocal)); }
        }
        [DataMember]
        public Int32? Result { get { return _Result; } set { _Result = value; OnPropertyChanged(nameof(Result)); } }
        /// <summary>
        /// The cost of the service; null while none is known.
        /// </summary>
        [DataMember]
        public Double? Cost { get { return _Cost; } set { _Cost = value; OnPropertyChanged(nameof(Cost)); } }
        [DataMember]
        public Int64? ResponsibleUserID { get { return _ResponsibleUserID; } set { _ResponsibleUserID = value; OnPropertyChanged(nameof(ResponsibleUserID)); } }
        [DataMember]
        public Int64? FinalUserID { get { return _FinalUserID; } set { _FinalUserID = value; OnPropertyChanged(nameof(FinalUserID)); } }
        [DataMember]
        public DateTime? FinalDate
        {
            get { return _FinalDate; }
            set { _FinalDate = value; OnPropertyChanged(nameof(FinalDate)); OnPropertyChanged(nameof(FinalDateLocal)); }
        }
        [DataMember]
        public String WhereText { get { return _WhereText; } set { _WhereText = value; OnPropertyChanged(nameof(WhereText)); } }
        [DataMember]
        public String Ticketnumber { get { return _Ticketnumber; } set { _Ticketnumber = value; OnPropertyChanged(nameof(Ticketnumber)); } }
        [DataMember]
        public String FreeText { get { return _freeText; } set { _freeText = value; OnPropertyChanged(nameof(FreeText)); } }
        [DataMember]
        public DateTime? ServiceStarted
        {
            get { return _ServiceStarted; }
            set { _ServiceStarted = value; OnPropertyChanged(nameof(ServiceStarted)); OnPropertyChanged(nameof(ServiceStartedLocal)); }
        }
        [DataMember]
        public Int64? StartedBy
        {
            get { return _StartedBy; }
            set { _StartedBy = value; OnPropertyChanged(nameof(StartedBy)); OnPropertyChanged(nameof(StartedByUser)); }
        }
        [DataMember]
        public DateTime? EstimatedEnd
        {
            get { return _EstimatedEnd; }
            set { _EstimatedEnd = value; OnPropertyChanged(nameof(EstimatedEnd)); OnPropertyChanged(nameof(EstimatedEndLocal)); }
        }
        /// <summary>
        /// Replacing the list does not link the new conditions back to this task;
        /// SetConditionsServiceTask does that.
        /// </summary>
        [DataMember]
        public List<ServiceTask_Condition> Conditions { get { return _conditions; } set { _conditions = value; OnPropertyChanged(nameof(Conditions)); } }
        #endregion serializablePropteries

        #region elaboratedProperties
        [XmlIgnore, IgnoreDataMember]
        public ServiceType ServiceType
        {
            get
            {
                // Without a database helper this returns whatever is cached, which may be null.
                if (Common.DatabaseHelper == null)
                    return _serviceType;

                // Reloads when ServiceTypeID no longer matches the cached type. For example, after
                // ServiceTypeID changes from 3 to 5, the cached type with ID 3 fails the check and
                // this read loads type 5.
                if (_serviceType == null || _serviceType.ServiceTypeID != _ServiceTypeID)
                    _serviceType = (ServiceType)Common.DatabaseHelper.GetEntityFromDB(EntityTypes.etServiceType, _ServiceTypeID);

                return _serviceType;
            }
            set
            {
                // Rejects null, then sets the cache and the ID field directly, so no change
                // notification for ServiceTypeID or ServiceType is raised.
                if (value == null)
                    throw new InvalidOperationException("Null is not allowed");

                _serviceType = value;
                _ServiceTypeID = _serviceType.ServiceTypeID;
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public Asset Asset
        {
            get
            {
                // Fetched on every read. AssetID is not nullable, so it is passed on as it is,
                // including 0.
                if (Common.DatabaseHelper == null)
                    return null;

                return Common.DatabaseHelper.GetAsset(AssetID);
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public User ResponsibleUser
        {
            get
            {
                // Like FinalUser and StartedByUser, this loads the user on every read and returns
                // null when there is no helper or no user ID.
                if (Common.DatabaseHelper == null)
                    return null;

                if (ResponsibleUserID == null)
                    return null;

                return Common.DatabaseHelper.GetUser((Int64)ResponsibleUserID);
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public User FinalUser
        {
            get
            {
                if (Common.DatabaseHelper == null)
                    return null;

                if (FinalUserID == null)
                    return null;

                return Common.DatabaseHelper.GetUser((Int64)FinalUserID);
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime? ServiceDateLocal
        {
            get
            {
                return ServiceDate?.ToLocalTime();
            }
            set
            {
                // Null stays null; other values are converted to UTC and go through ServiceDate,
                // so its notifications fire. The other Local setters below work the same way.
                if (value == null)
                    ServiceDate = null;
                else
                    ServiceDate = value.Value.ToUniversalTime();
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime? FinalDateLocal
        {
            get
            {
                return FinalDate?.ToLocalTime();
            }
            set
            {
                if (value == null)
                    FinalDate = null;
                else
                    FinalDate = value.Value.ToUniversalTime();
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime? ServiceStartedLocal
        {
            get
            {
                return ServiceStarted?.ToLocalTime();
            }
            set
            {
                if (value == null)
                    ServiceStarted = null;
                else
                    ServiceStarted = value.Value.ToUniversalTime();
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public DateTime? EstimatedEndLocal
        {
            get
            {
                return EstimatedEnd?.ToLocalTime();
            }
            set
            {
                if (value == null)
                    EstimatedEnd = null;
                else
                    EstimatedEnd = value.Value.ToUniversalTime();
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public ElneRel.SmartDispo.BusinessObjects.User StartedByUser
        {
            get
            {
                if (Common.DatabaseHelper == null)
                    return null;

                if (StartedBy == null)
                    return null;

                return Common.DatabaseHelper.GetUser((Int64)StartedBy);
            }
        }
        /// <summary>
        /// Points each condition's ServiceTask back at this instance. Neither constructor does
        /// this, so it has to run after a task has been built, copied or deserialized if the
        /// conditions need that link.
        /// </summary>
        public void SetConditionsServiceTask()
        {
            if (_conditions != null)
                foreach (var condition in _conditions)
                    condition.ServiceTask = this;
        }
        [XmlIgnore, IgnoreDataMember]
        public bool IsActive
        {
            get
            {
                // A task counts as active until a Result is recorded, whatever its State.
                return !Result.HasValue;
            }
        }
        [XmlIgnore, IgnoreDataMember]
        public bool IsRepeating
        {
            get
            {
                // A null or empty list, or conditions without a ServiceType_Condition, give false.
                // Only one condition whose Intervall is set and non-zero is needed to make the
                // task repeating.
                if (_conditions == null)
                    return false;
                if (_conditions.Count < 1)
                    return false;

                foreach (var condition in _conditions)
                    if (condition.ServiceType_Condition != null)
                        if (condition.ServiceType_Condition.Intervall != null)
                            if (condition.ServiceType_Condition.Intervall != 0)
                                return true;
                return false;
            }
        }

        #endregion elaboratedProperties

        #region privates

        private Int64 _ServiceTaskID;
        private Int64 _ServiceTypeID;
        private Int64 _AssetID;
        private String _Name;
        private String _Description;
        private Nullable<Int64> _Form;
        private ServiceStates _State;
        private Nullable<DateTime> _ServiceDate;
        private Nullable<Int32> _Result;
        private Nullable<Int64> _ResponsibleUserID;
        private Nullable<Int64> _FinalUserID;
        private Nullable<DateTime> _FinalDate;
        private string _WhereText;
        private string _Ticketnumber;
        private string _freeText;
        private Nullable<DateTime> _ServiceStarted;
        private Nullable<Int64> _StartedBy;
        private Nullable<DateTime> _EstimatedEnd;
        private Nullable<Double> _Cost;
        private List<ServiceTask_Condition> _conditions;

        /// <summary>
        /// Cache behind the ServiceType property; it is not serialized, and both constructors reset
        /// it to null.
        /// </summary>
        private ServiceType _serviceType;


        #endregion privates

        #endregion properties
    }

}
