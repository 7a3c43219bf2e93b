/*
 * Records one history entry: creation time, optional creator, message type, optional resource type
 * and ID, operation, message and stack trace. It also carries its own table name, column list and
 * primary key for the SQL mapping. Every property setter calls OnPropertyChanged, and
 * CreatedAtLocal gives a local-time view of the stored time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class History : NotifyBase
    {
        #region Private Properties
        private long _historyID;
        private DateTime _createdAt;
        private long? _createdBy;
        private HistoryMessageTypes _messageType;
        private ResourceTypes? _resourceType;
        private long? _resourceID;
        private string _operation;
        private string _message;
        private string _stackTrace;
        #endregion

        public override int GetHashCode()
        {
            return _historyID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is History)) return false;
            return Equals((History)obj);
        }

        /// <summary>
        /// Equality follows HistoryID. An entry whose ID is zero or less equals only the same
        /// instance, and all such entries hash to 0.
        /// </summary>
        public bool Equals(History other)
        {
            if (_historyID <= 0)
            {
                return this == other;
            }
            return this._historyID == other._historyID;
        }

        #region Public Properties
        [DataMember]
        public long HistoryID
        {
            get { return _historyID; }
            set { _historyID = value; OnPropertyChanged("HistoryID"); }
        }

        [DataMember]
        public DateTime CreatedAt
        {
            get { return _createdAt; }
            // Also notifies CreatedAtLocal, which is derived from this value.
            set { _createdAt = value; OnPropertyChanged("CreatedAt"); OnPropertyChanged("CreatedAtLocal"); }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public DateTime CreatedAtLocal
        {
            // CreatedAt is treated as UTC here. In a zone at UTC+2 without daylight saving,
            // setting 12:00 stores 10:00 through CreatedAt, and reading turns it back into 12:00.
            // A value of kind Unspecified is taken as UTC when read and as local when written.
            get { return _createdAt.ToLocalTime(); }
            set { CreatedAt = value.ToUniversalTime(); }
        }

        [DataMember]
        public long? CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; OnPropertyChanged("CreatedBy"); }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public User CreatedByUser
        {
            get
            {
                // Looked up on every read; null when there is no database helper or no creator.
                if (Common.DatabaseHelper != null)
                {
                    if (CreatedBy.HasValue)
                    {
                        return Common.DatabaseHelper.GetUser(CreatedBy.Value);
                    }
                }
                return null;
            }
        }

        [DataMember]
        public HistoryMessageTypes MessageType
        {
            get { return _messageType; }
            set { _messageType = value; OnPropertyChanged("MessageType"); }
        }

        [DataMember]
        public ResourceTypes? ResourceType
        {
            get { return _resourceType; }
            set { _resourceType = value; OnPropertyChanged("ResourceType"); }
        }

        [DataMember]
        public long? ResourceID
        {
            get { return _resourceID; }
            set { _resourceID = value; OnPropertyChanged("ResourceID"); }
        }

        [DataMember]
        public string Operation
        {
            get { return _operation; }
            set { _operation = value; OnPropertyChanged("Operation"); }
        }

        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; OnPropertyChanged("Message"); }
        }

        [DataMember]
        public string StackTrace
        {
            get { return _stackTrace; }
            set { _stackTrace = value; OnPropertyChanged("StackTrace"); }
        }
        #endregion

        public History()
        {

        }
        
        #region SQLTableInfo
        public static string TableName = "history";
        /// <summary>
        /// Each column name equals a property name of this class.
        /// </summary>
        public static List<string> Columns = new List<string>()
        {
            "HistoryID", "CreatedAt", "CreatedBy", "MessageType", "ResourceType", "ResourceID", "Operation", "Message", "StackTrace"
        };
        public static string PrimaryKey = "HistoryID";
        #endregion
    }
}
