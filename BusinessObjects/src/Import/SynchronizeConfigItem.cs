using System;
using System.Collections.Generic;
using ElneRel.SmartDispo.BusinessObjects;

namespace ElneRel.SmartDispo.BusinessObjects.Import
{
	/// <summary>
	/// Settings for synchronising one entity type from a named data source; items are serialized as
	/// XML attributes and arrays into the import config file.
	/// </summary>
	public class SynchronizeConfigItem : NotifyBase
	{
		private EntityTypes _entityType;
		private string _dataSourceName;
		private bool _selectedForImport;
		private EntityTypes _DependentOn;
		private string _filterCondition;
		private bool _archivePresent;
		private string _keyPrefix;
		private string _categoryName;
		/// <summary>
		/// Defaults to 1 so a freshly created item has a non-zero time frame before any value is
		/// loaded.
		/// </summary>
		private int _timestampDuration = 1;
		private ImportAssetCostsConfig _assetCosts = new ImportAssetCostsConfig();
		private System.Collections.ObjectModel.ObservableCollection<ImportFieldMapping> fieldMappings = new System.Collections.ObjectModel.ObservableCollection<ImportFieldMapping>();
		private System.Collections.ObjectModel.ObservableCollection<SyncAttributeMapping> attributeMappings = new System.Collections.ObjectModel.ObservableCollection<SyncAttributeMapping>();

		/// <summary>
		/// Types of entites to synchronize.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public EntityTypes EntityType
		{
			get
			{
				return _entityType;
			}
			set
			{
				_entityType = value;
				OnPropertyChanged("EntityType");
				// FieldNames is derived from the entity type, so bound views must be told it
				// changed too.
				OnPropertyChanged("FieldNames");
			}
		}

		/// <summary>
		/// The name of the SMART data source the entity(s) comes from
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string DataSourceName
		{
			get
			{
				return _dataSourceName;
			}
			set
			{
				_dataSourceName = value;
				OnPropertyChanged("DataSourceName");
			}
		}

		public SynchronizeConfigItem()
		{
			// New items start selected; the flag is XmlIgnore, so loaded items also start selected
			// via this constructor.
			_selectedForImport = true;
		}

		/// <summary>
		/// The entity that this entity is dependent on.  The will be synchronized
		/// before this entity (for instance if we need to match clients.  We will
		/// need to sync clients before contacts and match by client).
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public EntityTypes DependentOn
		{
			get
			{
				return _DependentOn;
			}
			set
			{
				_DependentOn = value;
				OnPropertyChanged("DependentOn");
			}
		}

		/// <summary>
		/// Filter condition.  An SQL condition appended to the 
		/// data retrieval query.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string FilterCondition
		{
			get
			{
				return _filterCondition;
			}
			set
			{
				_filterCondition = value;
				OnPropertyChanged("FilterCondition");
			}
		}

		/// <summary>
		/// Archive entities that do not exist anymore in the source view.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public bool ArchivePresent
		{
			get
			{
				return _archivePresent;
			}
			set
			{
				_archivePresent = value;
				OnPropertyChanged("ArchivePresent");
			}
		}

		/// <summary>
		/// Prefix added to the record keys.  This is used to allow multiple
		/// data sources to use the same key range (to avoid updates from
		/// one source modifying the data by a different source).
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string KeyPrefix
		{
			get
			{
				return _keyPrefix;
			}
			set
			{
				_keyPrefix = value;
				OnPropertyChanged("KeyPrefix");
			}
		}

		[System.Xml.Serialization.XmlAttribute]
		public string CategoryName
		{
			get
			{
				return _categoryName;
			}
			set
			{
				_categoryName = value;
				OnPropertyChanged("CategoryName");
			}
		}

		/// <summary>
		/// Time frame evaluated whether a tracker timestamp is available for a sync element on a specified base time.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public int TimestampDuration
		{
			get
			{
				return this._timestampDuration;
			}
			set
			{
				this._timestampDuration = value;
				OnPropertyChanged("TimestampDuration");
			}
		}

		/// <summary>
		/// Settings on how to calculate and import asset costs
		/// </summary>
		/// <value>Settings for asset costs import</value>
		public ImportAssetCostsConfig AssetCosts
		{
			get
			{
				return this._assetCosts;
			}
			set
			{
				this._assetCosts = value;
				OnPropertyChanged("AssetCosts");
			}
		}

		/// <summary>
		/// Column name to field mappings 
		/// </summary>
		[System.Xml.Serialization.XmlArrayItem(ElementName="Field")]
		public System.Collections.ObjectModel.ObservableCollection<ImportFieldMapping> FieldMappings
		{
			// Getter only: XmlSerializer fills this collection in place, so it must never be null
			// and must not be replaced.
			get
			{
				return fieldMappings;
			}
		}

		/// <summary>
		/// Column name to attribute mappings 
		/// </summary>
		[System.Xml.Serialization.XmlArrayItem(ElementName="Attribute")]
		public System.Collections.ObjectModel.ObservableCollection<SyncAttributeMapping> AttributeMappings
		{
			get
			{
				return attributeMappings;
			}
		}

		/// <summary>
		/// Runtime-only selection state; never written to the config file.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool SelectedForImport
		{
			get
			{
				return _selectedForImport;
			}
			set
			{
				_selectedForImport = value;
				OnPropertyChanged("SelectedForImport");
			}
		}

		/// <summary>
		/// Return all the standard fields for this entity type
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public List<string> FieldNames
		{
			// Builds a fresh list on every call, so callers may modify the result freely.
			get
			{
				List<string> names = new List<string>();

				// Entity types without a case, such as etInvalid or etFileReference, fall through
				// and yield an empty list.
				switch (_entityType)
				{
					case EntityTypes.etAsset:
						names.AddRange(Asset.Columns);
						break;
					case EntityTypes.etAssetTimestamp:
						names.AddRange(AssetTimestamp.Columns);
						break;
					case EntityTypes.etAssetType:
						names.AddRange(AssetType.Columns);
						break;
					case EntityTypes.etAttributeGroup:
						names.AddRange(AttributeGroup.Columns);
						break;
					case EntityTypes.etAttributeType:
						names.AddRange(AttributeType.Columns);
						break;
					case EntityTypes.etCategory:
						names.AddRange(Category.Columns);
						break;
					case EntityTypes.etConfiguration:
						names.AddRange(Configuration.Columns);
						break;
					case EntityTypes.etDelivery:
						names.AddRange(Delivery.Columns);
						break;
					case EntityTypes.etDeliveryItem:
						names.AddRange(DeliveryItem.Columns);
						break;
					case EntityTypes.etForm:
						names.AddRange(Form.Columns);
						break;
					case EntityTypes.etLocation:
						names.AddRange(Location.Columns);
						break;
					case EntityTypes.etOrder:
						names.AddRange(Order.Columns);
						break;
					case EntityTypes.etOrderItem:
						names.AddRange(OrderItem.Columns);
						break;
					case EntityTypes.etServiceTask:
						names.AddRange(ServiceTask.Columns);
						break;
					case EntityTypes.etServiceType:
						names.AddRange(ServiceType.Columns);
						break;
					case EntityTypes.etTracker:
						names.AddRange(Tracker.Columns);
						break;
					case EntityTypes.etTrackerTimestamp:
						names.AddRange(TrackerTimestamp.Columns);
						break;
					case EntityTypes.etTrackerType:
						names.AddRange(TrackerType.Columns);
						break;
					case EntityTypes.etUser:
						names.AddRange(User.Columns);
						// Position 1 places UserGroupID straight after the ID column, which is
						// removed below, so it ends up first in the result.
						names.Insert(1, "UserGroupID");
						break;
					case EntityTypes.etUserGroup:
						names.AddRange(UserGroup.Columns);
						break;
					case EntityTypes.etAssetAvailability:
						names.AddRange(AssetAvailability.Columns);
						break;
				}

				//we need to remove the first column which is always
				//the entity ID (it is generated by SmartConnector and therefore
				//unavailable)
				if (names.Count > 0)
				{
					// Example: columns [ID, Name, ImportKey, X] become [Name, ImportKey, X] here
					// and then [Name] after the ImportKey cut below.
					names.RemoveAt(0);

					//we also need to remove any column past the ImportKey
					//column for any tables that may have been added later.
					//we don't want the mapping code to try and make mappings
					//for these columns.
					for (int i = 0; i < names.Count; i++)
					{
						if (names[i] == "ImportKey")
						{
							// ImportKey itself is excluded too, since GetRange stops before index
							// i; if no ImportKey column exists the list is kept whole.
							names = names.GetRange(0, i);
							break;
						}
					}

                    //locations can have address information, add synonyms referencing the
                    //address object
                    if(_entityType == EntityTypes.etLocation) {
                        // Address columns are exposed with an "Address." prefix, for example
                        // "Address.Street", so they cannot collide with location column names.
                        foreach(string name in Address.Columns) {
                            if(name == "AddressID") continue;

                            names.Add("Address." + name);
                        }
                    }
				}

				return names;
			}
		}

		/// <summary>
		/// Runtime-only lists, not serialized; null until a caller assigns them.
		/// </summary>
		private List<AttributeType> _attributeTypes;
		[System.Xml.Serialization.XmlIgnore]
		public List<AttributeType> AttributeTypes
		{
			get
			{
				return _attributeTypes;
			}
			set
			{
				_attributeTypes = value;
				OnPropertyChanged("AttributeTypes");
			}
		}

		private List<AttributeType> _ForeignAttributeTypes;
		[System.Xml.Serialization.XmlIgnore]
		public List<AttributeType> ForeignAttributeTypes
		{
			get
			{
				return _ForeignAttributeTypes;
			}
			set
			{
				_ForeignAttributeTypes = value;
				OnPropertyChanged("ForeignAttributeTypes");
			}
		}
	}
}
