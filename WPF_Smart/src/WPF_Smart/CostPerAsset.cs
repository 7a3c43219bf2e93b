/*
 * Holds one row of per-asset cost figures: identifying text for payer, location, ERP and name,
 * nullable hour and cost values, a preformatted cost string, a flag for insufficient data and a
 * font-weight string for display.
 */
namespace WPF_Smart
{
    public class CostPerAsset
    {
        public string Payer { get; set; }
        public string Location { get; set; }
        public string ERP { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable doubles let a row hold no value, which is distinct from zero.
        /// </summary>
        public double? WorkHours { get; set; }
        public double? Hours { get; set; }
        public double? HoursAvail { get; set; }
        public double? HoursOP { get; set; }
        public double? HoursOPStart { get; set; }
        public double? HoursOPEnd { get; set; }
        public double? HoursAC { get; set; }
        public double? HoursACStart { get; set; }
        public double? HoursACEnd { get; set; }
        public double? SumHours { get; set; }
        public double? Costs { get; set; }
        public string CostString { get; set; }
        public double? CostsAvg { get; set; }
        public bool NotEnoughData { get; set; }
        public string FontWeight { get; set; }
    }
}
