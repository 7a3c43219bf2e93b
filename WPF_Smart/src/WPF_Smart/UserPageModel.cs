/*
 * Backs the user administration page with two filtered lists, one of active users and one of
 * archived users, both drawn from the shared user list. It tracks the selection in each list and
 * an edit copy of one user. Commands create, import, edit, save, delete, archive and restore
 * users, and each is gated by the current user's rights. Editing follows a fixed cycle:
 * EditFormUser loads a fresh copy from the client and enters edit mode, and then SaveUser or
 * CancelEdit leaves it. The FormUser property chooses which user the form shows, based on the edit
 * mode and the active tab.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using Microsoft.Win32;
using WPF_Smart.Controls;
using WWS.Common;

#endregion

namespace WPF_Smart
{
  public class UserPageModel : ViewModelBase
  {
    /// <summary>
    /// True between EditFormUser and a successful save or a cancel. While it is set, FormUser shows
    /// EditUser and most commands are disabled.
    /// </summary>
    private bool _inEditMode;
    private int _activeTab;
    /// <summary>
    /// The selection fields and the edit field are observed entities obtained from the shared user
    /// list in the constructor. The properties read and write them through Entity.
    /// </summary>
    private ObservedEntity<User> _selectedUser;
    private ObservedEntity<User> _editUser;
    private object[] _AllSelection;

    private ObservedEntity<User> _selectedUserArchive;
    private object[] _AllSelectionArchive;

    private AsyncFilterCollection<User> _activeUsers;
    private AsyncFilterCollection<User> _archivedUsers;

    #region Commands

    /// <summary>
    /// Each getter builds a new RelayCommand, so the can-execute delegates always read the current
    /// state of the page and of the rights.
    /// </summary>
    public ICommand ImportUsersCommand { get { return new RelayCommand(p => ImportUsers(), p => CanImportUsers()); } }
    public ICommand EditUserCommand { get { return new RelayCommand(p => EditFormUser(), p => CanEditFormUser()); } }
    public ICommand DeleteUserCommand { get { return new RelayCommand(p => DeleteUser(), p => CanDeleteUser()); } }
    public ICommand CancelEditCommand { get { return new RelayCommand(p => CancelEdit(), p => InEditMode); } }
    public ICommand SaveUserCommand { get { return new RelayCommand(p => SaveUser(), p => InEditMode); } }
    public ICommand ResetPasswordCommand { get { return new RelayCommand(p => ResetPassword(), p => CanResetPassword); } }
    public ICommand ArchiveUserCommand { get { return new RelayCommand(p => ArchiveUser(), p => CanArchive()); } }
    public ICommand RestoreUserCommand { get { return new RelayCommand(p => RestoreUser(), p => CanRestoreUser()); } }

    /// <summary>
    /// check if the user can import User
    /// </summary>
    /// <returns></returns>
    private bool CanImportUsers()
    {
      return !InEditMode && DataModel.Instance.CurrentUserRights != null && DataModel.Instance.CurrentUserRights.CanCreateUser;
    }

    /// <summary>
    /// opens dialog for import users
    /// </summary>
    public void ImportUsers()
    {
      if (!CanImportUsers())
        return;

      var dlgOpenFile = new OpenFileDialog
      {
        Title = GetSR("UserPage_fileDialogTitle"),
        Filter = GetSR("UserPage_fileDialogFilter")
      };

      bool? result = dlgOpenFile.ShowDialog();

      if (result == true)
      {
        var importWindow = new ImportUserDialog { Owner = Model.Instance.MainWindow };
        // The chosen file name goes through the shared import model instance. FileNameChanged must
        // succeed before the dialog is shown, and otherwise the import is dropped without any
        // message.
        ImportControlModel.StaticInstance.ImportFileName = dlgOpenFile.FileName;

        if (!importWindow.FileNameChanged())
          return;

        importWindow.ShowDialog();
      }
    }

    /// <summary>
    /// check if a user can be edited
    /// </summary>
    /// <returns></returns>
    private bool CanEditFormUser()
    {
      return !MultiSelection
        && !InEditMode
        && FormUser != null
        && DataModel.Instance.CurrentUserRights != null
        && DataModel.Instance.CurrentUserRights.CanWriteUser;
    }

    /// <summary>
    /// starts edit of a user
    /// </summary>
    public void EditFormUser()
    {
      if (!CanEditFormUser())
        return;

      // The user is loaded fresh from the client, not taken from the grid row, so Cancel can throw
      // the copy away without touching the listed user.
      EditUser = Model.Instance.Client.GetUser(FormUser.UserID);

      if (EditUser != null)
      {
        var userGroups = new List<UserGroup>();

        // Group IDs are turned into group objects for the form. IDs that are not found in
        // UserGroupList are skipped, so a later save leaves them out of the group list.
        foreach (long userGroup in EditUser.UserGroups)
        {
          UserGroup group = DataModel.Instance.UserGroupList.Get(userGroup);
          if (group != null)
            userGroups.Add(group);
        }

        EditUser.UserGroupObjects = userGroups;
        InEditMode = true;
      }
    }

    /// <summary>
    /// check if a user can be deleted
    /// </summary>
    /// <returns></returns>
    private bool CanDeleteUser()
    {
      return !MultiSelection
        && !InEditMode
        && FormUser != null
        && DataModel.Instance.CurrentUserRights != null
        && DataModel.Instance.CurrentUserRights.CanDeleteUser;
    }

    /// <summary>
    /// deletes a user
    /// </summary>
    public void DeleteUser()
    {
      if (!CanDeleteUser())
        return;

      // user cant delete himself
      if (FormUser.UserID == DataModel.Instance.CurrentUser.UserID)
      {
        MessageBox.Show(GetSR("UserPage_SelbstHinweis"), GetSR("UserPage_Hinweis"), MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }
      // non admin user cannot delete admin
      if (FormUser.IsAdmin && !DataModel.Instance.CurrentUser.IsAdmin)
      {
        MessageBox.Show(GetSR("UserPage_AdminHinweis"), GetSR("UserPage_Hinweis"), MessageBoxButton.OK, MessageBoxImage.Information);
        return;
      }

      if (MessageBox.Show(string.Format(GetSR("UserPage_UserLoeschen"), FormUser.Username, FormUser.LongSalutation), GetSR("Rueckfrage"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        if(!DataModel.Instance.Client.DeleteUser(FormUser))
        {
          MessageBox.Show(GetSR("UserPage_NichtGeloescht"), GetSR("UserPage_Error"), MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }

        SelectedUser = SelectedUserArchive = null;
      }
    }

    /// <summary>
    /// cancels the edit mode
    /// </summary>
    public void CancelEdit()
    {
      // EditUser is cleared before InEditMode, so the property-change notices raised by the
      // InEditMode setter already see no edit user.
      EditUser = null;
      InEditMode = false;
    }

    /// <summary>
    /// saves user data
    /// </summary>
    public void SaveUser()
    {
      if (InEditMode == false)
        return;

      // Edit mode stays on when the save fails, so the entered data is kept for another attempt.
      if (DoSaveEditUser())
        InEditMode = false;
      else
        MessageBox.Show(GetSR("UserPage_ErrorMessage"), GetSR("UserPage_Error"), MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// executes SaveUser if something has been changed
    /// </summary>
    private bool DoSaveEditUser()
    {
      if (EditUser != null)
      {
        // This reverses the mapping done in EditFormUser by rebuilding the ID list from the group
        // objects edited in the form. For example, objects for groups 3 and 7 give UserGroups [3,
        // 7].
        EditUser.UserGroups.Clear();
        foreach (UserGroup ug in EditUser.UserGroupObjects)
        {
          EditUser.UserGroups.Add(ug.UserGroupID);
        }
        // A null result from UpdateUser counts as failure. On success EditUser is cleared, which
        // callers rely on before they leave edit mode.
        if (Model.Instance.Client.UpdateUser(EditUser) != null)
        {
          EditUser = null;
          return true;
        }
      }
      return false;
    }

    public bool CreateNewUser()
    {
      var user = new User();
      // The new user gets its default resource rights before the dialog opens. The dialog's form
      // is switched into create mode.
      user.FillResourceRights();

      var newUserWindow = new NewUserWindow
      {
        User = user,
        Owner = Model.Instance.MainWindow
      };
      newUserWindow.userForm.IsCreateForm = true;

      bool? result = newUserWindow.ShowDialog();

      if (result == true)
      {
        // The selection is set to a single-element array, so MultiSelection stays false and the
        // new user can be edited at once.
        AllSelection = new object[] { newUserWindow.User };
        SelectedUser = newUserWindow.User;
        return true;
      }

      return false;
    }

    public ICommand CreateNewUserCommand { get { return new RelayCommand(p => CreateNewUser(), (p) => EditUser == null && DataModel.Instance.CurrentUserRights != null && DataModel.Instance.CurrentUserRights.CanCreateUser); } }

    /// <summary>
    /// resets the password of the user
    /// </summary>
    public void ResetPassword()
    {
      // Only the in-memory EditUser gets the new password. It reaches the server with the next
      // SaveUser.
      if (!CanResetPassword)
        return;

      NewPWDWindow pwWindow = new NewPWDWindow(true);
      bool? result = pwWindow.ShowDialog();

      if (result == true)
        EditUser.Password = pwWindow.NewPassword;
    }

    /// <summary>
    /// check if a user can be archived
    /// </summary>
    /// <returns></returns>
    public bool CanArchive()
    {
      // With more than one selected item, every item must be a User that is not the current user
      // and has normal status. For example, three selected users where one is the logged-in user
      // gives false. The SelectedUser checks apply in every case.
      if (AllSelection != null && AllSelection.Length > 1)
      {
        foreach (object Selection in AllSelection)
        {
          User SingleUser = Selection as User;
          if (SingleUser != null)
          {
            if (SingleUser.UserID == DataModel.Instance.CurrentUser.UserID ||
                SingleUser.StatusEnum != StatusValues.svNormal)
              return false;
          }
          else
            return false;
        }
      }
      return SelectedUser != null
          && DataModel.Instance.CurrentUserRights != null
          && DataModel.Instance.CurrentUserRights.CanWriteUser
          && SelectedUser.UserID != DataModel.Instance.CurrentUser.UserID
          && SelectedUser.StatusEnum == StatusValues.svNormal;
    }

    private bool ArchiveUser(User selecteduser)
    {
      // The status is checked on a fresh server copy, so a user that was archived elsewhere in the
      // meantime returns false instead of being updated again.
      User oldUser = Model.Instance.Client.GetUser(selecteduser.UserID);

      if (oldUser.StatusEnum == StatusValues.svNormal)
      {
        oldUser.StatusEnum = StatusValues.svArchive;
        oldUser = DataModel.Instance.Client.UpdateUser(oldUser);
        if (oldUser == null)
          return false;
        else
          return true;
      }
      else
        return false;
    }

    /// <summary>
    /// archives one ore more users
    /// </summary>
    public void ArchiveUser()
    {
      bool MultiResult = true;

      if (CanArchive())
      {
        // In single selection, after a successful archive the user is asked whether a linked
        // employee with normal status should be archived too. The employee update result does not
        // affect MultiResult.
        if (!MultiSelection)
        {
          MultiResult = ArchiveUser(SelectedUser);
          if (MultiResult && SelectedUser.Employee != null && SelectedUser.Employee.IsArchived == false)
          {
            Employee Employee = SelectedUser.Employee;

            if (Employee.StatusEnum == StatusValues.svNormal)
            {
              if (MessageBox.Show(GetSR("UserPage_ConnectedText"), GetSR("UserPage_ConnectedTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
              {
                Employee.StatusEnum = StatusValues.svArchive;
                DataModel.Instance.Client.UpdateEmployee(Employee);
              }
            }
          }
        }
        else
        {
          foreach (object Selection in AllSelection)
          {
            if (Selection is User)
            {
              User SingleUser = Selection as User;
              if (SingleUser != null)
                MultiResult = MultiResult && ArchiveUser(SingleUser);
              else
                MultiResult = false;
            }
            else
              MultiResult = false;
          }
        }
        if (MultiResult == false)
          MessageBox.Show(GetSR("UserPage_ErrorMessage"), GetSR("UserPage_Error"), MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// check if user can be restored
    /// </summary>
    /// <returns></returns>
    private bool CanRestoreUser()
    {
      // Restore is offered only on the archive tab (tab 1). This also makes MultiSelection read
      // AllSelectionArchive in RestoreUser.
      return SelectedUserArchive != null
          && ActiveTab == 1
          && DataModel.Instance.CurrentUserRights != null
          && DataModel.Instance.CurrentUserRights.CanWriteUser
          && SelectedUserArchive.StatusEnum == StatusValues.svArchive;
    }

    /// <summary>
    /// restores one ore multiple users
    /// </summary>
    public void RestoreUser()
    {
      if (!CanRestoreUser())
        return;

      bool MultiResult = true;

      if (SelectedUserArchive != null
          && DataModel.Instance.CurrentUserRights != null
          && DataModel.Instance.CurrentUserRights.CanWriteUser
          && SelectedUserArchive.StatusEnum == StatusValues.svArchive)
      {
        if (!MultiSelection)
        {
          MultiResult = RestoreUserByID(SelectedUserArchive.UserID);
        }
        else
        {
          foreach (object Selection in AllSelectionArchive)
          {
            if (Selection is User)
            {
              User SingleUser = Selection as User;
              if (SingleUser != null)
                MultiResult = MultiResult && RestoreUserByID(SingleUser.UserID);
              else
                MultiResult = false;
            }
            else
              MultiResult = false;
          }
        }
        if (MultiResult == false)
          MessageBox.Show(GetSR("UserPage_ErrorMessage"), GetSR("UserPage_Error"), MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private bool RestoreUserByID(long UserID)
    {
      // Like ArchiveUser, this works on a fresh server copy and changes the status only if that
      // copy is still archived.
      User oldUser = Model.Instance.Client.GetUser(UserID);

      if (oldUser.StatusEnum == StatusValues.svArchive)
      {
        oldUser.StatusEnum = StatusValues.svNormal;
        oldUser = DataModel.Instance.Client.UpdateUser(oldUser);
        if (oldUser == null)
          return false;
        else
          return true;
      }
      else
        return false;
    }

    #endregion

    #region Properties

    /// <summary>
    /// indicater for activated Edit Mode, this mode enables edit controls in GUI, disables others
    /// </summary>
    public bool InEditMode
    {
      get { return _inEditMode; }
      set
      {
        _inEditMode = value;
        // Toggling edit mode also disables or enables the main window UI. It raises change notices
        // for FormUser and the reset flags that depend on the mode.
        Model.Instance.MainWindow.DisableMainUI(_inEditMode);
        OnPropertyChanged("InEditMode");
        OnPropertyChanged("FormUser");
        OnPropertyChanged("CanResetPassword");
        OnPropertyChanged("CanResetConfiguration");
      }
    }

    /// <summary>
    /// inidater for can user, which is in the edit mode, can reset their passwort
    /// </summary>
    public bool CanResetPassword
    {
      get
      {
        // A user cannot reset their own password here. The rights are read without a null check,
        // unlike the command predicates.
        return (EditUser != null) && (EditUser.UserID != DataModel.CurrentUser.UserID) && (DataModel.CurrentUserRights.CanWriteUser == true);
      }
    }

    /// <summary>
    /// inidater for can administrator, which is in the edit mode, can reset the configuration
    /// </summary>
    public bool CanResetConfiguration
    {
      get
      {
        return (EditUser != null && DataModel.CurrentUser != null && DataModel.CurrentUser.IsAdmin == true);
      }
    }

    private string _searchText = "";
    public string SearchText
    {
      get { return _searchText; }
      set
      {
        _searchText = value;
        OnPropertyChanged("SearchText");
        // Each change of the search text re-runs Filter over the whole user list.
        this._activeUsers.Refresh();
      }
    }

    public AsyncFilterCollection<User> ActiveUsers { get { return this._activeUsers; } }

    private string _archiveSearchText = "";
    public string ArchiveSearchText
    {
      get { return _archiveSearchText; }
      set
      {
        _archiveSearchText = value;
        OnPropertyChanged("ArchiveSearchText");
        this._archivedUsers.Refresh();
      }
    }
    public AsyncFilterCollection<User> ArchivedUsers { get { return this._archivedUsers; } }

    public SmartDataGrid ActiveDataGrid { get; set; }
    public SmartDataGrid ArchivedDataGrid { get; set; }

    /// <summary>
    /// 0: Active users in config
    /// 1: Archived Users in config
    /// </summary>
    public int ActiveTab
    {
      get { return _activeTab; }
      set
      {
        _activeTab = value;
        OnPropertyChanged("ActiveTab");
        OnPropertyChanged("FormUser");
      }
    }

    public User FormUser
    {
      get
      {
        // The edit copy takes precedence over both tabs. Tab 0 shows the active selection, tab 1
        // the archive selection, and any other tab value gives null.
        if (InEditMode)
          return EditUser;
        if (ActiveTab == 0)
          return SelectedUser;
        if (ActiveTab == 1)
          return SelectedUserArchive;
        return null;
      }
    }

    /// <summary>
    /// active user in DataGrid in config
    /// </summary>
    public User SelectedUser
    {
      get { return _selectedUser.Entity; }
      set
      {
        _selectedUser.Entity = value;
        OnPropertyChanged("SelectedUser");
        OnPropertyChanged("FormUser");
      }
    }

    /// <summary>
    /// EditUser in user edit mode
    /// </summary>
    public User EditUser
    {
      get { return _editUser.Entity; }
      set
      {
        _editUser.Entity = value;
        OnPropertyChanged("EditUser");
        OnPropertyChanged("FormUser");
      }
    }

    /// <summary>
    /// All selected items in active user list
    /// </summary>
    public object[] AllSelection
    {
      get { return _AllSelection; }
      set
      {
        _AllSelection = value;
        OnPropertyChanged("AllSelection");
      }
    }

    public bool MultiSelection
    {
      // More than one item in the selection of the current tab counts as a multi-selection. A null
      // array or a tab other than 0 or 1 gives false.
      get
      {
        if (ActiveTab == 0)
        {
          if (AllSelection != null)
          {
            if (AllSelection.Length > 1)
              return true;
          }
        }
        else if (ActiveTab == 1)
        {
          if (AllSelectionArchive != null)
          {
            if (AllSelectionArchive.Length > 1)
              return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// selected user in archived user list
    /// </summary>
    public User SelectedUserArchive
    {
      get { return _selectedUserArchive.Entity; }
      set
      {
        _selectedUserArchive.Entity = value;
        OnPropertyChanged("SelectedUserArchive");
        OnPropertyChanged("FormUser");
      }
    }

    /// <summary>
    /// all selected item in archived user list
    /// </summary>
    public object[] AllSelectionArchive
    {
      get { return _AllSelectionArchive; }
      set
      {
        _AllSelectionArchive = value;
        OnPropertyChanged("AllSelectionArchive");
      }
    }

    #endregion

    public UserPageModel()
    {
      // Both collections wrap the same DataModel user list and differ only in the filter. Their
      // AfterRefresh handlers restore the selection after each refilter.
      _activeUsers = new AsyncFilterCollection<User>(DataModel.Instance.UserList, Filter, null);
      _activeUsers.AfterRefresh += this._activeUsers_AfterRefresh;

      _archivedUsers = new AsyncFilterCollection<User>(DataModel.Instance.UserList, ArchivedFilter, null);
      _archivedUsers.AfterRefresh += this._archivedUsers_AfterRefresh;

      // The third argument is true for the two selections and false for the edit copy.
      _selectedUser = DataModel.UserList.GetObservedEntity(this, "SelectedUser", true);
      _selectedUserArchive = DataModel.UserList.GetObservedEntity(this, "SelectedUserArchive", true);
      _editUser = DataModel.UserList.GetObservedEntity(this, "EditUser", false);

      DataModel.Instance.OnShutdown += Instance_OnShutdown;
    }

    private void _archivedUsers_AfterRefresh(AsyncFilterCollection<User> sender)
    {
      // The selection is captured before ClearSelection, because clearing the grid may push a null
      // back through the binding. Writing the captured value back restores it.
      var selUser = this.SelectedUserArchive;

      if (this.ArchivedDataGrid != null)
        this.ArchivedDataGrid.ClearSelection();

      this.SelectedUserArchive = selUser;
    }

    private void _activeUsers_AfterRefresh(AsyncFilterCollection<User> sender)
    {
      var selUser = this.SelectedUser;

      if (this.ActiveDataGrid != null)
        this.ActiveDataGrid.ClearSelection();

      this.SelectedUser = selUser;
    }

    void Instance_OnShutdown()
    {
      // All three observed entities are released when the data model shuts down.
      SelectedUser = null;
      SelectedUserArchive = null;
      EditUser = null;
    }

    public void SaveWithNewPersonnel()
    {
      if (EditUser == null)
        return;

      // The client-side user is refreshed before saving so it matches the rights held on the
      // server.
      Model.Instance.getUser(EditUser.UserID);       // refresh client side user to serverside rights

      if (!EditUser.EmployeeID.HasValue)
      {
        if (DoSaveEditUser())
          InEditMode = false;
        return;
      }

      // The employee ID is read before DoSaveEditUser, because a successful save sets EditUser to
      // null. In this path edit mode ends and navigation happens even when the save fails.
      long EmployeeID = EditUser.EmployeeID.Value;

      DoSaveEditUser();
      InEditMode = false;

      Model.Instance.GoToPersonnel(Model.Instance.Client.GetEmployee(EmployeeID, false));
    }

    private bool Filter(User user)
    {
      // Deleted and archived users are excluded. With no search text every remaining user passes.
      // Otherwise the text is matched against the grid's row values joined with spaces, and with
      // no grid attached nothing passes.
      if (user != null && user.StatusEnum != StatusValues.svDeleted && user.StatusEnum != StatusValues.svArchive)
      {
        if (String.IsNullOrEmpty(this._searchText))
          return true;

        if (this.ActiveDataGrid != null)
        {
          var col_source = this.ActiveDataGrid.GetRowValues(user);
          var source = string.Join(" ", col_source);
          return Common.SearchCompare(this._searchText, source);
        }
      }
      return false;
    }

    private bool ArchivedFilter(User user)
    {
      // This is the mirror of Filter for the archive tab: only archived users, searched with
      // ArchiveSearchText against the archive grid.
      if (user != null && user.StatusEnum != StatusValues.svDeleted && user.StatusEnum == StatusValues.svArchive)
      {
        if (String.IsNullOrEmpty(this._archiveSearchText))
          return true;

        if (this.ArchivedDataGrid != null)
        {
          var col_source = this.ArchivedDataGrid.GetRowValues(user);
          var source = string.Join(" ", col_source);
          return Common.SearchCompare(this._archiveSearchText, source);
        }
      }
      return false;
    }
  }
}
