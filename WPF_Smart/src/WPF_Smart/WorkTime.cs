/*
 * Holds a time as one double of hours from 0 to 36, whole numbers being hours and values above 24
 * meaning the following day. Hour, Minute and Second are not stored but derived from that double
 * by GetTime, and the setters write back through it and raise PropertyChanged via Notify.
 * Out-of-range input is ignored silently instead of throwing. Equality and ordering compare the
 * raw double, and adding or subtracting hours returns a new copy without range checks.
 */
using System;
using System.ComponentModel;

namespace WPF_Smart {
    /// <summary>
    /// gespeichert als Double
    /// ganze Zahlen sind Stunden
    /// 00:00:01 ist dann 1/3600
    ///
    /// Sonderfall 24 Stunden
    /// Sollte nicht mehr eingesetzt werden (WWS-2501)
    /// </summary>
    public class WorkTime : INotifyPropertyChanged {
        /// <summary>
        /// Upper bound in hours for constructors and setters; 36 is valid only as exactly 36:00:00.
        /// </summary>
        private const double MaxHoursPerDay = 36;

        #region private
        private double _Time;
        #endregion

        public WorkTime() {
        }

        /// <summary>
        /// Invalid parts leave the value at 0, e.g. (7, 30) gives 7.5 but (36, 1) gives 0.
        /// </summary>
        public WorkTime(int Hour, int Minute = 0, int Second = 0) {
            if(Hour >= 0 && Hour <= MaxHoursPerDay && Minute >= 0 && Minute < 60 && Second >= 0 && Second < 60) {
                if(!(Hour == MaxHoursPerDay && (Minute > 0 || Second > 0))) {
                    _Time = Hour + Minute / (double)60 + Second / (double)3600;
                }
            }
        }

        /// <summary>
        /// seit Mitternacht
        /// keinesfalls größer als ein Tag
        /// kein Überlauf
        /// </summary>
        /// <param name="SecondsFromMidnight"></param>
        public WorkTime(double SecondsFromMidnight) {
            // E.g. 5400 gives 1.5; a result above 36 or below 0 is replaced by 0, not clamped.
            _Time = SecondsFromMidnight / 60 / 60;
            if(_Time > MaxHoursPerDay) {
                _Time = 0;
            }
            if(_Time < 0) {
                _Time = 0;
            }
        }

        /// <summary>
        /// Takes only the time of day through SetTime, so the date is dropped and hours stay below
        /// 24.
        /// </summary>
        public WorkTime(DateTime dateTime) {
            SetTimeFromDateTime(dateTime);
        }

        /// <summary>
        /// kopierender Konstruktor
        /// </summary>
        /// <param name="time"></param>
        public WorkTime(WorkTime time) {
            // Copies only the value, not the PropertyChanged subscribers.
            _Time = time._Time;
        }

        public double Time {
            get { return _Time; }
            // Values outside 0..36 are dropped silently; notifications are raised only on a real
            // change.
            set {
                if(_Time != value) {
                    if(value < 0) {
                        return;
                    }

                    if(value > MaxHoursPerDay) {
                        return;
                    }
                    _Time = value;
                    Notify();
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for Time and the listed properties computed from it, since one
        /// change of the double can alter each of them.
        /// </summary>
        private void Notify() {
            NotifyPropertyChanged("Time");
            NotifyPropertyChanged("Hour");
            NotifyPropertyChanged("Minute");
            NotifyPropertyChanged("Second");
            NotifyPropertyChanged("HourMinString");
            NotifyPropertyChanged("SecondsFromMidnight");
        }

        /// <summary>
        /// Hour 36 is accepted only with zero minutes and seconds. Invalid input returns without
        /// change or notification, while valid input notifies even if the value is unchanged.
        /// </summary>
        public void SetTime(int Hour, int Minute = 0, int Second = 0) {
            if(Hour >= 0 && Hour <= MaxHoursPerDay && Minute >= 0 && Minute < 60 && Second >= 0 && Second < 60) {
                if(Hour == MaxHoursPerDay) {
                    if(Minute > 0 || Second > 0) {
                        return;
                    }
                }
                _Time = Hour + Minute / (double)60 + Second / (double)3600;
                Notify();
            }
        }

        /// <summary>
        /// Each part is floored from whole seconds; the stored value is first rounded to a
        /// microsecond so floating-point error just below a whole second does not lose it.
        /// </summary>
        public void GetTime(out int Hour, out int Minute, out int Second) {
            // E.g. 25.5 gives a total of 91800, so 25, 30 and 0; hours above 23 are not wrapped.
            long total = (long)Math.Floor(Math.Round(_Time * 3600.0, 6));
            Hour = (int)(total / 3600);
            Minute = (int)(total % 3600 / 60);
            Second = (int)(total % 60);
        }

        /// <summary>
        /// das Datum ist hier unwichtig. Wird in der Json - Serialisierung zum Demitteln gebraucht
        /// siehe auch GetAsDateTime()
        /// </summary>
        public void SetTimeFromDateTime(DateTime datetime) {
            SetTime(datetime.Hour, datetime.Minute, datetime.Second);
        }

        /// <summary>
        /// wirft ggf. Exception außerhalb gegültigen Wertebereichs
        /// </summary>
        /// <param name="baseday"></param>
        /// <returns></returns>
        public DateTime GetAsDateTime(DateTime baseday) {
            // Hours from 24 upward, next-day values included, make the DateTime constructor throw,
            // as it takes hours 0..23 only.
            return new DateTime(baseday.Year, baseday.Month, baseday.Day, Hour, Minute, Second);
        }

        public int Hour {
            get {
                GetTime(out var h, out _, out _);
                return h;
            }
            // Out-of-range values are ignored; setting the same hour again still notifies.
            set {
                if(value < 0) {
                    return;
                }
                if(value > MaxHoursPerDay) {
                    return;
                }
                // 36 is only valid on its own, so minutes and seconds are dropped.
                if(value == MaxHoursPerDay) {
                    _Time = MaxHoursPerDay;
                }
                else {
                    // Replaces the whole hour and keeps minutes and seconds, e.g. 7.5 with value 9
                    // gives 9.5.
                    GetTime(out _, out var m, out var s);
                    _Time = value + m / (double)60 + s / (double)3600;
                }
                Notify();
            }
        }

        public int Minute {
            get {
                GetTime(out _, out var m, out _);
                return m;
            }
            set {
                if(value < 0) {
                    return;
                }
                if(value >= 60) {
                    return;
                }
                GetTime(out var h, out var m, out var s);
                if(value == m) {
                    return;
                }
                // At hour 36 no minute but 0 is valid, so changes are refused.
                if(h == MaxHoursPerDay) {
                    return;
                }
                SetTime(h, value, s);
            }
        }

        public int Second {
            get {
                GetTime(out _, out _, out var s);
                return s;
            }
            set {
                if(value < 0) {
                    return;
                }
                if(value >= 60) {
                    return;
                }
                GetTime(out var h, out var m, out var s);
                if(value == s) {
                    return;
                }
                if(h == MaxHoursPerDay) {
                    return;
                }
                // E.g. 7:30:00 with value 15 becomes 7.5 + 15/3600 hours.
                SetTime(h, m, value);
            }
        }

        /// <summary>
        /// Hack: Ein Tag hat nur 24 Stunden
        /// 24:00 ist Sonderfall für Einsätze, die über Mitternacht gehen, sonst nicht benutzt!
        /// </summary>
        /// <returns></returns>
        public bool NextDay() {
            // Strictly above 24, so 24:00:00 stays on the same day while 24:00:01 is shown as
            // 0:00:01(+1).
            return _Time > 24;
        }

        /// <summary>
        /// Display-String: HH:MM:SS oder HH:MM:SS(+1), letzteres für den folgenden Tag
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // E.g. 25.5 gives "1:30:00(+1)"; the hour is not zero-padded.
            if(NextDay()) {
                return $"{(Hour - 24).ToString()}:{Minute:D2}:{Second:D2}(+1)";
            }
            return $"{Hour.ToString()}:{Minute:D2}:{Second:D2}";
        }

        public string HourMinString {
            get {
                if(NextDay()) {
                    return $"{(Hour - 24).ToString()}:{Minute:D2}(+1)";
                }
                return $"{Hour.ToString()}:{Minute:D2}";
            }
        }

        /// <summary>
        /// Uses the floored parts, so fractions of a second are dropped, and next-day values exceed
        /// a day, e.g. 25.5 gives 91800.
        /// </summary>
        public int SecondsFromMidnight { get { return (int)(Hour * 60 * 60 + Minute * 60 + Second); } }

        /// <summary>
        /// HHMMSS mit Hundertern (hhmmss)) gefüllt
        /// </summary>
        public string CompactString {
            // The hour is not reduced for the next day, e.g. 25.5 gives "253000".
            get { return $"{(Hour):D2}{Minute:D2}{Second:D2}"; }
            // Reads three two-digit groups, e.g. "073000" sets 7:30:00; a wrong length, an
            // unparsable group or an invalid part such as "076000" leaves the value unchanged.
            set {
                //typisch für neue Eingabe als String
                if(value.Length != 6) {
                    return;
                }
                if(!int.TryParse(value.Substring(0, 2), out var h)) {
                    return;
                }
                if(!int.TryParse(value.Substring(2, 2), out var m)) {
                    return;
                }
                if(!int.TryParse(value.Substring(4, 2), out var s)) {
                    return;
                }
                SetTime(h, m, s);
            }
        }

        /// <summary>
        /// Anzahl Sekunden bis zu einem Zeitpunkt t1
        /// kommt vor, z.B. bei Zeitberechnungen IVENA, wird benutzt
        /// in C# nicht benötigt, könnte in Stringerzeugung benutzt werden
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public int SecondsTo(WorkTime time) {
            // Argument order does not matter; the result is truncated, e.g. 8.0 and 7.5 give 1800.
            return (int)(Math.Abs(_Time - time._Time) * 3600);
        }

        /// <summary>
        /// Takes object, so == here compares references and does not recurse into the WorkTime
        /// operators.
        /// </summary>
        private static bool IsNull(object obj) {
            return obj == null;
        }


        /// <summary>
        /// Two nulls are equal and one null is not; otherwise the stored doubles must match
        /// exactly.
        /// </summary>
        public static bool operator ==(WorkTime t1, WorkTime t2) {
            if(IsNull(t1)) {
                return IsNull(t2);
            }
            if(IsNull(t2)) {
                return false;
            }
            return t1._Time == t2._Time;
        }

        public static bool operator !=(WorkTime t1, WorkTime t2) {
            if(IsNull(t1)) {
                return !IsNull(t2);
            }
            if(IsNull(t2)) {
                return true;
            }
            return !(t1._Time == t2._Time);
        }

        /// <summary>
        /// Any null operand gives false, so with a null both &lt; and &gt;= are false.
        /// </summary>
        public static bool operator >(WorkTime t1, WorkTime t2) {
            if(IsNull(t1)) {
                return false;
            }
            if(IsNull(t2)) {
                return false;
            }
            return t1._Time > t2._Time;
        }

        public static bool operator >(WorkTime t1, double t2) {
            if(IsNull(t1)) {
                return false;
            }
            return t1._Time > t2;
        }

        public static bool operator <(WorkTime t1, double t2) {
            if(IsNull(t1)) {
                return false;
            }
            return t1._Time < t2;
        }

        public static bool operator <(WorkTime t1, WorkTime t2) {
            if(IsNull(t1)) {
                return false;
            }
            if(IsNull(t2)) {
                return false;
            }
            return t1._Time < t2._Time;
        }

        public static bool operator >=(WorkTime t1, WorkTime t2) {
            if(IsNull(t1)) {
                return false;
            }
            if(IsNull(t2)) {
                return false;
            }
            return t1._Time >= t2._Time;
        }

        public static bool operator <=(WorkTime t1, WorkTime t2) {
            if(IsNull(t1)) {
                return false;
            }
            if(IsNull(t2)) {
                return false;
            }
            return t1._Time <= t2._Time;
        }
        /// <summary>
        /// Signed difference in hours, e.g. 9.5 minus 8 is 1.5; a null operand gives 0, as equal
        /// times do.
        /// </summary>
        public static double operator -(WorkTime t1, WorkTime t2) {
            if(IsNull(t1)) {
                return 0;
            }
            if(IsNull(t2)) {
                return 0;
            }
            return t1._Time - t2._Time;
        }
        /// <summary>
        /// Returns a new instance and leaves t1 unchanged; the result may lie outside 0..36, e.g.
        /// 30 + 10 gives 40 hours.
        /// </summary>
        public static WorkTime operator +(WorkTime t1, double hours) {
            if(IsNull(t1)) {
                return null;
            }
            var t = new WorkTime(t1);
            t._Time += hours;
            return t;
        }
        public static WorkTime operator -(WorkTime t1, double hours) {
            if(IsNull(t1)) {
                return null;
            }
            var t = new WorkTime(t1);
            t._Time -= hours;
            return t;
        }

        /// <summary>
        /// Vorhandendensein entscheidet
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) {
            // Null and non-WorkTime objects are unequal; otherwise this uses the same exact double
            // comparison as ==.
            var item = obj as WorkTime;

            if(item == null) {
                return false;
            }

            return this._Time == item._Time;
        }

        public override int GetHashCode() {
            // Based only on the stored double, consistent with Equals.
            return -20000929 + this._Time.GetHashCode();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notify
        /// </summary>
        /// <param name="propName"></param>
        public void NotifyPropertyChanged(string propName) {
            // Raises the event for any given name; without subscribers nothing happens.
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
