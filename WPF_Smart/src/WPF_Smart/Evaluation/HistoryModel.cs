/*
 * Holds the filter choices for the history list: message type, user, time frame, resource type and
 * operation. Refresh sends them to DataModel.Instance.Client and fills HistoryList with the rows
 * it returns, newest first. SearchResult filters HistoryList by SearchText, matching against the
 * cell values read from the DataGrid the view hands in. A change of time frame, or a finished load
 * of the shared data, reloads the operation names for the chosen window.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WPF_Smart.Controls;
using WWS.Common;

namespace WPF_Smart.Evaluation
{
    public class HistoryModel : PropertyNotifyBase
    {
        HistoryMessageTypes? _msgType;
        User _user;
        AsyncFilterCollection<User> _Users;
        HistoryTimeFrames _timeframe;
        ResourceTypes? _resourceType;
        string _operation;
        AsyncFilterCollection2<History> _searchResult;
        bool _refreshRunning;
        bool _canRefresh = true;

        ObservableCollection<string> _operationNames = new ObservableCollection<string>();
        string _searchText = "";
        private ObservableCollectionEx<History> _historyList = new ObservableCollectionEx<History>();

        public HistoryModel() 
        {
            // The user choices are sorted by Username.
            _Users = new AsyncFilterCollection<User>(DataModel.Instance.UserList,null,(a,b)=>
            {
                return a.Username.CompareTo(b.Username);
            });

            // Each completed data load reloads both the operation names and the sorted user list.
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;

            // Rows of HistoryList reach SearchResult only if Filter accepts them.
            _searchResult = new AsyncFilterCollection2<History>(HistoryList, Filter, null);
        }

        private void Instance_OnDataLoaded()
        {
            LoadOperationNames();
            _Users.Refresh();
        }

        public HistoryMessageTypes? MessageType
        {
            get { return _msgType; }
            set
            {
                _msgType = value;
                OnPropertyChanged(nameof(MessageType));
            }
        }

        public User User
        {
            get { return _user; }
            set
            {
                _user = value;
                OnPropertyChanged(nameof(User));
            }
        }

        public AsyncFilterCollection<User> Users
        {
            get { return _Users; }
        }





        public HistoryTimeFrames TimeFrame
        {
            get { return _timeframe; }
            set
            {
                _timeframe = value;
                OnPropertyChanged(nameof(TimeFrame));
                // Only the operation name list is reloaded here; HistoryList keeps its rows until
                // Refresh runs again.
                LoadOperationNames();
            }
        }

        public ResourceTypes? ResourceType
        {
            get { return _resourceType; }
            set
            {
                _resourceType = value;
                OnPropertyChanged(nameof(ResourceType));
            }
        }

        public string Operation
        {
            get { return _operation; }
            set
            {
                _operation = value;
                OnPropertyChanged(nameof(Operation));
            }
        }





        /// <summary>
        /// A new list is built on each get: every resource type of the library but rtNone, the
        /// types the history rows are written for.
        /// </summary>
        public List<ResourceTypes> SelectableResourceTypes
        {
            get
            {
                return Enum.GetValues(typeof(ResourceTypes)).Cast<ResourceTypes>().Where(t => t != ResourceTypes.rtNone).ToList();
            }
        }


        public ObservableCollection<string> OperationNames
        {
            get
            {
                return _operationNames;
            }
        }


        /// <summary>
        /// The start time is the current UTC time moved back by the time frame: tf7d gives now
        /// minus 7 days, and tf3m gives now minus 90. A time frame that no case matches leaves the
        /// start at now.
        /// </summary>
        private async void LoadOperationNames()
        {
            var mintime = DateTime.UtcNow;
            switch (TimeFrame)
            {
                case HistoryTimeFrames.tf24h:
                    mintime = mintime.AddDays(-1);
                    break;
                case HistoryTimeFrames.tf7d:
                    mintime = mintime.AddDays(-7);
                    break;
                case HistoryTimeFrames.tf4w:
                    mintime = mintime.AddDays(-30);
                    break;
                case HistoryTimeFrames.tf3m:
                    mintime = mintime.AddDays(-90);
                    break;
            }
            // The current Operation is saved before the list is cleared and assigned again at the
            // end. The selection and its change notice therefore survive the reload, even if the
            // name is missing from the new list.
            var op = _operation;
            _operationNames.Clear();
            var names = await DataModel.Instance.Client.GetHistoryOperationNamesAsync2(mintime);
            // A null result leaves the name list empty.
            if(names != null)
            {
                // Names are sorted ascending with string CompareTo before they are added.
                names.Sort((a,b)=>
                {
                    return a.CompareTo(b);
                });
                _operationNames.AddRange(names);
            }
            Operation = op;
        }


        public string SearchText
        {
            get
            {
                return _searchText;
            }

            set
            {
                // Each assignment reruns the filter over the whole HistoryList.
                _searchText = value;
                RefreshSearch();
            }
        }

        public AsyncFilterCollection2<History> SearchResult
        {
            get
            {
                return _searchResult;
            }
        }

        private async void RefreshSearch()
        {
            await _searchResult.Refresh();
        }

        /// <summary>
        /// Objects that are not History rows are rejected. When the search text is blank or no grid
        /// is set, every row passes. Otherwise the row's cell values are joined with spaces, so
        /// "Alice" and "Login" become "Alice Login", and that text is compared with
        /// Common.SearchCompare.
        /// </summary>
        private bool Filter(object obj)
        {
            if (obj is History history)
            {
                bool found = true;
                if (!string.IsNullOrWhiteSpace(_searchText) && DataGrid!=null)
                {
                    var text = string.Join(" ", DataGrid.GetRowValues(obj));
                    found = Common.SearchCompare(_searchText, text);
                }

                return found;
            }
            return false;
        }



        /// <summary>
        /// Set by HistoryControl when it loads; Filter needs it to read row text.
        /// </summary>
        public SmartDataGrid DataGrid { get; set; }

        public ObservableCollection<History> HistoryList
        {
            get
            {
                return _historyList;
            }
        }

        public bool CanRefresh
        {
            get { return _canRefresh; }
            private set
            {
                _canRefresh = value;
                OnPropertyChanged(nameof(CanRefresh));
            }
        }

        public bool RefreshRunning
        {
            get { return _refreshRunning; }
            private set
            {
                _refreshRunning = value;
                OnPropertyChanged(nameof(RefreshRunning));
            }
        }

        /// <summary>
        /// CanRefresh is cleared until the load finishes. The command's CanExecute reads it, which
        /// prevents overlapping reloads. A failed load leaves the list empty and sets it back to true.
        /// </summary>
        public async void Refresh()
        {
            RefreshRunning = true;
            CanRefresh = false;
            // The old rows are cleared before LargeUpdate is set. Every add of the new rows then
            // happens while it is true.
            _historyList.Clear();
            _historyList.LargeUpdate = true;
            // This time window is built the same way as in LoadOperationNames, so tf24h starts the
            // query one day back.
            var mintime = DateTime.UtcNow;
            switch (TimeFrame)
            {
                case HistoryTimeFrames.tf24h:
                    mintime = mintime.AddDays(-1);
                    break;
                case HistoryTimeFrames.tf7d:
                    mintime = mintime.AddDays(-7);
                    break;
                case HistoryTimeFrames.tf4w:
                    mintime = mintime.AddDays(-30);
                    break;
                case HistoryTimeFrames.tf3m:
                    mintime = mintime.AddDays(-90);
                    break;
            }

            // The user ID stays null when no user is selected.
            long? userid = null;
            if (_user != null)
                userid = _user.UserID;

            try
            {
                // The query sorts by CreatedAt, descending.
                var list = await DataModel.Instance.Client.GetHistoryAsync2(ResourceType, null, MessageType, Operation, mintime, null, userid, OrderByItem.GetDefaultDescending(nameof(History.CreatedAt)), null);
                if (list != null)
                {
                    foreach (var a in list)
                    {
                        _historyList.Add(a);
                    }
                }
            }
            catch (Exception)
            {
                // A failed call leaves the list empty.
            }
            // These resets run after a success and after a caught failure alike, so the busy flags
            // are cleared in both cases.
            _historyList.LargeUpdate = false;
            RefreshRunning = false;
            CanRefresh = true;
        }





        /// <summary>
        /// Each get returns a new RelayCommand whose CanExecute reads CanRefresh at the time it is
        /// asked.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(
                  (object param) =>
                  {
                      Refresh();
                  },
                  (object param) =>
                  {
                      return CanRefresh;
                  }
                );
            }
        }

    }
}
