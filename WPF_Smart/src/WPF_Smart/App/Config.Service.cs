using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Service: the thresholds that turn a service to "anstehend" when its trigger has none of its
    /// own; the defaults are those the business objects take without a value.
    /// </summary>
    public partial class Config
    {
        /// <summary>
        /// Days before the target date.
        /// </summary>
        public double ServiceThresholdDays
        {
            get { return GetDouble(ConfigurationNames.ServiceThresholdDays, 14d); }
            set { SetDouble(ConfigurationNames.ServiceThresholdDays, value, nameof(ServiceThresholdDays)); }
        }

        /// <summary>
        /// Share of the interval before the target.
        /// </summary>
        public double ServiceThresholdPercent
        {
            get { return GetDouble(ConfigurationNames.ServiceThresholdPercent, 0.1d); }
            set { SetDouble(ConfigurationNames.ServiceThresholdPercent, value, nameof(ServiceThresholdPercent)); }
        }

        /// <summary>
        /// Value before the target value, for triggers without an interval.
        /// </summary>
        public double ServiceThresholdValue
        {
            get { return GetDouble(ConfigurationNames.ServiceThresholdValue, 20d); }
            set { SetDouble(ConfigurationNames.ServiceThresholdValue, value, nameof(ServiceThresholdValue)); }
        }
    }
}
