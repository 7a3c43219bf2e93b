/*
 * Maps each service state to a fixed German text through one dictionary, which serves both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// The text shown for a service state, and back; the service overview filters by these texts.
    /// </summary>
    [ValueConversion(typeof(ServiceStates), typeof(string))]
    public class ServiceStateToStringConverter
        : IValueConverter
    {
        /// <summary>
        /// Every state must have an entry here, and the texts must stay unique, or ConvertBack
        /// returns the first matching state.
        /// </summary>
        private static readonly Dictionary<ServiceStates, string> Texts = new Dictionary<ServiceStates, string>()
        {
            { ServiceStates.ssServiceOverdone, "Service überfällig!" },
            { ServiceStates.ssWarning, "Service anstehend." },
            { ServiceStates.ssOK, "Servicestatus OK." },
            { ServiceStates.ssNeedInput, "Eingaben erforderlich." },
            { ServiceStates.ssBeforeDate, "Servicetermin geplant." },
            { ServiceStates.ssAfterDate, "Servicetermin überfällig." },
            { ServiceStates.ssServiceInProgress, "Service in Bearbeitung." },
            { ServiceStates.ssExceeded, "Zeitüberschreitung." },
            { ServiceStates.ssNoServices, "Service beendet." }
        };

        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            // Null or any value that is not a service state gives an empty string.
            if (!(value is ServiceStates))
                return "";
            // A state missing from Texts throws KeyNotFoundException.
            return Texts[(ServiceStates)value];
        }

        /// <summary>
        /// An unknown text gives ssNoServices.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                    System.Globalization.CultureInfo culture)
        {
            // A value that is not a string compares as null, so it matches no text either.
            return Texts.FirstOrDefault(t => t.Value == value as string).Key;
        }
    }
}
