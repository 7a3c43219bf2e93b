using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The search field above a SmartDataGrid: the screens bind its Text to their SearchText and
    /// filter the grid's rows with it.
    /// </summary>
    public class SmartDataGridSearchBox : TextBox
    {
    }
}
