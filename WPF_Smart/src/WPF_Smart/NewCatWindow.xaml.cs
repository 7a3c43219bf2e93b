/*
 * Collects a name for a new category in a modal dialog, and the caller reads it through catName
 * after Save sets DialogResult to true. After every text change, check() uses validName to
 * recolour the box and turn Save on or off. A name passes only if it is non-empty, has no leading
 * or trailing whitespace and matches no name anywhere in Model.Instance.CategoryTree.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für NewCatWindow.xaml
    /// </summary>
    public partial class NewCatWindow : Window
    {
        public NewCatWindow()
        {
            this.DataContext = this;
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            NewCatName.Focus();
            // Runs validation once at start, so the Save button and the box colour match the
            // initial text before the user types anything.
            check();
        }

        public string catName { get { return NewCatName.Text; } }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Depth-first recursive search that includes the node passed in, so the root's own name
        /// also counts as taken; string == is an exact, case-sensitive comparison, so "tools" does
        /// not clash with "Tools".
        /// </summary>
        bool checkName(string name, Category c)
        {
            if (c.Name == name)
                return true;
            foreach (Category child in c.Children)
                if (checkName(name, child))
                    return true;
            return false;
        }

        public bool validName
        {
            get
            {
                if (NewCatName.Text == null)
                    return false;
                string name = NewCatName.Text;
                if (name.Length < 1)
                    return false;
                // Rejects padded names: " Tools" trims to "Tools", which differs from the original
                // text, so it is invalid, while inner spaces as in "Hand Tools" pass.
                if (!name.Trim().Equals(name))
                    return false;
                if (checkName(name, Model.Instance.CategoryTree))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Invalid text turns the box light pink and disables Save, so DialogResult can only become
        /// true through Save when validName holds.
        /// </summary>
        void check()
        {
            if (validName)
            {
                NewCatName.Background = SystemColors.WindowBrush;
                SaveButton.IsEnabled = true;
            }
            else
            {
                NewCatName.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightPink);
                SaveButton.IsEnabled = false;
            }
        }

        private void NewCatName_TextChanged(object sender, TextChangedEventArgs e)
        {
            check();
        }
    }
}
