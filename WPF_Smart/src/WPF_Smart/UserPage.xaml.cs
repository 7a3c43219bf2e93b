/*
 * Code-behind for the user page. Once loaded, it gives the grids for active and archived users to
 * the UserPageModel found in DataContext and turns on extended cell selection in both grids. The
 * Delete key in either grid and the form's NewPersonnel event are both passed on to that model. If
 * DataContext is not a UserPageModel, these handlers do nothing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using Infragistics.Windows.DataPresenter.Events;
using ElneRel.SmartDispo.DBLogic.Config;
using Config = ElneRel.SmartDispo.DBLogic.Config;
using System.Windows.Input;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for UserPage.xaml
    /// </summary>
    public partial class UserPage : UserControl
    {
        public UserPage()
        {
            this.InitializeComponent();

            this.Loaded += UserPage_Loaded;
        }

        void UserPage_Loaded(object sender, RoutedEventArgs e)
        {
            dgActiveUsers.FieldLayoutSettings.SelectionTypeCell = Infragistics.Windows.Controls.SelectionType.Extended;
            dgArchivedUsers.FieldLayoutSettings.SelectionTypeCell = Infragistics.Windows.Controls.SelectionType.Extended;
            // The grids are handed over on Loaded rather than in the constructor, because the
            // DataContext is only read at that point.
            var model = DataContext as UserPageModel;
            if (model != null)
            {
                model.ActiveDataGrid = dgActiveUsers;
                model.ArchivedDataGrid = dgArchivedUsers;
            }
        }

        private void dgActiveUsers_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var model = DataContext as UserPageModel;
                if (model != null)
                {
                    // The same delete is used for both grids.
                    model.DeleteUser();
                }
            }
        }

        private void dgArchivedUsers_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var model = DataContext as UserPageModel;
                if (model != null)
                {
                    model.DeleteUser();
                }
            }
        }

        private void UserFormControl_NewPersonnel(object sender, RoutedEventArgs e)
        {
            var model = DataContext as UserPageModel;
            model?.SaveWithNewPersonnel();
        }
    }
}
