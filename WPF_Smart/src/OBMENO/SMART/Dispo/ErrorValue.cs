namespace TDXLibrary
{
    /// <summary>
    /// The server's error values that the client checks in LastError_Status.
    /// </summary>
    public static class ErrorValue
    {
        /// <summary>
        /// A planning overlaps another one of the same employee or crew (-514).
        /// </summary>
        public const int OverlappingTimespans = ElneRel.SmartDispo.DBLogic.ErrorCodes.OverlappingTimespans;
    }
}
