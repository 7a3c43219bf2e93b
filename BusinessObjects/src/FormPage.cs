/*
 * Models one page of a form: it owns the list of top-level fields, a Config string with its lazily
 * parsed config object, and a link to its form. Page-wide operations loop over the fields and let
 * each field recurse through its subfields. This makes the page the starting point for wiring
 * parents, saving configs, resetting loaded values, checking mandatory fields and collecting
 * attribute types or attachments. The form link and the config object are not data members and
 * must be restored in code.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public partial class FormPage : NotifyBase
    {
        #region Private Properties
        private long _FormPageID;
        private long _FormID;
        private string _name;
        private int _position;
        private string _config;
        private ObservableCollection<FormField> _fields;
        private FormPage_Config _configObject;
        /// <summary>
        /// Every field reaches its entity through this link, via GetForm.
        /// </summary>
        private Form _form;
        #endregion

        #region Constructors
        public FormPage()
        {
            _fields = new ObservableCollection<FormField>();
            _config = "";
        }

        /// <summary>
        /// Deep-copies the fields and gives the copy its own config object, built from the source
        /// page's current config. The form link is not copied.
        /// </summary>
        public FormPage(FormPage fp)
        {
            _FormPageID = fp._FormPageID;
            _FormID = fp._FormID;
            _name = fp._name;
            _config = fp._config;
            _position = fp._position;
            // The FormField copy constructor leaves each copied field's ParentPage null until
            // UpdateParentsTree runs on this copy.
            _fields = new ObservableCollection<FormField>();
            foreach (FormField field in fp._fields)
            {
                _fields.Add(new FormField(field));
            }
            _configObject = fp._configObject != null ? new FormPage_Config(fp._configObject.SaveConfig()) : null;
        }
        #endregion

        public override int GetHashCode()
        {
            return _FormPageID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FormPage)) return false;
            return Equals((FormPage)obj);
        }

        /// <summary>
        /// Equality follows FormPageID. A page with an ID of zero or less equals only the same
        /// instance, and all such pages hash to 0.
        /// </summary>
        public bool Equals(FormPage other)
        {
            if (_FormPageID <= 0)
            {
                return this == other;
            }
            return this._FormPageID == other._FormPageID;
        }

        #region Public Properties
        [DataMember]
        public long FormPageID
        {
            get { return _FormPageID; }
            set { _FormPageID = value; OnPropertyChanged("FormPageID"); }
        }

        [DataMember]
        public long FormID
        {
            get { return _FormID; }
            set { _FormID = value; OnPropertyChanged("FormID"); }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        [DataMember]
        public ObservableCollection<FormField> Fields
        {
            get { return _fields; }
            set { _fields = value; OnPropertyChanged("Fields"); }
        }

        [DataMember]
        public int Position
        {
            get { return _position; }
            set { _position = value; OnPropertyChanged("Position"); }
        }

        [DataMember]
        public string Config
        {
            get { return _config; }
            set { _config = value; OnPropertyChanged("Config"); }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public FormPage_Config ConfigObject
        {
            // Built once from Config. Later changes to Config do not reach the cached object, and
            // SaveConfigs writes the cached state back over them.
            get
            {
                if (_configObject == null)
                {
                    _configObject = new FormPage_Config(Config);
                }
                return _configObject;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public Form Form
        {
            get { return _form; }
            set
            {
                _form = value;
                OnPropertyChanged("Form");
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Sets this page as ParentPage of each top-level field and lets fields with subfields link
        /// those to themselves. This is needed after the copy constructor and whenever the links
        /// are unset.
        /// </summary>
        public void UpdateParentsTree()
        {
            if (Fields == null) return;
            foreach (FormField field in this.Fields)
            {
                field.ParentPage = this;
                if (field.IsContainer || (field.SubFields != null && field.SubFields.Count > 0))
                    field.UpdateParentsTree();
            }
        }

        /// <summary>
        /// The page's own config object is written back only if it was created; then each field
        /// saves its own.
        /// </summary>
        public void SaveConfigs()
        {
            if (_configObject != null)
            {
                Config = _configObject.SaveConfig();
            }
            if (_fields != null)
            {
                foreach (FormField field in this.Fields)
                {
                    field.SaveConfigs();
                }
            }
        }

        /// <summary>
        /// Each field then reloads its value from the new entity on its next Attribute read.
        /// </summary>
        internal void EntityHasChanged()
        {
            foreach (FormField f in this.Fields)
            {
                f.EntityHasChanged();
            }
        }

        public List<AttributeType> GetUsedAttributeTypes()
        {
            List<AttributeType> result = new List<AttributeType>();
            foreach (FormField f in this.Fields)
            {
                result.AddRange(f.GetUsedAttributeTypes());
            }
            return result;
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool AllMandatoryFieldsSet
        {
            // True for an empty page. Every field is evaluated, because &= does not short-circuit.
            get
            {
                bool result = true;
                foreach (FormField f in this.Fields)
                {
                    result &= f.AllMandatoryFieldsSet;
                }
                return result;
            }
        }

        /// <summary>
        /// Concatenates each field's image attachments in field order, without removing duplicates.
        /// </summary>
        public List<FileReference> GetAttachments()
        {
            List<FileReference> result = new List<FileReference>();
            foreach (FormField f in this.Fields)
            {
                result.AddRange(f.GetAttachments());
            }
            return result;
        }
        #endregion
    }
}
