/*
 * Models a service report on an asset: its raw type number, subject, description, closing comment,
 * Closed flag and an optional link to a service task, with the table layout that the EntityBase
 * overrides return. The asset and the task are not held as objects. Their getters fetch them
 * through Common.DatabaseHelper from the stored IDs on each read, and each ID setter also
 * announces the derived property. ReportTypeEnum is a cast view over the stored number.
 * ServiceReportCounts is a separate plain contract carrying two totals.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A report about an asset (e.g. a damage reported from the field). It is open until it is
    /// closed with a comment or a service task is made from it (ServiceTaskID).
    /// </summary>
    [DataContract]
    public class ServiceReport : EntityBase
    {
        private long _serviceReportID;
        private long _assetID;
        /// <summary>
        /// Nullable: no value means no task is linked, and the ServiceTask getter then returns null
        /// without asking the helper.
        /// </summary>
        private long? _serviceTaskID;
        /// <summary>
        /// The stored report type number; ReportTypeEnum only casts it.
        /// </summary>
        private int _reportType;
        private string _subject;
        private string _description;
        private string _comment;
        private bool _closed;

        public ServiceReport()
        {
        }

        public ServiceReport(ServiceReport r) : base(r)
        {
            _serviceReportID = r._serviceReportID;
            _assetID = r._assetID;
            // The nullable link is copied as is, so the copy refers to the same task ID.
            _serviceTaskID = r._serviceTaskID;
            _reportType = r._reportType;
            _subject = r._subject;
            _description = r._description;
            _comment = r._comment;
            _closed = r._closed;
        }

        public override EntityBase Clone()
        {
            return new ServiceReport(this);
        }

        #region Database

        public static string TableName = "servicereport";

        /// <summary>
        /// The first eight names match the fields declared here; GetColumns returns this same list
        /// instance.
        /// </summary>
        public static List<string> Columns = new List<string> {
            "ServiceReportID",
            "AssetID",
            "ServiceTaskID",
            "ReportType",
            "Subject",
            "Description",
            "Comment",
            "Closed",
            "ImportKey",
            "Status",
            "Version",
            "CreatedAt",
            "CreatedBy",
            "DeletedAt",
            "DeletedBy",
            "ModifiedAt",
            "ModifiedBy",
        };

        public static string PrimaryKey = "ServiceReportID";

        #endregion

        #region Properties

        [DataMember]
        public long ServiceReportID
        {
            get { return _serviceReportID; }
            set
            {
                _serviceReportID = value;
                OnPropertyChanged("ServiceReportID");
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
                // Asset comes from _assetID, so it is announced too.
                OnPropertyChanged("Asset");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public Asset Asset
        {
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetAsset(_assetID);
                return null;
            }
        }

        /// <summary>
        /// The service task made from this report; null while there is none.
        /// </summary>
        [DataMember]
        public long? ServiceTaskID
        {
            get { return _serviceTaskID; }
            set
            {
                _serviceTaskID = value;
                OnPropertyChanged("ServiceTaskID");
                // ServiceTask is derived from this ID, so bindings to it must read it again.
                OnPropertyChanged("ServiceTask");
            }
        }

        [XmlIgnore, IgnoreDataMember]
        public ServiceTask ServiceTask
        {
            get
            {
                // Null when no task is linked, when no helper is set, or when the entity found is
                // not a ServiceTask, since as yields null on a type mismatch.
                if (_serviceTaskID.HasValue && Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etServiceTask, _serviceTaskID.Value) as ServiceTask;
                return null;
            }
        }

        [DataMember]
        public int ReportType
        {
            get { return _reportType; }
            set
            {
                _reportType = value;
                OnPropertyChanged("ReportType");
                // Both views of the number change together, so both are announced.
                OnPropertyChanged("ReportTypeEnum");
            }
        }

        /// <summary>
        /// Plain cast, like the other Enum views.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public ServiceReportTypes ReportTypeEnum
        {
            // Any int passes through, including numbers with no named member; e.g. a stored 3
            // reads back as (ServiceReportTypes)3.
            get { return (ServiceReportTypes)_reportType; }
            // Goes through ReportType so the field and both notifications stay in step.
            set { ReportType = (int)value; }
        }

        [DataMember]
        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }

        [DataMember]
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// The text given when the report is closed.
        /// </summary>
        [DataMember]
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        [DataMember]
        public bool Closed
        {
            get { return _closed; }
            set
            {
                _closed = value;
                OnPropertyChanged("Closed");
            }
        }

        #endregion

        #region Overrides

        protected override long GetEntityID()
        {
            return _serviceReportID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etServiceReport;
        }

        protected override string GetName()
        {
            // The subject serves as the entity name and is null when no subject was set.
            return _subject;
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

        public override int GetHashCode()
        {
            return _serviceReportID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ServiceReport)) return false;
            return Equals((ServiceReport)obj);
        }

        public bool Equals(ServiceReport other)
        {
            // Same rule as the other entities: with ID 0 or below only the same instance is equal,
            // otherwise equal IDs mean equal reports.
            if (_serviceReportID <= 0)
                return ReferenceEquals(this, other);
            return _serviceReportID == other._serviceReportID;
        }

        #endregion
    }

    /// <summary>
    /// Kinds of service reports. The numbers are the report types the reporting device sends; no
    /// named kind is known here beyond "not set".
    /// </summary>
    public enum ServiceReportTypes
    {
        /// <summary>
        /// 0 is also the default of _reportType, so a new report reads as srtNotSet until a type is
        /// set.
        /// </summary>
        srtNotSet = 0
    }

    /// <summary>
    /// The number of open and of closed service reports, as the server counts them.
    /// </summary>
    [DataContract]
    public class ServiceReportCounts
    {
        /// <summary>
        /// Plain auto-properties with no change notifications, unlike the entity classes.
        /// </summary>
        [DataMember]
        public int Open { get; set; }

        [DataMember]
        public int Closed { get; set; }
    }
}
