namespace WPF_Smart.Evaluation
{
    /// <summary>
    /// How far back the history list reaches: 24 hours, 7 days, 4 weeks (30 days) or 3 months
    /// (90 days).
    /// </summary>
    public enum HistoryTimeFrames
    {
        tf24h,
        tf7d,
        tf4w,
        tf3m
    }
}
