using System;
using System.Linq;

namespace WPF_Smart
{
	/// <summary>
	/// Contains information about snap from times.
	/// 
	/// If creating or modifying tasks or unavailabilities
	/// this time can be snapped to specific times. For example 5 minute boundaries.
	/// This class holds the selected snap to time.
	/// </summary>
    public class SnapTo
    {
        private static SnapTo singleton = new SnapTo();

        /// <summary>
        /// Get the singleton object.
        /// </summary>
        /// <returns,>The singleton object.</returns>
        public static SnapTo Instance
        {
            get
            {
                return singleton;
            }
        }

        private SnapTo()
        {
                
        }

        /// <summary>
        /// selected type of snappin.
        /// </summary>
        public enum SnapToType
        {
            /// <summary>
            /// do not do any snapping.
            /// </summary>
            STT_FREE,
            /// <summary>
            /// round to full minutes.
            /// </summary>
            STT_MINUTES,
            /// <summary>
            /// round to full 5 minutes.
            /// </summary>
            STT_5MIN,
            /// <summary>
            /// round to full 10 minutes.
            /// </summary>
            STT_10MIN,
            /// <summary>
            /// round to full 15 minutes.
            /// </summary>
            STT_15MIN,
            /// <summary>
            /// round to full 30 minutes.
            /// </summary>
            STT_30MIN,
            /// <summary>
            /// round to full hours.
            /// </summary>
            STT_HOURS,
            /// <summary>
            /// round to full 4 hours.
            /// </summary>
            STT_4HOURS,
            /// <summary>
            /// round to full halfday.
            /// </summary>
            STT_HALFDAY,
            /// <summary>
            /// round to days.
            /// </summary>
            STT_DAYS,
            /// <summary>
            /// round to worktime.
            /// </summary>
            STT_WORKTIME
        }

        /// <summary>
        /// Rounds to the nearest multiple of minutes counted from midnight of the same day, with
        /// halves going up. Example: 10:07 with 5 gives 607 / 5 + 0.5 = 121.9, floor 121, times 5 =
        /// 605 minutes, which is 10:05; 10:08 gives 610, which is 10:10.
        /// </summary>
        static private DateTime Rounded(DateTime from, int minutes)
        {
            DateTime dayBasis = from.Date;
            // Only the time of day is measured, so snapping never crosses to a grid based on an
            // earlier day, though a result can land on the next midnight (23:50 with 60 gives
            // 24:00).
            var fromMinutes = (from - dayBasis).TotalMinutes;

            // Floor of value plus 0.5 rounds halves up; Math.Round would use banker's rounding and
            // send some exact halves down.
            double snapToMinutesDouble = Math.Floor(fromMinutes / (double)minutes + 0.5) * (double)minutes;

            return dayBasis.AddMinutes(snapToMinutesDouble);
        }
        
        /// <summary>
        /// Round the time.
        /// </summary>
        /// <param name="dt">Time to round.</param>
        /// <param name="snapto">Rounding time.</param>
        /// <returns>The Rounded time.</returns>
        static public DateTime Rounded(DateTime dt, TimeSpan snapto)
        {
            // Spans are rounded to whole minutes, so 90 seconds becomes 2 minutes. Spans that
            // round to zero minutes or below return the time unchanged, which also keeps the
            // division by minutes from seeing zero.
            int minutes = (int)Math.Round(snapto.TotalMinutes);
            if (minutes > 0)
            {
                return Rounded(dt, minutes);
            }
            return dt;
        }

        /// <summary>
        /// Get the selected snap to type.
        /// </summary>
        public SnapToType Type { get; set; }

        /// <summary>
        /// get the snapped time value of "from".
        /// </summary>
        /// <param name="from">Time to round.</param>
        /// <param name="startEndOrAnything">direction when rounding work time.</param>
        /// <returns>Rounded time value.</returns>
        public DateTime Snapped(DateTime from, int startEndOrAnything)
        {
            // Free, an unknown type and a work time mode that finds no limit all fall through to
            // return the time unchanged.
            switch (Type)
            {
                case SnapToType.STT_FREE:
                    break;
                case SnapToType.STT_MINUTES:
                    return Rounded(from, 1);
                case SnapToType.STT_5MIN:
                    return Rounded(from, 5);
                case SnapToType.STT_10MIN:
                    return Rounded(from, 10);
                case SnapToType.STT_15MIN:
                    return Rounded(from, 15);
                case SnapToType.STT_30MIN:
                    return Rounded(from, 30);
                case SnapToType.STT_HOURS:
                    return Rounded(from, 60);
                case SnapToType.STT_4HOURS:
                    return Rounded(from, 4 * 60);
                case SnapToType.STT_HALFDAY:
                    return Rounded(from, 12 * 60);
                case SnapToType.STT_DAYS:
                    return Rounded(from, 24 * 60);
                case SnapToType.STT_WORKTIME:
                    // startEndOrAnything is only used in work time mode and passed on to pick the
                    // limit; a null result means no limit was found on that day.
                    DateTime? next = Workdays.global.GetNextWorktimeLimitOnDay(from, startEndOrAnything);
                    if (next != null)
                    {
                        return next.Value;
                    }
                    break;
            }
            return from;
        }
    }
}
