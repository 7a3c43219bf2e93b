namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// The TrackerStatus values of tracker timestamps as the tracking lists name them: a QR
    /// tracker's asset is picked up (Hochgenommen, the default status of a location stamp) or
    /// shows a position, is set down (Abgesetzt, locked at a location) or transported (unlocked),
    /// or the stamp reports a longer event with extended data (VorgangLang).
    /// </summary>
    public static class TrackerTimestampStatus
    {
        public const int Hochgenommen = (int)TrackerStatus.tsDefault;
        public const int Position = (int)TrackerStatus.tsPosition;
        public const int Abgesetzt = (int)TrackerStatus.tsLockAsset;
        public const int Transport = (int)TrackerStatus.tsUnlockAsset;
        public const int VorgangLang = (int)TrackerStatus.tsExtendedData;
    }
}
