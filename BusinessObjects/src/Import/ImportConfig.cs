using System.IO;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.BusinessObjects.Import;

namespace ElneRel.SmartDispo.BusinessObjects.Import
{
    /// <summary>
    /// One named data source; the connection string is stored as the element text, while name and
    /// type are stored as attributes.
    /// </summary>
    public class ImportConfigSource : NotifyBase
	{
		private ImportSourceType _sourceType;
		private string _connectionString;
		private string _name;

		[XmlAttribute]
		public ImportSourceType SourceType 
		{
			get
			{
				return _sourceType;
			}
			set
			{
				_sourceType = value;
				OnPropertyChanged("SourceType");
			}
		}
        
		[XmlText]
		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
			set
			{
				_connectionString = value;
				OnPropertyChanged("ConnectionString");
			}
		}

		[XmlAttribute]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		public ImportConfigSource()
		{
		}
	}

	/// <summary>
	/// Root of the import config XML: import items, sync items, sources and SMART server
	/// credentials.
	/// </summary>
	public class ImportConfig : NotifyBase
	{
        private string _smartServer;
        private string _smartUser;
        private string _smartPassword;

        private string _filename;

        /// <summary>
        /// Return a new import config object loaded from
        /// the supplied stream.  The data inside the stream should
        /// be XML data store for a mps_ImportConfig.MapsConfig.
        /// </summary>
        /// <param name="stream">Stream containing config data</param>
        /// <param name="filename">Filename the file came from</param>
        /// <returns>New import config object</returns>
        public static ImportConfig Load(Stream stream, string filename)
		{
			// The XmlSerializer for a type is built on each call; the framework caches serializers
			// only for this constructor form.
			XmlSerializer serializer = new XmlSerializer(typeof(ImportConfig));

			ImportConfig config = (ImportConfig)serializer.Deserialize(stream);

            // Filename is XmlIgnore, so it has to be restored from the caller after deserializing.
            config.Filename = filename;

			//when deserializing from a string we are not used to have the
			//various collections intialized which is what the default constructor
			//should do.  We need to check this case and create the collections if 
			//required.
			if(config.Items == null)
				config._items = new ObservableCollection<ImportConfigItem>();
			// Fields are checked directly because the public collections are getter-only and
			// cannot be reassigned here.
			if(config._sources == null)
				config._sources = new ObservableCollection<ImportConfigSource>();
			if(config._syncItems == null)
				config._syncItems = new ObservableCollection<SynchronizeConfigItem>();

			//Serialization of newer types might fail (since they have not been saved into the config
			//before).  In that case we need to recreate them.
			foreach(ImportConfigItem i in config._items)
			{
				// Elements missing from older config files leave these sub-objects null; they are
				// filled with defaults so later code can rely on them being non-null.
				if(i.Geocode == null)
					i.Geocode = new ImportGeocodeConfig();
				if(i.Geocode.AttributeMappings == null)
					i.Geocode._AttributeMappings = new ObservableCollection<ImportAttributeMapping>();
				if(i.Documents == null)
					i.Documents = new ImportDocumentConfig();
				if(i.Contacts == null)
					i.Contacts = new ImportContactsConfig();
				if(i.AssetCosts == null)
					i.AssetCosts = new ImportAssetCostsConfig();
			}

			return config;
		}

		/// <summary>
		/// Saves the import config to a stream.  Does _not_ close the stream 
		/// after saving.
		/// </summary>
		/// <param name="stream">stream to write to</param>
		/// <param name="config">config to write to stream</param>
		public static void Save(Stream stream, ImportConfig config)
		{
			// The stream is left open and unflushed beyond what Serialize does; the caller owns
			// its lifetime.
			XmlSerializer serializer = new XmlSerializer(typeof(ImportConfig));

			serializer.Serialize(stream, config);
		}

		/// <summary>
		/// Initializers run before the constructor body, so Sources is non-null when the handler is
		/// attached.
		/// </summary>
		private ObservableCollection<ImportConfigItem> _items = new ObservableCollection<ImportConfigItem>();
		private ObservableCollection<SynchronizeConfigItem> _syncItems = new ObservableCollection<SynchronizeConfigItem>();
		private ObservableCollection<ImportConfigSource> _sources = new ObservableCollection<ImportConfigSource>();

		public ImportConfig()
		{
			// Only the initial _sources instance is observed; if Load replaces _sources with a new
			// collection, that collection has no handler.
			Sources.CollectionChanged +=new NotifyCollectionChangedEventHandler(Sources_CollectionChanged);
		}

		/// <summary>
		/// Keeps per-source PropertyChanged subscriptions matched to collection membership; removed
		/// sources are unhooked so they do not keep raising name list changes.
		/// </summary>
		private void Sources_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if(e.OldItems != null)
			{
				foreach(object o in e.OldItems)
				{
					ImportConfigSource src = (ImportConfigSource)o;

					src.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Src_PropertyChanged);
				}
			}
			
			if(e.NewItems != null)
			{
				foreach(object o in e.NewItems)
				{
					ImportConfigSource src = (ImportConfigSource)o;

					src.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Src_PropertyChanged);
				}
			}

			OnPropertyChanged("TableDataSourceNames");
			OnPropertyChanged("SmartDataSourceNames");
		}

		private void Src_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only name and type affect the two derived name lists, so other property changes are
			// ignored.
			if(e.PropertyName == "Name" || e.PropertyName == "SourceType")
			{
				OnPropertyChanged("TableDataSourceNames");
				OnPropertyChanged("SmartDataSourceNames");
			}
		}

        /// <summary>
        /// return source with given name
        /// <param name="name">Name of a datasource</param>
        /// <returns>Config source or null</returns>
        /// </summary>
		public ImportConfigSource GetSource(string name)
		{
			// Linear search by exact, case-sensitive name; with duplicate names the first match
			// wins.
			foreach(ImportConfigSource s in Sources)
				if(s.Name == name)
					return s;

			return null;
		}

		/// <summary>
		/// Collection of items configured for import
		/// </summary>
		[XmlArrayItem(ElementName="Item")]
		public System.Collections.ObjectModel.ObservableCollection<ImportConfigItem> Items
		{
			get
			{
				return _items;
			}
		}

		/// <summary>
		/// Collection of items configured for import
		/// </summary>
		[XmlArrayItem(ElementName="Item")]
		public System.Collections.ObjectModel.ObservableCollection<SynchronizeConfigItem> SyncItems
		{
			get
			{
				return _syncItems;
			}
		}

		[XmlArrayItem(ElementName="Source")]
		public System.Collections.ObjectModel.ObservableCollection<ImportConfigSource> Sources
		{
			get
			{
				return _sources;
			}
		}

		/// <summary>
		/// Gets or sets the SMART server.
		/// </summary>
		/// <value>The SMART server.</value>
		[XmlAttribute]
		public string SMARTServer
		{
			get
			{
				return _smartServer;
			}
			set
			{
				_smartServer = value;
				OnPropertyChanged("SMARTServer");
			}
		}

		/// <summary>
		/// Gets or sets the SMART user.
		/// </summary>
		/// <value>The SMART user.</value>
		[XmlAttribute]
		public string SMARTUser
		{
			get
			{
				return _smartUser;
			}
			set
			{
				_smartUser = value;
				OnPropertyChanged("SMARTUser");
			}
		}

		/// <summary>
		/// Gets or sets the SMART password.
		/// </summary>
		/// <value>The SMART password.</value>
		[XmlAttribute]
		public string SMARTPassword
		{
			get
			{
				return _smartPassword;
			}
			set
			{
				_smartPassword = value;
                OnPropertyChanged("SMARTPassword");
            }
        }

        /// <summary>
        /// Gets a list of all table data sources by name.  (does not return
        /// the IMPORTCONF source).
        /// </summary>
		[XmlIgnore]
		public List<string> TableDataSourceNames
		{
			get
			{
				List<string> names = new List<string>();

				foreach(ImportConfigSource src in Sources)
				{
					// MTSSMART sources are excluded here and are the only ones listed by
					// SmartDataSourceNames, so the two lists partition Sources.
					if(src.SourceType == ImportSourceType.MTSSMART)
						continue;

					names.Add(src.Name);
				}

				return names;
			}
		}

		[XmlIgnore]
		public List<string> SmartDataSourceNames
		{
			get
			{
				List<string> names = new List<string>();

				foreach(ImportConfigSource src in Sources)
				{
					if(src.SourceType != ImportSourceType.MTSSMART)
						continue;

					names.Add(src.Name);
				}

				return names;
			}
		}


        /// <summary>
        /// Filename this config was loaded from/should be stored to.
        /// </summary>
        [XmlIgnore]
        public string Filename
        {
            get
            {
                return _filename;
            }
            set
            {
                _filename = value;
                OnPropertyChanged("Filename");
            }
        }
    }
}
