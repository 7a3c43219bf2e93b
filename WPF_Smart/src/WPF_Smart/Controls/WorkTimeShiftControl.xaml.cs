/*
 * A WPF user control that lists work-time shifts on two tabs, built over the same
 * DataModel.Instance.WorkTimeShiftList: non-archived shifts on one and archived shifts on the
 * other, each narrowed by its own search text and sorted by Name. Selecting a row on either tab,
 * or switching tabs, writes that shift into ShiftControl.model.CurrentShift, and the edit, save,
 * cancel and new buttons act on that shared current shift. Setting Edit to true disables the main
 * window's UI until save or cancel sets it back to false. Saving first warns about collisions
 * reported by the model, then creates or updates the shift through Model.Instance.Client and
 * reselects the returned object. The context-menu handlers archive, reactivate or copy a shift
 * through the same client.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for WorkTimecrewShiftControl.xaml
    /// </summary>
    public partial class WorkTimeCrewShiftControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Source for the sorted view of non-archived shifts; cvsA below does the same for the
        /// archived tab.
        /// </summary>
        private System.Windows.Data.CollectionViewSource cvs = new System.Windows.Data.CollectionViewSource();
        private System.Windows.Data.CollectionViewSource cvsA = new System.Windows.Data.CollectionViewSource();

        public WorkTimeCrewShiftControl()
        {
            InitializeComponent();

            // Wraps the shared shift list with ShiftFilter as its predicate, then exposes the view
            // through the bindable view property, sorted ascending by Name.
            this.viewCollection = new ElneRel.SmartDispo.DBLogic.AsyncFilterCollection<WorkTimeShift>(DataModel.Instance.WorkTimeShiftList, ShiftFilter);
            this.cvs.Source = viewCollection;
            this.view = (System.Windows.Data.CollectionView)cvs.View;
            this.view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));

            // Same source list but filtered with ShiftFilterA; the two filters split on
            // IsArchived, so a shift passes at most one of them.
            this.viewCollectionA = new ElneRel.SmartDispo.DBLogic.AsyncFilterCollection<WorkTimeShift>(DataModel.Instance.WorkTimeShiftList, ShiftFilterA);
            this.cvsA.Source = viewCollectionA;
            this.viewA = (System.Windows.Data.CollectionView)cvsA.View;
            this.viewA.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
        }

        private ElneRel.SmartDispo.DBLogic.AsyncFilterCollection<WorkTimeShift> viewCollection;

        /// <summary>
        /// Dependency property so the XAML can bind the active-shift list to the sorted view built
        /// in the constructor.
        /// </summary>
        public static readonly System.Windows.DependencyProperty viewProperty =
            System.Windows.DependencyProperty.Register("view",
                typeof(System.Windows.Data.CollectionView),
                typeof(WorkTimeCrewShiftControl),
            new System.Windows.PropertyMetadata(null));

        public System.Windows.Data.CollectionView view
        {
            get
            {
                return (System.Windows.Data.CollectionView)GetValue(viewProperty);
            }
            set
            {
                SetValue(viewProperty, value);
            }
        }

        private string _SearchText;
        
        /// <summary>
        /// Search text for the active tab; PropertyChanged is raised only when the value actually
        /// changes.
        /// </summary>
        public string SearchText
        {
            get
            {
                return this._SearchText;
            }
            set
            {
                if(this._SearchText != value)
                {
                    this._SearchText = value;
                    this.NotifyPropertyChanged("SearchText");
                }
            }
            
        }

        /// <summary>
        /// Returns false for null or archived shifts. A search text that is null, blank or a single
        /// character after trimming shows every shift, so "a" or " a " lists all and "ab" starts
        /// filtering. Otherwise the row values of ShiftListView are joined with spaces and matched
        /// by Common.SearchCompare.
        /// </summary>
        public bool ShiftCurrentlyShown(WorkTimeShift shift)
        {
            if (shift == null) return false;
            if (shift.IsArchived)
                return false;
            // IsNullOrWhiteSpace is tested first, so the Trim call is never reached with a null
            // _SearchText.
            if (string.IsNullOrWhiteSpace(SearchText) || _SearchText.Trim().Length <= 1)
                return true;

            IEnumerable<string> valueStrings = this.ShiftListView.GetRowValues(shift);
            string sourceString = string.Join(" ", valueStrings);
            return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(this._SearchText, sourceString);
            
        }

        /// <summary>
        /// Predicate for the active view: items that are not WorkTimeShift, and any exception
        /// thrown while matching, both hide the item instead of breaking the view.
        /// </summary>
        private bool ShiftFilter(object item)
        {
            WorkTimeShift shift = item as WorkTimeShift;
            if (shift != null)
                try
                {
                    return ShiftCurrentlyShown(shift);
                }
                catch
                {
                    return false;
                }
            else return false;
        }

        private ElneRel.SmartDispo.DBLogic.AsyncFilterCollection<WorkTimeShift> viewCollectionA;

        public static readonly System.Windows.DependencyProperty viewAProperty =
            System.Windows.DependencyProperty.Register("viewA",
                typeof(System.Windows.Data.CollectionView),
                typeof(WorkTimeCrewShiftControl),
            new System.Windows.PropertyMetadata(null));

        public System.Windows.Data.CollectionView viewA
        {
            get
            {
                return (System.Windows.Data.CollectionView)GetValue(viewAProperty);
            }
            set
            {
                SetValue(viewAProperty, value);
            }
        }

        private string _SearchTextA;

        public string SearchTextA
        {
            get
            {
                return this._SearchTextA;
            }
            set
            {
                if (this._SearchTextA != value)
                {
                    this._SearchTextA = value;
                    this.NotifyPropertyChanged("SearchTextA");
                }
            }

        }

        /// <summary>
        /// Mirror of ShiftCurrentlyShown for the archived tab: only archived shifts pass, and
        /// matching uses SearchTextA with the same one-character threshold. The row strings still
        /// come from ShiftListView.
        /// </summary>
        public bool ShiftCurrentlyShownA(WorkTimeShift shift)
        {
            if (shift == null) return false;
            if (!shift.IsArchived)
                return false;
            if (string.IsNullOrWhiteSpace(SearchTextA) || _SearchTextA.Trim().Length <= 1)
                return true;

            IEnumerable<string> valueStrings = this.ShiftListView.GetRowValues(shift);
            string sourceString = string.Join(" ", valueStrings);
            return ElneRel.SmartDispo.DBLogic.Common.SearchCompare(this._SearchTextA, sourceString);

        }

        /// <summary>
        /// Predicate for the archived view; as with ShiftFilter, non-shift items and exceptions
        /// yield false.
        /// </summary>
        private bool ShiftFilterA(object item)
        {
            WorkTimeShift shift = item as WorkTimeShift;
            if (shift != null)
                try
                {
                    return ShiftCurrentlyShownA(shift);
                }
                catch
                {
                    return false;
                }
            else return false;
        }

        /// <summary>
        /// Starts as a new instance; the setter raises PropertyChanged only when a different object
        /// is assigned.
        /// </summary>
        private WorkTimeSelection _Selection = new WorkTimeSelection();

        public WorkTimeSelection Selection
        {
            get
            {
                return _Selection;
            }
            set
            {
                if (_Selection != value)
                {
                    _Selection = value;
                    NotifyPropertyChanged("Selection");
                }
            }
        }

        /// <summary>
        /// Changing the selection on the active tab runs SelectedShiftChanged through the static
        /// callback.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedShiftProperty =
            System.Windows.DependencyProperty.Register("SelectedShift",
                typeof(WorkTimeShift),
                typeof(WorkTimeCrewShiftControl),
                new PropertyMetadata(null, SelectedShiftChangedStatic));

        public WorkTimeShift SelectedShift
        {
            get
            {
                return (WorkTimeShift)GetValue(SelectedShiftProperty);
            }
            set
            {
                SetValue(SelectedShiftProperty, value);
            }
        }

        private static void SelectedShiftChangedStatic(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((WorkTimeCrewShiftControl)d).SelectedShiftChanged();
        }

        /// <summary>
        /// Copies the selection into the shared current shift, null included, so clearing the
        /// selection also clears what the edit area shows.
        /// </summary>
        private void SelectedShiftChanged()
        {
            ShiftControl.model.CurrentShift = SelectedShift;
        }

        /// <summary>
        /// Counterpart of SelectedShiftProperty for the archived tab; both feed the same
        /// model.CurrentShift.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedShiftAProperty =
            System.Windows.DependencyProperty.Register("SelectedShiftA",
                typeof(WorkTimeShift),
                typeof(WorkTimeCrewShiftControl),
                new PropertyMetadata(null, SelectedShiftAChangedStatic));

        public WorkTimeShift SelectedShiftA
        {
            get
            {
                return (WorkTimeShift)GetValue(SelectedShiftAProperty);
            }
            set
            {
                SetValue(SelectedShiftAProperty, value);
            }
        }

        private static void SelectedShiftAChangedStatic(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((WorkTimeCrewShiftControl)d).SelectedShiftAChanged();
        }

        private void SelectedShiftAChanged()
        {
            ShiftControl.model.CurrentShift = SelectedShiftA;
        }


        /// <summary>
        /// Edit defaults to false; every change is forwarded to the main window.
        /// </summary>
        public static readonly System.Windows.DependencyProperty EditProperty =
            System.Windows.DependencyProperty.Register("Edit",
                typeof(bool),
                typeof(WorkTimeCrewShiftControl),
                new PropertyMetadata(false, EditChangedStatic));

        public bool Edit
        {
            get
            {
                return (bool)GetValue(EditProperty);
            }
            set
            {
                SetValue(EditProperty, value);
            }
        }

        private static void EditChangedStatic(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((WorkTimeCrewShiftControl)d).EditChanged();
        }

        private void EditChanged()
        {
            // Passing Edit disables the main UI while editing and restores it when Edit returns to
            // false.
            Model.Instance.MainWindow.DisableMainUI(Edit);
        }

        #region Proeprty Changed for Binding

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the plain CLR properties above; nothing is raised when no
        /// handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        #endregion

        /// <summary>
        /// Editing needs a current shift; with none loaded the click does nothing.
        /// </summary>
        private void btEditShift_Click(object sender, RoutedEventArgs e)
        {
            if (ShiftControl.model.CurrentShift == null)
                return;
            Edit = true;
        }

        /// <summary>
        /// Scans the model's collision values once and records the first index below 0 and the
        /// first index below 11. A negative value takes priority, so at most one warning is shown.
        /// Indices 0–6 name two adjacent weekdays, while 7–13 and 14 and above each name a single
        /// weekday, shifted back or forward by one.
        /// </summary>
        private void CheckCollisions()
        {
            var colls = ShiftControl.model.GetCollisions();
            int firstMinus = -1;
            int firstSmallTime = -1;

            // The loop does not stop early; the -1 checks keep only the first index found for each
            // condition.
            for (int i = 0; i < colls.Count; i++)
            {
                var coll = colls[i];
                if (coll < 0 && firstMinus == -1)
                {
                    firstMinus = i;
                }

                if (coll < 11 && firstSmallTime == -1)
                {
                    firstSmallTime = i;
                }
            }

            var warning = "";
            if (firstMinus >= 0)
            {
                if (firstMinus < 7)
                {
                    // For index 6 this names weekdays[6] and weekdays[0], wrapping round the week.
                    var last = (firstMinus + 1) % 7;
                    warning = string.Format((string)TryFindResource("Coll1"), ShiftControl.model.weekdays[firstMinus].name,
                        ShiftControl.model.weekdays[last].name);
                }
                else if (firstMinus < 14)
                {
                    // Index 7 maps to weekdays[6] and index 13 to weekdays[5].
                    warning = string.Format((string)TryFindResource("Coll2"), ShiftControl.model.weekdays[(firstMinus - 1) % 7].name);
                }
                else
                {
                    // Index 14 maps to weekdays[1] and index 20 to weekdays[0].
                    warning = string.Format((string)TryFindResource("Coll2"), ShiftControl.model.weekdays[(firstMinus + 1) % 7].name);
                }

            }
            else if (firstSmallTime >= 0)
            {
                // Same index mapping as the collision branch, but using the Pause resource texts.
                if (firstSmallTime < 7)
                {
                    var last = (firstSmallTime + 1) % 7;
                    warning = string.Format((string)TryFindResource("Pause1"), ShiftControl.model.weekdays[firstSmallTime].name,
                        ShiftControl.model.weekdays[last].name);
                }
                else if (firstSmallTime < 14)
                {
                    warning = string.Format((string)TryFindResource("Pause2"), ShiftControl.model.weekdays[(firstSmallTime - 1) % 7].name);
                }
                else
                {
                    warning = string.Format((string)TryFindResource("Pause2"), ShiftControl.model.weekdays[(firstSmallTime + 1) % 7].name);
                }

            }

            // An empty warning means neither condition was found, so no message box is shown.
            if (!string.IsNullOrEmpty(warning))
            {
                MessageBox.Show(warning, (string)TryFindResource("Warning"),
                                          MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Leaves edit mode before saving; the collision check only warns and never blocks the
        /// save.
        /// </summary>
        private void btSaveShift_Click(object sender, RoutedEventArgs e)
        {

            Edit = false;
            if (ShiftControl.model.CurrentShift != null)
            {

                this.CheckCollisions();

                // The reference must be taken here, because clearing SelectedShift on the next
                // line sets model.CurrentShift to null through SelectedShiftChanged.
                var saved = this.ShiftControl.model.CurrentShift;

                SelectedShift = null;
                // A WorkTimeShiftID of 0 marks a shift that does not exist on the server yet, so
                // it is created; any other ID is updated.
                if (saved.WorkTimeShiftID != 0)
                {
                    saved = Model.Instance.Client.UpdateWorkTimeShift(saved);
                }
                else
                {
                    saved = Model.Instance.Client.CreateWorkTimeShift(saved);
                }

                // Selecting the object returned by the client also makes it the current shift
                // again.
                SelectedShift = saved;
            }
        }

        /// <summary>
        /// Cancelling a shift that was never saved (ID 0) just drops it; otherwise the stored
        /// version is reloaded, discarding unsaved edits.
        /// </summary>
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Edit = false;
            if (ShiftControl.model.CurrentShift != null)
            {
                if (ShiftControl.model.CurrentShift.WorkTimeShiftID == 0)
                {
                    ShiftControl.model.CurrentShift = null;
                    return;
                }

                ShiftControl.model.CurrentShift = Model.Instance.Client.GetWorkTimeShift(ShiftControl.model.CurrentShift.WorkTimeShiftID);
            }
        }

        /// <summary>
        /// Puts a fresh shift into the edit area and enables editing; a later save takes the create
        /// path when its ID is 0.
        /// </summary>
        private void btNewShift_Click(object sender, RoutedEventArgs e)
        {
            ShiftControl.model.CurrentShift = new ElneRel.SmartDispo.BusinessObjects.WorkTimeShift();
            Edit = true;
        }

        /// <summary>
        /// Reactivate is only enabled while an archived shift is selected.
        /// </summary>
        private void ContextMenuA_Opened(object sender, RoutedEventArgs e)
        {
            MI_Reaktivate.IsEnabled = (SelectedShiftA != null);
        }

        /// <summary>
        /// Archive is only enabled while an active shift is selected.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            MI_Archive.IsEnabled = (SelectedShift != null);
        }

        /// <summary>
        /// Loads the stored version of the selected shift, marks it archived with the current UTC
        /// time and user, and saves it. The selection is then cleared, which also clears the
        /// current shift.
        /// </summary>
        private void MI_Archive_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedShift == null)
                return;

            var editShift = Model.Instance.Client.GetWorkTimeShift(SelectedShift.WorkTimeShiftID);
            editShift.StatusEnum = StatusValues.svArchive;
            editShift.DeletedAt = DateTime.UtcNow;
            editShift.DeletedBy = Model.Instance.CurrentUser.UserID;

            var saved = Model.Instance.Client.UpdateWorkTimeShift(editShift);

            SelectedShift = null;

            return;
        }

        /// <summary>
        /// Sets the status back to normal; DeletedAt and DeletedBy are left as they were stored.
        /// </summary>
        private void MI_Reaktivate_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedShiftA == null)
                return;

            var editShift = Model.Instance.Client.GetWorkTimeShift(SelectedShiftA.WorkTimeShiftID);
            editShift.StatusEnum = StatusValues.svNormal;

            var saved = Model.Instance.Client.UpdateWorkTimeShift(editShift);

            SelectedShiftA = null;

            return;
        }

        /// <summary>
        /// Copies the stored version of the selected shift, resets the ID to 0 so it is created as
        /// a new record, appends " (Kopie)" to the name, and selects the created copy.
        /// </summary>
        private void MI_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedShift == null)
                return;

            var copy = Model.Instance.Client.GetWorkTimeShift(SelectedShift.WorkTimeShiftID);
            var newShift = new WorkTimeShift(copy);
            newShift.WorkTimeShiftID = 0;
            newShift.Name = copy.Name + " (Kopie)";

            var saved = Model.Instance.Client.CreateWorkTimeShift(newShift);

            SelectedShift = saved;

            return;
        }

        /// <summary>
        /// Defaults to tab 0; every change re-syncs the current shift with the selection of the
        /// newly shown tab.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedTabIndexProperty =
            System.Windows.DependencyProperty.Register("SelectedTabIndex",
                typeof(int),
                typeof(WorkTimeCrewShiftControl),
                new PropertyMetadata(0, SelectedTabIndexChangedStatic));

        public int SelectedTabIndex
        {
            get
            {
                return (int)GetValue(SelectedTabIndexProperty);
            }
            set
            {
                SetValue(SelectedTabIndexProperty, value);
            }
        }

        private static void SelectedTabIndexChangedStatic(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((WorkTimeCrewShiftControl)d).SelectedTabIndexChanged();
        }

        private void SelectedTabIndexChanged()
        {
            // Tab 0 is the active list; any other index uses the archived selection.
            if(SelectedTabIndex == 0)
            {
                ShiftControl.model.CurrentShift = SelectedShift;
            }
            else
            {
                ShiftControl.model.CurrentShift = SelectedShiftA;
            }
        }

        /// <summary>
        /// Copying rows is delegated to ShiftListView.
        /// </summary>
        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            this.ShiftListView.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            this.ShiftListView.CopySelected();
        }
    }
}
