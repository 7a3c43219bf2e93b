/*
 * Builds a history list for one asset as AssetMap rows: its creation and archiving, its rental
 * period start and end, its service tasks, and its service reports. AssetMapModel keeps the raw
 * rows in AssetMaps and exposes the filtered view AssetMapList, whose predicate FilterTimestamps
 * matches SearchText against the grid's row values. A rebuild runs when CurrentAsset changes, when
 * CanLoadAssetMap turns true while the list is stale, and after the service reports are fetched
 * once per data load. The assetMapLoaded flag records whether the current rows match the current
 * asset. Double-clicking a row that has a task selects that task in Model.Instance and opens the
 * service window if it is closed.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Text;
using System.Windows.Input;
using WPF_Smart.Service;
using WWS.Common;

namespace WPF_Smart.Controls
{
	/// <summary>
	/// One history row; Kosts is 0 when no cost applies, and CurrentTask is null for the asset and
	/// rental rows.
	/// </summary>
	public class AssetMap
	{
		private DateTime _date;
		private string _category;
		private string _desc;
		private string _type;
		private User _user;
		private string _name;
		private string _number;
		private double _kosts;
		private ServiceTask _currentTask;

		public AssetMap(DateTime date, string category, string desc, string type, User user, string name, string number, double kosts, ServiceTask task)
		{
			Date = date;
			Category = category;
			Desc = desc;
			Type = type;
			User = user;
			Name = name;
			Number = number;
			Kosts = kosts;
			CurrentTask = task;
		}

		public DateTime Date
		{
			get { return _date; }
			set { _date = value; }
		}

		public string Category
		{
			get
			{
				return _category;
			}
			set
			{
				_category = value;
			}
		}

		public string Desc
		{
			get
			{
				return _desc;
			}
			set
			{
				_desc = value;
			}
		}

		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public User User
		{
			get
			{
				return _user;
			}
			set
			{
				_user = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string Number
		{
			get
			{
				return _number;
			}
			set
			{
				_number = value;
			}
		}

		public double Kosts
		{
			get
			{
				return _kosts;
			}
			set
			{
				_kosts = value;
			}
		}

		public ServiceTask CurrentTask
		{
			get
			{
				return _currentTask;
			}
			set
			{
				_currentTask = value;
			}
		}
	}

	public class AssetMapModel : ViewModelBase
	{
		private AsyncFilterCollection2<AssetMap> _assetMapList;
		public AsyncFilterCollection2<AssetMap> AssetMapList { get { return _assetMapList; } }

		private ObservableCollectionEx<AssetMap> _assetMaps;
		public ObservableCollectionEx<AssetMap> AssetMaps { get { return _assetMaps; } }

		private ObservedEntity<Asset> _currentAsset;
		public Asset CurrentAsset
		{
			get
			{
				return _currentAsset.Entity;
			}
			set
			{
				// assetMapLoaded is cleared before loading, so while CanLoadAssetMap is false the
				// list stays marked stale and is built later, when loading is enabled.
				_currentAsset.Entity = value;
				assetMapLoaded = false;
				LoadAssetMap();
				OnPropertyChanged("CurrentAsset");
			}
		}

		private bool assetMapLoaded;

		private bool _canLoadAssetMap;
		public bool CanLoadAssetMap
		{
			get
			{
				return _canLoadAssetMap;
			}
			// The load is lazy: it runs only when loading is enabled and the rows are stale, so
			// setting true again after a completed load does not reload.
			set
			{
				_canLoadAssetMap = value;
				if (_canLoadAssetMap && !assetMapLoaded)
				{
					LoadAssetMap();
				}
				OnPropertyChanged("CanLoadAssetMap");
			}
		}

		private string _searchText = "";
		public string SearchText
		{
			get
			{
				return _searchText;
			}
			set
			{
				_searchText = value;
				OnPropertyChanged("SearchText");
				// Refresh re-runs FilterTimestamps over every row, so the grid follows the new
				// search text at once.
				_assetMapList.Refresh();
			}
		}

		private Location _filterLocation;
		public Location FilterLocation
		{
			get
			{
				return _filterLocation;
			}
			set
			{
				_filterLocation = value;
				OnPropertyChanged("FilterLocation");
				_assetMapList.Refresh();
			}
		}

		private string _statusText = "";
		public string StatusText
		{
			get
			{
				return _statusText;
			}
			set
			{
				_statusText = value;
				OnPropertyChanged("StatusText");
				_assetMapList.Refresh();
			}
		}

		private TrackerTimestamp _selectedAssetMap;
		public TrackerTimestamp SelectedAssetMap
		{
			get
			{
				return _selectedAssetMap;
			}
			set
			{
				_selectedAssetMap = value;

				OnPropertyChanged("SelectedAssetMap");

				// A null selection leaves the view period alone; otherwise only the period's
				// position moves, and the current PixelPerDay zoom is kept.
				if (_selectedAssetMap != null)
				{
					// center map on selected Timestamp
					AppModel.GlobalViewPeriod = new ViewPeriod(_selectedAssetMap.TimestampLocal, AppModel.GlobalViewPeriod.PixelPerDay);
					AppModel.RaiseViewPeriodChangedEvent();
				}
			}
		}

		private object[] _selectedAssetMaps;
		public object[] SelectedAssetMaps
		{
			get
			{
				return _selectedAssetMaps;
			}
			set
			{
				_selectedAssetMaps = value;
				OnPropertyChanged("SelectedAssetMaps");
			}
		}


		private bool _LoadingAssetMap;
		public bool LoadingAssetMap
		{
			get
			{
				return _LoadingAssetMap;
			}
			set
			{
				_LoadingAssetMap = value;
				OnPropertyChanged("LoadingAssetMap");
			}
		}

		private bool _editMode;
		public bool EditMode
		{
			get
			{
				return _editMode;
			}
			set
			{
				_editMode = value;
				OnPropertyChanged("EditMode");
			}
		}

		public ISmartDataGrid DataList { get; set; }

		private ICommand _doubleClickCommand;
		public ICommand DoubleClickCommand
		{
			get
			{
				if (_doubleClickCommand == null)
				{
					_doubleClickCommand = new RelayCommand(param => DoubleClickCommandExecute(param), param => DoubleClickCommandCanExecute(param));
				}
				return _doubleClickCommand;
			}
		}

		/// <summary>
		/// Only AssetMap rows enable the command, so an empty selection (null) disables it.
		/// </summary>
		private bool DoubleClickCommandCanExecute(object param)
		{
			if (param is AssetMap)
				return true;
			else
				return false;
		}

		private void DoubleClickCommandExecute(object param)
		{
			AssetMap assetMap = param as AssetMap;

			// Asset and rental rows carry no task and are ignored here.
			if (assetMap != null && assetMap.CurrentTask != null)
			{
				Model.Instance.SelectedServiceTask = assetMap.CurrentTask;

				// The window is opened only when it is closed; when it is already open, it just
				// receives the newly selected task.
				if (!ServiceDockModel.GlobalServiceDockModel.IsServiceWindowOpen)
				{
					ServiceDockModel.OpenServiceWindow();
				}
			}
		}

		/// <summary>
		/// Holds all fetched service reports, not only those of the current asset; it is filled by
		/// LoadServiceReports, cleared on shutdown, and filtered by AssetID in LoadAssetMap.
		/// </summary>
		private EntityCollection<ServiceReport> reports;

		/// <summary>
		/// The reports collection starts empty and is filled only when DataModel raises
		/// OnDataLoaded.
		/// </summary>
		public AssetMapModel()
		{
			_assetMaps = new ObservableCollectionEx<AssetMap>();
			_assetMapList = new AsyncFilterCollection2<AssetMap>(_assetMaps, FilterTimestamps);
			_currentAsset = DataModel.AssetList.GetObservedEntity(this, "CurrentAsset");

			DataModel.Instance.OnShutdown += Instance_OnShutdown;
			DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;

			reports = new EntityCollection<ServiceReport>(DataModel.DataCache);
		}

		private async void LoadAssetMap()
		{
			// Without an asset, or while loading is disabled, nothing happens and assetMapLoaded
			// keeps its value, so a later enable still triggers the build.
			if (CanLoadAssetMap && CurrentAsset != null)
			{
				LoadingAssetMap = true;

				// The rows are rebuilt from scratch in the order they are added; nothing here
				// sorts them by date.
				AssetMaps.Clear();
				// There is always one creation row; the archive and rental rows appear only when
				// their dates are set.
				AssetMaps.Add(new AssetMap(CurrentAsset.CreatedAtLocal, "Betriebsmittel", "Erstellt", "", CurrentAsset.CreatedByUser, "", "", 0, null));

				if (CurrentAsset.DeletedAtLocal != null)
				{
					AssetMaps.Add(new AssetMap(CurrentAsset.DeletedAtLocal.Value, "Betriebsmittel", "Archiviert", "", CurrentAsset.DeletedByUser, "", "", 0, null));
				}

				if (CurrentAsset.RentalPeriodStartLocal != null)
				{
					AssetMaps.Add(new AssetMap(CurrentAsset.RentalPeriodStartLocal.Value, "Leihzeitraum", "Start", "", null, "", "", 0, null));
				}

				if (CurrentAsset.RentalPeriodEndLocal != null)
				{
					AssetMaps.Add(new AssetMap(CurrentAsset.RentalPeriodEndLocal.Value, "Leihzeitraum", "Ende", "", null, "", "", 0, null));
				}

				// Each task of this asset yields at most one row: an active task is dated at its
				// creation with its creator, an inactive task with a final date is dated at that
				// date with FinalUser, and an inactive task without a final date yields none. A
				// null Cost becomes 0; for example, an inactive task with a final date and Cost
				// 120.5 gives one "Abgeschlossen" row with Kosts 120.5.
				foreach (ServiceTask currentTask in Model.Instance.AllServiceTasks)
				{
					if (currentTask.AssetID == CurrentAsset.AssetID)
					{

						ServiceKindToStringConverter serviceKindToStringConverter = new ServiceKindToStringConverter();
						// The converter is called directly, with null target type, parameter and
						// culture, to get the display text for the service kind.
						string kind = (string)serviceKindToStringConverter.Convert(currentTask.ServiceType.ServiceKind, null, null, null);

						if (currentTask.Cost != null)
						{
							if (currentTask.IsActive)
							{
								AssetMaps.Add(new AssetMap(currentTask.CreatedAtLocal, "Servicefall", "Erstellt", kind, currentTask.CreatedByUser, currentTask.Name, currentTask.Ticketnumber, currentTask.Cost.Value, currentTask));
							}
							else if (currentTask.FinalDateLocal != null)
							{
								AssetMaps.Add(new AssetMap(currentTask.FinalDateLocal.Value, "Servicefall", "Abgeschlossen", kind, currentTask.FinalUser, currentTask.Name, currentTask.Ticketnumber, currentTask.Cost.Value, currentTask));
							}
						}
						else
						{
							if (currentTask.IsActive)
							{
								AssetMaps.Add(new AssetMap(currentTask.CreatedAtLocal, "Servicefall", "Erstellt", kind, currentTask.CreatedByUser, currentTask.Name, currentTask.Ticketnumber, 0, currentTask));
							}
							else if (currentTask.FinalDateLocal != null)
							{
								AssetMaps.Add(new AssetMap(currentTask.FinalDateLocal.Value, "Servicefall", "Abgeschlossen", kind, currentTask.FinalUser, currentTask.Name, currentTask.Ticketnumber, 0, currentTask));
							}
						}
					}
				}

				// Each matching report adds a creation row, plus an archive row when it has a
				// deletion date; both carry sr.ServiceTask so a double-click can open the linked
				// task.
				foreach (ServiceReport sr in reports)
				{
					if (sr.AssetID == CurrentAsset.AssetID)
					{
						Resource2StringConverter resourceToStringConverter = new Resource2StringConverter();
						string resource = (string)resourceToStringConverter.Convert(sr.ReportTypeEnum, null, null, null);
						AssetMaps.Add(new AssetMap(sr.CreatedAtLocal, "Meldung", "Erstellt", resource, sr.CreatedByUser, sr.Subject, "", 0, sr.ServiceTask));

						if (sr.DeletedAtLocal != null)
						{
							AssetMaps.Add(new AssetMap(sr.DeletedAtLocal.Value, "Meldung", "Archiviert", resource, sr.DeletedByUser, sr.Subject, "", 0, sr.ServiceTask));
						}
					}
				}

				// Applies the current search filter to the newly added rows.
				AssetMapList.Refresh();

				LoadingAssetMap = false;

				assetMapLoaded = true;
			}
		}

		/// <summary>
		/// An empty search text, or a control that has not yet handed over its grid, keeps every
		/// row. Otherwise the row's grid values are joined with spaces and must match through
		/// Common.SearchCompare.
		/// </summary>
		private bool FilterTimestamps(AssetMap assetMap)
		{
			if (!string.IsNullOrEmpty(SearchText))
			{
				if (DataList != null)
				{
					string csvData = string.Join(" ", DataList.GetRowValues(assetMap));

					if (!Common.SearchCompare(SearchText, csvData))
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Resetting dataLoaded lets the next OnDataLoaded fetch the reports again.
		/// </summary>
		private void Instance_OnShutdown()
		{
			reports.Clear();
			dataLoaded = false;
		}

		private bool dataLoaded;

		private void Instance_OnDataLoaded()
		{
			LoadServiceReports();
		}

		private async void LoadServiceReports()
		{
			if (!DataModel.Instance.DataLoaded)
				return;

			// dataLoaded is set before the await, so a second OnDataLoaded during the fetch does
			// not start another request.
			if (!dataLoaded)
			{
				dataLoaded = true;

				var dataItems = await Client.GetServiceReportsAsync2();

				reports.Clear();
				// maxVersion ends as the highest report Version, or 0 when nothing came back; for
				// example, versions 3, 7 and 5 store 7 in the cache.
				long maxVersion = 0;

				if (dataItems != null)
				{
					foreach (var dataItem in dataItems)
					{
						reports.Add(dataItem);

						if (dataItem.Version > maxVersion)
							maxVersion = dataItem.Version;
					}
				}

				DataModel.DataCache.CurrentServiceReportVersion = maxVersion;

				// Forces a rebuild so the current asset's rows include the newly fetched reports.
				assetMapLoaded = false;
				LoadAssetMap();
			}
		}
	}
}
