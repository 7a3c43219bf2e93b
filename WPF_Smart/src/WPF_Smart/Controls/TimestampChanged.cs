using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// What happened to a tracker timestamp of a list.
    /// </summary>
    public enum TimestampChangedActions
    {
        Added,
        Removed,
    }

    public delegate void TimestampChangedHandler(object sender, TrackerTimestamp timestamp, TimestampChangedActions action);
}
