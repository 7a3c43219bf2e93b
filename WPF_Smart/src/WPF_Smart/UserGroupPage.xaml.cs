/*
 * Shows the user-group list with a text filter, a read-only view form and an edit form, and lets
 * the user create, edit, copy and delete groups. When the data model reports loaded data, the page
 * wraps the model's group list in a filtered collection whose filter reads the current search
 * text. Selecting a group fills the list of users who belong to it. setEdit switches between view
 * and edit mode, and Edit or the New button must fill the model's EditUserGroup before edit mode
 * starts. Saving first checks the group's rights against each resource type's defaults. Two
 * converters at the end turn a user ID into a username or a legal name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Windows.Input;
using ElneRel.SmartDispo.DBLogic.Config;
using Config = ElneRel.SmartDispo.DBLogic.Config;
using System.Windows.Data;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for UserGroupPage.xaml
    /// </summary>
    public partial class UserGroupPage : UserControl
    {
        #region Members

        /// <summary>
        /// Holds the selected group while the list refreshes, so the selection can be put back
        /// afterwards.
        /// </summary>
        UserGroup tmpTask;
        #endregion

        #region ctor

        public UserGroupPage()
        {
            this.DataContext = Model.Instance;
            InitializeComponent();

            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
        }

        /// <summary>
        /// Runs each time the data model reports loaded data, and replaces the filtered collection
        /// each time.
        /// </summary>
        async void Instance_OnDataLoaded()
        {
            // UserGroupFilter decides which groups the new view keeps, using the search text.
            this.UserGroupList = new AsyncFilterCollection<UserGroup>(Model.Instance.UserGroupList, UserGroupFilter, null);
            UserGroupList.BeforeRefresh += ViewCollection_BeforeRefresh;
            UserGroupList.AfterRefresh += ViewCollection_AfterRefresh;

            // The page goes back to view mode only after the first filter pass has finished.
            await UserGroupList.Refresh();

            setEdit(false);
        }

        void ViewCollection_BeforeRefresh(AsyncFilterCollection<UserGroup> sender)
        {
        }

        /// <summary>
        /// The group is stored before the listbox selection is cleared and assigned back
        /// afterwards, so the model ends with the same group selected as before the refresh.
        /// </summary>
        void ViewCollection_AfterRefresh(AsyncFilterCollection<UserGroup> sender)
        {
            tmpTask = Model.Instance.SelectedUserGroup;

            UserGroupListbox.SelectedDataItem = null;
            Model.Instance.SelectedUserGroup = tmpTask;
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty UserGroupListProperty = DependencyProperty.Register("UserGroupList", typeof(AsyncFilterCollection<UserGroup>), typeof(UserGroupPage), new PropertyMetadata(null));
        public String SearchText
        {
            get { return (String)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }
        /// <summary>
        /// Each change of the search text calls SearchTextChanged through the static callback.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(String), typeof(UserGroupPage), new PropertyMetadata(null, SearchTextChangedStatic));

        private static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UserGroupPage)d).SearchTextChanged();
        }

        /// <summary>
        /// Copy of SearchText that the filter reads; it is updated before each refresh.
        /// </summary>
        string _SearchText;

        async void SearchTextChanged()
        {
            _SearchText = SearchText;
            // Before the first data load there is no collection yet, so only the field is updated.
            if (UserGroupList != null)
            {
                await UserGroupList.Refresh();
            }
        }

        public AsyncFilterCollection<UserGroup> UserGroupList
        {
            get { return (AsyncFilterCollection<UserGroup>)GetValue(UserGroupListProperty); }
            set { this.SetValue(UserGroupListProperty, value); }
        }
        #endregion

        #region Sorting / Filtering
        private bool UserGroupFilter(object item)
        {
            // Anything that is not a UserGroup, including null, is filtered out.
            if (!(item is UserGroup task))
            {
                return false;
            }

            return UserGroupCurrentlyShown(task);
        }

        public bool UserGroupCurrentlyShown(UserGroup task)
        {
            if (task == null)
            {
                return false;
            }

            var searchString = _SearchText;
            // An empty or whitespace-only search shows every group.
            if (String.IsNullOrWhiteSpace(searchString))
            {
                return true;
            }

            // All row values the listbox shows for the group are joined with spaces, so the search
            // matches any displayed column.
            var searchableFields = string.Join(" ", UserGroupListbox.GetRowValues(task));

            return Common.SearchCompare(searchString, searchableFields);
        }

        #endregion

        #region buttons

        /// <summary>
        /// Returns false as soon as a resource type's default grants an access (read, write,
        /// create, delete or manual tracker timestamp assignment) that the group lacks for that
        /// type. Admin groups and types with no type info always pass. Example: a type with default
        /// write access and a group without WriteAccess on it gives false.
        /// </summary>
        private bool EnoughRights(UserGroup group)
        {
            if (group.IsAdmin)
            {
                return true;
            }
            foreach (ResourceRights resrights in group.ResourceRights)
            {
                ResourceTypeInfo typeinfo = Model.Instance.getResourceTypeInfo(resrights.ResourceType);
                if (typeinfo != null)
                {
                    if (typeinfo.readaccess && !resrights.ReadAccess)
                    {
                        return false;
                    }
                    if (typeinfo.writeaccess && !resrights.WriteAccess)
                    {
                        return false;
                    }
                    if (typeinfo.createaccess && !resrights.CreateAccess)
                    {
                        return false;
                    }
                    if (typeinfo.deleteaccess && !resrights.DeleteAccess)
                    {
                        return false;
                    }
                    if (typeinfo.manualassignment && !resrights.CanManualAssignTrackerTimestamp)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Seeds each right from its resource type's default access. Every type except employees
        /// is then forced to readable, so a new group can read those types from the start.
        /// </summary>
        private void initRights(UserGroup group)
        {
            foreach (ResourceRights resrights in group.ResourceRights)
            {
                ResourceTypeInfo typeinfo = Model.Instance.getResourceTypeInfo(resrights.ResourceType);
                if (typeinfo != null)
                {
                    // A right whose type has no info keeps the access that InitResourceRights gave
                    // it.
                    resrights.Access = typeinfo.Access();
                }
                // This runs even when no type info was found.
                if (resrights.ResourceType != ResourceTypes.rtEmployee)
                {
                    resrights.ReadAccess = true;
                }
            }
        }

        private void btNewUserGroup_Click(object sender, RoutedEventArgs e)
        {
            var group = new UserGroup();
            // initRights only walks the rights that InitResourceRights creates here, so this call
            // must come first.
            group.InitResourceRights();
            group.UserGroupID = -1;
            initRights(group);
            // The new group only lives in EditUserGroup until the edit form saves it.
            Model.Instance.EditUserGroup = group;
            userGroupEditForm.IsCreateForm = true;
            setEdit(true);
        }

        #endregion

        #region Functions
        public List<User> FittingUsers
        {
            get { return (List<User>)GetValue(FittingUsersProperty); }
            set { this.SetValue(FittingUsersProperty, value); }
        }

        public static readonly DependencyProperty FittingUsersProperty =
          DependencyProperty.Register("FittingUsers", typeof(List<User>), typeof(UserGroupPage), new PropertyMetadata(null));


        private void UpdateFittingUsers(bool edit)
        {
            // The list is reset first, so with no group selected it stays empty.
            FittingUsers = new List<User>();
            UserGroup selectedUserGroup = edit ? Model.Instance.EditUserGroup : Model.Instance.SelectedUserGroup;
            if (selectedUserGroup == null) return;
            long selectedUserGroupId = selectedUserGroup.UserGroupID;

            var fittingUsers = new List<User>();
            foreach (User user in DataModel.Instance.UserList)
            {
                // Archived and read-only users are never listed as members.
                if (user.IsArchived || user.IsReadonly)
                {
                    continue;
                }

                foreach (long group in user.UserGroups)
                {
                    if (group == selectedUserGroupId)
                    {
                        fittingUsers.Add(user);
                        // The break adds a user at most once, even if the group ID appears twice
                        // in their list.
                        break;
                    }
                }
            }

            // Sorting ignores case; for example, "adams" comes before "Baker".
            fittingUsers.Sort((User a, User b) => a.LegalNameWithUsername.ToLower().CompareTo(b.LegalNameWithUsername.ToLower()));
            FittingUsers = fittingUsers;

        }


        #endregion

        #region Private Helper Functions

        private void UserGroupListbox_SelectionChanged(object sender, Infragistics.Windows.DataPresenter.Events.SelectedItemsChangedEventArgs e)
        {
            UpdateFittingUsers(false);
        }

        /// <summary>
        /// Switches the page between view and edit mode. The main UI is disabled while editing, so
        /// the user must save or cancel first. New and Edit follow the user's rights.
        /// </summary>
        private void setEdit(bool edit)
        {
            Model.Instance.MainWindow.DisableMainUI(edit);

            btNewUserGroup.IsEnabled = !edit && Model.Instance.CurrentUserRights.CanCreateUserGroup;
            btEditUserGroup.IsEnabled = !edit && Model.Instance.CurrentUserRights.CanWriteUserGroup;
            btSaveUserGroup.IsEnabled = edit;
            btCancel.IsEnabled = edit;
            UserGroupListbox.IsEnabled = !edit;
            userGroupViewForm.Visibility = edit ? Visibility.Collapsed : Visibility.Visible;
            userGroupEditForm.Visibility = edit ? Visibility.Visible : Visibility.Collapsed;

            // In edit mode the member list follows the edit copy, otherwise the selected group.
            UpdateFittingUsers(edit);

            if (edit)
            {
                userGroupEditForm.Refocus();
            }
        }


        #endregion

        #region Events


        private void Edit()
        {
            // Groups with deleted status cannot be edited.
            if (DataModel.Instance.SelectedUserGroup != null && DataModel.Instance.SelectedUserGroup.StatusEnum != StatusValues.svDeleted)
            {
                userGroupEditForm.IsCreateForm = false;
                // The group is fetched again by its ID, and that copy is the one edited.
                Model.Instance.EditUserGroup = Model.Instance.Client.GetUserGroup(DataModel.Instance.SelectedUserGroup.UserGroupID);

                // Edit mode starts only if the fetch returned a group.
                if (DataModel.Instance.EditUserGroup != null)
                {
                    setEdit(true);
                }
            }
        }

        private void btEditUserGroup_Click(object sender, RoutedEventArgs e)
        {
            Edit();
        }

        private void btSaveUserGroup_Click(object sender, RoutedEventArgs e)
        {
            // The question appears only when EnoughRights fails, because of the short-circuit. Any
            // answer other than Yes, including Cancel or closing the box, stops the save.
            if (!EnoughRights(DataModel.Instance.EditUserGroup) && MessageBox.Show((string)(this.FindResource("NotEnoughRights")), (string)(this.FindResource("Frage")), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            if (Model.Instance.Controller.DoSaveEditUserGroup())
            {
                setEdit(false);
            }
            else
            {
                MessageBox.Show((string)(this.FindResource("ErrorMessage")), (string)(this.FindResource("Error")), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards the edit copy, and the listed group is left unchanged.
            Model.Instance.EditUserGroup = null;
            setEdit(false);
        }

        private void UserGroupListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click editing needs write rights, the same rule that enables the Edit button.
            if (!DataModel.Instance.CurrentUserRights.CanWriteUserGroup)
            {
                return;
            }
            Edit();
        }

        void DelUsergroupIntern(long? id)
        {
            if (!id.HasValue)
            {
                return;
            }

            // toDeleteUser ends as the last member found, and the message names that member.
            // Example: with three memberships the MehrereTypen text is formatted with 3 and that
            // user's salutation.
            User toDeleteUser = null;
            int users = 0;
            foreach (User user in DataModel.Instance.UserList)
            {
                foreach (long group in user.UserGroups)
                {
                    if (group == id.Value)
                    {
                        users++;
                        toDeleteUser = user;
                    }
                }
            }
            if (users > 0)
            {
                string nusers;
                if (users == 1)
                {
                    nusers = String.Format((string)(this.FindResource("EinTyp")), toDeleteUser.LongSalutation);
                }
                else
                {
                    nusers = String.Format((string)(this.FindResource("MehrereTypen")), users, toDeleteUser.LongSalutation);
                }
                nusers += (string)(this.FindResource("Erklaerung"));
                // The group is deleted without asking when it has no members. With members, only
                // Yes goes on.
                if (MessageBox.Show(nusers, (string)(this.FindResource("Frage")), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            Model.Instance.setWaiting((string)(this.FindResource("DeletingUserGroup")));
            // The group ID is removed from every user that holds it, and each changed user is sent
            // to the client before the group itself is deleted.
            foreach (User user in DataModel.Instance.UserList)
            {
                if (user.UserGroups != null && user.UserGroups.Contains(id.Value))
                {
                    user.UserGroups.Remove(id.Value);
                    Model.Instance.Client.UpdateUser(user);
                }
            }
            bool deleted = Model.Instance.Client.DeleteUserGroup(DataModel.Instance.SelectedUserGroup);
            // The selection is cleared even when the delete fails.
            Model.Instance.SelectedUserGroup = null;
            if (!deleted)
            {
                MessageBox.Show((string)(this.FindResource("NichtGeloescht")), (string)(this.FindResource("Warnung")), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Finished closes the waiting state that setWaiting opened.
            Model.Instance.Finished();
        }

        void UserGroupListbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                // The Delete key needs delete rights; the context-menu item is enabled or disabled
                // by ContextMenu_Opened instead.
                if (DataModel.Instance.SelectedUserGroup != null && Model.Instance.CurrentUserRights.CanDeleteUserGroup)
                {
                    long? id = DataModel.Instance.SelectedUserGroup.UserGroupID;
                    DelUsergroupIntern(id);
                }
            }
        }

        private void MI_DelUsergroup_Click(object sender, RoutedEventArgs e)
        {
            if (DataModel.Instance.SelectedUserGroup != null)
            {
                long? id = DataModel.Instance.SelectedUserGroup.UserGroupID;
                DelUsergroupIntern(id);
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Delete and Copy are offered only for a selected group that is not deleted, and each
            // needs its own right.
            MI_DelUsergroup.IsEnabled = Model.Instance.SelectedUserGroup != null && Model.Instance.CurrentUserRights.CanDeleteUserGroup && Model.Instance.SelectedUserGroup.StatusEnum != StatusValues.svDeleted;
            MI_CopyUsergroup.IsEnabled = Model.Instance.SelectedUserGroup != null && Model.Instance.CurrentUserRights.CanCreateUserGroup && Model.Instance.SelectedUserGroup.StatusEnum != StatusValues.svDeleted;
        }

        private void UserGroupViewForm_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!DataModel.Instance.CurrentUserRights.CanWriteUserGroup)
            {
                return;
            }
            Edit();
        }


        private void MI_CopyUsergroup_Click(object sender, RoutedEventArgs e)
        {
            // The copy's name is the original's name with a number in parentheses. "Admins"
            // becomes "Admins(2)", and "Team(4)" becomes "Team(5)".
            UserGroup originalGroup = Model.Instance.SelectedUserGroup;

            string groupName = originalGroup.Name;
            int counter = 2;

            // Do we end in (x) where x is a number?
            if (System.Text.RegularExpressions.Regex.IsMatch(groupName, @".*\([1-9][0-9]*\)$"))
            {
                var match = System.Text.RegularExpressions.Regex.Match(groupName, @"\([1-9][0-9]*\)$");
                // The substring skips the parentheses, so counter gets the number inside them.
                int.TryParse(groupName.Substring(match.Index + 1, match.Length - 2), out counter);

                groupName = groupName.Substring(0, match.Index) + "(" + (counter + 1).ToString() + ")";
            }
            else
            {
                groupName = groupName + "(" + counter.ToString() + ")";
            }

            bool valid = true;

            // Check if group name already exists
            do
            {
                valid = true;
                foreach (var group in Model.Instance.UserGroupList)
                {
                    if (group.Name.ToLower().Equals(groupName.ToLower()))
                    {
                        valid = false;
                        counter++;
                        var match = System.Text.RegularExpressions.Regex.Match(groupName, @"\([1-9][0-9]*\)$");
                        groupName = groupName.Substring(0, match.Index) + "(" + counter.ToString() + ")";

                        break;
                    }
                }
            } while (!valid);


            // create copy group
            var newGroup = Model.Instance.Client.CreateUserGroup(originalGroup);
            // The copy is created from the original first and then renamed, and the rename is sent
            // with UpdateUserGroup.
            newGroup.Name = groupName;

            Model.Instance.Client.UpdateUserGroup(newGroup);
        }
        #endregion

        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            UserGroupListbox.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            UserGroupListbox.CopySelected();
        }
    }

    /// <summary>
    /// Converts a user ID to that user's username for display only, because ConvertBack throws.
    /// </summary>
    internal class UseridToUsernameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The value must be a boxed long; the unboxing cast throws for any other type. An
            // unknown ID gives null.
            var user = DataModel.Instance.UserList.Get((long)value);
            if (user != null)
            {
                return user.Username;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Same as the username converter, but returns the user's legal name.
    /// </summary>
    internal class UseridToLegalnameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var user = DataModel.Instance.UserList.Get((long)value);
            if (user != null)
            {
                return user.LegalName;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
