using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Creates a user: the user form of a new user (name, password after the password policy,
    /// groups) and, on save, the user stored by the server, which User then holds.
    /// </summary>
    public partial class NewUserWindow : Window
    {
        public static readonly DependencyProperty UserProperty =
            DependencyProperty.Register("User", typeof(User), typeof(NewUserWindow), new PropertyMetadata(null));

        public NewUserWindow()
        {
            InitializeComponent();
        }

        public User User
        {
            get { return (User)GetValue(UserProperty); }
            set { SetValue(UserProperty, value); }
        }

        /// <summary>
        /// The group IDs are taken from the groups picked in the form, as when an edited user is
        /// saved. A refused user stays in the window with the server's reason shown.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            User.UserGroups.Clear();
            if (User.UserGroupObjects != null)
            {
                foreach (UserGroup group in User.UserGroupObjects)
                    User.UserGroups.Add(group.UserGroupID);
            }

            User created = Model.Instance.Client.CreateUser(User);
            if (created == null)
            {
                MessageBox.Show(this, Model.Instance.Client.LastError_Message, Model.GetSR("UserPage_Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            User = created;
            DialogResult = true;
        }
    }
}
