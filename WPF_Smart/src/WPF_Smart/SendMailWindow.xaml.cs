/*
 * A modal WPF dialog that gathers a recipient address and name, a subject, a plain-text body and
 * an optional entity for an e-mail. The constructor builds the list of selectable users from the
 * shared model. Picking a user in a combo box copies that user's address and legal name into the
 * recipient fields. The send button closes the dialog with a true result only when an address is
 * present, and the cancel button closes it with false. All fields are dependency properties on the
 * window, so a caller can set or read them around the dialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using BusinessObjects = ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für SendMailWindow.xaml.
    /// </summary>
    public partial class SendMailWindow : Window
    {
        /// @exclude
        public static readonly DependencyProperty ToMailProperty =
            DependencyProperty.Register("ToMail", typeof(string),
            typeof(SendMailWindow), new PropertyMetadata(""));

        /// @exclude
        public static readonly DependencyProperty ToNameProperty =
            DependencyProperty.Register("ToName", typeof(string),
            typeof(SendMailWindow), new PropertyMetadata(""));

        /// @exclude
        public static readonly DependencyProperty SubjectProperty =
            DependencyProperty.Register("Subject", typeof(string),
            typeof(SendMailWindow), new PropertyMetadata(""));

        /// @exclude
        public static readonly DependencyProperty PlainContentProperty =
            DependencyProperty.Register("PlainContent", typeof(string),
            typeof(SendMailWindow), new PropertyMetadata(""));

        /// @exclude
        public static readonly DependencyProperty AttachedEntityProperty =
            DependencyProperty.Register("AttachedEntity", typeof(BusinessObjects.EntityBase),
            typeof(SendMailWindow), new PropertyMetadata(null));

        /// @exclude
        public static readonly DependencyProperty UsersProperty =
            DependencyProperty.Register("Users", typeof(List<BusinessObjects.User>),
            typeof(SendMailWindow), new PropertyMetadata(null));

        /// <summary>
        /// Initialisiert eine neue Instanz der Klasse <see cref="SendMailWindow"/>.
        /// </summary>
        public SendMailWindow()
        {
            this.InitializeComponent();

            // A new list is built rather than storing the model's list, so users added to the
            // model later don't appear in this dialog.
            List<BusinessObjects.User> users = new List<BusinessObjects.User>();
            // Reads the shared model once, at construction; the Users property stays null until
            // this loop finishes.
            foreach (BusinessObjects.User user in Model.Instance.UserList)
            {
                // Only users who can actually receive mail are offered: they need a non-blank
                // address and must be neither archived nor read-only. For example, a user with
                // EMail "   " is skipped.
                if (!String.IsNullOrWhiteSpace(user.EMail) && !user.IsArchived && !user.IsReadonly)
                {
                    users.Add(user);
                }
            }
            // Assigning through the dependency property raises change notification, so any binding
            // on Users sees the filtered list.
            this.Users = users;
        }

        /// <summary>
        /// Liefert oder setzt den Empfänger.
        /// </summary>
        public string ToMail
        {
            set
            {
                this.SetValue(ToMailProperty, value);
            }
            get
            {
                return (string)this.GetValue(ToMailProperty);
            }
        }

        /// <summary>
        /// Liefert oder setzt den Namen des Empfänger.
        /// </summary>
        public string ToName
        {
            set
            {
                this.SetValue(ToNameProperty, value);
            }
            get
            {
                return (string)this.GetValue(ToNameProperty);
            }
        }

        /// <summary>
        /// Liefert oder setzt den Betreff.
        /// </summary>
        public string Subject
        {
            set
            {
                this.SetValue(SubjectProperty, value);
            }
            get
            {
                return (string)this.GetValue(SubjectProperty);
            }
        }

        /// <summary>
        /// Liefert oder setzt den Text.
        /// </summary>
        public string PlainContent
        {
            set
            {
                this.SetValue(PlainContentProperty, value);
            }
            get
            {
                return (string)this.GetValue(PlainContentProperty);
            }
        }

        /// <summary>
        /// Liefert oder setzt die Entity, die angehangen wird.
        /// </summary>
        public BusinessObjects.EntityBase AttachedEntity
        {
            set
            {
                this.SetValue(AttachedEntityProperty, value);
            }
            get
            {
                return (BusinessObjects.EntityBase)this.GetValue(AttachedEntityProperty);
            }
        }

        /// <summary>
        /// Liefert oder setzt die Users.
        /// </summary>
        public List<BusinessObjects.User> Users
        {
            get
            {
                // Default metadata is null, so this returns null only if read before the
                // constructor has assigned the list.
                return (List<BusinessObjects.User>)this.GetValue(UsersProperty);
            }
            set
            {
                this.SetValue(UsersProperty, value);
            }
        }

        /// @exclude
        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return false.
            this.DialogResult = false;
        }

        /// @exclude
        private void BtSend_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input counts as empty, so "  " is rejected and the window stays open
            // for correction.
            if (String.IsNullOrWhiteSpace(this.ToMail))
            {
                MessageBox.Show("Bitte geben Sie eine E-Mail Adresse ein!");
                return;
            }
            // Only a non-blank address reaches this point; its format is not checked here.
            this.DialogResult = true;
        }

        /// @exclude
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // A cleared selection gives null here, which leaves any address typed by hand
                // unchanged.
                BusinessObjects.User user = comboBox.SelectedItem as BusinessObjects.User;
                if (user != null)
                {
                    // Picking a user overwrites both recipient fields, replacing any text entered
                    // manually.
                    this.ToMail = user.EMail;
                    this.ToName = user.LegalName;
                }
            }
        }
    }
}
