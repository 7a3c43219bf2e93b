/*
 * Edits a nullable DateTime as two parts, a date (DisplayDateTime) and a time text (DisplayTime),
 * with SelectedDateTime as the combined value. The property callbacks feed each other: a new
 * SelectedDateTime is split into both display parts, and a new date or a parsable time text is
 * merged back into SelectedDateTime. The externChange flag suppresses the echo while one callback
 * writes the others. The tbTime handlers clean up typed time text as it changes and complete it on
 * Enter, and ValueChanged bubbles up when the combined value is set or is changed by picking a
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für DateTimeControl.xaml
    /// </summary>
    public partial class DateTimeControl : UserControl
    {
        public DateTimeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While externChange is set, the update came from this control's own callbacks and is not
        /// pushed back. That breaks the loop SelectedDateTime → DisplayDateTime → SelectedDateTime.
        /// ValueChanged is raised for changes that pass this guard, and by the DisplayDateTime
        /// callback when a picked date changes the value.
        /// </summary>
        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register("SelectedDateTime", typeof(DateTime?),
                                                                                        typeof(DateTimeControl),
            new PropertyMetadata(null, (o, e) =>
                    {
                        // Splits the new value into its date and a 24-hour time text, because the
                        // HH format gives 00 to 23.
                        var dt = o as DateTimeControl;
                        if (!dt.externChange)
                        {
                            dt.externChange = true;
                            DateTime? value = (DateTime?)e.NewValue;
                            if (value.HasValue)
                            {
                                dt.DisplayDateTime = value.Value;
                                if (dt.ShowSeconds)
                                    dt.DisplayTime = value.Value.ToString(@"HH\:mm\:ss");
                                else
                                    dt.DisplayTime = value.Value.ToString(@"HH\:mm");
                            }
                            else
                            {
                                dt.DisplayDateTime = null;
                                dt.DisplayTime = null;
                            }
                            dt.externChange = false;
                            // Raised after the guard is cleared, for every change that passes the
                            // guard, including a change to null.
                            dt.RaiseValueChangedEvent();
                        }
                    }));

        public DateTime? SelectedDateTime
        {
            get { return (DateTime?)GetValue(SelectedDateTimeProperty); }
            set { SetValue(SelectedDateTimeProperty, value); }
        }


        public static readonly DependencyProperty ShowSecondsProperty = DependencyProperty.Register("ShowSeconds", typeof(bool),
                                                                                        typeof(DateTimeControl),
            new PropertyMetadata(true, (o, e) =>
                    {
                        // Only the SelectedDateTime callback formats the time text, so the value
                        // is set to null and back to redo it. Both steps pass the guard, so
                        // ValueChanged fires twice.
                        var dt = o as DateTimeControl;
                        if (dt.SelectedDateTime != null)
                        {
                            DateTime? refresh = dt.SelectedDateTime;
                            dt.SelectedDateTime = null;
                            dt.SelectedDateTime = refresh;
                        }
                    }));
        public bool ShowSeconds
        {
            get { return (bool)GetValue(ShowSecondsProperty); }
            set { SetValue(ShowSecondsProperty, value); }
        }


        public static readonly DependencyProperty ShowClearButtonProperty = DependencyProperty.Register("ShowClearButton", typeof(bool),
                                                                                        typeof(DateTimeControl),
            new PropertyMetadata(false));
        public bool ShowClearButton
        {
            get { return (bool)GetValue(ShowClearButtonProperty); }
            set { SetValue(ShowClearButtonProperty, value); }
        }


        public static readonly DependencyProperty DisableTimeProperty = DependencyProperty.Register("DisableTime", typeof(bool),
                                                                                        typeof(DateTimeControl),
            new PropertyMetadata(false));
        public bool DisableTime
        {
            get { return (bool)GetValue(DisableTimeProperty); }
            set
            {
                SetValue(DisableTimeProperty, value);
            }
        }



        public static readonly DependencyProperty DisplayDateTimeProperty = DependencyProperty.Register("DisplayDateTime", typeof(DateTime?),
                                                                                typeof(DateTimeControl),
            new PropertyMetadata(null, (o, e) =>
            {
                var dt = o as DateTimeControl;
                if (!dt.externChange)
                {
                    // A date change from outside the guard is merged with the time currently in
                    // DisplayTime; a null date leaves SelectedDateTime as it was.
                    dt.externChange = true;
                    DateTime? dtVal = (DateTime?)e.NewValue;
                    DateTime? before = dt.SelectedDateTime;
                    if (dtVal != null)
                    {
                        TimeSpan ts;
                        // TryParse leaves ts at zero when it fails, so missing or unparsable text
                        // gives midnight and the text is reset to "00:00". That write runs the
                        // DisplayTime callback, which sets the same midnight value.
                        if (!TimeSpan.TryParse(dt.DisplayTime, out ts))
                            dt.DisplayTime = "00:00";
                        dt.SelectedDateTime = new DateTime(dtVal.Value.Year, dtVal.Value.Month, dtVal.Value.Day,
                                                                    ts.Hours, ts.Minutes, ts.Seconds);
                    }
                    dt.externChange = false;
                    // Raised only when the combined value really changed, so picking the same day
                    // again raises nothing.
                    if (dt.SelectedDateTime != before)
                        dt.RaiseValueChangedEvent();
                }
            }));
        public DateTime? DisplayDateTime
        {
            get { return (DateTime?)GetValue(DisplayDateTimeProperty); }
            set { SetValue(DisplayDateTimeProperty, value); }
        }

        public static readonly DependencyProperty DisplayTimeProperty = DependencyProperty.Register("DisplayTime", typeof(string),
                                                                                        typeof(DateTimeControl),
            new PropertyMetadata(null, (o, e) =>
                    {
                        // This callback has no guard: it runs on every text change, including
                        // writes from the other callbacks, but only when a date is present.
                        var dt = o as DateTimeControl;
                        if (dt.DisplayDateTime != null)
                        {
                            var v = dt.DisplayDateTime.Value;
                            TimeSpan ts = new TimeSpan(0);
                            if (e.NewValue != null)
                            {
                                string strt = (string)e.NewValue;
                                if (!string.IsNullOrEmpty(strt) && strt.Contains(":"))
                                {
                                    // Requiring five characters ignores partial text such as
                                    // "9:30" or "12:3". "12:30" becomes 12:30:00 on the current
                                    // date, and outside a guard that pushes the values back and
                                    // raises ValueChanged.
                                    if (strt.Length >= 5 && TimeSpan.TryParse(strt, out ts))
                                        dt.SelectedDateTime = new DateTime(v.Year, v.Month, v.Day,
                                                                    ts.Hours, ts.Minutes, ts.Seconds);
                                }
                            }
                        }
                    }));
        public string DisplayTime
        {
            get { return (string)GetValue(DisplayTimeProperty); }
            set { SetValue(DisplayTimeProperty, value); }
        }

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
        name: "ValueChanged",
        routingStrategy: RoutingStrategy.Bubble,
        handlerType: typeof(RoutedEventHandler),
        ownerType: typeof(DateTimeControl));
        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        void RaiseValueChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(
                routedEvent: ValueChangedEvent);
            RaiseEvent(newEventArgs);
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool),
                                                                                        typeof(DateTimeControl),
            new PropertyMetadata(false));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }


        /// <summary>
        /// Set only while a callback writes the other properties, and cleared before ValueChanged
        /// is raised, so handlers of that event can set values normally.
        /// </summary>
        bool externChange = false;

        bool IsNum(char c)
        {
            return "0123456789".IndexOf(c) >= 0;
        }

        private void tbTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cleans the typed text in place and keeps the caret at the same place in the text as
            // characters are removed or inserted.
            int index = tbTime.CaretIndex;
            string text = tbTime.Text;
            if (text == null || text.Length < 1)
                return;

            //remove all invalid characters
            for (int i = text.Length - 1; i >= 0; i--)
            {
                // Walks backwards, so a removal does not shift the positions still to be checked;
                // each removal at or before the caret moves the caret left by one.
                var c = text[i];
                if ("0123456789:".IndexOf(c) < 0)
                {
                    text = text.Remove(i, 1);
                    if (i <= index)
                        index--;
                    continue;
                }
            }

            // A lone colon is cleared rather than kept as text with no digits.
            if (text.Equals(":"))
            {
                text = "";
                index = 0;
            }

            int n = 0;

            //remove double colon ::
            n = text.IndexOf("::");
            // Only the first "::" is collapsed in each pass.
            if (n >= 0)
            {
                text = text.Remove(n, 1);
                if (n <= index)
                    index--;
            }

            // "5:" becomes "05:", and the caret moves right to make room for the added zero.
            if (System.Text.RegularExpressions.Regex.Match(text, @"^[0-9]:$").Success)
            {
                //add leading zero
                text = "0" + text;
                index++;
            }

            // Three digits in a row get a colon: "123" becomes "12:3", and a caret after the
            // second digit moves past the new colon.
            if (System.Text.RegularExpressions.Regex.Match(text, @"^[0-9]{3}$").Success)
            {
                text = text.Substring(0, 2) + ":" + text.Substring(2, 1);
                if (index > 1)
                    index++;
            }

            // With seconds the text is capped at 8 characters (HH:mm:ss), and "12:3:" is padded to
            // "12:03:"; without seconds it is capped at 5 (HH:mm).
            if (ShowSeconds)
            {
                if (text.Length > 8)
                    text = text.Substring(0, 8);

                if (System.Text.RegularExpressions.Regex.Match(text, @"^[0-9]{2}:[0-9]:$").Success)
                {
                    text = text.Substring(0, 3) + "0" + text.Substring(3, 2);
                    if (index > 2)
                        index++;
                }
            }
            else
            {
                if (text.Length > 5)
                    text = text.Substring(0, 5);
            }

            //check valid time number
            if (System.Text.RegularExpressions.Regex.Match(text, @"[0-9]{2}:$").Success)
            {
                // The pattern is not anchored, so it checks the field just closed by a colon: n2
                // is the colon's position, and hour holds the two digits before it, whichever
                // field they are.
                int n2 = text.Length - 1;
                int hour = int.Parse(text.Substring(n2 - 2, 2));
                if (n2 == 2) //hour
                {
                    // A colon at position 2 closes the hours field; over 23 the colon is dropped,
                    // so "25:" becomes "25".
                    if (hour > 23)
                    {
                        text = text.Substring(0, 2);
                        if (index > 1)
                            index--;
                    }
                }
                else //minute or second
                {
                    // Minutes or seconds over 59 lose their closing colon, so "12:75:" becomes
                    // "12:75".
                    if (hour > 59)
                    {
                        text = text.Substring(0, n2);
                        if (index > n2)
                            index--;
                    }
                }
            }

            // Assigning Text raises TextChanged again when the text differs, so these rules run
            // once more on their own output.
            tbTime.Text = text;
            tbTime.CaretIndex = index;
        }

        private void TbTime_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // Enter completes short entries before parsing: "7", "07" and "07:" all become
                // "07:00".
                string text = tbTime.Text;
                if (System.Text.RegularExpressions.Regex.Match(text, @"^[0-9]$").Success) //add leading zero, and minute default 
                    text = "0" + text + ":00";
                if (System.Text.RegularExpressions.Regex.Match(text, @"^[0-9][0-9]$").Success) //add minute default 
                    text = text + ":00";
                if (System.Text.RegularExpressions.Regex.Match(text, @"^[0-9][0-9]:$").Success) //add minute default 
                    text = text + "00";

                // The time is applied only when there is at least HH:mm and dtc has a date.
                if (text.Length >= 5 && dtc.DisplayDateTime.HasValue)
                {
                    DateTime date = dtc.DisplayDateTime.Value;
                    TimeSpan ts = new TimeSpan(0);
                    if (TimeSpan.TryParse(text, out ts))
                    {
                        DateTime newValue = new DateTime(date.Year, date.Month, date.Day, ts.Hours, ts.Minutes, ts.Seconds);
                        // The value is written only when it differs by any number of seconds, so
                        // pressing Enter on an unchanged time changes nothing.
                        if (!dtc.SelectedDateTime.HasValue || Math.Abs((dtc.SelectedDateTime.Value - newValue).TotalSeconds) > 0)
                            dtc.SelectedDateTime = newValue;
                    }
                }
                // After Enter, focus moves to the next element and wraps around at the end of the
                // tab order.
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                tRequest.Wrapped = true;
                ((TextBox)sender).MoveFocus(tRequest);
            }
        }
        private void TbTime_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing goes through the SelectedDateTime callback, which empties both display
            // parts and raises ValueChanged.
            SelectedDateTime = null;
        }
    }
}
