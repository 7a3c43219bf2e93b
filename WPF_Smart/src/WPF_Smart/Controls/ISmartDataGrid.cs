using System.Collections.Generic;
using System.Windows.Input;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// What the view models may do with a data grid (SmartDataGrid) that the view hands them:
    /// read the displayed text of a row for the search, clear the selection, and reach the grid's
    /// field chooser, save and print commands.
    /// </summary>
    public interface ISmartDataGrid
    {
        /// <summary>
        /// The displayed values of the row that shows the given data item, one per visible field.
        /// </summary>
        IEnumerable<string> GetRowValues(object dataItem);

        void ClearSelection();

        void ShowFieldChooser();

        ICommand SaveCommand { get; }

        ICommand PrintCommand { get; }
    }
}
