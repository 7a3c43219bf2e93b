using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WWS.Common;
using WPF_Smart.Controls;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.BusinessObjects;
using BusinessObjects = ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Inventory
{
    /// <summary>
    /// Model class for all Inventory Commands and Logic
    /// </summary>
    public class InventoryModel : ViewModelBase
    {
        private EntityCollection<BusinessObjects.Inventory> _inventories;
        private AsyncFilterCollection<BusinessObjects.Inventory> _inventoryList;
        private AsyncFilterCollection<BusinessObjects.Inventory> _closedInventoryList;
        private AsyncFilterCollection2<InventoryItem> _inventoryItemList;
        private ObservedEntity<BusinessObjects.Inventory> _selectedInventory;
        private ObservedEntity<BusinessObjects.Inventory> _selectedClosedInventory;
        private bool _loadingItems = false;
        private BusinessObjects.Inventory loadItemsOfInventory = null;
        private BusinessObjects.Inventory _editInventory;
        private int _activeTab = 0;
        private bool _editMode = false;
        private List<EntityBase> _selectableParticipants;
        private bool dataLoaded = false;

        public AsyncFilterCollection<BusinessObjects.Inventory> InventoryList { get { return _inventoryList; } }
        public AsyncFilterCollection<BusinessObjects.Inventory> ClosedInventoryList { get { return _closedInventoryList; } }
        public AsyncFilterCollection2<InventoryItem> InventoryItemList
        {
            get { return _inventoryItemList; }
            private set
            {
                _inventoryItemList = value;
                OnPropertyChanged("InventoryItemList");
            }
        }

        /// <summary>
        /// Gets or sets the selected item for the list of "current" (active) inventories
        /// </summary>
        public BusinessObjects.Inventory SelectedInventory
        {
            get { return _selectedInventory.Entity; }
            set
            {
                if (_selectedInventory.Entity != value)
                {
                    // The previously selected inventory drops its items, so only the inventory on
                    // display holds a loaded item list in memory. Its items are fetched again when
                    // it is shown once more.
                    if (_selectedInventory.Entity != null)
                        _selectedInventory.Entity.Items.Clear();
                    
                    _selectedInventory.Entity = value;

                    OnPropertyChanged("SelectedInventory");
                    OnPropertyChanged("FormInventory");
                    OnPropertyChanged("ShowEmptyInformation");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected item for the list of "opened" (recently closed) inventories
        /// </summary>
        public BusinessObjects.Inventory SelectedClosedInventory
        {
            get { return _selectedClosedInventory.Entity; }
            set
            {
                if (_selectedClosedInventory.Entity != value)
                {
                    // Same rule as for the active list: leaving a closed inventory releases its
                    // items.
                    if (_selectedClosedInventory.Entity != null)
                        _selectedClosedInventory.Entity.Items.Clear();

                    _selectedClosedInventory.Entity = value;
                    OnPropertyChanged("SelectedClosedInventory");
                    OnPropertyChanged("FormInventory");
                    OnPropertyChanged("ShowEmptyInformation");
                }
            }
        }

        /// <summary>
        /// Gets the Inventory object of the selected inventory, or if EditMode == true, the current edit Inventory object.
        /// </summary>
        public BusinessObjects.Inventory FormInventory
        {
            get
            {
                if (EditMode)
                    return _editInventory;
                else
                {
                    BusinessObjects.Inventory inv = null;
                    if (_activeTab == 0)
                        inv = SelectedInventory;
                    else if (_activeTab == 1)
                        inv = SelectedClosedInventory;

                    // The getter itself starts an item load when the shown inventory differs from
                    // the one last loaded, so every FormInventory notification can trigger a
                    // fetch. loadItemsOfInventory is set at the start of GetItems, which keeps
                    // repeated reads of this property from starting the same load again while one
                    // is still pending.
                    if (inv != null && loadItemsOfInventory != inv)
                        GetItems(inv);
                    // With nothing selected on the active tab, the item grid is emptied and the
                    // marker is reset, so selecting the same inventory again later reloads its
                    // items.
                    if (inv == null && loadItemsOfInventory != null)
                    {
                        InventoryItemList?.Clear();
                        loadItemsOfInventory = null;
                    }

                    return inv;
                }
            }
        }

        /// <summary>
        /// Returns true if a new inventory is being edited or the shown inventory has not started yet and is not closed.
        /// </summary>
        public bool ShowEmptyInformation
        {
            get
            {
                // A new, unsaved inventory has an InventoryID of zero or less. An inventory whose
                // start date is still in the future and that is not closed has no counted items
                // yet. In both cases the form shows the empty hint instead of the item grid.
                if ((EditMode && _editInventory?.InventoryID <= 0) ||
                    (FormInventory != null && FormInventory.StartDateLocal>DateTime.Now && FormInventory.StatusEnum != StatusValues.svReadOnly))
                    return true;
                return false;
            }
        }

        public bool LoadingItems
        {
            get { return _loadingItems; }
            private set
            {
                _loadingItems = value;
                OnPropertyChanged("LoadingItems");
            }
        }

        /// <summary>
        /// Fire-and-forget load: the fetched items replace the inventory's own Items collection and
        /// a new filtered view is built over it. If the server returns null, the old item list
        /// stays and only LoadingItems is reset. A failure in the await is not caught here, so
        /// LoadingItems would stay true.
        /// </summary>
        private async void GetItems(BusinessObjects.Inventory inv)
        {
            if (inv != null)
            {
                loadItemsOfInventory = inv;
                LoadingItems = true;
                // The second argument asks for the inventory including its items, which is what
                // fills the item grid.
                var invresult = await Client.GetInventoryAsync(inv.InventoryID, true);
                if (loadItemsOfInventory != inv)
                {
                    if (loadItemsOfInventory == null)
                        LoadingItems = false;
                    return;
                }
                if (invresult != null)
                {
                    inv.Items.Clear();
                    foreach (var item in invresult.Items)
                        inv.Items.Add(item);
                    // A new view is built on each load, and the setter raises InventoryItemList so
                    // bindings switch over to it. Changing a filter flag only refreshes whatever
                    // view is current at that moment.
                    InventoryItemList = new AsyncFilterCollection2<InventoryItem>(inv.Items, FilterInventoryItems);
                    InventoryItemList.Refresh();
                }
                LoadingItems = false;
            }
        }

        /// <summary>
        /// Gets or sets the current active tab.
        /// 0 - Active Inventories
        /// 1 - Recently Closed Inventories
        /// </summary>
        public int ActiveTabIndex
        {
            get
            {
                return _activeTab;
            }
            set
            {
                _activeTab = value;
                OnPropertyChanged("ActiveTabIndex");
                OnPropertyChanged("FormInventory");
            }
        }

        /// <summary>
        /// Gets or sets if edit mode is active whereby
        /// all relevant UI elements should be disabled.
        /// </summary>
        public bool EditMode
        {
            get { return _editMode; }
            set
            {
                _editMode = value;
                // Entering or leaving edit mode also locks or unlocks the main window's UI.
                // FormInventory then switches between the edit copy and the current selection.
                AppModel.MainWindow.DisableMainUI(_editMode);
                OnPropertyChanged("EditMode");
                OnPropertyChanged("FormInventory");
                OnPropertyChanged("ShowEmptyInformation");
            }
        }

        /// <summary>
        /// Gets a list of possible inventory participants.
        /// </summary>
        public List<EntityBase> SelectableParticipants
        {
            get { return _selectableParticipants; }
            private set
            {
                _selectableParticipants = value;
                OnPropertyChanged("SelectableParticipants");
            }
        }

        /// <summary>
        /// Updates the list of possible inventory participants.
        /// </summary>
        private void UpdateSelectableParticipants()
        {
            List<EntityBase> selectableParticipants = new List<EntityBase>();
            List<UserGroup> userGrps = DataModel.Instance.UserGroupList.Where(a => !a.IsArchived).ToList();
            userGrps.Sort((a, b) =>
            {
                return a.Name.CompareTo(b.Name);
            });
            selectableParticipants.AddRange(userGrps.Cast<EntityBase>());

            List<User> users = DataModel.Instance.UserList.Where(a => !a.IsArchived).ToList();
            users.Sort((a, b) =>
            {
                return a.EntityName.CompareTo(b.EntityName);
            });
            selectableParticipants.AddRange(users.Cast<EntityBase>());

            SelectableParticipants = selectableParticipants;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryModel"/> class.
        /// </summary>
        public InventoryModel()
        {
            DataModel.OnShutdown += Instance_OnShutdown;
            _inventories = new EntityCollection<BusinessObjects.Inventory>(DataModel.DataCache);
            _inventoryList = new AsyncFilterCollection<BusinessObjects.Inventory>(_inventories, FilterInventories);
            // The observed entities follow the selected inventory within _inventories. The
            // property name given here is the property they notify through this model.
            _selectedInventory = _inventories.GetObservedEntity(this, "SelectedInventory", true);

            _closedInventoryList = new AsyncFilterCollection<BusinessObjects.Inventory>(_inventories, FilterClosedInventories);
            _selectedClosedInventory = _inventories.GetObservedEntity(this, "SelectedClosedInventory", true);

            PropertyChanged += InventoryModel_PropertyChanged;
            // The participant list is rebuilt in full whenever users or user groups change. Groups
            // come first, then users, each sorted by name and without archived entries.
            DataModel.Instance.UserList.CollectionChanged += UserList_CollectionChanged;
            DataModel.Instance.UserGroupList.CollectionChanged += UserGroupList_CollectionChanged;
        }

        /// <summary>
        /// Event handler for collection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void UserGroupList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSelectableParticipants();
        }

        /// <summary>
        /// Event handler for collection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void UserList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSelectableParticipants();
        }

        private void InventoryModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedInventory" || e.PropertyName == "SelectedClosedInventory")
            {
                OnPropertyChanged("FormInventory");
            }
        }

        private void Instance_OnShutdown()
        {
            _inventories.Clear();
            dataLoaded = false;
        }

        /// <summary>
        /// The inventory list loads only once per session. dataLoaded is set before the await, so a
        /// second Loaded event fired while the call is running does not start a second fetch.
        /// Instance_OnShutdown resets the flag so that the next load goes back to the server.
        /// </summary>
        private async void LoadInventories()
        {
            if (!dataLoaded)
            {
                dataLoaded = true;
                var res = await Client.GetInventoriesAsync();
                _inventories.Clear();
                // The highest Version among the loaded inventories is stored in the cache. When
                // the server returns null or an empty list, the stored version is set to 0.
                long newVersion = 0;
                if (res != null)
                {
                    foreach (var inv in res)
                    {
                        _inventories.Add(inv);
                        if (inv.Version > newVersion)
                            newVersion = inv.Version;
                    }
                }
                DataModel.DataCache.CurrentInventoryVersion = newVersion;
            }
        }

        /// <summary>
        /// Gets or sets the selected inventory items.
        /// </summary>
        /// <value>The selected inventory items.</value>
        public object[] SelectedInventoryItems
        {
            get { return _SelectedInventoryItems; }
            set
            {
                _SelectedInventoryItems = value;
                OnPropertyChanged("SelectedInventoryItems");
            }
        }
        private Object[] _SelectedInventoryItems;

        /// <summary>
        /// Gets or sets the current inventory datagrid, which is bound in the Inventory overview.
        /// </summary>
        public ISmartDataGrid InventoryDataGrid { get; set; }


        /// <summary>
        /// Gets or sets the current closed inventory datagrid, which is bound in the Closed nventory overview.
        /// </summary>
        public ISmartDataGrid ClosedInventoryDataGrid { get; set; }

        /// <summary>
        /// Gets or sets the current inventory item datagrid, which is bound in the Inventory form.
        /// </summary>
        public ISmartDataGrid InventoryItemsDataGrid { get; set; }

        /// <summary>
        /// Filter method for the inventory datagrid, to enable filter by search.
        /// </summary>
        /// <param name="inv">The inventory object.</param>
        /// <returns><c>true</c> if the object shall be shown, <c>false</c> if not</returns>
        private bool FilterInventories(BusinessObjects.Inventory inv)
        {
            // IsReadonly is what separates the two lists. Editable inventories appear only in
            // InventoryList and read-only (closed) ones only in ClosedInventoryList, both built
            // over the same _inventories collection.
            if (inv.IsReadonly)
                return false;
            // Without search text, or before the grid is attached, every row passes. Search
            // matching works on the values as the grid displays them, so the grid has to be set
            // for the search to take effect.
            if (string.IsNullOrWhiteSpace(_inventorySearchText) || InventoryDataGrid == null)
                return true;
            return Common.SearchCompare(_inventorySearchText, InventoryDataGrid.GetRowValues(inv));
        }

        /// <summary>
        /// Filter method for the closed inventory datagrid, to enable filter by search.
        /// </summary>
        /// <param name="inv">The inventory object.</param>
        /// <returns><c>true</c> if the object shall be shown, <c>false</c> if not</returns>
        private bool FilterClosedInventories(BusinessObjects.Inventory inv)
        {
            if (!inv.IsReadonly)
                return false;
            if (string.IsNullOrWhiteSpace(_closedInventorySearchText) || ClosedInventoryDataGrid == null)
                return true;
            return Common.SearchCompare(_closedInventorySearchText, ClosedInventoryDataGrid.GetRowValues(inv));
        }

        /// <summary>
        /// Filter method for the inventory items datagrid, to enable filter by search.
        /// </summary>
        /// <param name="item">The item object.</param>
        /// <returns><c>true</c> if the object shall be shown, <c>false</c> if not</returns>
        private bool FilterInventoryItems(InventoryItem item)
        {
            // Filter methods
            if (FilterReported && (item.Timestamps.Count == 0 && item.IsManualEntry==false))
                return false;
            // An item counts as reported once it has timestamps and its reported amount reaches
            // the asset amount, or when it is a manual entry. For example, 3 reported against an
            // asset amount of 5 still passes the "not reported" filter. This branch reads
            // item.Asset.Amount without a null check, so it relies on Asset being set whenever
            // there are timestamps.
            if (FilterNotReported && ((item.Timestamps.Count > 0 && item.ReportedAmount>=item.Asset.Amount) || item.IsManualEntry))
                return false;
            if (FilterChecked && !item.IsChecked)
                return false;
            if (FilterNotChecked && item.IsChecked)
                return false;

            // Filter by search
            if (string.IsNullOrWhiteSpace(_inventoryItemSearchText) || InventoryItemsDataGrid == null)
                return true;
            return Common.SearchCompare(_inventoryItemSearchText, InventoryItemsDataGrid.GetRowValues(item));
        }

        /// <summary>
        /// Search text for the filtering of inventory items.
        /// </summary>
        public string InventoryItemSearchText
        {
            get
            {
                return _inventoryItemSearchText;
            }
            set
            {
                _inventoryItemSearchText = value;
                InventoryItemList?.Refresh();
            }
        }
        private string _inventoryItemSearchText = null;

        /// <summary>
        /// Search text for the filtering of inventories.
        /// </summary>
        public string InventorySearchText
        {
            get
            {
                return _inventorySearchText;
            }
            set
            {
                _inventorySearchText = value;
                InventoryList?.Refresh();
            }
        }
        private string _inventorySearchText = null;

        /// <summary>
        /// Search text for the filtering of closed  inventories.
        /// </summary>
        public string ClosedInventorySearchText
        {
            get
            {
                return _closedInventorySearchText;
            }
            set
            {
                _closedInventorySearchText = value;
                ClosedInventoryList?.Refresh();
            }
        }
        private string _closedInventorySearchText = null;

        /// <summary>
        /// Property binding for the filter checkbox ALL
        /// </summary>
        public bool FilterAll
        {
            get
            {
                return _filterAll;
            }
            set
            {
                // The five filter flags act like radio buttons: setting one to true clears the
                // other four directly on their fields, without raising change events for them.
                // Setting a flag to false clears nothing, so every flag can end up false, and then
                // no state filter applies.
                _filterAll = value;
                if (value)
                {
                    _filterReported = false;
                    _filterNotReported = false;
                    _filterChecked = false;
                    _filterNotChecked = false;
                }

                OnPropertyChanged("FilterAll");
                InventoryItemList?.Refresh();
            }
        }
        bool _filterAll = true;

        /// <summary>
        /// Property binding for the filter checkbox REPORTED
        /// </summary>
        public bool FilterReported
        {
            get
            {
                return _filterReported;
            }
            set
            {
                _filterReported = value;
                if (value)
                {
                    _filterAll = false;
                    _filterNotReported = false;
                    _filterChecked = false;
                    _filterNotChecked = false;
                }

                OnPropertyChanged("FilterReported");
                InventoryItemList?.Refresh();
            }
        }
        private bool _filterReported = false;
        /// <summary>
        /// Property binding for the filter checkbox NOT REPORTED
        /// </summary>
        public bool FilterNotReported
        {
            get
            {
                return _filterNotReported;
            }
            set
            {
                _filterNotReported = value;
                if (value)
                {
                    _filterReported = false;
                    _filterAll = false;
                    _filterChecked = false;
                    _filterNotChecked = false;
                }

                OnPropertyChanged("FilterNotReported");
                InventoryItemList?.Refresh();
            }
        }
        private bool _filterNotReported = false;

        /// <summary>
        /// Property binding for the filter checkbox CHECKED
        /// </summary>
        public bool FilterChecked
        {
            get
            {
                return _filterChecked;
            }
            set
            {
                _filterChecked = value;
                if (value)
                {
                    _filterReported = false;
                    _filterNotReported = false;
                    _filterAll = false;
                    _filterNotChecked = false;
                }

                OnPropertyChanged("FilterChecked");
                InventoryItemList?.Refresh();
            }
        }
        private bool _filterChecked = false;
        /// <summary>
        /// Property binding for the filter checkbox NOT CHECKED
        /// </summary>
        public bool FilterNotChecked
        {
            get
            {
                return _filterNotChecked;
            }
            set
            {
                _filterNotChecked = value;
                if (value)
                {
                    _filterReported = false;
                    _filterNotReported = false;
                    _filterChecked = false;
                    _filterAll = false;
                }

                OnPropertyChanged("FilterNotChecked");
                InventoryItemList?.Refresh();
            }
        }
        private bool _filterNotChecked = false;

        /// <summary>
        /// LoadedCommand
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                // A new command object is created on every get, and bindings query CanExecute on
                // whichever instance they hold.
                return new WWS.Common.RelayCommand((param) => LoadInventories());
            }
        }

        /// <summary>
        /// Command for the "Edit" button in the Inventory form area.
        /// </summary>
        public ICommand EditInventoryCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => EditInventory(), (param) => CanEditInventory());
            }
        }

        /// <summary>
        /// Command for the "Set Selected To Checked" popup item in the Inventory item grid.
        /// </summary>
        public ICommand SetSelectedToCheckedCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => SetSelectedToChecked(true), (param) => CanSetSelectedToChecked());
            }
        }
        /// <summary>
        /// Command for the "Set Selected To Unchecked" popup item in the Inventory item grid.
        /// </summary>
        public ICommand SetSelectedToUncheckedCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => SetSelectedToChecked(false), (param) => CanSetSelectedToChecked());
            }
        }
        public bool CanSetSelectedToChecked()
        {
            // Checked flags can change only in edit mode, so the changes go to the edit copy's
            // items and are kept when it is stored.
            return EditMode && SelectedInventoryItems!=null && SelectedInventoryItems.Length > 0;
        }
        public void SetSelectedToChecked(bool isChecked)
        {
            if (CanSetSelectedToChecked())
            {
                if (SelectedInventoryItems != null)
                    foreach (var item in SelectedInventoryItems.OfType<InventoryItem>())
                        item.IsChecked = isChecked;
            }
        }

        ICommand _showAssetInTreeMenuCommand;
        /// <summary>
        /// Command for the "Show In Tree" context menu for an InventoryItem
        /// </summary>
        public ICommand ShowAssetInTreeMenuCommand
        {
            get
            {
                if (_showAssetInTreeMenuCommand == null)
                {
                    _showAssetInTreeMenuCommand = new WWS.Common.RelayCommand((ta) => ShowAssetInTreeMenu(), (ta) => CanShowAssetInTreeMenu());
                }
                return _showAssetInTreeMenuCommand;
            }
        }
        private bool CanShowAssetInTreeMenu()
        {
            // Jumping to the asset needs exactly one selected item, and that item must have an
            // asset.
            if (SelectedInventoryItems != null && SelectedInventoryItems.Length == 1)
            {
                var item = SelectedInventoryItems[0] as InventoryItem;
                if (item != null)
                    return item.Asset != null;
            }
            return false;
        }
        public void ShowAssetInTreeMenu()
        {
            if (CanShowAssetInTreeMenu())
            {
                if (SelectedInventoryItems != null && SelectedInventoryItems.Length == 1)
                {
                    var item = SelectedInventoryItems[0] as InventoryItem;
                    if (item != null && item.Asset != null)
                        AppController.GoToAsset(item.Asset);
                }
            }
        }


        /// <summary>
        /// Command for the "Close" button in the Inventory form area.
        /// </summary>
        public ICommand CloseInventoryCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => CloseInventory(), (param) => CanCloseInventory());
            }
        }
        /// <summary>
        /// Returns true if the user may close the inventory.
        /// </summary>
        public bool CanCloseInventory()
        {
            // Closing requires an inventory that already exists on the server. A new, unsaved
            // inventory (ID 0 or less) can only be stored.
            return CanStoreInventory() && _editInventory.InventoryID>0;
        }
        /// <summary>
        /// Closes the inventory.
        /// </summary>
        public async void CloseInventory()
        {
            if (CanCloseInventory())
            {
                if (MessageBox.Show(string.Format(GetSR("Inventory_CloseMsg"), _editInventory.Name), GetSR("Inventory_CloseCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Closing means storing the edit copy with status Closed. If the store fails,
                    // _editInventory keeps its Closed status and the form stays in edit mode.
                    _editInventory.StatusEnum = StatusValues.svReadOnly;
                    BusinessObjects.Inventory newInv = StoreInventory();
                    if (newInv != null)
                    {
                        // Tab 1 is the list of recently closed inventories. Switching to it first
                        // and then selecting the returned inventory makes FormInventory show the
                        // closed one. Each report document attached to the result is then opened,
                        // one after another.
                        ActiveTabIndex = 1; // Opened Inventories
                        SelectedClosedInventory = newInv;
                        foreach (var doc in newInv.Documents)
                            if (doc.DocumentType == "InventoryReport")
                                await FileManager.Instance.OpenFile(doc.FileReference);
                    }
                }
            }
        }


        /// <summary>
        /// Returns true if the selected inventory may be edited by the user.
        /// </summary>
        public bool CanEditInventory()
        {
            return !EditMode && FormInventory != null 
                && !FormInventory.IsReadonly 
                && DataModel.CurrentUserRights!=null && DataModel.CurrentUserRights.CanWriteInventory;
        }
        /// <summary>
        /// Sets the edit mode for editing the current inventory.
        /// </summary>
        public void EditInventory()
        {
            if (CanEditInventory())
            {
                // Editing works on a fresh copy fetched from the server together with its items,
                // not on the selected object. Cancelling just discards this copy. If the fetch
                // returns null, edit mode is not entered.
                _editInventory = Client.GetInventory(FormInventory.InventoryID, true);
                if (_editInventory != null )
                {
                    InventoryItemList = new AsyncFilterCollection2<InventoryItem>(_editInventory.Items, FilterInventoryItems);
                    InventoryItemList.Refresh();
                    EditMode = true;
                }
            }
        }

        /// <summary>
        /// Command for the "Store" button in the Inventory form area.
        /// </summary>
        public ICommand StoreInventoryCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => StoreInventory(), (param) => CanStoreInventory());
            }
        }
        /// <summary>
        /// Returns true if the inventory may be stored.
        /// </summary>
        public bool CanStoreInventory()
        {
            return EditMode && _editInventory != null;
        }
        /// <summary>
        /// Stores the current edit inventory.
        /// </summary>
        public BusinessObjects.Inventory StoreInventory()
        {
            if (CanStoreInventory())
            {
                if (_editInventory.InventoryID > 0)
                {
                    // Remove undefined users
                    for (int i = _editInventory.Users.Count - 1; i >= 0; i--)
                        if (_editInventory.Users[i].EntityTypeEnum == 0 || _editInventory.Users[i].Entity == null)
                            _editInventory.Users.RemoveAt(i);

                    // Update inventory
                    BusinessObjects.Inventory inv = Client.UpdateInventory(_editInventory);
                    if (inv != null)
                    {
                        _editInventory = null;
                        EditMode = false;
                        return inv;
                    }
                    // An overlapping period gets its own message about overlapping time spans. Any other
                    // failure shows the server's error text. In both cases the form stays in edit
                    // mode so the input is not lost.
                    if (Client.LastError_Status == ErrorCodes.InventoryPeriodOverlap)
                        MessageBox.Show(GetSR("Inventory_Timespanoverlaping"));
                    else
                        MessageBox.Show(string.Format(GetSR("Inventory_ServerSaveError"), Client.LastError_Message));
                }
                else
                {
                    // Remove undefined users
                    for (int i = _editInventory.Users.Count - 1; i >= 0; i--)
                        if (_editInventory.Users[i].EntityTypeEnum == 0 || _editInventory.Users[i].Entity == null)
                            _editInventory.Users.RemoveAt(i);

                    // Create inventory
                    BusinessObjects.Inventory inv = Client.CreateInventory(_editInventory);
                    if (inv != null)
                    {
                        _editInventory = null;
                        EditMode = false;
                        // A newly created inventory is selected right away so the form shows it
                        // after edit mode ends. An updated one is returned to the caller without
                        // changing the selection.
                        SelectedInventory = inv;
                        return inv;
                    }
                    if (Client.LastError_Status == ErrorCodes.InventoryPeriodOverlap)
                        MessageBox.Show(GetSR("Inventory_Timespanoverlaping"));
                    else
                        MessageBox.Show(string.Format(GetSR("Inventory_ServerCreateError"), Client.LastError_Message));
                }
            }
            return null;
        }

        /// <summary>
        /// Command for the "Create" button in the inventory overview
        /// </summary>
        public ICommand CreateInventoryCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => CreateInventory(), (param) => CanCreateInventory());
            }
        }

        /// <summary>
        /// Returns true if the creation is currently allowed.
        /// </summary>
        private bool CanCreateInventory()
        {
            return !EditMode && DataModel.CurrentUserRights!=null && DataModel.CurrentUserRights.CanCreateInventory;
        }

        /// <summary>
        /// Creates a new inventory.
        /// </summary>
        public void CreateInventory()
        {
            if (!CanCreateInventory())
                return;

            // Both selections are cleared before edit mode starts. This releases their loaded
            // items and keeps any stale selection out of the form once editing ends.
            SelectedInventory = null;
            SelectedClosedInventory = null;
            _editInventory = new BusinessObjects.Inventory();
            _editInventory.Name = GetSR("Inventory_NameOfNewInventory");
            _editInventory.StartDateLocal = DateTime.Now.Date;
            // Defaults for a new inventory: it starts today at midnight and ends two days later,
            // for example 00:00 on day 1 to 00:00 on day 3, with the "qr" tracker type
            // preselected.
            _editInventory.EndDateLocal = _editInventory.StartDateLocal.AddDays(2);
            _editInventory.TrackerTypes.Add(new InventoryTrackerType() { TrackerTypeID = DataModel.GetTrackerType("qr").TrackerTypeID });

            EditMode = true;
            InventoryItemList?.Clear();
        }

        /// <summary>
        /// Command for the "Cancel" button in the Inventory form area.
        /// </summary>
        public ICommand AbortEditCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => AbortEdit(), (param) => EditMode);
            }
        }

        /// <summary>
        /// Cancels the edit mode for the inventory.
        /// </summary>
        public void AbortEdit()
        {
            _editInventory = null;
            loadItemsOfInventory = null;
            EditMode = false;
        }

        /// <summary>
        /// Command for the "Delete" button in the Inventory form area.
        /// </summary>
        public ICommand DeleteInventoryCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => DeleteInventory(), (param) => CanDeleteInventory());
            }
        }
        /// <summary>
        /// Returns true if the user may delete the inventory.
        /// </summary>
        private bool CanDeleteInventory()
        {
            // Open inventories can be deleted with the delete right. Read-only (closed) ones can
            // be deleted only by an administrator.
            return !EditMode && FormInventory != null 
                && DataModel.CurrentUserRights != null 
                && ((!FormInventory.IsReadonly && DataModel.CurrentUserRights.CanDeleteInventory)
                || (FormInventory.IsReadonly && DataModel.CurrentUserRights.IsAdmin));
        }
        /// <summary>
        /// Deletes the current inventory.
        /// </summary>
        public void DeleteInventory()
        {
            if (!CanDeleteInventory())
                return;
            if (MessageBox.Show(string.Format(GetSR("Inventory_DeleteMsg"), FormInventory.Name), GetSR("Inventory_DeleteCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // After a confirmed deletion, nothing here removes the inventory from
                // _inventories.
                if (!Client.DeleteInventory(FormInventory))
                    MessageBox.Show(string.Format(GetSR("Inventory_ServerDeleteError"), Client.LastError_Message));
            }
        }

        /// <summary>
        /// Command for the "Save" button in the inventory item list.
        /// </summary>
        public ICommand SaveItemListCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => SaveItemList(), (param) => CanSaveItemList);
            }
        }
        /// <summary>
        /// Returns true if the item list may be saved to a file.
        /// </summary>
        private bool CanSaveItemList
        {
            get { return FormInventory != null; }
        }
        /// <summary>
        /// Run SaveCommand on the DataGrid.
        /// </summary>
        public void SaveItemList()
        {
            if (InventoryItemsDataGrid != null)
                InventoryItemsDataGrid.SaveCommand.Execute(null);
        }

        /// <summary>
        /// Command for the "Print" button in the inventory item list.
        /// </summary>
        public ICommand PrintItemListCommand
        {
            get
            {
                return new WWS.Common.RelayCommand((param) => PrintItemList(), (param) => CanPrintItemList);
            }
        }
        /// <summary>
        /// Returns true if the item list may be printed.
        /// </summary>
        private bool CanPrintItemList
        {
            get { return FormInventory != null; }
        }
        /// <summary>
        /// Run PrintCommand on the DataGrid.
        /// </summary>
        public void PrintItemList()
        {
            if (InventoryItemsDataGrid != null)
                InventoryItemsDataGrid.PrintCommand.Execute(null);
        }
    }
}
