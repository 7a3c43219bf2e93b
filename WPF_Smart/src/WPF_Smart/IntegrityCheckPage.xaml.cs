/*
 * Code-behind for a page that runs integrity checks and lists their errors and warnings in two
 * grids, where the user can open the affected item or apply automatic solutions. The constructor
 * takes the view model from the XAML resources and gives it a back-reference to this page. Loading
 * the page initialises the checks, and the search button runs them. The solve and select buttons
 * first commit pending grid edits so that toggled checkboxes reach UseSolution.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für IntegrityCheckPage.xaml
    /// </summary>
    public partial class IntegrityCheckPage : UserControl
    {
        IntegrityCheckPageModel Viewmodel;
        public IntegrityCheckPage()
        {
            InitializeComponent();
            // FindResource throws if no resource has this key, and the cast fails if the resource
            // is of another type.
            Viewmodel = (IntegrityCheckPageModel)this.FindResource("Viewmodel");
            Viewmodel.parent = this;
        }

        private void StartSearchButton_Click(object sender, RoutedEventArgs e)
        {
            Viewmodel.Run();
        }

        private void ErrorGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel.SelectedErrorResult == null)
                return;

            // A result's own ShowAction takes precedence over ShowItem; marking the event handled
            // stops further handling of the double click.
            if (Viewmodel.SelectedErrorResult.ShowAction != null)
            {
                Viewmodel.SelectedErrorResult.ShowAction();
                e.Handled = true;
                return;
            }

            if (!Viewmodel.SelectedErrorResult.CanShowItem())
                return;

            Viewmodel.SelectedErrorResult.ShowItem();
            e.Handled = true;
        }

        private void WarningGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Viewmodel.SelectedWarningResult == null)
                return;

            if (!Viewmodel.SelectedWarningResult.CanShowItem())
                return;

            Viewmodel.SelectedWarningResult.ShowItem();
            e.Handled = true;
        }

        private void Integritycheckpanel_Loaded(object sender, RoutedEventArgs e)
        {
            Viewmodel.InitChecks();
        }

        private void SolveButton_Clicked(object sender, RoutedEventArgs e)
        {
            Model.Instance.setWaiting("Wende Lösungen an...");
            // Commits the row being edited, so a checkbox the user has just clicked counts when
            // UseSolution is read below.
            ErrorGrid.CommitEdit(DataGridEditingUnit.Row, true);
            List<IntegrityCheckResult> solvedRulesList = new List<IntegrityCheckResult>();
            foreach (IntegrityCheckResult res in Viewmodel.ErrorList)
            {
                if (res.HasAutoSolution && res.UseSolution)
                {
                    res.Solve();
                    solvedRulesList.Add(res);
                }
            }

            // Removal happens in a second loop because removing items inside the first foreach
            // would change the collection it enumerates.
            foreach (IntegrityCheckResult res in solvedRulesList)
            {
                Viewmodel.ErrorList.Remove(res);
            }
            ErrorGrid.Items.Refresh();
            Model.Instance.Finished();
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorGrid.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (IntegrityCheckResult res in Viewmodel.ErrorList)
            {
                // Only results that have an automatic solution get checked; all others are
                // cleared.
                res.UseSolution = res.HasAutoSolution;
            }
            ErrorGrid.Items.Refresh();
        }

        private void SelectNoButton_Click(object sender, RoutedEventArgs e)
        {
            ErrorGrid.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (IntegrityCheckResult res in Viewmodel.ErrorList)
            {
                res.UseSolution = false;
            }
            ErrorGrid.Items.Refresh();
        }
    }
}
