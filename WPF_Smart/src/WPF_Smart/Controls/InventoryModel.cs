/*
 * Backs the inventory screen: one cache-backed collection of inventories feeds two filtered views,
 * open ones (not IsReadonly) for tab 0 and closed ones for tab 1, each with its own observed
 * selection. FormInventory decides what the form shows, either the edit copy or the selection of
 * the active tab, and reading it starts an asynchronous load of that inventory's items into
 * InventoryItemList. Editing works on a copy fetched from the server; StoreInventory creates or
 * updates it, and CloseInventory stores it with status CLOSED. LoadedCommand fills the collection
 * once until a shutdown resets it, and five exclusive flags plus three search texts drive the
 * filters.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;

namespace WPF_Smart.Controls
{
  /// <summary>
  /// Model für Inventur
  /// </summary>
  public class InventoryModel : ViewModelBase
  {
    /// <summary>
    /// Konstruktor
    /// </summary>
    public InventoryModel()
    {
      // On shutdown the cached inventories are dropped and dataLoaded is reset, so the next
      // LoadedCommand fetches again.
      DataModel.OnShutdown += Instance_OnShutdown;

      // Both list views below filter this one collection by IsReadonly, so an inventory appears in
      // at most one of them.
      _inventories = new EntityCollection<Inventory>(DataModel.DataCache);
      _inventoryList = new AsyncFilterCollection<Inventory>(_inventories, FilterInventories);
      _selectedInventory = _inventories.GetObservedEntity(this, "SelectedInventory");

      _closedInventoryList = new AsyncFilterCollection<Inventory>(_inventories, FilterClosedInventories);
      _selectedClosedInventory = _inventories.GetObservedEntity(this, "SelectedClosedInventory");

      // Re-raises FormInventory after every SelectedInventory or SelectedClosedInventory
      // notification; the setters raise it as well, so it is announced twice per selection change.
      PropertyChanged += InventoryModel_PropertyChanged;
    }


    #region Properties

#region private
    private EntityCollection<Inventory> _inventories;
    private AsyncFilterCollection<Inventory> _inventoryList;
    private AsyncFilterCollection<Inventory> _closedInventoryList;
    private AsyncFilterCollection2<InventoryItem> _inventoryItemList;
    private ObservedEntity<Inventory> _selectedInventory;
    private ObservedEntity<Inventory> _selectedClosedInventory;
    private bool _loadingItems;
    /// <summary>
    /// Inventory whose items GetItems last requested; FormInventory compares against it so repeated
    /// reads do not start a new load, and GetItems uses it to drop a reply that arrives after the
    /// selection moved on.
    /// </summary>
    private Inventory loadItemsOfInventory;
    /// <summary>
    /// Copy being edited or created; set by EditInventory or CreateInventory and reset to null by a
    /// successful StoreInventory or by AbortEdit.
    /// </summary>
    private Inventory _editInventory;
    /// <summary>
    /// 0 selects the open-inventory tab and 1 the closed one; any other value makes FormInventory
    /// null outside edit mode.
    /// </summary>
    private int _activeTab;
    private bool _editMode;
    #endregion

    #region internal
    /// <summary>
    /// Set before the fetch in LoadInventories starts and reset only by the shutdown handler, so
    /// the list is requested once even when the fetch returns null.
    /// </summary>
    private bool dataLoaded;

    #endregion
    #region public

    /// <summary> 
    /// Liste der aktuellen, nicht geschlossenen Inventuren 
    /// </summary> 
    public AsyncFilterCollection<Inventory> InventoryList { get { return _inventoryList; } }

    /// <summary> 
    /// Liste der bereits geschlossenen Inventuren 
    /// </summary> 
    public AsyncFilterCollection<Inventory> ClosedInventoryList { get { return _closedInventoryList; } }

    /// <summary> 
    /// Gefilterte Liste der Bestandteile 
    /// </summary> 
    public AsyncFilterCollection2<InventoryItem> InventoryItemList
    {
      get
      {
        return _inventoryItemList;
      }
      // Replaces the whole view object and announces it, so bindings switch to the new collection.
      private set
      {
        _inventoryItemList = value;
        OnPropertyChanged("InventoryItemList");
      }
    }

    /// <summary> 
    /// Gewählte Inventur (noch aktuell) 
    /// </summary> 
    public Inventory SelectedInventory
    {
      get
      {
        return _selectedInventory.Entity;
      }
      set
      {
        if (_selectedInventory.Entity != value)
        {
          // The previous inventory's loaded items are discarded; once the load marker points
          // elsewhere, selecting it again makes FormInventory fetch them anew.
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
    /// Gewählte Inventur (bereits geschlossenen) 
    /// </summary> 
    public Inventory SelectedClosedInventory
    {
      get
      {
        return _selectedClosedInventory.Entity;
      }
      set
      {
        if (_selectedClosedInventory.Entity != value)
        {
          // Same release of loaded items as for the open selection.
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
    /// Inventur, die im Formular angezeigt wird 
    /// </summary> 
    public Inventory FormInventory
    {
      get
      {
        // During editing the form shows the edit copy regardless of tab or selection.
        if (EditMode)
          return _editInventory;
        else
        {
          Inventory inv = null;
          if (_activeTab == 0)
            inv = SelectedInventory;
          else if (_activeTab == 1)
            inv = SelectedClosedInventory;

          // The getter has a side effect: the first read for a newly shown inventory starts
          // GetItems, which sets loadItemsOfInventory before its await, so the further reads
          // caused by the repeated notifications do not start a second load.
          if (inv != null && loadItemsOfInventory != inv)
            GetItems(inv);

          // With nothing shown the marker is reset and the item view emptied, so the next
          // selection always loads.
          if (inv == null)
          {
            loadItemsOfInventory = null;
            InventoryItemList?.Clear();
          }

          return inv;
        }
      }
    }

    public bool ShowEmptyInformation
    {
      get
      {
        // True while editing a copy not yet stored (ID zero or below; a null copy compares as
        // false) or when the shown inventory starts later than now and is not closed. Example: an
        // open inventory starting tomorrow gives true, one that started yesterday gives false.
        if (((EditMode && _editInventory?.InventoryID <= 0) ||
             (FormInventory != null && FormInventory.StartDateLocal > DateTime.Now && FormInventory.StatusEnum != StatusValues.CLOSED)))
          return true;
        return false;
      }
    }


    /// <summary> 
    /// Kennzeichnung, daß Items geladen werden 
    /// </summary> 
    public bool LoadingItems
    {
      get
      {
        return _loadingItems;
      }
      private set
      {
        _loadingItems = value;
        OnPropertyChanged("LoadingItems");
      }
    }
    #endregion
    #endregion

    /// <summary>
    /// async void, so callers never wait; the result arrives later and updates LoadingItems and
    /// InventoryItemList.
    /// </summary>
    private async void GetItems(Inventory inv)
    {
      if (inv != null)
      {
        loadItemsOfInventory = inv;
        LoadingItems = true;
        var result = await Client.GetInventoryAsync(inv.InventoryID, true, false);
        // A reply for an inventory that is no longer the requested one is dropped. Example: select
        // A, then B before A's reply arrives; A's reply finds the marker on B and is ignored.
        if (result != null && loadItemsOfInventory == inv)
        {
          // Items are copied into the inventory object itself, and a fresh filtered view built on
          // them replaces the previous view.
          inv.Items.Clear();

          foreach (InventoryItem item in result.Items)
          {
            inv.Items.Add(item);
          }

          InventoryItemList = new AsyncFilterCollection2<InventoryItem>(inv.Items, FilterInventoryItems);
          InventoryItemList.Refresh();
        }
        // Reset even when the reply was null or dropped.
        LoadingItems = false;
      }
    }

    public int ActiveTabIndex
    {
      get
      {
        return _activeTab;
      }
      set
      {
        // No equality check: every assignment re-raises FormInventory, which re-evaluates the tab
        // choice.
        _activeTab = value;
        OnPropertyChanged("ActiveTabIndex");
        OnPropertyChanged("FormInventory");
      }
    }

    public bool EditMode
    {
      get
      {
        return _editMode;
      }
      set
      {
        _editMode = value;
        // Passes the new mode to the main window's DisableMainUI, so that window follows every
        // change of EditMode.
        AppModel.MainWindow.DisableMainUI(_editMode);
        OnPropertyChanged("EditMode");
        OnPropertyChanged("FormInventory");
        OnPropertyChanged("ShowEmptyInformation");
      }
    }

    private void InventoryModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SelectedInventory" || e.PropertyName == "SelectedClosedInventory")
        OnPropertyChanged("FormInventory");
    }

    private void Instance_OnShutdown()
    {
      _inventories.Clear();
      dataLoaded = false;
    }

    private bool _filterAll = true;

    private async void LoadInventories()
    {
      if (!dataLoaded)
      {
        // Marked before the await so a second Loaded event during the fetch does not send another
        // request.
        dataLoaded = true;
        var data = await Client.GetInventoriesAsync(false, false);
        // Cleared only once the reply is there, so old entries stay until then; a null reply
        // leaves the collection empty.
        _inventories.Clear();
        long version = 0;
        if (data != null)
        {
          foreach (Inventory inv in data)
          {
            _inventories.Add(inv);

            // Keeps the highest Version seen; example: versions 3, 7 and 5 store 7, and no data
            // stores 0.
            if (inv.Version > version)
              version = inv.Version;
          }
        }
        DataModel.DataCache.CurrentInventoryVersion = version;
      }
    }

    private object[] _SelectedInventoryItems;
    public object[] SelectedInventoryItems
    {
      get
      {
        return _SelectedInventoryItems;
      }
      set
      {
        _SelectedInventoryItems = value;

        OnPropertyChanged("SelectedInventoryItems");
      }
    }

    /// <summary>
    /// Filtert die Inventuren für die Tabellenanzeige
    /// </summary>
    /// <param name="inv">Inventuren</param>
    /// <returns>Inventuren, die zur Anzeige gehören</returns>
    private bool FilterInventories(Inventory inv)
    {
      // Read-only inventories belong to the closed list, so they are rejected before any text
      // search.
      if (inv.IsReadonly)
        return false;
      if (!string.IsNullOrWhiteSpace(_inventorySearchText))
      {
        // The search runs over one joined string of name, long start and end dates, creation time
        // and creator; a missing creator adds nothing, since concatenating null yields an empty
        // piece.
        string s = inv.Name + " " + inv.StartDateLocal.ToLongDateString() + " " + inv.EndDateLocal.ToLongDateString()
          + " " + inv.CreatedAtLocal.ToString() + " " + inv.CreatedByUser?.LegalNameWithUsername;

        return Common.SearchCompare(_inventorySearchText, s);
      }
      return true;
    }

    private bool FilterClosedInventories(Inventory inv)
    {
      // Mirror of FilterInventories: only read-only inventories pass, and the search string also
      // includes modification time and modifier.
      if (!inv.IsReadonly)
        return false;
      if (!string.IsNullOrWhiteSpace(_closedInventorySearchText))
      {
        string s = inv.Name + " " + inv.StartDateLocal.ToLongDateString() + " " + inv.EndDateLocal.ToLongDateString() + " "
          + inv.ModifiedAtLocal.ToString() + " " + inv.ModifiedByUser?.LegalNameWithUsername + " "
          + inv.CreatedAtLocal.ToString() + " " + inv.CreatedByUser?.LegalNameWithUsername;

        return Common.SearchCompare(_closedInventorySearchText, s);
      }

      return true;
    }

    /// <summary>
    /// Fiiltert die Positionen einer Inventur für die Tabellenanzeige
    /// </summary>
    /// <param name="item">Positionen</param>
    /// <returns>Positionen die zur Anzeige gehören</returns>
    private bool FilterInventoryItems(InventoryItem item)
    {
      // The setters keep the flags mutually exclusive, so at most one of these checks applies;
      // FilterReported keeps only items with at least one timestamp.
      if (FilterReported && item.Timestamps.Count == 0)
        return false;

      // Hides items that are reported and whose reported amount equals the asset amount; example:
      // 5 reported of 5 is hidden, while 3 of 5 or an item without timestamps stays.
      if (FilterNotReported && item.Timestamps.Count > 0 && item.ReportedAmount == item.Asset.Amount)
        return false;

      if (FilterChecked && !item.IsChecked)
        return false;

      if (FilterNotChecked && item.IsChecked)
        return false;

      if (!string.IsNullOrWhiteSpace(_inventoryItemSearchText))
      {
        string s = item.Asset.ErpID + " " + item.Asset.Name + " " + item.Asset.Identifier;

        return Common.SearchCompare(_inventoryItemSearchText, s);
      }
      return true;
    }


    private string _inventoryItemSearchText;
    public string InventoryItemSearchText
    {
      get
      {
        return _inventoryItemSearchText;
      }
      set
      {
        // Each of the three search setters refreshes its view at once and raises no change
        // notification for its own property.
        _inventoryItemSearchText = value;
        InventoryItemList?.Refresh();
      }
    }

    private string _inventorySearchText;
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

    private string _closedInventorySearchText;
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

    /// <summary>
    /// FilterInventoryItems never reads this flag; setting it true works by clearing the other
    /// four, after which every item passes the flag checks.
    /// </summary>
    public bool FilterAll
    {
      get
      {
        return _filterAll;
      }
      set
      {
        _filterAll = value;

        // The other flags are cleared through their fields, so no change notification is raised
        // for them.
        if (value)
          _filterReported = _filterNotReported = _filterChecked = _filterNotChecked = false;

        OnPropertyChanged("FilterAll");
        InventoryItemList?.Refresh();
      }
    }
    

    private bool _filterReported;
    public bool FilterReported
    {
      get
      {
        return _filterReported;
      }
      set
      {
        _filterReported = value;

        // Setting one filter true clears the other four, which behaves like a radio group; setting
        // it false clears only this flag and can leave all five false.
        if (value)
          _filterAll = _filterNotReported = _filterChecked = _filterNotChecked = false;

        OnPropertyChanged("FilterReported");
        InventoryItemList?.Refresh();
      }
    }

    private bool _filterNotReported;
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
          _filterReported = _filterAll = _filterChecked = _filterNotChecked = false;

        OnPropertyChanged("FilterNotReported");
        InventoryItemList?.Refresh();
      }
    }

    private bool _filterChecked;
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
          _filterReported = _filterNotReported = _filterAll = _filterNotChecked = false;

        OnPropertyChanged("FilterChecked");
        InventoryItemList?.Refresh();
      }
    }

    private bool _filterNotChecked;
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
          _filterReported = _filterNotReported = _filterChecked = _filterAll = false;

        OnPropertyChanged("FilterNotChecked");
        InventoryItemList?.Refresh();
      }
    }

    private InventoryItem _selectedInventoryItem;
    public InventoryItem SelectedInventoryItem
    {
      get
      {
        return _selectedInventoryItem;
      }
      set
      {
        _selectedInventoryItem = value;
        OnPropertyChanged("SelectedInventoryItem");
      }
    }

    /// <summary>
    /// Kommando zum Laden der Inventurliste
    /// </summary>
    public ICommand LoadedCommand
    {
      get
      {
        // A new command object is built on every read of this and the other uncached command
        // properties.
        return new RelayCommand(param => LoadInventories());
      }
    }

    /// <summary>
    /// Inventur editieren
    /// </summary>
    public ICommand EditInventoryCommand
    {
      get
      {
        return new RelayCommand(param => EditInventory(), param => CanEditInventory());
      }
    }

    /// <summary>
    /// Kommando zum Setzen der kontrolliert Markierung
    /// </summary>
    public ICommand SetSelectedToCheckedCommand
    {
      get
      {
        return new RelayCommand(param => SetSelectedToChecked(true), param => CanSetSelectedToChecked());
      }
    }

    public ICommand SetSelectedToUncheckedCommand
    {
      get
      {
        return new RelayCommand(param => SetSelectedToChecked(false), param => CanSetSelectedToChecked());
      }
    }

    public bool CanSetSelectedToChecked()
    {
      // Marking needs edit mode and at least one selected item.
      return EditMode && SelectedInventoryItems != null && SelectedInventoryItems.Length > 0;
    }

    public void SetSelectedToChecked(bool isChecked)
    {
      if (CanSetSelectedToChecked())
      {
        foreach (var item in SelectedInventoryItems)
        {
          (item as InventoryItem).IsChecked = isChecked;
        }
      }
    }

    #region ShowAssetInTreeMenu

    /// <summary>
    /// Kommando für das Kontextmenü zum anspringen der Bestandteilanzeige im Baum
    /// </summary>
    private ICommand _showAssetInTreeMenuCommand;
    public ICommand ShowAssetInTreeMenuCommand
    {
      get
      {
        // Unlike most commands here, this one is created once and kept in the field.
        if (_showAssetInTreeMenuCommand == null)
          _showAssetInTreeMenuCommand = new RelayCommand(param => ShowAssetInTreeMenu(), param => (SelectedInventoryItems != null && SelectedInventoryItems.Length == 1));
        return _showAssetInTreeMenuCommand;
      }
    }

    /// <summary>
    /// Springt zum Bestandteil der gewählten Position im Baum
    /// </summary>
    public void ShowAssetInTreeMenu()
    {
      // Navigation needs exactly one selected entry that is an InventoryItem with an asset;
      // otherwise nothing happens.
      if (SelectedInventoryItems != null && SelectedInventoryItems.Length == 1)
      {
        InventoryItem item = SelectedInventoryItems[0] as InventoryItem;
        var a = item as InventoryItem;
        if (a != null && a.Asset != null)
        {
          AppController.GoToAsset(a.Asset);
        }
      }
    }

    #endregion

    /// <summary>
    /// Kommando zum schließen der Inventur
    /// </summary>
    public ICommand CloseInventoryCommand
    {
      get
      {
        return new RelayCommand(param => CloseInventory(), param => CanCloseInventory());
      }
    }

    public bool CanCloseInventory()
    {
      // Closing needs a stored edit copy: a positive ID means it exists on the server, so a new
      // inventory has to be saved first.
      return CanStoreInventory() && _editInventory.InventoryID > 0;
    }

    public async void CloseInventory()
    {
      if (CanCloseInventory())
      {
        long invID = _editInventory.InventoryID;
        // The status is set on the edit copy before storing, so the close goes through the normal
        // update path; if the update fails, the copy keeps status CLOSED and edit mode stays on.
        _editInventory.StatusEnum = StatusValues.CLOSED;
        var inv = StoreInventory();
        if (inv != null)
        {
          // On success the view moves to the closed tab and selects the returned inventory.
          ActiveTabIndex = 1;
          SelectedClosedInventory = inv;
          // Every attached document of type InventoryReport is opened in turn, each awaited before
          // the next.
          foreach(Document doc in inv.Documents)
          {
            if(doc.DocumentType == "InventoryReport")
              await FileManager.Instance.OpenFile(doc.FileReference);
          }
        }
      }
    }

    public bool CanEditInventory()
    {
      // Editing is offered only on the open tab, outside edit mode, with a shown inventory and
      // write rights.
      return !EditMode && FormInventory != null && ActiveTabIndex == 0 && DataModel.CurrentUserRights != null && DataModel.CurrentUserRights.CanWriteInventory;
    }

    public void EditInventory()
    {
      if (CanEditInventory())
      {
        // The inventory is fetched again from the server, synchronously, and that result becomes
        // the edit copy; a null reply leaves everything unchanged.
        _editInventory = Client.GetInventory(FormInventory.InventoryID, true, false);
        if (_editInventory != null)
        {
          // The item view switches to the edit copy's items before EditMode is set, so the
          // FormInventory notification raised by EditMode finds the list already in place.
          InventoryItemList = new AsyncFilterCollection2<InventoryItem>(_editInventory.Items, FilterInventoryItems);
          InventoryItemList.Refresh();

          EditMode = true;
        }
      }
    }

    /// <summary>
    /// Kommando zum Speichern der Inventur
    /// </summary>
    public ICommand StoreInventoryCommand
    {
      get
      {
        return new RelayCommand(param => StoreInventory(), param => CanStoreInventory());
      }
    }

    public bool CanStoreInventory()
    {
      return EditMode && _editInventory != null;
    }

    public Inventory StoreInventory()
    {
      if (CanStoreInventory())
      {
        // A positive ID means the inventory already exists and is updated; zero or below means it
        // is created.
        if (_editInventory.InventoryID > 0)
        {
          Inventory result = Client.UpdateInventory(_editInventory);
          if (result != null)
          {
            _editInventory = null;
            // Leaving edit mode re-raises FormInventory, which then shows the active tab's
            // selection again.
            EditMode = false;
            return result;
          }
          else
          {
            // Status -510 is reported as an invalid or overlapping time span, any other failure
            // with the client's last error message; edit mode stays on and null is returned.
            if (Client.LastError_Status == -510)
              System.Windows.MessageBox.Show("Die Zeitspanne der Inventur ist ungültig oder überlappt mit einer anderen Inventur!");
            else
              System.Windows.MessageBox.Show("Fehler beim Speichern der Inventur: " + Client.LastError_Message);
          }
        }
        else
        {
          Inventory result = Client.CreateInventory(_editInventory);
          if (result != null)
          {
            _editInventory = null;
            EditMode = false;
            // A newly created inventory becomes the open selection.
            SelectedInventory = result;
            return result;
          }
          else
          {
            if (Client.LastError_Status == -510)
              System.Windows.MessageBox.Show("Die Zeitspanne der Inventur ist ungültig oder überlappt mit einer anderen Inventur!");
            else
              System.Windows.MessageBox.Show("Fehler beim Anlegen der Inventur: " + Client.LastError_Message);
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Kommando zum Anlegen einer neuen Inventur
    /// </summary>
    public ICommand CreateInventoryCommand
    {
      get
      {
        return new RelayCommand(param => CreateInventory(), param => !EditMode && DataModel.CurrentUserRights != null && DataModel.CurrentUserRights.CanCreateInventory);
      }
    }

    public void CreateInventory()
    {
      if (!EditMode && DataModel.CurrentUserRights != null && DataModel.CurrentUserRights.CanCreateInventory)
      {
        // Both selections are cleared first, which also releases their loaded items.
        SelectedInventory = null;
        SelectedClosedInventory = null;

        _editInventory = new Inventory();
        _editInventory.Name = "Inventur";
        // Defaults start at today's midnight and end two days later; example: created on a Tuesday
        // afternoon gives Tuesday 00:00 to Thursday 00:00.
        _editInventory.StartDateLocal = DateTime.Now.Date;
        _editInventory.EndDateLocal = _editInventory.StartDateLocal.AddDays(2);
        // One tracker type is preset, looked up in the data model by the code "qr".
        _editInventory.TrackerTypes.Add(new InventoryTrackerType { TrackerTypeID = DataModel.GetTrackerType("qr").TrackerTypeID });
        EditMode = true;

        InventoryItemList?.Clear();
      }
    }

    /// <summary>
    /// Kommando zum Abbrechen des Editierens der Inventur
    /// </summary>
    public ICommand AbortEditCommand
    {
      get
      {
        return new RelayCommand(param => AbortEdit(), param => EditMode);
      }
    }

    /// <summary>
    /// Drops the edit copy without saving; the items of the shown inventory are loaded again.
    /// </summary>
    public void AbortEdit()
    {
      _editInventory = null;
      // Clearing the marker makes the FormInventory read triggered by the EditMode setter below
      // treat the shown inventory as not loaded and start GetItems.
      loadItemsOfInventory = null;
      EditMode = false;
    }

    /// <summary>
    /// Kommando zum Löschen der Inventur
    /// </summary>
    public ICommand DeleteInventoryCommand
    {
      get
      {
        return new RelayCommand(param => DeleteInventory(), param => !EditMode && FormInventory != null && DataModel.CurrentUserRights != null && DataModel.CurrentUserRights.CanDeleteInventory);
      }
    }

    public void DeleteInventory()
    {
      if (!EditMode && FormInventory != null && DataModel.CurrentUserRights != null && DataModel.CurrentUserRights.CanDeleteInventory)
      {
        // The user must confirm with Yes; only a failed server delete is reported, a successful
        // one shows no message.
        if (System.Windows.MessageBox.Show("Wollen Sie die Inventur '" + FormInventory.Name + "' löschen?", "Inventur", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
        {
          if (!Client.DeleteInventory(FormInventory))
          {
            System.Windows.MessageBox.Show("Fehler beim löschen der Inventur: " + Client.LastError_Message);
          }
        }
      }
    }
  }
}
