using System.Windows.Input;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The commands of a timeline row's context menu. They act on the selected span
    /// (Model.SelectedTimeLineSpan) and the row the menu was opened on
    /// (Model.GlobalCurrentTimeLineControl); ScrollListControl binds them.
    /// </summary>
    public static class TimeLineCommands
    {
        public static readonly RoutedUICommand EditTimeSpan = new RoutedUICommand("Bearbeiten", "EditTimeSpan", typeof(TimeLineCommands));
        public static readonly RoutedUICommand MoveTimeSpan = new RoutedUICommand("Hierher verschieben", "MoveTimeSpan", typeof(TimeLineCommands));
        public static readonly RoutedUICommand MoveFixedTimeSpan = new RoutedUICommand("In diese Zeile verschieben", "MoveFixedTimeSpan", typeof(TimeLineCommands));
        public static readonly RoutedUICommand CopyTimeSpan = new RoutedUICommand("Hierher kopieren", "CopyTimeSpan", typeof(TimeLineCommands));
        public static readonly RoutedUICommand CopyFixedTimeSpan = new RoutedUICommand("In diese Zeile kopieren", "CopyFixedTimeSpan", typeof(TimeLineCommands));
        public static readonly RoutedUICommand DeleteSpan = new RoutedUICommand("Löschen", "DeleteSpan", typeof(TimeLineCommands));
        public static readonly RoutedUICommand SplitSpan = new RoutedUICommand("Hier teilen", "SplitSpan", typeof(TimeLineCommands));
        public static readonly RoutedUICommand JoinSpans = new RoutedUICommand("Mit diesem Zeitraum verbinden", "JoinSpans", typeof(TimeLineCommands));
    }
}
