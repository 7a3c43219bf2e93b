/*
 * Models a form made of pages and bound to an entity, holding its config as a string with a lazily
 * parsed Form_Config beside it. Most work flows down from the form to each FormPage: parent links,
 * config saving, entity changes, mandatory checks, attribute types and attachments are delegated
 * page by page and then combined. After import, UpdateParentsTree restores the page back-links.
 * Edits made through ConfigObject reach the Config string only when SaveConfigs runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	[DataContract(Namespace = SmartDispoSchemaConstants.XmlNameSpace)]
	public class Form : EntityBase
	{
		public static string TableName = "form";
		public static List<string> Columns = new List<string>
		{
			"FormID",
			"Name",
			"Description",
			"FormEntityType",
			"IsTemplate",
			"Config",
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
		public static string PrimaryKey = "FormID";

		Int64 _FormID;
		string _Name;
		string _Description;
		EntityTypes _formEntityType;
		bool _IsTemplate;
		// configs
		string _config;
		// relations

		ObservableCollection<FormPage> _pages;
		// Config Classes
		Form_Config _configObject;

		// EntityBase
		EntityBase _entity;

		#region constructor
		/// <summary>
		/// FormEntityType starts at etInvalid and the text members start empty, and the page list
		/// is created here, so a new form never has null Pages.
		/// </summary>
		public Form()
		{
			_formEntityType = EntityTypes.etInvalid;
			_Name = "";
			_Description = "";

			_config = "";

			_pages = new ObservableCollection<FormPage>();
		}

		/// <summary>
		/// Pages are deep-copied, and the copy gets its own config object, built from the source's
		/// current config.
		/// </summary>
		public Form(Form st) : base(st)
		{
			_FormID = st._FormID;
			_Name = st._Name;
			_Description = st._Description;
			_formEntityType = st._formEntityType;
			_IsTemplate = st._IsTemplate;

			_config = st._config;

			_pages = new ObservableCollection<FormPage>();

			// A source with a null page list yields an empty list here, not null.
			if (st._pages != null)
				foreach (var p in st._pages)
				{
					_pages.Add(new FormPage(p));
				}

			// Saving the source config and parsing it again gives the copy a new Form_Config
			// object, so edits to one object do not go through the other. A source that never
			// built one leaves the copy to build it lazily from Config.
			_configObject = st._configObject != null ? new Form_Config(st._configObject.SaveConfig()) : null;
		}

		public override EntityBase Clone()
		{
			return new Form(this);
		}

		protected override Int64 GetEntityID()
		{
			return _FormID;
		}

		protected override EntityTypes GetEntityType()
		{
			return EntityTypes.etForm;
		}
		protected override string GetName()
		{
			return _Name;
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

		#region basic type
		public override int GetHashCode()
		{
			return _FormID.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			if (!(obj is Form))
				return false;
			return Equals((Form)obj);
		}

		/// <summary>
		/// Same identity rule as the other entities: unsaved (ID at or below zero) compares by
		/// reference, saved compares by FormID.
		/// </summary>
		public bool Equals(Form other)
		{
			if (_FormID <= 0)
				return (object)this == (object)other;
			return _FormID == other._FormID;
		}

		#endregion

		#region properties

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public Int64 FormID
		{
			get
			{
				return _FormID;
			}
			set
			{
				_FormID = value;
				OnPropertyChanged("FormID");
			}
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
				OnPropertyChanged("Name");
			}
		}

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public string Description
		{
			get
			{
				return _Description;
			}
			set
			{
				_Description = value;
				OnPropertyChanged("Description");
			}
		}

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public EntityTypes FormEntityType
		{
			get
			{
				return _formEntityType;
			}
			set
			{
				_formEntityType = value;
				OnPropertyChanged("FormEntityType");
			}
		}

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public bool IsTemplate
		{
			get
			{
				return _IsTemplate;
			}
			set
			{
				_IsTemplate = value;
				OnPropertyChanged("IsTemplate");
			}
		}


		/// <summary>
		/// Replacing the collection does not set the pages' Form; UpdateParentsTree does that.
		/// </summary>
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public ObservableCollection<FormPage> Pages
		{
			get
			{
				return _pages;
			}
			set
			{
				_pages = value;
				OnPropertyChanged("Pages");
			}
		}
		[DataMember(Order = 20, EmitDefaultValue = false)]
		public string Config
		{
			get
			{
				return _config;
			}
			set
			{
				_config = value;
				OnPropertyChanged("Config");
			}
		}

		/// <summary>
		/// Parsed from Config on first read and then cached. Assigning Config afterwards does not
		/// reparse it, and SaveConfigs overwrites such an assignment with the cached object's
		/// state.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public Form_Config ConfigObject
		{
			get
			{
				if (_configObject == null)
				{
					_configObject = new Form_Config(Config);
				}
				return _configObject;
			}
		}

		/// <summary>
		/// Pages and Fields have a Parent member.
		/// In XML export and import the _parent member and all child members would be ignored.
		/// Therefore this function updates the parent member after import
		/// </summary>
		public void UpdateParentsTree()
		{
			// pages
			if (Pages == null)
				return;
			// The back-link is set before the page recurses, so the page's own walk runs with its
			// Form already set.
			foreach (var p in Pages)
			{
				p.Form = this;
				p.UpdateParentsTree();
			}
		}

		/// <summary>
		/// Writes the parsed config back into Config; with no parsed object the Config string is
		/// kept as it is, as pages and fields keep theirs.
		/// </summary>
		public void SaveConfigs()
		{
			// save the configs if changed with ConfigObject
			if (_configObject != null)
			{
				Config = _configObject.SaveConfig();
			}

			// pages
			if (_pages != null)
			{
				foreach (var p in Pages)
				{
					p.SaveConfigs();
				}
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public EntityBase Entity
		{
			get
			{
				return _entity;
			}

			set
			{
				// Compared by reference, so assigning the current entity again does nothing. An
				// entity that is a different object but Equals the current one still counts as a
				// change.
				if ((object)_entity != (object)value)
				{
					_entity = value;

					// GetAttributeContainers runs on the new entity before the notification and
					// before any page is told.
					if (_entity != null)
						_entity.GetAttributeContainers();

					OnPropertyChanged("Entity");

					// Pages are told after the form's own notification, in page order.
					foreach (var p in Pages)
						p.EntityHasChanged();
				}
			}
		}

		#endregion

		#region IsMandatoryFilled

		/// <summary>
		/// Concatenates each page's list in page order. A type used on two pages appears twice;
		/// nothing is merged.
		/// </summary>
		public List<BusinessObjects.AttributeType> GetUsedAttributeTypes()
		{
			List<BusinessObjects.AttributeType> usedAttTypes = new List<BusinessObjects.AttributeType>();
			foreach (var p in Pages)
			{
				usedAttTypes.AddRange(p.GetUsedAttributeTypes());
			}
			return usedAttTypes;
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public bool AllMandatoryFieldsSet
		{
			get
			{
				// With &=, every page is evaluated, with no stop at the first false. A form with
				// no pages reports true.
				bool allset = true;
				foreach (var p in Pages)
				{
					allset &= p.AllMandatoryFieldsSet;
				}
				return allset;
			}
		}
		#endregion

		#region Attachments
		
		/// <summary>
		/// Collects each page's attachments in page order, without removing duplicates.
		/// </summary>
		public List<FileReference> GetAttachments()
		{
			List<FileReference> attachments = new List<FileReference>();

			foreach (var p in Pages)
			{
				attachments.AddRange(p.GetAttachments());
			}

			return attachments;
		}

		#endregion
	}
}
