/*
 * Describes a kind of service: its persisted fields, a list of ServiceType_Condition entries and
 * its ServiceType_Forms links. It plugs into EntityBase by reporting its ID, entity type, name,
 * table, columns and primary key. The copy constructor, which Clone uses, rebuilds the condition
 * and form collections item by item through the items' own copy constructors.
 * ServiceTask_Condition uses GetCondition to find its type condition by ID, and FormsList reduces
 * the form links to their Form objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    #region Classes

    [DataContract]
    public class ServiceType : EntityBase
    {
        private long _serviceTypeID;
        private string _name;
        private string _description;
        private ServiceKinds _serviceKind;
        private long? _formTemplateID;
        private long? _SuccessorID;
        private bool _CreatePDF;
        /// <summary>
        /// Can become null through the Conditions setter; GetCondition and the copy constructor
        /// both check for null.
        /// </summary>
        private List<ServiceType_Condition> _conditions;

        private ObservableCollection<ServiceType_Forms> _forms;

        public ServiceType()
            : base()
        {
            _name = "";
            _description = "";
            // Both collections start empty, so a new ServiceType answers every GetCondition call
            // with null and its FormsList is empty.
            _forms = new ObservableCollection<ServiceType_Forms>();
            _conditions = new List<ServiceType_Condition>();

        }

        /// <summary>
        /// Copies the base state through EntityBase and every scalar field. The conditions and
        /// forms go into new collections of new items, so adding or removing entries on the copy
        /// leaves the source's collections unchanged.
        /// </summary>
        public ServiceType(ServiceType st)
            : base(st)
        {
            _serviceTypeID = st._serviceTypeID;
            _name = st._name;
            _description = st._description;
            _serviceKind = st._serviceKind;
            _formTemplateID = st._formTemplateID;
            _SuccessorID = st._SuccessorID;
            _CreatePDF = st._CreatePDF;
            _conditions = new List<ServiceType_Condition>();
            // A null list of the source, for example one replaced through the Conditions setter,
            // leaves the copy's list empty.
            if (st._conditions != null)
                foreach (var c in st._conditions)
                {
                    _conditions.Add(new ServiceType_Condition(c));
                }
            _forms = new ObservableCollection<ServiceType_Forms>();
            if (st._forms != null)
                foreach (var f in st._forms)
                {
                    _forms.Add(new ServiceType_Forms(f));
                }
        }

        /// <summary>
        /// Columns lists the ServiceType fields first, followed by the EntityBase bookkeeping
        /// columns. GetTableName, GetColumns and GetPrimaryKey hand these static values to
        /// EntityBase.
        /// </summary>
        public static string TableName = "servicetype";
        public static List<string> Columns = new List<string>() { "ServiceTypeID", "Name", "Description", "ServiceKind", "FormTemplateID", "SuccessorID", "CreatePDF", "ImportKey", "Status", "Version", "CreatedAt", "CreatedBy", "DeletedAt", "DeletedBy", "ModifiedAt", "ModifiedBy" };
        public static string PrimaryKey = "ServiceTypeID";

        #region EntityBase Implementation

        /// <summary>
        /// Clone goes through the copy constructor, so the clone gets its own condition and form
        /// collections.
        /// </summary>
        public override EntityBase Clone()
        {
            return new ServiceType(this);
        }

        protected override long GetEntityID()
        {
            return _serviceTypeID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etServiceType;
        }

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

        #endregion

        public override int GetHashCode()
        {
            return _serviceTypeID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ServiceType)) return false;
            return Equals((ServiceType)obj);
        }

        public bool Equals(ServiceType other)
        {
            // An ID of zero or below means unsaved, and equality then falls back to reference
            // identity. Hashing still uses the ID alone.
            if (_serviceTypeID <= 0)
                return this == other;
            else
                return _serviceTypeID == other._serviceTypeID;
        }

        #region Properties

        [DataMember]
        public long ServiceTypeID
        {
            get { return _serviceTypeID; }
            set
            {
                _serviceTypeID = value;
                OnPropertyChanged("ServiceTypeID");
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

        [DataMember]
        public ServiceKinds ServiceKind
        {
            get { return _serviceKind; }
            set
            {
                _serviceKind = value;
                OnPropertyChanged("ServiceKind");
            }
        }

        [DataMember]
        [System.Obsolete]
        public long? FormTemplateID
        {
            get { return _formTemplateID; }
            set
            {
                _formTemplateID = value;
                OnPropertyChanged("FormTemplateID");
            }
        }

        [DataMember]
        public long? SuccessorID
        {
            get { return _SuccessorID; }
            set
            {
                _SuccessorID = value;
                OnPropertyChanged("SuccessorID");
            }
        }

        /// <summary>
		/// true value represents that a pdf should be created as a result when a finished service task has a form so that
		/// a pdf will be created
		/// </summary>
		[DataMember]
        public bool CreatePDF
        {
            get { return _CreatePDF; }
            set
            {
                _CreatePDF = value;
                OnPropertyChanged("CreatePDF");
            }
        }

        [DataMember]
        public List<ServiceType_Condition> Conditions
        {
            get { return _conditions; }
            set
            {
                // Stores the given list without copying it, so the caller keeps sharing it. Null
                // is accepted.
                _conditions = value;
                OnPropertyChanged("Conditions");
            }
        }

        /// <summary>
		/// Find a ServiceType_Condition by its ID inside the conditions
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public ServiceType_Condition GetCondition(long id)
        {
            // Linear scan that returns the first condition whose ServiceTypeConditionID matches.
            // With duplicate IDs, the earliest entry wins; a null list or no match gives null.
            if (_conditions != null)
            {
                foreach (var stc in _conditions)
                {
                    if (stc.ServiceTypeConditionID == id)
                    {
                        return stc;
                    }
                }
            }

            return null;
        }

        [DataMember]
        public ObservableCollection<ServiceType_Forms> Forms
        {
            get { return _forms; }
            set
            {
                _forms = value;
                OnPropertyChanged("Forms");
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public List<Form> FormsList
        {
            get
            {
                List<Form> list = new List<Form>();
                // Link entries whose Form is null are skipped, so the result can be shorter than
                // Forms. A new list is built on every read.
                foreach (ServiceType_Forms st_f in Forms)
                {
                    var f = st_f.Form;
                    if (f != null)
                        list.Add(f);
                }
                return list;
            }
        }
        #endregion
    }

    #endregion
}
