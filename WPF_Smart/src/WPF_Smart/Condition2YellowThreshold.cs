/*
 * Computes the yellow threshold of a service task condition: a float value for float intervals, or
 * a local date for time intervals. All settings come from the condition's ServiceType_Condition. A
 * missing threshold falls back to the percent, value or days default in Model.Instance.Config,
 * depending on the threshold type. Without an interval, the threshold itself is returned, or
 * BaseDate minus that many days. Any null or non-condition input gives null.
 */
using System;
using System.Windows.Data;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Converter for Datarecordstyle
    /// Value ServiceTask_Condition
    /// </summary>
    [ValueConversion(typeof(ServiceTask_Condition), typeof(string))]
    public class Condition2YellowThreshold
        : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;
            if (!(value is ServiceTask_Condition))
                return null;

            ServiceTask_Condition condition = value as ServiceTask_Condition;
            if (condition == null)
                return null;
            ServiceType_Condition servicetype_condition = condition.ServiceType_Condition;
            if (servicetype_condition == null)
                return null;

            double? Intervall = servicetype_condition.Intervall;
            double? ThresholdValue = servicetype_condition.ThresholdValue;

            // Festgelegte Date wird angezeigt
            if (Intervall == null || Intervall == 0)
            {
                if (ThresholdValue != null)
                {
                    // With a base date, the threshold counts as days before it: BaseDate 10 March
                    // and ThresholdValue 7 give 3 March, converted to local time.
                    if (condition.BaseDate != null && servicetype_condition.ThresholdValue != null)
                        return condition.BaseDate.Value.AddDays(-servicetype_condition.ThresholdValue.Value).ToLocalTime();
                    else
                        return servicetype_condition.ThresholdValue;
                }
                // With neither an interval nor a threshold, the configured value default is
                // returned as is.
                return Model.Instance.Config.ServiceThresholdValue;
            }

            // Kilometer oder Zeit
            if (servicetype_condition.IntervallUnit == IntervallUnits.iuFloatValue)
            {
                if (servicetype_condition.ThresholdType == ThresholdTypes.ttPercent)
                {
                    if (ThresholdValue == null)
                        ThresholdValue = Model.Instance.Config.ServiceThresholdPercent;

                    // Percent mode holds back the last share of the interval: an interval of 15000
                    // at 10 percent gives a difference of 1500, so the result is BaseValue +
                    // 13500.
                    var kmdifference = (Intervall.Value * ThresholdValue.Value / 100);
                    return condition.BaseValue + Intervall.Value - kmdifference;
                }
                else
                {
                    if (ThresholdValue == null)
                        ThresholdValue = Model.Instance.Config.ServiceThresholdValue;

                    // Absolute mode subtracts the threshold directly, and the result is a nullable
                    // double.
                    return condition.BaseValue + Intervall.Value - ThresholdValue;
                }
            }
            else
            {
                // Time-based conditions need a base date to count from; without one, null is
                // returned.
                if (condition.BaseDate == null)
                    return null;
                TimeSpan span = new TimeSpan();

                double intervall = 0;
                if (servicetype_condition.ThresholdType == ThresholdTypes.ttPercent)
                {
                    if (ThresholdValue == null)
                        ThresholdValue = Model.Instance.Config.ServiceThresholdPercent;
                    // Percent mode shortens the interval itself and leaves span at zero: 12 months
                    // at 25 percent leaves 9 months.
                    intervall = Intervall.Value * (1 - ThresholdValue.Value / 100);
                }
                else
                {
                    if (ThresholdValue == null)
                        ThresholdValue = Model.Instance.Config.ServiceThresholdDays;
                    intervall = Intervall.Value;
                    var hours = ThresholdValue * 24;
                    // Absolute mode keeps the full interval and turns the threshold into a span of
                    // days, which is subtracted below; the int cast drops fractional hours.
                    span = new TimeSpan(0, (int)hours.Value, 0, 0);
                }

                switch (servicetype_condition.IntervallUnit)
                {
                    case IntervallUnits.iuHours:
                        // Per-unit factors: hours multiply by 60 minutes, days by 24 hours, weeks
                        // by 7*24 hours.
                        span = new TimeSpan(0, 0, (int)(intervall * 60), 0) - span;
                        break;

                    case IntervallUnits.iuDays:
                        span = new TimeSpan(0, (int)(intervall * 24), 0, 0) - span;
                        break;

                    case IntervallUnits.iuWeeks:
                        span = new TimeSpan(0, (int)(intervall * 7 * 24), 0, 0) - span;
                        break;

                    // Months count as 30 days. Years, which are also the fallback for any other
                    // unit, count as 365 days. The int cast truncates, so 1.5 days becomes 36
                    // hours.
                    case IntervallUnits.iuMonths:
                        span = new TimeSpan(0, (int)(intervall * 30 * 24), 0, 0) - span;
                        break;

                    case IntervallUnits.iuYears:
                    default:
                        span = new TimeSpan(0, (int)(intervall * 365 * 24), 0, 0) - span;
                        break;
                }
                 

                // For example, an interval of 6 months with 14 threshold days gives 180 minus 14,
                // which places the date 166 days after BaseDate.
                return (condition.BaseDate.Value + span).ToLocalTime();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
