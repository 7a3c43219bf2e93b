// Stand-in for Infragistics.Windows.Controls and Infragistics.Windows.Selection, written from the
// SmartDispo client's calls.
namespace Infragistics.Windows.Controls
{
    /// <summary>
    /// How a field's filter text is matched against the cell text, ignoring case.
    /// </summary>
    public enum ComparisonOperator
    {
        StartsWith,
        Contains
    }

    /// <summary>
    /// Selection kind; Extended lets the user select several cells instead of whole records only.
    /// </summary>
    public enum SelectionType
    {
        Default,
        Extended
    }
}

namespace Infragistics.Windows.Selection
{
    /// <summary>
    /// An item the grid can select; records are.
    /// </summary>
    public interface ISelectableItem
    {
    }
}
