/*
 * Drives a delivery-note page that lists the shared model's deliveries in a sorted, filtered grid
 * and acts on the selected delivery. The constructor wires a CollectionViewSource to
 * Model.Instance.DeliveryList and registers change handlers; each handler, along with the filter
 * box, location combo and collection changes, calls view.Refresh, which re-runs DeliveryFilter on
 * every row. Row buttons read viewmodel.SelectedDelivery and return early when it is null. Unsaved
 * known deliveries are written back by the Unloaded, IsVisibleChanged and finalizer paths, which
 * use viewmodel.saved to record that a save happened.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using WmgCommonLib.ExtensionMethods;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for DNotePage.xaml
    /// </summary>
    public partial class DNotePage : UserControl, IComponentConnector
    {
        /// <summary>
        /// Used by FilterBox_TextChanged: when non-null, typing postpones its action by 250 ms
        /// instead of refreshing immediately.
        /// </summary>
        private DeferredAction deferredAction;

        /// <summary>
        /// Reads the view model from the control's resources under the key "viewmodel", so it
        /// resolves only after InitializeComponent has loaded them.
        /// </summary>
        protected DNotePageModel viewmodel
        {
            get { return (DNotePageModel)Resources["viewmodel"]; }
        }

        /// <summary>
        /// Dependency property holding the sorted, filtered view over the delivery list, so the
        /// XAML can bind to it.
        /// </summary>
        public CollectionView view
        {
            get { return (CollectionView)GetValue(viewProperty); }
            set { SetValue(viewProperty, value); }
        }
        public static readonly DependencyProperty viewProperty =
            DependencyProperty.Register("view", typeof(CollectionView), typeof(DNotePage));

        private void ApplyRecordAreaStyle()
        {
        }

        /// <summary>
        /// Kept as a field so the binding to the model's list stays in place for the page's
        /// lifetime.
        /// </summary>
        CollectionViewSource cvs = new CollectionViewSource();

        public DNotePage()
        {
            InitializeComponent();
            ApplyRecordAreaStyle();

            // Binding by path rather than taking the list once means a replaced DeliveryList flows
            // into cvs and its View.
            cvs.SetBinding(CollectionViewSource.SourceProperty, new Binding("DeliveryList") { Source = Model.Instance });
            view = (CollectionView)cvs.View;

            // Sorted by time first; deliveries with equal DeliveryTime are ordered by
            // DeliveryType, descending.
            view.SortDescriptions.Add(new SortDescription("DeliveryTime", ListSortDirection.Ascending));
            view.SortDescriptions.Add(new SortDescription("DeliveryType", ListSortDirection.Descending));
            // From here on every Refresh passes each item through DeliveryFilter.
            view.Filter = DeliveryFilter;

            viewmodel.PropertyChanged += Viewmodel_PropertyChanged;
            Model.Instance.PropertyChanged += Instance_PropertyChanged;
            // Gives the view model the grid itself, so it can work with the grid control directly.
            viewmodel.DeliveryDataGrid = DeliveryGrid;
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Replacing the list re-runs the filter and sort over the new contents.
            if (e.PropertyName.Equals("DeliveryList"))
            {
                view.Refresh();
            }
        }

        private void Viewmodel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only search text changes need a refresh here; other view model properties are
            // ignored.
            if (e.PropertyName == "SearchText")
            {
                view.Refresh();
            }
        }

        ~DNotePage()
        {
            // Saves known deliveries at collection time unless Unloaded or IsVisibleChanged
            // already marked them saved.
            if (!viewmodel.saved)
            {
                Model.Instance.SaveKnownDeliveries();
            }
        }

        /// <summary>
        /// The collection, visibility and unload handlers are attached on Loaded rather than in the
        /// constructor.
        /// </summary>
        private void Dnotepage_Loaded(object sender, RoutedEventArgs e)
        {
            ((ObservableCollection<Delivery>)Model.Instance.DeliveryList).CollectionChanged += DeliveryList_CollectionChanged;
            this.IsVisibleChanged += DNotePage_IsVisibleChanged;
            this.Unloaded += DNotePage_Unloaded;
        }
        private void DNotePage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Saves only when nothing has saved yet, then marks the page saved so later paths skip
            // it.
            if (!viewmodel.saved)
            {
                Model.Instance.SaveKnownDeliveries();
            }
            viewmodel.saved = true;
        }

        private void DeliveryList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A change to the list first updates which deliveries count as new, then refreshes so
            // the filter sees that state.
            Model.Instance.UpdateNewDeliveries();
            view.Refresh();
        }

        private void DNotePage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the page saves unconditionally; showing it only sets the saved flag.
            if (!IsVisible)
            {
                Model.Instance.SaveKnownDeliveries();
            }
            viewmodel.saved = true;
        }

        public void UpdateGridView()
        {
            // Queued on the dispatcher, so it can be called from any thread and runs after the
            // work currently in progress.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                view.Refresh();
                DeliveryGrid.Focus();
            }));
        }

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With no deferred action the filter runs on every keystroke; otherwise each keystroke
            // restarts a 250 ms wait.
            if (deferredAction == null)
            {
                view.Refresh();
            }
            else
            {
                deferredAction.Defer(TimeSpan.FromMilliseconds(250));
            }
        }


        private void LocationCombo_LocationChanged(object sender, RoutedEventArgs e)
        {
            // The chosen location is stored on the view model first, because DeliveryFilter reads
            // it there during the refresh.
            viewmodel.CurrentSelectedLocation = LocationCombo.SelectedLocation;
            view.Refresh();
        }

        private bool DeliveryFilter(object item)
        {
            if (item == null)
                return false;

            Delivery d = (item as Delivery);
            // Joins the row's displayed values with spaces, so cells "A1" and "Berlin" give "A1
            // Berlin" for the search to match against.
            String text = String.Join(" ", DeliveryGrid.GetRowValues(item));
            return viewmodel.DeliveryCurrentlyShown(d, text);
        }

        private void GenerateDNoteButton_Click(object sender, RoutedEventArgs e)
        {
            // Puts the model into its waiting state with a loading text; the finally block ends it
            // even when a step throws.
            Model.Instance.setWaiting(FindResource("LadeDaten").ToStringOrNull());
            try
            {
                // Timestamps are gathered before spans are processed, and both must finish before
                // the dnotes and comissions counts are read.
                viewmodel.GatherAllTimestamps();
                viewmodel.ProcessSpans();
                Model.Instance.Finished();

                bool result = false;
                if (viewmodel.dnotes.Count == 0 && viewmodel.comissions.Count == 0)
                {
                    // With nothing to publish, the user sees either the counts of skipped past and
                    // future spans or a plain no-deliveries notice.
                    if(viewmodel.numLegitInPast > 0 || viewmodel.numNotYet > 0)
                    {
                        // The Infos text receives numLegitInPast, numInPast and numNotYet as its
                        // placeholders 0, 1 and 2.
                        MessageBox.Show(string.Format(FindResource("Infos").ToStringOrNull(), viewmodel.numLegitInPast, viewmodel.numInPast, viewmodel.numNotYet), FindResource("Hinweis").ToStringOrNull(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(FindResource("NoDeliveries").ToStringOrNull(), FindResource("Hinweis").ToStringOrNull(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    result = viewmodel.PublishDNotes();
                }

                // result stays false unless PublishDNotes ran and succeeded, so the stays check
                // follows only a successful publish.
                if (result && viewmodel.CheckStaysCondition())
                {
                    if (MessageBox.Show(string.Format(FindResource("AlreadyInfos").ToStringOrNull(), viewmodel.AlreadyThereSpans.Count, viewmodel.StaysThereSpans.Count), FindResource("Hinweis").ToStringOrNull(), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        // Runs only when the user confirms with OK; Cancel leaves the
                        // already-there and stays-there spans untouched.
                        viewmodel.CheckStays();
                    }
                }
            }
            finally
            {
                Model.Instance.Finished();
            }
        }

        private void NewNumber_Click(object sender, RoutedEventArgs e)
        {
            // generate new delivery number (upon confirmation if the delivery already has a number)
            if (viewmodel.SelectedDelivery == null)
                return;

            Delivery d = viewmodel.SelectedDelivery;
            // A delivery with no name gets a number at once; one that has a name needs an explicit
            // Yes, and No or Cancel return.
            if (d.Name != null && d.Name.Length > 0 && MessageBox.Show(
                    string.Format(FindResource("NewNumber").ToStringOrNull(), d.Name),
                    FindResource("NewNumberTitle").ToStringOrNull(), MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Sent without its number, the server gives it the next one of the scheme.
            viewmodel.SelectedDelivery = Model.Instance.Client.UpdateDelivery(new Delivery(d) { Name = "" });
        }

        private void CopyICS_Click(object sender, RoutedEventArgs e)
        {
            if (viewmodel.SelectedDelivery == null)
                return;
            // Saves first, so the calendar data is built from the persisted state of the selected
            // delivery.
            Save();

            // The ICS text is written to a temporary file because the clipboard receives a file
            // path, not text.
            String icsPath = viewmodel.GetTempFilePath();
            File.WriteAllText(icsPath, viewmodel.GetICS(viewmodel.SelectedDelivery,
                FindResource("Beschreibung").ToStringOrNull(),
                FindResource("Posten").ToStringOrNull(),
                FindResource("Absender").ToStringOrNull(),
                FindResource("Empfaenger").ToStringOrNull(),
                FindResource("Lieferschein").ToStringOrNull()));
            // Placed as a file drop list, so pasting in a file-aware target inserts the .ics file.
            Clipboard.SetFileDropList(new StringCollection() { icsPath });
        }

        private void SendDNote_Click(object sender, RoutedEventArgs e)
        {
            if (viewmodel.SelectedDelivery == null)
                return;
            // Saves before composing, so the attached document reflects the current edits.
            Save();

            SendMailWindow swin = new SendMailWindow
            {
                Owner = Model.Instance.MainWindow,
                Subject = "OBMENO-SMART " + this.viewmodel.SelectedDelivery.Name,
                PlainContent = "Sehr geehrte Damen und Herren,\r\n" +
                               "anbei übersenden wir einen Lieferschein.\r\n" +
                               "Mit freundlichen Grüßen\r\n",
                AttachedEntity = viewmodel.SelectedDelivery
            };
 
            // Nothing is sent when the dialog is cancelled or closed; the fields the user edited
            // in the window are used as the mail.
            if (swin.ShowDialog() == true)
            {
                // The attachment is passed as a reference to the delivery with format "pdf", named
                // after the delivery.
                if (!Model.Instance.Client.SendMail(
                        swin.ToMail,
                        swin.ToName,
                        swin.Subject,
                        swin.PlainContent,
                        null,
                        new EntityReference(swin.AttachedEntity),
                        "pdf",
                        this.viewmodel.SelectedDelivery.Name + ".pdf"))
                {
                    MessageBox.Show("Fehler beim versenden der E-Mail");
                }
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (viewmodel.SelectedDelivery == null)
                return;

            Delivery d = viewmodel.SelectedDelivery;
            // Both branches behave the same and differ only in the confirmation text: DeleteDNote
            // for deliveries, DeletePicking for every other type.
            if (d.DeliveryType == DeliveryType.dtDelivery)
            {
                // Missing locations show as empty names and missing items as a count of 0, so
                // formatting the prompt cannot fail on nulls.
                String sourceLocationName = (d.SourceLocation == null) ? "" : d.SourceLocation.Name;
                String destLocationName = (d.DestinationLocation == null) ? "" : d.DestinationLocation.Name;
                int itemCount = d.DeliveryItems == null ? 0 : d.DeliveryItems.Count;
                if (MessageBox.Show(
                    String.Format(FindResource("DeleteDNote").ToStringOrNull(), d.Name, d.DeliveryTime, sourceLocationName, destLocationName, itemCount),
                    FindResource("DeleteTitle").ToStringOrNull(),
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Only a Yes deletes; the selection is then cleared so later buttons do not
                    // act on the removed delivery.
                    Model.Instance.Client.DeleteDelivery(viewmodel.SelectedDelivery);
                    viewmodel.SelectedDelivery = null;
                }
            }
            else
            {
                String sourceLocationName = (d.SourceLocation == null) ? "" : d.SourceLocation.Name;
                String destLocationName = (d.DestinationLocation == null) ? "" : d.DestinationLocation.Name;
                int itemCount = d.DeliveryItems == null ? 0 : d.DeliveryItems.Count;
                if (MessageBox.Show(
                    String.Format(FindResource("DeletePicking").ToStringOrNull(), d.Name, d.DeliveryTime, sourceLocationName, destLocationName, itemCount),
                    FindResource("DeleteTitle").ToStringOrNull(),
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Model.Instance.Client.DeleteDelivery(viewmodel.SelectedDelivery);
                    viewmodel.SelectedDelivery = null;
                }
            }
        }

        /// <summary>
        /// Single entry point used by the copy and send actions before they read the selected
        /// delivery.
        /// </summary>
        private void Save()
        {
            viewmodel.Save();
        }
    }
}
