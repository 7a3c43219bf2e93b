/*
 * Edits the schedule of a service task: start date, estimated end and a duration counted in
 * working hours, plus the list of users offered for the task, place suggestions and two text
 * attribute values read from the task's asset. Setting CurrentTask copies the task's dates into
 * the StartDate and EndDate dependency properties, derives Duration from the working hours between
 * them and reads the asset attributes. A later edit of any one of the three date properties is
 * written back to the task and recomputes the others through Workdays.global. The internalChange
 * flag stops that write-back and the chained recomputation while the control sets values itself.
 * The user list is rebuilt when data loading finishes and whenever the user or group lists change
 * after data has loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Infragistics.Controls.Schedules;
using OBMENO.SMART.Forms;
using System.Windows.Threading;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls {
    public partial class ServiceFormControl : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// While true, the StartDate, EndDate and Duration change handlers and the duration text
        /// filter do nothing. Set it around programmatic updates so that values copied from the
        /// task are not written back to it and do not start another round of recalculation.
        /// </summary>
        private bool internalChange;

        public ServiceFormControl() {
            InitializeComponent();

            // Changes to the user and group collections only rebuild the offered users once the
            // data model reports loaded; before that, the OnDataLoaded subscription below does the
            // first build.
            Model.Instance.UserList.CollectionChanged += UserList_CollectionChanged;
            Model.Instance.UserGroupList.CollectionChanged += UserGroupList_CollectionChanged;

            DataModel.Instance.OnDataLoaded += Instance_OnDataLoaded;
        }

        private void UserGroupList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (DataModel.Instance.DataLoaded)
                UpdateServiceUserList();
        }

        private void Instance_OnDataLoaded() {
            UpdateServiceUserList();
        }

        private void UserList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if (DataModel.Instance.DataLoaded)
                UpdateServiceUserList();
        }

        /// <summary>
        /// Rebuilds ServiceUserList from DataModel.Instance.UserList. A user stays only if their
        /// status is not read-only, their UserRights allow writing service tasks or make them
        /// admin, and they are neither archived nor read-only. The current user is taken out of the
        /// loop and, if allowed, put back at position 0, so they always head the list ahead of the
        /// alphabetical rest.
        /// </summary>
        private void UpdateServiceUserList() {
            List<User> l = new List<User>();
            User u = Model.Instance.CurrentUser;
            foreach (User user in DataModel.Instance.UserList) {
                if (user.Status == (int)StatusValues.svReadOnly)
                    continue;
                UserRights ur = new UserRights(user);
                if (!ur.CanWriteServiceTask && !ur.IsAdmin)
                    continue;
                if (user.IsArchived || user.IsReadonly)
                    continue;
                // When a current user exists, this skips only that user's own entry so it is not
                // added twice; with no current user, nothing is skipped here.
                if (u != null && (u == null || user.UserID == u.UserID))
                    continue;
                l.Add(user);
            }
            // Case-insensitive sort by LegalName in the current culture, done before the current
            // user is inserted so that user is not sorted into the middle.
            l.Sort(delegate(User a, User b) {
                return String.Compare(a.LegalName, b.LegalName, true, System.Globalization.CultureInfo.CurrentCulture);
            });
            if (u != null) {
                UserRights ur = new UserRights(u);
                if (ur.CanWriteServiceTask || ur.IsAdmin)
                    l.Insert(0, u);
            }
            // The bound collection is cleared and refilled in place rather than replaced, so
            // bindings to the existing instance see the change.
            ServiceUserList.Clear();
            foreach (User a in l) {
                ServiceUserList.Add(a);
            }
        }

        public bool AllMandatoryFieldsSet {
            // True when formform has no form loaded, so an empty form never blocks saving.
            get { return formform.Form == null || formform.Form.AllMandatoryFieldsSet; }
        }

        public ServiceTask CurrentTask {
            get { return (ServiceTask)GetValue(CurrentTaskProperty); }
            set { SetValue(CurrentTaskProperty, value); }
        }
        public static readonly DependencyProperty CurrentTaskProperty = DependencyProperty.Register("CurrentTask", typeof(ServiceTask), typeof(ServiceFormControl), new PropertyMetadata(null, TaskChanged));
        private static void TaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ServiceFormControl sender = (ServiceFormControl)d;
            sender.TaskHasChanged();
        }
        /// <summary>
        /// Runs whenever CurrentTask is replaced. It copies ServiceDate and EstimatedEnd into the
        /// control under internalChange, so those assignments do not write back to the task, then
        /// refreshes Duration and the attribute values.
        /// </summary>
        private void TaskHasChanged() {
            internalChange = true;
            if (CurrentTask == null) {
                StartDate = null;
                EndDate = null;
            } else {
                CurrentTask.SetConditionsServiceTask();
                StartDate = CurrentTask.ServiceDate;
                EndDate = CurrentTask.EstimatedEnd;
                if (Model.Instance.CurrentUser != null && !Model.Instance.CurrentUser.IsAdmin) {
                    // For a non-admin user, each date part stays editable only if its date is
                    // unset, before year 1980, or no more than seven days in the past. For
                    // example, an end six days ago leaves EndDock and LengthDock enabled, while
                    // one eight days ago disables both.
                    StartDock.IsEnabled = (StartDate == null || StartDate.Value.Year < 1980 || StartDate >= DateTime.Now.AddDays(-7));
                    EndDock.IsEnabled = (EndDate == null || EndDate.Value.Year < 1980 || EndDate >= DateTime.Now.AddDays(-7));
                    LengthDock.IsEnabled = (EndDate == null || EndDate.Value.Year < 1980 || EndDate >= DateTime.Now.AddDays(-7));
                } else {
                    StartDock.IsEnabled = true;
                    EndDock.IsEnabled = true;
                    LengthDock.IsEnabled = true;
                }
            }
            UpdateDuration();
            UpdateAttribute();
            internalChange = false;
        }

        /// <summary>
        /// Derives Duration from working hours between StartDate and EndDate, converted to local
        /// time, and writes it as H:MM into DurationBox. The caller's internalChange value is saved
        /// and restored, so it can be called both from inside and outside a guarded section without
        /// re-triggering DurationChanged.
        /// </summary>
        private void UpdateDuration() {
            bool m = internalChange;
            internalChange = true;
            Duration = null;
            DurationBox.Text = "";
            // If either date is missing or start is after end, Duration stays null and the box
            // stays empty.
            if (StartDate != null && EndDate != null && StartDate <= EndDate) {
                // calc duration:
                int iDurationMinutes = (int)Math.Round(Workdays.global.WorkingHoursDuring(StartDate.Value.ToLocalTime(), EndDate.Value.ToLocalTime()) * 60);
                int iDurationHours = iDurationMinutes / 60; // round down
                iDurationMinutes -= iDurationHours * 60;
                Duration = new TimeSpan(iDurationHours, iDurationMinutes, 0);
                string zeromins = iDurationMinutes.ToString("00");
                DurationBox.Text = iDurationHours.ToString() + ":" + zeromins;
            }
            internalChange = m;
        }

        public string OPHoursValue {
            get { return (string)GetValue(OPHoursValueProperty); }
            set { SetValue(OPHoursValueProperty, value); }
        }
        public static readonly DependencyProperty OPHoursValueProperty = DependencyProperty.Register("OPHoursValue", typeof(string), typeof(ServiceFormControl), new PropertyMetadata(null));

        public string ActivityHoursValue {
            get { return (string)GetValue(ActivityHoursValueProperty); }
            set { SetValue(ActivityHoursValueProperty, value); }
        }
        public static readonly DependencyProperty ActivityHoursValueProperty = DependencyProperty.Register("ActivityHoursValue", typeof(string), typeof(ServiceFormControl), new PropertyMetadata(null));

        /// <summary>
        /// Fills ActivityHoursValue and OPHoursValue from the text attributes keyed ACTIVITYHOURS
        /// and OPHOURS on the task's asset. Both are cleared when there is no task or no asset.
        /// </summary>
        private void UpdateAttribute() {
            if (CurrentTask == null) {
                ActivityHoursValue = "";
                OPHoursValue = "";
                return;
            }
            if (CurrentTask.Asset != null) {
                List<AttributeType> atl = new List<AttributeType>();
                bool foundAttributeGroup = false;
                if (CurrentTask.Asset.AssetType != null) {
                    AttributeGroup ag = CurrentTask.Asset.AssetType.AttributeGroup;
                    if (ag != null) {
                        foundAttributeGroup = true;
                        // The asset type's attribute group list is sorted in place by Position, so
                        // the group object itself keeps this order afterwards.
                        ag.AttributeTypes.Sort(delegate(AttributeGroup_AttributeType x, AttributeGroup_AttributeType y) {
                            return x.Position - y.Position;
                        });
                        foreach (AttributeGroup_AttributeType a in ag.AttributeTypes) {
                            if (a.AttributeType != null && a.AttributeType.EntityType == EntityTypes.etAsset)
                                atl.Add(a.AttributeType);
                        }
                    }
                }
                // Without an attribute group on the asset type, all asset attribute types from the
                // model are used instead.
                if (!foundAttributeGroup) {
                    atl = Model.Instance.GetAttributeTypes(EntityTypes.etAsset);
                }
                List<AttributeContainer> acl = new List<AttributeContainer>();
                foreach (AttributeType at in atl) {
                    AttributeContainer ac = CurrentTask.Asset.GetAttributeContainer(at.AttributeTypeID);
                    if (ac != null)
                        acl.Add(ac);
                }
                foreach (AttributeContainer ac in acl) {
                    // Confidential attributes, meaning level above 0, are skipped unless the
                    // current user may access them, so their values never reach the form.
                    if (ac.AttributeType.ConfidentialityLevel > 0 && !Model.Instance.CurrentUserRights.CanAccessConfidentialAttributes)
                        continue;
                    if (ac.AttributeType.DataType == AttributeDataTypes.adtText && ac.AttributeType.Key != null) {
                        if (ac.AttributeType.Key.Equals("ACTIVITYHOURS"))
                            ActivityHoursValue = ac.SingleAttribute.ValueAsString;
                        if (ac.AttributeType.Key.Equals("OPHOURS"))
                            OPHoursValue = ac.SingleAttribute.ValueAsString;
                    }
                }
            } else {
                ActivityHoursValue = "";
                OPHoursValue = "";
            }
        }
        public DateTime? StartDate {
            get { return (DateTime?)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register("StartDate", typeof(DateTime?), typeof(ServiceFormControl), new PropertyMetadata(null, StartDateChangedHandler));
        private static void StartDateChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ServiceFormControl sender = (ServiceFormControl)d;
            sender.StartDateChanged();
        }
        /// <summary>
        /// Handles a start date change made outside internalChange. For a non-admin user, a start
        /// more than seven days in the past shows a warning and is not written to the task.
        /// Otherwise the date goes to ServiceDate and the end is recomputed from the current
        /// Duration.
        /// </summary>
        private void StartDateChanged() {
            if (!internalChange) {
                if (StartDate < DateTime.Now.AddDays(-7) && !Model.Instance.CurrentUser.IsAdmin) {
                    MessageBox.Show((string)FindResource("Vergangenheit"), (string)FindResource("Warnung"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    // The reset to today's local midnight, stored as UTC, is queued at background
                    // priority rather than set inside this change callback. When it runs, this
                    // handler fires again with a date that passes the check.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                        DateTime hds = DateTime.Now;
                        hds = hds.Date;
                        StartDate = hds.ToUniversalTime();
                    }));
                    return;
                }
                CurrentTask.ServiceDate = StartDate;
                if (StartDate != null) {
                    if (Duration != null) { // update end date
                        DateTime hds = (DateTime)CurrentTask.ServiceDate;
                        hds = hds.ToLocalTime();
                        // The new end is the local start plus Duration in working hours. Setting
                        // EndDate runs EndDateChanged, which stores it on the task and recomputes
                        // Duration from the two dates.
                        DateTime? ede = Workdays.global.WorkingHoursLater(hds, Duration.Value.TotalHours);
                        if (ede != null) {
                            if (!EndDate.Equals(ede)) {
                                EndDate = ((DateTime)ede).ToUniversalTime();
                            }
                        }
                    }
                    if (EndDate != null) {
                        // Ensures the end is never before the start, for example when no Duration
                        // was known.
                        if (EndDate < StartDate) EndDate = StartDate;
                    }
                }
            }
        }
        public DateTime? EndDate {
            get { return (DateTime?)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }
        public static readonly DependencyProperty EndDateProperty = DependencyProperty.Register("EndDate", typeof(DateTime?), typeof(ServiceFormControl), new PropertyMetadata(null, EndDateChangedHandler));
        private static void EndDateChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ServiceFormControl sender = (ServiceFormControl)d;
            sender.EndDateChanged();
        }
        /// <summary>
        /// Writes the new end to the task. If it now precedes the start, Duration is set to zero
        /// under internalChange and the start is moved to the end, which runs StartDateChanged.
        /// Otherwise Duration is recomputed from the two dates.
        /// </summary>
        private void EndDateChanged() {
            if (!internalChange) {
                CurrentTask.EstimatedEnd = EndDate;
                if (EndDate != null) {
                    if (StartDate != null) {
                        if (StartDate > EndDate) {
                            internalChange = true;
                            Duration = new TimeSpan(0);
                            internalChange = false;
                            StartDate = EndDate;
                        } else {
                            UpdateDuration();
                        }
                    }
                }
            }
        }
        public TimeSpan? Duration {
            get { return (TimeSpan?)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan?), typeof(ServiceFormControl), new PropertyMetadata(null, DurationChangedHandler));
        private static void DurationChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ServiceFormControl sender = (ServiceFormControl)d;
            sender.DurationChanged();
        }
        /// <summary>
        /// Handles a duration change made outside internalChange by moving EndDate to ServiceDate
        /// plus that many working hours, then reformats DurationBox.
        /// </summary>
        private void DurationChanged() {
            if (!internalChange) {
                if (StartDate != null) {
                    if (Duration != null) { // update end date
                        DateTime hds = (DateTime)CurrentTask.ServiceDate;
                        hds = hds.ToLocalTime();
                        DateTime? ede = Workdays.global.WorkingHoursLater(hds, Duration.Value.TotalHours);
                        if (ede != null) {
                            if (!EndDate.Equals(ede)) {
                                EndDate = ((DateTime)ede).ToUniversalTime();
                            }
                        }
                    }
                }
                // The text is rewritten under internalChange so DurationBox_TextChanged does not
                // filter it again. For example, 1.75 hours becomes 105 minutes, which is shown as
                // "1:45".
                internalChange = true;
                DurationBox.Text = "";
                if (Duration != null) { // update end date
                    int iDurationMinutes = (int)Math.Round(Duration.Value.TotalHours * 60);
                    int iDurationHours = iDurationMinutes / 60; // round down
                    iDurationMinutes -= iDurationHours * 60;
                    string zeromins = iDurationMinutes.ToString("00");
                    DurationBox.Text = iDurationHours.ToString() + ":" + zeromins;
                }
                internalChange = false;
            }
        }
        public bool EditMode {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(bool), typeof(ServiceFormControl), new PropertyMetadata(false, new PropertyChangedCallback(EditModeChangedIntern)));
        private static void EditModeChangedIntern(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ServiceFormControl obj = (ServiceFormControl)d;
            obj.EditModeChanged();
        }
        private void EditModeChanged() {
        }

        public ObservableCollection<User> ServiceUserList {
            get { return (ObservableCollection<User>)GetValue(ServiceUserListProperty); }
            set { SetValue(ServiceUserListProperty, value); }
        }
        /// <summary>
        /// UpdateServiceUserList refills whatever collection this holds. The default instance is
        /// created once at registration, so controls that never assign their own share that one
        /// collection.
        /// </summary>
        public static readonly DependencyProperty ServiceUserListProperty = DependencyProperty.Register("ServiceUserList", typeof(ObservableCollection<User>), typeof(ServiceFormControl), new PropertyMetadata(new ObservableCollection<User>()));
        
        private void Serviceformcontrol_Loaded(object sender, RoutedEventArgs e) {
            UpdateSuggestions();
        }

        /// <summary>
        /// Rebuilds Suggestions from four resource strings, followed by each non-empty place name
        /// not already in the list, keeping first-seen order. It runs on Loaded and each time the
        /// combo's context menu opens.
        /// </summary>
        private void UpdateSuggestions() {
            Suggestions = new ObservableCollection<string>() { (string)FindResource("Suggestion0"), (string)FindResource("Suggestion1"), (string)FindResource("Suggestion2"), (string)FindResource("Suggestion3") };
            foreach (Location l in Model.Instance.LocationList) {
                if (l.Name.Length > 0 && !Suggestions.Contains(l.Name))
                    Suggestions.Add(l.Name);
            }
        }

        public ObservableCollection<string> Suggestions {
            get { return (ObservableCollection<string>)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }
        public static readonly DependencyProperty SuggestionsProperty = DependencyProperty.Register("Suggestions", typeof(ObservableCollection<string>), typeof(ServiceFormControl), new PropertyMetadata(null));

        private void EndMaintenancePicker_SizeChanged(object sender, SizeChangedEventArgs e) {

        }

        /// <summary>
        /// The quick buttons change the task's EstimatedEnd directly and not the EndDate property.
        /// If the value they start from is null, lifted nullable arithmetic leaves the result null.
        /// </summary>
        private void Add1HourButton_Click(object sender, RoutedEventArgs e) {
            CurrentTask.EstimatedEnd = CurrentTask.EstimatedEnd + new TimeSpan(0, 60, 0);
        }

        private void Add05HoursButton_Click(object sender, RoutedEventArgs e) {
            CurrentTask.EstimatedEnd = CurrentTask.EstimatedEnd + new TimeSpan(0, 30, 0);
        }

        private void Set1HoursButton_Click(object sender, RoutedEventArgs e) {
            // The Set buttons measure from ServiceDate, while the Add and Sub buttons measure from
            // the current end.
            CurrentTask.EstimatedEnd = CurrentTask.ServiceDate + new TimeSpan(0, 60, 0);
        }

        private void Set05HoursButton_Click(object sender, RoutedEventArgs e) {
            CurrentTask.EstimatedEnd = CurrentTask.ServiceDate + new TimeSpan(0, 30, 0);
        }
		
        private void SetHoursButton_Click(object sender, RoutedEventArgs e) {
            CurrentTask.EstimatedEnd = CurrentTask.ServiceDate;
        }
		
        private void Sub05HoursButton_Click(object sender, RoutedEventArgs e) {
            CurrentTask.EstimatedEnd = CurrentTask.EstimatedEnd - new TimeSpan(0, 30, 0);
            // Subtracting may not move the end before the start; if either value is null the
            // comparison is false and nothing is clamped.
            if (CurrentTask.EstimatedEnd < CurrentTask.ServiceDate)
                CurrentTask.EstimatedEnd = CurrentTask.ServiceDate;
        }

        private void Sub1HourButton_Click(object sender, RoutedEventArgs e) {
            CurrentTask.EstimatedEnd = CurrentTask.EstimatedEnd - new TimeSpan(0, 60, 0);
            if (CurrentTask.EstimatedEnd < CurrentTask.ServiceDate)
                CurrentTask.EstimatedEnd = CurrentTask.ServiceDate;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        
        /// <summary>
        /// Enter moves focus to the next element, wrapping at the end. The resulting LostFocus is
        /// what parses the typed duration.
        /// </summary>
        private void DurationBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return || e.Key == Key.Enter) {
                TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Next);
                tReq.Wrapped = true;
                ((TextBox)sender).MoveFocus(tReq);
            }
        }
        /// <summary>
        /// Filters DurationBox as the user types, keeping only digits and colons and keeping the
        /// caret at the same logical position. Guarded text changes are ignored, and so is the call
        /// that can arrive while the control is still being built and DurationBox is still null.
        /// </summary>
        private void DurationBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (DurationBox == null)
                return;
            if (internalChange)
                return;
            string tx = DurationBox.Text;
            int ci = DurationBox.CaretIndex;
            if (tx == null || tx.Length < 1)
                return;
            int doppelte = 0;
            // The scan runs from the end so that removing a character does not shift the indices
            // still to be visited. The caret moves left only for characters removed before it.
            for (int i = tx.Length - 1; i >= 0; i--) {
                char c = tx[i];
                if ("0123456789:".IndexOf(c) < 0) {
                    tx = tx.Remove(i, 1);
                    if (i < ci)
                        ci--;
                }
                if (c == ':')
                    doppelte++;
            }
            // Remove with a single argument cuts from the last colon to the end of the text, so
            // "1:2:3" becomes "1:2" and at most one colon remains.
            while (doppelte > 1) {
                tx = tx.Remove(tx.LastIndexOf(':'));
                doppelte--;
            }
            DurationBox.Text = tx;
            DurationBox.CaretIndex = ci;
        }
        /// <summary>
        /// Turns the text into Duration when the box loses focus. A bare number means whole hours,
        /// so "3" gives 3:00. "H:MM" needs exactly two minute digits, so "1:5" is ignored. TimeSpan
        /// carries surplus minutes over, so "1:75" gives 2:15, and DurationChanged then redisplays
        /// it. Text that does not parse leaves Duration unchanged.
        /// </summary>
        private void DurationBox_LostFocus(object sender, RoutedEventArgs e) {
            string tx = DurationBox.Text;
            int i = tx.IndexOf(':');
            if (i < 0) {
                int std;
                if (int.TryParse(tx, out std)) {
                    Duration = new TimeSpan(std, 0, 0);
                }
            } else {
                string s1 = tx.Substring(0, i);
                string s2 = tx.Substring(i + 1);
                int std, min;
                if (s2.Length == 2 && int.TryParse(s1, out std) && int.TryParse(s2, out min)) {
                    Duration = new TimeSpan(std, min, 0);
                }
            }
        }

        private void WhereCombo_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            UpdateSuggestions();
        }

        /// <summary>
        /// Changes the task's form only in EditMode. Switching away from the current form while the
        /// task holds form entries needs confirmation: Yes clears those entries, and No restores
        /// the previous selection and keeps the task's form. A cleared selection removes the form
        /// from the task.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (EditMode) {
                Form form = cbForm.SelectedItem as Form;
                if (form != null) {
                    if (CurrentTask.Form != null && form.FormID != (long)CurrentTask.Form && CurrentTask.HasAnonymAttributeValues()) {
                        if (MessageBox.Show("Durch das wechseln des Formulars werden alle bisherigen Eingaben gelöscht!\r\nMöchten Sie das Formular wechseln?", "Service", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                            CurrentTask.ClearAnonymAttributeValues();
                        } else {
                            cbForm.SelectedItem = CurrentTask.FormObject;
                            return;
                        }
                    }
                    CurrentTask.Form = form.FormID;
                } else {
                    if (CurrentTask != null)
                        CurrentTask.Form = null;
                }
            }
        }

        /// <summary>
        /// Clearing all three properties runs their change handlers, so the task's ServiceDate and
        /// EstimatedEnd become null and DurationBox is emptied.
        /// </summary>
        private void BtClear_Click(object sender, RoutedEventArgs e)
        {
            StartDate = null;
            EndDate = null;
            Duration = null;
        }
    }
}
