using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The form of a user group (its DataContext): name, administrator flag and the rights per
    /// resource type.
    /// </summary>
    public partial class UserGroupFormControl : UserControl
    {
        public static readonly DependencyProperty IsCreateFormProperty =
            DependencyProperty.Register("IsCreateForm", typeof(bool), typeof(UserGroupFormControl), new PropertyMetadata(false));

        public UserGroupFormControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True while the form shows a new group.
        /// </summary>
        public bool IsCreateForm
        {
            get { return (bool)GetValue(IsCreateFormProperty); }
            set { SetValue(IsCreateFormProperty, value); }
        }

        /// <summary>
        /// Puts the keyboard focus into the name, as when the form is opened for editing; after
        /// the layout, since the form has just been made visible.
        /// </summary>
        public void Refocus()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => tbName.Focus()));
        }
    }
}
