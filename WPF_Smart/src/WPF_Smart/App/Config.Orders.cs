namespace WPF_Smart
{
    /// <summary>
    /// Orders: how many working days ahead the picking lists and delivery notes are made.
    /// </summary>
    public partial class Config
    {
        public const string DAYSTOPICKING = "DAYSTOPICKING";
        public const string DAYSTODELIVERY = "DAYSTODELIVERY";

        /// <summary>
        /// Picking lists are made for what starts within so many working days.
        /// </summary>
        public int DaysToPicking
        {
            get { return (int)GetLong(DAYSTOPICKING, 2); }
            set { SetValue(DAYSTOPICKING, value.ToString(System.Globalization.CultureInfo.InvariantCulture), nameof(DaysToPicking)); }
        }

        /// <summary>
        /// Delivery notes are made for what starts within so many working days.
        /// </summary>
        public int DaysToDelivery
        {
            get { return (int)GetLong(DAYSTODELIVERY, 1); }
            set { SetValue(DAYSTODELIVERY, value.ToString(System.Globalization.CultureInfo.InvariantCulture), nameof(DaysToDelivery)); }
        }
    }
}
