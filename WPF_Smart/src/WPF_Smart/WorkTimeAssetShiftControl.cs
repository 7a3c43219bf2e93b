namespace WPF_Smart
{
    /// <summary>
    /// The work time shifts on the trackers' tab of the settings page: the shift editor, over the
    /// same shift list as the crews' one.
    /// </summary>
    public class WorkTimeAssetShiftControl : Controls.WorkTimeCrewShiftControl
    {
    }
}
