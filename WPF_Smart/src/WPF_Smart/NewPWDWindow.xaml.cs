/*
 * A password dialog that checks the new password and its repetition against PWDPolicy.singleton on
 * every input change. The confirm button is enabled only when both pass the policy and match. When
 * the constructor flag asks for a new user, the old-password label and box are hidden and the
 * instructions use the "UserCreate" resource text. After ShowDialog returns true, the caller reads
 * NewPassword and OldPassword.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for NewPWDWindow.xaml
    /// </summary>
    public partial class NewPWDWindow : Window
    {
        bool isCreateForm;

        public NewPWDWindow(bool createUser)
        {
            InitializeComponent();

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            isCreateForm = createUser;

            // Create mode has no existing password to confirm, so the old-password row is
            // collapsed and the policy description is placed into the resource text.
            if (createUser)
            {
                Anweisung.Text = String.Format((String)FindResource("UserCreate"), PWDPolicy.singleton.getDescription());

                lbOldPassword.Visibility = Visibility.Collapsed;
                OldPWD.Visibility = Visibility.Collapsed;
            }
            else
            {
                Anweisung.Text = PWDPolicy.singleton.getDescription();
                String.Format((String)FindResource("UserEdit"), PWDPolicy.singleton.getDescription()); 

                OldPWD.Focus();
            }

            // Runs once before any input event, so the button state and field backgrounds already
            // match the empty fields.
            check();
        }

        public string NewPassword
        {
            get { return NewPWD.Password; }
        }

        public string OldPassword
        {
            get { return OldPWD.Password; }
        }

        private void check() 
        {
            bool validNew = PWDPolicy.singleton.isValid(NewPWD.Password);
            // The repetition counts as valid only if it also passes the policy and equals NewPWD
            // exactly, using case-sensitive ordinal string comparison.
            bool validRepeated = PWDPolicy.singleton.isValid(RepeatedPWD.Password) && NewPWD.Password == RepeatedPWD.Password;

            ChangePWDButton.IsEnabled = validNew && validRepeated;

            // A field that fails gets a tinted background, and a valid one goes back to white.
            NewPWD.Background = new SolidColorBrush(validNew ? Colors.White : Color.FromArgb(255, 241, 193, 193)); ;
            RepeatedPWD.Background = new SolidColorBrush(validRepeated ? Colors.White : Color.FromArgb(255, 241, 193, 193)); ;
        }

        private void InputChanged(object sender, RoutedEventArgs e)
        {
            check();
        }

        private void ChangePWDButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog then returns true, which tells the caller to read NewPassword and
            // OldPassword.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(Object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
