using System;
using System.Collections.ObjectModel;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using OBMENO.SMART.Dispo;

namespace WPF_Smart.Personnel
{
    /// <summary>
    /// View model of the two planning timelines: the rows of the employee planning (employees and
    /// crews) and of the location view, the search text both filter their rows with, the employee
    /// functions the location view is limited to, and the caption and colour the bars show.
    /// Changes in the DispoCache are passed on to the rows they concern, so the timeline redraws.
    /// </summary>
    public class DispoViewModel : ViewModelBase
    {
        private const string FunctionEnumTypeKey = "EMPLOYEE_FUNCTIONKEY";

        private readonly ObservableCollectionEx<EmployeeRow> _employeeRows = new ObservableCollectionEx<EmployeeRow>();
        private readonly ObservableCollectionEx<LocationRow> _locationRows = new ObservableCollectionEx<LocationRow>();
        private readonly ObservableCollection<FunctionFilterItem> _functionFilter = new ObservableCollection<FunctionFilterItem>();
        private string _searchText = "";
        private string _employeeCaption = "Location.Name";
        private string _employeeColorMode = "";
        private string _locationCaption = "Employee.Name";
        private string _locationColorMode = "";

        public DispoViewModel()
        {
            EmployeeDataSource = new EmployeeDataSource(_employeeRows);
            LocationDataSource = new LocationDataSource(_locationRows);

            DataModel.EmployeeList.CollectionChanged += (s, e) => BuildEmployeeRows();
            DataModel.CrewList.CollectionChanged += (s, e) => BuildEmployeeRows();
            DataModel.LocationList.CollectionChanged += (s, e) => BuildLocationRows();
            DataModel.EnumerationsList.CollectionChanged += (s, e) => BuildFunctionFilter();
            // The DispoCache follows the session's client, so it is made only once a sign-in has
            // loaded the data (this model is made with the main window, before the sign-in).
            DataModel.OnDataLoaded += DataModel_OnDataLoaded;

            BuildEmployeeRows();
            BuildFunctionFilter();
        }

        private bool _followsDispoCache;

        private void DataModel_OnDataLoaded()
        {
            if (_followsDispoCache)
                return;
            _followsDispoCache = true;
            DispoCache.Instance.LocationTimespanChanged += DispoCache_LocationTimespanChanged;
            DispoCache.Instance.AbsenceTimespanChanged += DispoCache_AbsenceTimespanChanged;
        }

        #region rows

        public EmployeeDataSource EmployeeDataSource { get; private set; }

        public LocationDataSource LocationDataSource { get; private set; }

        /// <summary>
        /// Employees and crews that are not archived, by name.
        /// </summary>
        private void BuildEmployeeRows()
        {
            var rows = DataModel.EmployeeList.Where(a => !a.IsArchived && Matches(a.FullNameReverse)).Select(a => new EmployeeRow(a))
                .Concat(DataModel.CrewList.Where(a => !a.IsArchived && Matches(a.Name)).Select(a => new EmployeeRow(a)))
                .OrderBy(a => a.Name).ToList();
            _employeeRows.Clear();
            _employeeRows.AddRangeFast(rows);
        }

        /// <summary>
        /// Locations that are not archived, by name; with functions checked only those where an
        /// employee of one of them is planned.
        /// </summary>
        private void BuildLocationRows()
        {
            var functions = _functionFilter.Where(a => a.IsSet).Select(a => a.Enumeration.KeyValue).ToList();
            var employees = DataModel.EmployeeList.Where(a => functions.Contains(a.EmployeeFunction)).ToList();
            var rows = DataModel.LocationList.Where(a => !a.IsArchived && Matches(a.Name)
                    && (functions.Count == 0 || employees.Any(e => DispoCache.Instance.IsLocationInDateRange(e.EmployeeID, a.LocationID, DateTime.MinValue, DateTime.MaxValue))))
                .OrderBy(a => a.Name).Select(a => new LocationRow(a)).ToList();
            _locationRows.Clear();
            _locationRows.AddRangeFast(rows);
        }

        private bool Matches(string name)
        {
            return string.IsNullOrWhiteSpace(_searchText) || ElneRel.SmartDispo.DBLogic.Common.SearchCompare(_searchText, name ?? "");
        }

        private void DispoCache_LocationTimespanChanged(LocationTimespan ts)
        {
            foreach (EmployeeRow row in _employeeRows.Where(a => a.IsEmployee ? a.EntityID == ts.TimespanIndex.EmpID : ts.Data is CrewLocationTimespan && a.EntityID == ts.TimespanIndex.CrewID))
                ((EmployeeRowItems)row.Items).RaiseItemChanged(ts);
            foreach (LocationRow row in _locationRows.Where(a => a.LocationID == ts.TimespanIndex.LocID))
                ((LocationRowItems)row.Items).RaiseItemChanged(ts);
        }

        private void DispoCache_AbsenceTimespanChanged(AbsenceTimespan ts)
        {
            foreach (EmployeeRow row in _employeeRows.Where(a => a.IsEmployee && a.EntityID == ts.TimespanIndex.EmpID))
                ((EmployeeRowRanges)row.Ranges).RaiseRangeChanged(ts);
        }

        #endregion rows

        #region filter

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
                BuildEmployeeRows();
                BuildLocationRows();
            }
        }

        /// <summary>
        /// The employee functions; checking one limits the location view to the locations where
        /// employees of the checked functions are planned.
        /// </summary>
        public ObservableCollection<FunctionFilterItem> FunctionFilter
        {
            get { return _functionFilter; }
        }

        private void BuildFunctionFilter()
        {
            var set = _functionFilter.Where(a => a.IsSet).Select(a => a.Enumeration.KeyValue).ToList();
            foreach (FunctionFilterItem item in _functionFilter)
                item.PropertyChanged -= FunctionFilterItem_PropertyChanged;
            _functionFilter.Clear();
            foreach (Enumerations e in DataModel.GetEnumerations(FunctionEnumTypeKey).OrderBy(a => a.Caption))
            {
                var item = new FunctionFilterItem() { Enumeration = e, IsSet = set.Contains(e.KeyValue) };
                item.PropertyChanged += FunctionFilterItem_PropertyChanged;
                _functionFilter.Add(item);
            }
            BuildLocationRows();
        }

        private void FunctionFilterItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSet")
                BuildLocationRows();
        }

        #endregion filter

        #region bar look

        /// <summary>
        /// What the bars of the employee planning show (TimelineItemCaptionConverter, "employee").
        /// </summary>
        public string EmployeeCaption
        {
            get { return _employeeCaption; }
            set
            {
                _employeeCaption = value;
                OnPropertyChanged("EmployeeCaption");
            }
        }

        /// <summary>
        /// What colours the bars of the employee planning (TimelineColorConverter); empty: black
        /// on white.
        /// </summary>
        public string EmployeeColorMode
        {
            get { return _employeeColorMode; }
            set
            {
                _employeeColorMode = value;
                OnPropertyChanged("EmployeeColorMode");
            }
        }

        public string LocationCaption
        {
            get { return _locationCaption; }
            set
            {
                _locationCaption = value;
                OnPropertyChanged("LocationCaption");
            }
        }

        public string LocationColorMode
        {
            get { return _locationColorMode; }
            set
            {
                _locationColorMode = value;
                OnPropertyChanged("LocationColorMode");
            }
        }

        #endregion bar look
    }
}
