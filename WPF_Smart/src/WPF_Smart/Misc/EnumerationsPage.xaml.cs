/*
 * Code-behind for the enumerations page: it hands its grid to the view model and keeps the grid
 * grouped by EnumTypeKey. Each time the grid reports that its saved configuration has loaded, the
 * handler checks the first field layout's sort descriptions and makes EnumTypeKey a grouping if it
 * is not one already.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using WPF_Smart.Controls;
using WWS.Common;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using Infragistics.Windows.DataPresenter;


namespace WPF_Smart.Misc
{
    /// <summary>
    /// Interaction logic for EnumerationsPage.xaml
    /// </summary>
    public partial class EnumerationsPage : UserControl
    {
        public EnumerationsPage()
        {
            InitializeComponent();
            // ViewModel reads DataContext, so an EnumerationsViewModel must already be the
            // DataContext when the constructor runs; the view model uses this grid for search
            // matching and for clearing its selection.
            ViewModel.EnumerationsDataGrid = EnumerationsDataGrid;

            EnumerationsDataGrid.OnConfigLoaded += EnumerationsDataGrid_OnConfigLoaded;
        }

        private void EnumerationsDataGrid_OnConfigLoaded(object sender, EventArgs e)
        {
            if (EnumerationsDataGrid != null && EnumerationsDataGrid.FieldLayouts != null && EnumerationsDataGrid.FieldLayouts.Count > 0)
            {
                var fieldLayout = EnumerationsDataGrid.FieldLayouts[0];

                bool isGrouped = false;

                // A plain EnumTypeKey sort is removed and then replaced by a grouping below, while
                // an existing grouping is kept. The break after Remove matters because continuing
                // a foreach over a collection that was just changed would throw.
                foreach (var fsd in fieldLayout.SortedFields)
                {
                    if (fsd.FieldName == "EnumTypeKey")
                    {
                        if (!fsd.IsGroupBy)
                        {
                            // remove descriptions that are not grouped
                            fieldLayout.SortedFields.Remove(fsd);
                            break;
                        }
                        else
                        {
                            isGrouped = true;
                            break;
                        }
                    }
                }

                if (!isGrouped)
                {
                    // field is not grouped
                    fieldLayout.SortedFields.Add(new FieldSortDescription("EnumTypeKey", System.ComponentModel.ListSortDirection.Ascending, true));
                }
            }
        }

        public EnumerationsViewModel ViewModel
        {
            get { return DataContext as EnumerationsViewModel; }
        }

        private void CopyAllClick(object sender, RoutedEventArgs e)
        {
            // Both copy handlers pass the page as the command parameter to the grid's own copy
            // commands.
            this.EnumerationsDataGrid.CopyAllCommand.Execute(this);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            this.EnumerationsDataGrid.CopySelectedCommand.Execute(this);
        }
    }
}
