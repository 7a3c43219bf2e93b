/*
 * A WPF form for editing a user that allows saving only when three checks pass: a username that is
 * not empty and unique among other users regardless of case, a non-empty name, and a password set
 * through the password dialog. Each check updates its own flag, tints the failing text box and
 * sets CanSave to the AND of all three flags. Replacing the bound User reruns the username check,
 * resolves the user's group ids into group objects and refills the job list from the locations.
 * The personnel button opens an employee picker that either links an employee or raises a bubbling
 * NewPersonnel event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ElneRel.SmartDispo.BusinessObjects;
using DBLogic = ElneRel.SmartDispo.DBLogic;


namespace WPF_Smart.Controls
{
public partial class UserFormControl : UserControl
{
    public static readonly DependencyProperty CanSaveProperty =
        DependencyProperty.Register("CanSave", typeof(bool), typeof(UserFormControl), new PropertyMetadata(false));

    public static readonly DependencyProperty IsCreateFormProperty =
        DependencyProperty.Register("IsCreateForm", typeof(bool), typeof(UserFormControl), new PropertyMetadata(false));

    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(UserFormControl), new PropertyMetadata(false));

    public static readonly DependencyProperty UserProperty =
        DependencyProperty.Register("User", typeof(User), typeof(UserFormControl), new PropertyMetadata(null, UserChangedCallback));

    /// <summary>
    /// Validity flags for username (ok1), name (ok2) and password (ok3); ok3 only becomes true
    /// after a confirmed password dialog on a create form, so CanSave stays false until then.
    /// </summary>
    private bool ok1, ok2, ok3;

    private ObservableCollection<UserJob> _UserJobList = new ObservableCollection<UserJob>();

    public UserFormControl()
    {
        // Set before InitializeComponent so bindings created while the XAML loads already see the
        // shared model.
        DataContext = Model.Instance;
        this.InitializeComponent();
        // User is still null here, so validUsername returns true and the username box starts
        // white.
        CheckKuerzel();
        lKuerzel.Focus();
    }

    private void lKuerzel_TextChanged(object sender, TextChangedEventArgs e)
    {
        CheckKuerzel();
    }

    /// <summary>
    /// Returns true for a null user; otherwise the lower-cased username must be non-empty and
    /// differ from every user with another UserID. Example: editing user 5 "Abc" against a list
    /// holding 5 "abc" and 7 "ABC" gives false because of user 7, while user 5 itself is skipped.
    /// </summary>
    public bool validUsername(User user)
    {
        if (user == null)
        {
            return true;
        }

        var username = user.Username.ToLower();
        bool ok = username.Length > 0;
        int i;
        var c = DBLogic.DataModel.Instance.UserList.Count();

        for (i = 0; i < c; i++)
        {
            if (DBLogic.DataModel.Instance.UserList[i].UserID != user.UserID &&
                DBLogic.DataModel.Instance.UserList[i].Username.ToLower() == username)
            {
                ok = false; //no duplicate username
            }
        }

        return ok;
    }
    
    private void CheckKuerzel()
    {
        ok1 = validUsername(User);
        // White when valid, light red when invalid; the same tint is used for the name box.
        lKuerzel.Background = new SolidColorBrush(ok1 ? Colors.White : Color.FromArgb(255, 241, 193, 193));
        CanSave = ok1 && ok2 && ok3;
    }

    private void lName_TextChanged(object sender, TextChangedEventArgs e)
    {
        // ok2 changes only on a name text change, so it stays false until the name box raises
        // TextChanged.
        ok2 = lName.Text.Length > 0;
        lName.Background = new SolidColorBrush(ok2 ? Colors.White : Color.FromArgb(255, 241, 193, 193));
        CanSave = ok1 && ok2 && ok3;
    }

    public bool CanSave {
        get => (bool)GetValue(CanSaveProperty);
        set => SetValue(CanSaveProperty, value);
    }

    public bool IsCreateForm
    {
        get => (bool)GetValue(IsCreateFormProperty);
        set => SetValue(IsCreateFormProperty, value);
    }

    public bool IsReadOnly
    {
        get => (bool)GetValue(IsReadOnlyProperty);
        set => SetValue(IsReadOnlyProperty, value);
    }

    public User User
    {
        get => (User)GetValue(UserProperty);
        set => SetValue(UserProperty, value);
    }

    /// <summary>
    /// Runs whenever User is replaced, so the username check, the group objects and the job list
    /// always match the bound user.
    /// </summary>
    private static void UserChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((UserFormControl)d).CheckKuerzel();
        ((UserFormControl)d).CorrectUserGroupObjects();
        ((UserFormControl)d).UpdateUserJobs();
    }

    /// <summary>
    /// Looks up each group id of the user in the data model's group list and drops ids it cannot
    /// find; with a null user or no ids it returns early and leaves UserGroupObjects untouched.
    /// Example: ids {1, 9} where 9 is unknown yield a list holding only group 1.
    /// </summary>
    private void CorrectUserGroupObjects()
    {
        if (User == null)
        {
            return;
        }
        if (User.UserGroups == null)
        {
            return;
        }
        if (User.UserGroups.Count == 0)
        {
            return;
        }

        var list = new List<UserGroup>();

        foreach (long item in User.UserGroups)
        {
            UserGroup userGroup = DBLogic.DataModel.Instance.UserGroupList.Get(item);

            if (userGroup != null)
            {
                list.Add(userGroup);
            }
        }

        User.UserGroupObjects = list;
    }

    private void bNewPWD_Click(object sender, RoutedEventArgs e)
    {
        // The dialog opens only on a create form with a user; in any other case the click does
        // nothing.
        if (User != null && IsCreateForm)
        {
            var win = new NewPWDWindow(IsCreateForm);
            if (win.ShowDialog() == true)
            {
                User.Password = win.NewPassword;
                ok3 = true;
                CanSave = ok1 && ok2 && ok3;
            }
        }
    }
    
    public ObservableCollection<UserJob> UserJobList
    {
        get => _UserJobList;
        set
        {
            // Null is ignored, so UpdateUserJobs can always call Clear on the list.
            if (value != null)
            {
                _UserJobList = value;
            }
        }
    }
    
    public class UserJob
    {
        public long LocationID { get; set; } = default;

        public string LocationName => Model.Instance.GetLocation(LocationID)?.Name;

        public string UserRole { get; set; } = default;

        public int UserFunction { get; set; } = default;

        public string UserFunctionName
        {
            get
            {
                // The stored int is cast to LocationContactFunctions and turned into display text
                // by Resource2StringConverter; the result is null if the converter returns null.
                var lcf = (LocationContactFunctions)UserFunction;
                return new Resource2StringConverter().Convert(lcf, null, lcf, null)?.ToString();
            }
        }
    }
    
    /// <summary>
    /// Updates the list with all opened entries
    /// </summary>
    public void UpdateUserJobs()
    {
        this.UserJobList.Clear();

        if (User == null)
        {
            return;
        }

        foreach (Location location in Model.Instance.LocationList)
        {
            // Skips null locations and those whose end date is set and already past; locations
            // without an end date are kept. Example: an end date of yesterday is skipped, while no
            // end date is listed.
            if (location == null 
                || location.EndDateLocal.HasValue && (!location.EndDateLocal.HasValue || location.EndDateLocal < DateTime.Now))
            {
                continue;
            }
            foreach (Location_Contact contact in location.ContactPersons)
            {
                // Adds one row per matching contact entry, so a user listed twice at one location
                // gets two rows.
                if (contact.UserID == this.User.UserID)
                {
                    this.UserJobList.Add(new UserJob
                    {
                        LocationID = location.LocationID,
                        UserRole = contact.UserRole,
                        UserFunction = contact.UserFunction
                    });
                }
            }
        }
    }

    private void ConnectPersonel_Click(object sender, RoutedEventArgs e)
    {
        var win = new EmployeeSelectWindow();
        win.CurrentUser = User;

        // Without a linked employee the picker search is prefilled with the surname; otherwise the
        // selection is queued at Background priority, so it runs inside ShowDialog's message loop
        // once the window is up.
        if (User.Employee == null)
        {
            win.EmployeeListC.viewmodel.SearchText = User.Surname;
        }
        else
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { win.SelectedEmployee = User.Employee; }));
        }

        win.ShowDialog();
        // A request for a new employee wins: the event is raised and EmployeeID is left unchanged.
        if(win.JumpToNew)
        {
            RaiseNewPersonnelEvent();
            return;
        }
        if (win.SelectedEmployee != null)
        {
            User.EmployeeID = win.SelectedEmployee.EmployeeID;
        }
    }

    /// <summary>
    /// notify if new personnel is requested
    /// </summary>
    public event RoutedEventHandler NewPersonnel
    {
        add => AddHandler(NewPersonnelEvent, value);
        remove => RemoveHandler(NewPersonnelEvent, value);
    }

    /// <summary>
    /// Raises a RoutedEvent to notify that new personnel is requested
    /// </summary>
    private void RaiseNewPersonnelEvent()
    {
        var args = new RoutedEventArgs(NewPersonnelEvent);
        RaiseEvent(args);
    }

    /// <summary>
    /// Bubble routing lets handlers on ancestor elements receive the request.
    /// </summary>
    public static readonly RoutedEvent NewPersonnelEvent = EventManager.RegisterRoutedEvent("NewPersonnel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserFormControl));

    private void userEditForm_Loaded(object sender, RoutedEventArgs e)
    {
        // On every Loaded, expert mode is checked only when the config allows it and this is a
        // create form; otherwise it is explicitly unchecked.
        if (Model.Instance.Config.AllowExpertMode && IsCreateForm)
        {
            ExpertMode.IsChecked = true;
        }
        else
        {
            ExpertMode.IsChecked = false;
        }
    }
}
}
