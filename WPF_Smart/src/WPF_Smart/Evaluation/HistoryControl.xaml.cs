/*
 * Connects the history view to its model. Once loaded, it gives the history grid to the
 * HistoryModel in its DataContext so the model's text search can read row values. The copy buttons
 * forward to the grid's own copy commands.
 */
using ElneRel.SmartDispo.DBLogic;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Evaluation
{
    /// <summary>
    /// Interaction logic for HistoryControl.xaml
    /// </summary>
    public partial class HistoryControl : UserControl
    {

        public HistoryControl()
        {
            InitializeComponent();

            Loaded += HistoryControl_Loaded;
        }

        /// <summary>
        /// The DataContext is checked at Loaded rather than in the constructor. If it is not a
        /// HistoryModel, the model gets no grid, and its search text then filters nothing out.
        /// </summary>
        private void HistoryControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext is HistoryModel model)
            {
                model.DataGrid= dgHistory;
            }
        }


        private void CopyAllClick(object sender, RoutedEventArgs e)
        {
            dgHistory.CopyAllCommand.Execute(this);
        }

        private void CopySelectedClick(object sender, RoutedEventArgs e)
        {
            dgHistory.CopySelectedCommand.Execute(this);
        }
    }
}
