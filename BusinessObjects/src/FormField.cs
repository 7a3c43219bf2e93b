/*
 * Models one form field as a node in a tree: a field sits either directly on a page or under
 * another field, and container fields hold subfields. The IDs, flags, Config string, subfields and
 * picture document are data members, but the parent links are not; UpdateParentsTree sets them in
 * code, and GetForm, Entity and Attribute all depend on them. Reading Attribute goes from the
 * form's entity to the container for the field's attribute type and, once per entity, lets the
 * config object load its value from it. SaveConfigs, GetUsedAttributeTypes, AllMandatoryFieldsSet
 * and GetAttachments recurse through containers down to the leaf fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public partial class FormField : NotifyBase
    {
        #region Private Properties
        private long _FormFieldID;
        private long _ParentID;
        private bool _parentIsField;
        private bool _isContainer;
        private string _Name;
        private long? _AttributeTypeID;
        private int _position;
        private string _config;
        /// <summary>
        /// Parsed form of Config, built on the first read of ConfigObject and written back into
        /// Config only by SaveConfigs.
        /// </summary>
        private FormField_Config _configObject;
        private FormField _ParentField;
        private FormPage _ParentPage;
        private ObservableCollection<FormField> _subFields;
        private Document _editPictureDocument;
        #endregion

        /// <summary>
        /// Returns null when a parent link is missing. For a field inside a container on a page,
        /// ParentIsField is true, so temp starts at the container. The loop stops there because the
        /// container's ParentIsField is false, and the container's ParentPage supplies the form.
        /// </summary>
        public Form GetForm()
        {
            FormPage page = null;
            if (_parentIsField && ParentField != null)
            {
                FormField temp = ParentField;
                while (temp.ParentIsField)
                {
                    temp = temp.ParentField;
                }
                page = temp.ParentPage;
            }
            else if (!_parentIsField)
            {
                page = ParentPage;
            }
            if (page != null && page.Form != null)
            {
                return page.Form;
            }
            return null;
        }

        /// <summary>
        /// These two fields make Attribute load the config value once per entity. Entity sets
        /// _firstLoad whenever the form's entity differs from the one seen last, and Attribute
        /// clears it after loading.
        /// </summary>
        private EntityBase _lastEntity;
        private bool _firstLoad = true;

        #region Constructors
        public FormField()
        {
            _subFields = new ObservableCollection<FormField>();
            _config = "";
        }

        /// <summary>
        /// Keeps the IDs and deep-copies every subfield, whether or not this is a container. Parent
        /// links and the config object are not copied, so the copy parses Config again, and it
        /// needs UpdateParentsTree before GetForm works. Edits held in the source's config object
        /// that SaveConfigs has not yet written back are not carried over.
        /// </summary>
        public FormField(FormField f)
        {
            _FormFieldID = f._FormFieldID;
            _ParentID = f._ParentID;
            _parentIsField = f._parentIsField;
            _isContainer = f._isContainer;
            _Name = f._Name;
            _AttributeTypeID = f._AttributeTypeID;
            _config = f._config;
            _position = f._position;
            _editPictureDocument = f._editPictureDocument;
            _subFields = new ObservableCollection<FormField>();
            foreach (FormField subField in f._subFields)
            {
                _subFields.Add(new FormField(subField));
            }
        }

        /// <summary>
        /// Makes a copy with FormFieldID, ParentID and EditPictureDocument left at their defaults.
        /// SaveConfigs runs first so that the copied Config string holds the current config edits.
        /// Subfields are cloned only when this field is a container.
        /// </summary>
        public FormField Clone()
        {
            SaveConfigs();
            FormField f = new FormField();
            f._parentIsField = _parentIsField;
            f._isContainer = _isContainer;
            f._Name = _Name;
            f._AttributeTypeID = _AttributeTypeID;
            f._config = _config;
            f._position = _position;
            f._subFields = new ObservableCollection<FormField>();
            if (_isContainer)
            {
                foreach (FormField subField in _subFields)
                {
                    f._subFields.Add(subField.Clone());
                }
            }
            return f;
        }
        #endregion

        public override int GetHashCode()
        {
            return _FormFieldID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is FormField)) return false;
            return Equals((FormField)obj);
        }

        /// <summary>
        /// Uses reference equality while FormFieldID is zero or less, so such a field equals only
        /// the same instance; all of these share hash 0.
        /// </summary>
        public bool Equals(FormField other)
        {
            if (_FormFieldID <= 0)
            {
                return this == other;
            }
            return this._FormFieldID == other._FormFieldID;
        }

        #region Public Properties
        [DataMember]
        public long FormFieldID
        {
            get { return _FormFieldID; }
            set { _FormFieldID = value; OnPropertyChanged("FormFieldID"); }
        }

        [DataMember]
        public long ParentID
        {
            get { return _ParentID; }
            set { _ParentID = value; OnPropertyChanged("ParentID"); }
        }

        [DataMember]
        public bool ParentIsField
        {
            get { return _parentIsField; }
            set { _parentIsField = value; OnPropertyChanged("ParentIsField"); }
        }

        [DataMember]
        public bool IsContainer
        {
            get { return _isContainer; }
            set { _isContainer = value; OnPropertyChanged("IsContainer"); }
        }

        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; OnPropertyChanged("Name"); }
        }

        [DataMember]
        public long? AttributeTypeID
        {
            get { return _AttributeTypeID; }
            // Also notifies AttributeType, whose getter is derived from this ID.
            set { _AttributeTypeID = value; OnPropertyChanged("AttributeTypeID"); OnPropertyChanged("AttributeType"); }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public AttributeType AttributeType
        {
            get
            {
                // Looked up through Common.DatabaseHelper on every read.
                if (_AttributeTypeID.HasValue && Common.DatabaseHelper != null)
                {
                    return Common.DatabaseHelper.GetAttributeType(_AttributeTypeID.Value);
                }
                return null;
            }
            set
            {
                // A null type or one with a negative ID clears the link. Assigning through
                // AttributeTypeID notifies both names.
                if (value == null || value.AttributeTypeID < 0)
                {
                    AttributeTypeID = null;
                }
                else
                {
                    AttributeTypeID = value.AttributeTypeID;
                }
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public EntityBase Entity
        {
            // Reading this refreshes the first-load state. An entity other than the one last seen,
            // or no reachable form, sets _firstLoad so the next Attribute read reloads the value.
            get
            {
                Form form = GetForm();
                if (form != null)
                {
                    EntityBase entity = form.Entity;
                    if (entity != _lastEntity) _firstLoad = true;
                    _lastEntity = entity;
                    return entity;
                }
                _lastEntity = null;
                _firstLoad = true;
                return null;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public AttributeContainer Attribute
        {
            // Reading this has a side effect. On the first read per entity that finds a container,
            // ConfigObject.LoadValue receives it and _firstLoad is cleared.
            get
            {
                if (AttributeTypeID.HasValue)
                {
                    EntityBase entity = Entity;
                    if (entity != null)
                    {
                        AttributeContainer ac = entity.GetAttributeContainer(AttributeTypeID.Value);
                        if (_firstLoad && ac != null)
                        {
                            ConfigObject.LoadValue(ac);
                            _firstLoad = false;
                        }
                        return ac;
                    }
                }
                return null;
            }
        }

        internal void AttributeChanged()
        {
            OnPropertyChanged("Attribute");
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

        [DataMember]
        public ObservableCollection<FormField> SubFields
        {
            get { return _subFields; }
            set { _subFields = value; OnPropertyChanged("SubFields"); }
        }

        /// <summary>
        /// The picture an edit-picture field draws on; the drawing is kept in the field's
        /// attribute.
        /// </summary>
        [DataMember]
        public Document EditPictureDocument
        {
            get { return _editPictureDocument; }
            set { _editPictureDocument = value; OnPropertyChanged("EditPictureDocument"); }
        }

        /// <summary>
        /// Built once from the Config value current at the first read, with this field as owner.
        /// Setting Config later does not rebuild it, and the next SaveConfigs overwrites Config
        /// from it.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public FormField_Config ConfigObject
        {
            get
            {
                if (_configObject == null)
                {
                    _configObject = new FormField_Config(Config, this);
                }
                return _configObject;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public FormPage ParentPage
        {
            get { return _ParentPage; }
            set
            {
                _ParentPage = value;
                OnPropertyChanged("ParentPage");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public FormField ParentField
        {
            get { return _ParentField; }
            set
            {
                _ParentField = value;
                OnPropertyChanged("ParentField");
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Sets this field as ParentField of each subfield and recurses into containers and into
        /// any subfield that already has children; ParentPage and ParentIsField are left unchanged.
        /// </summary>
        public void UpdateParentsTree()
        {
            if (SubFields == null) return;
            foreach (FormField subField in SubFields)
            {
                subField.ParentField = this;
                if (subField.IsContainer || (subField.SubFields != null && subField.SubFields.Count > 0))
                    subField.UpdateParentsTree();
            }
        }

        /// <summary>
        /// Containers pass the reset down to their subfields; leaves with an attribute type notify
        /// Attribute so listeners read it again.
        /// </summary>
        internal void EntityHasChanged()
        {
            _firstLoad = true;
            if (IsContainer)
            {
                foreach (FormField ff in SubFields)
                {
                    ff.EntityHasChanged();
                }
            }
            else if (AttributeTypeID.HasValue)
            {
                AttributeChanged();
            }
        }

        /// <summary>
        /// A field whose ConfigObject was never read keeps its Config string unchanged, because
        /// only an existing config object is written back.
        /// </summary>
        public void SaveConfigs()
        {
            if (_configObject != null)
            {
                Config = _configObject.SaveConfig();
            }
            if (SubFields != null)
            {
                foreach (FormField subField in SubFields)
                {
                    subField.SaveConfigs();
                }
            }
        }

        /// <summary>
        /// Collects depth-first, so a type used by several fields appears once per field.
        /// </summary>
        public List<AttributeType> GetUsedAttributeTypes()
        {
            List<AttributeType> result = new List<AttributeType>();
            if (this.IsContainer)
            {
                foreach (FormField f in this.SubFields)
                {
                    result.AddRange(f.GetUsedAttributeTypes());
                }
            }
            else
            {
                AttributeType at = this.AttributeType;
                if (at != null) result.Add(at);
            }
            return result;
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool AllMandatoryFieldsSet
        {
            get
            {
                // An empty container counts as complete. &= evaluates every subfield even after a
                // false result, so each Attribute read and its loading side effect still happen.
                if (this.IsContainer)
                {
                    bool result = true;
                    foreach (FormField f in this.SubFields)
                    {
                        result &= f.AllMandatoryFieldsSet;
                    }
                    return result;
                }
                else
                {
                    if (!this.ConfigObject.Mandatory) return true;
                    AttributeContainer ac = this.Attribute;
                    return ac != null && ac.HasValue;
                }
            }
        }

        /// <summary>
        /// Compared with the lowercased FileExtension including its dot, so .JPG matches .jpg.
        /// </summary>
        static readonly string[] AttachmentFileExtensions = new string[] { ".png", ".jpg", ".bmp", ".tif", ".jpeg" };

        public List<FileReference> GetAttachments()
        {
            List<FileReference> result = new List<FileReference>();
            if (this.IsContainer)
            {
                if (SubFields != null)
                {
                    foreach (FormField f in this.SubFields)
                    {
                        result.AddRange(f.GetAttachments());
                    }
                }
            }
            else
            {
                // Only leaves bound to an entity-type attribute outside signature mode contribute.
                // AttributeType and Attribute are evaluated again for each check.
                if (this.AttributeType != null &&
                    this.AttributeType.IsEntity &&
                    this.ConfigObject.SelectMode != FormFieldConfigSelectMode.emSignature &&
                    this.Attribute != null &&
                    this.Attribute.Attributes != null)
                {
                    foreach (var att in this.Attribute.Attributes)
                    {
                        if (att.FileReference != null && AttachmentFileExtensions.Contains(att.FileReference.FileExtension.ToLower()))
                        {
                            result.Add(att.FileReference);
                        }
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
