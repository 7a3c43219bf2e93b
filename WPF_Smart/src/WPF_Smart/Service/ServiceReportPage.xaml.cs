/*
 * Code-behind for the service report page. The constructor passes both report grids to the view
 * model held in DataContext. It also clears their record filters each time the data model reports
 * newly loaded data. Remaining handlers open hyperlinks externally, run the view model's load
 * command and copy grid content.
 */
using ElneRel.SmartDispo.DBLogic;
using Microsoft.Win32;
using System;
using System.Windows;
using WPF_Smart.Controls;

namespace WPF_Smart.Service
{
    /// <summary>
    /// Interaktionslogik für ServiceReportPage.xaml
    /// </summary>
    public partial class ServiceReportPage
    {
        #region Public Properties
        public ServiceReportPage()
        {
            InitializeComponent();

            ViewModel.ReportDataGrid = ReportDataGrid;
            ViewModel.ClosedReportDataGrid = ClosedReportDataGrid;            
            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
        }

        public ServiceReportModel ViewModel => (ServiceReportModel)DataContext;

        #endregion

        #region Event-handling methods
        /// <summary>
        /// Opens the link in the system's default handler. Start errors are ignored, and the event
        /// is always marked handled so the page does not navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            catch (Exception) { }
            e.Handled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Resets user-set filters so freshly loaded data is not hidden by filters from the
        /// previous data.
        /// </summary>
        private void Instance_OnDataLoaded()
        {
            ReportDataGrid.ClearCustomizations(Infragistics.Windows.DataPresenter.CustomizationType.RecordFilters);
            ClosedReportDataGrid.ClearCustomizations(Infragistics.Windows.DataPresenter.CustomizationType.RecordFilters);
        }

        private void CopyAllClick(object sender, RoutedEventArgs e)
        {
            ReportDataGrid.CopyAllCommand.Execute(this);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            ReportDataGrid.CopySelectedCommand.Execute(this);
        }
        #endregion
    }
}
