/*
 * Drives the delivery-note page: it holds the selected deliveries, the edit mode, and the search
 * and location filter, and it exposes relay commands that update deliveries through the shared
 * Model.Instance client. It also plans draft notes. GatherAllTimestamps rebuilds each asset's span
 * list from server timestamps. ProcessSpans then sets the deadline fields and walks every asset's
 * spans in order, handing each one to CheckSpan. CheckSpan routes outbound and return trips into
 * the dnotes and comissions lists, merging drafts that share a route and day, and PublishDNotes
 * lets the user pick which drafts to publish. GetICS turns a stored delivery into iCalendar text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using static WPF_Smart.DNoteDrafts;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// The literal names passed to OnPropertyChanged must match the property names exactly, or
    /// bindings on them will not refresh.
    /// </summary>
    public class DNotePageModel : PropertyNotifyBase
    {
        /// <summary>
        /// Backing field for the grid reference; the setter raises a change notification on every
        /// assignment, even when the same grid is assigned again.
        /// </summary>
        private ISmartDataGrid _DeliveryDataGrid;

        public ISmartDataGrid DeliveryDataGrid
        {
            get
            {
                return _DeliveryDataGrid;
            }
            set
            {
                _DeliveryDataGrid = value;
                OnPropertyChanged("DeliveryDataGrid");
            }
        }

        /// <summary>
        /// Multi-selection from the grid, held as plain objects; Complete and Confirmed cast each
        /// entry to Delivery.
        /// </summary>
        private object[] _SelectedDeliveries;
        private Delivery _SelectedDelivery;
        private bool _EditMode;
        /// <summary>
        /// Incremented by AddNoteToDNotes each time a draft note's date lies before today and is
        /// moved forward to today.
        /// </summary>
        public int delayedDeliveries = 0;
        /// <summary>
        /// Becomes false once KnownDeliveries is changed locally by SelectedDeliveryChanged or
        /// MakeUnknown. While false, UserConfigurations_CollectionChanged skips
        /// LoadKnownDeliveries, so those local changes are not replaced by a reload.
        /// </summary>
        public bool saved = true;
        private string _SearchText;
        private Location _SelectedLocation;
        /// <summary>
        /// Starts as true and is later synced both ways with UserConfig.HideCompletedDNotes.
        /// </summary>
        private bool _DontShowAlreadyConfirmed = true;
        /// <summary>
        /// Draft delivery notes built by CheckSpan through AddNoteToDNotes; cleared by ProcessSpans
        /// and again by PublishDNotes.
        /// </summary>
        public List<DraftDelivery> dnotes = new List<DraftDelivery>();
        /// <summary>
        /// Draft picking notes (IsPicking set) built through AddNoteToPickings; cleared at the same
        /// points as dnotes.
        /// </summary>
        public List<DraftDelivery> comissions = new List<DraftDelivery>();
        /// <summary>
        /// Outbound spans whose source and destination match and whose start has passed; CheckStays
        /// marks them in progress.
        /// </summary>
        public List<TimeLineSpan> AlreadyThereSpans = new List<TimeLineSpan>();
        /// <summary>
        /// Return spans whose location already equals the return target and whose end has passed;
        /// CheckStays marks them as staying.
        /// </summary>
        public List<TimeLineSpan> StaysThereSpans = new List<TimeLineSpan>();
        /// <summary>
        /// The date fields below are all set by ProcessSpans before any CheckSpan call reads them.
        /// </summary>
        public DateTime deadlinePicking;
        public DateTime deadlineDNote;
        /// <summary>
        /// Overall planning horizon: deadlinePicking when picking is needed, otherwise
        /// deadlineDNote. Spans starting after it are only counted.
        /// </summary>
        public DateTime deadline;
        public DateTime todaymorning;
        /// <summary>
        /// Seven days before todaymorning; spans that ended before this are counted as past and not
        /// planned.
        /// </summary>
        public DateTime lastweek;
        public bool needsPicking;
        /// <summary>
        /// ProcessSpans sets this to Config.DefaultLocationID. CheckSpan then overwrites it with
        /// Config.DefaultPickupLocationID for each span that passes its date checks, and that value
        /// is the one the location fallbacks use.
        /// </summary>
        public long? defaultlocationid;
        /// <summary>
        /// Counters filled by CheckSpan in one ProcessSpans run: spans that ended more than a week
        /// ago, spans starting after the deadline, and past spans not yet marked as staying.
        /// </summary>
        public int numInPast = 0;
        public int numNotYet = 0;
        public int numLegitInPast = 0;


        /// <summary>
        /// Subscribes to the singleton user configuration, so changes made elsewhere to the
        /// hide-confirmed setting reach this model's filter.
        /// </summary>
        public DNotePageModel()
        {
            Model.Instance.UserConfig.PropertyChanged += Config_PropertyChanged;
            Model.Instance.UserConfigurations.CollectionChanged += UserConfigurations_CollectionChanged;
        }

        private void UserConfigurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-reads the hide flag after the set of configurations changes. Known deliveries are
            // reloaded only when no local change is pending (saved true).
            DontShowAlreadyConfirmed = Model.Instance.UserConfig.HideCompletedDNotes;
            if (saved == true)
            {
                Model.Instance.LoadKnownDeliveries();
            }
        }

        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the hide-completed setting matters here; every other property change is
            // ignored.
            if (e.PropertyName == "HideCompletedDNotes")
            {
                DontShowAlreadyConfirmed = Model.Instance.UserConfig.HideCompletedDNotes;
            }
        }

        public object[] SelectedDeliveries
        {
            get
            {
                return _SelectedDeliveries;
            }
            set
            {
                // Compares array references only, so assigning a new array with the same contents
                // still counts as a change. SelectedDeliveryChanged reads SelectedDelivery, not
                // this array.
                if (_SelectedDeliveries != value)
                {
                    _SelectedDeliveries = value;
                    SelectedDeliveryChanged();
                    OnPropertyChanged("SelectedDeliveries");
                }
            }
        }

        public Delivery SelectedDelivery
        {
            get
            {
                return _SelectedDelivery;
            }
            set
            {
                if (_SelectedDelivery != value)
                {
                    _SelectedDelivery = value;
                    SelectedDeliveryChanged();
                    OnPropertyChanged("SelectedDelivery");
                }
            }
        }

        /// <summary>
        /// Marks the currently selected delivery as known when it is selected. Confirmed deliveries
        /// are left alone. For example, selecting unconfirmed delivery 42 that is not yet known
        /// adds 42 to KnownDeliveries, sets saved to false and refreshes the new and known lists. A
        /// delivery with ID 0 is not added, but the lists are still refreshed.
        /// </summary>
        private void SelectedDeliveryChanged()
        {
            if (SelectedDelivery == null)
                return;
            if (SelectedDelivery.ConfirmedOn != null) // already confirmed;
            {
                return;
            }
            if (!Model.Instance.KnownDeliveries.Contains(SelectedDelivery.DeliveryID))
            {
                if (SelectedDelivery != null && SelectedDelivery.DeliveryID != 0)
                {
                    Model.Instance.KnownDeliveries.Add(SelectedDelivery.DeliveryID);
                    saved = false;
                }
                Model.Instance.UpdateNewDeliveries();
                Model.Instance.UpdateKnownDeliveries();
            }
        }

        public bool DontShowAlreadyConfirmed
        {
            get
            {
                return _DontShowAlreadyConfirmed;
            }
            set
            {
                // The setter writes through to UserConfig, which raises Config_PropertyChanged and
                // assigns the same value back. This equality guard ends that round trip, so the
                // refresh below runs only once.
                if (_DontShowAlreadyConfirmed != value)
                {
                    _DontShowAlreadyConfirmed = value;
                    Model.Instance.UserConfig.HideCompletedDNotes = value;
                    OnPropertyChanged("DontShowAlreadyConfirmed");
                    Model.Instance.UpdateKnownDeliveries();
                }
            }
        }

        /// <summary>
        /// While editing, the main UI and the note selection panel are disabled, so the selected
        /// delivery cannot change in the middle of an edit.
        /// </summary>
        private void setEdit(bool edit)
        {
            Model.Instance.MainWindow.DisableMainUI(edit);
            Model.Instance.MainWindow.DNoteTab.DNoteSelectionPanel.IsEnabled = !edit;
        }


        public bool EditMode
        {
            get
            {
                return _EditMode;
            }
            set
            {
                // setEdit runs only on a real change, so setting the same mode twice does not
                // toggle the UI again.
                if (_EditMode != value)
                {
                    _EditMode = value;
                    setEdit(value);
                    OnPropertyChanged("EditMode");
                }
            }
        }

        /// <summary>
        /// True when the last ProcessSpans run found any span that needs no transport, meaning
        /// CheckStays has work to do.
        /// </summary>
        public bool CheckStaysCondition()
        {
            return StaysThereSpans.Count != 0 || AlreadyThereSpans.Count != 0;
        }

        /// <summary>
        /// Spans already at their target are marked in progress. Reserved and FixReserved spans
        /// among them become Delivered. Returns with no transport needed are marked staying. Each span
        /// is then written back through its list.
        /// </summary>
        public void CheckStays()
        {
            foreach (TimeLineSpan span in AlreadyThereSpans)
            {
                // OR keeps the flags already set on the span and adds the in-progress flag.
                span.ProcessingState |= TimeLineSpanProcessing.inprogress;
                // Spans without an owning list get the flag in memory only; they are neither
                // retyped nor written back.
                if (span.list != null)
                {
                    if (span.spantype.typeid == TimeLineSpan.TimeLineSpanTypes.TLST_Reserved || span.spantype.typeid == TimeLineSpan.TimeLineSpanTypes.TLST_FixReserved)
                    {
                        span.spantype = Model.Instance.GetSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Delivered);
                    }
                    // Writes the changed span back into its list under its start time.
                    span.list.Change(span.from, span);
                }
            }
            foreach (TimeLineSpan span in StaysThereSpans)
            {
                // Return spans that need no trip are only flagged; their type is not changed.
                span.ProcessingState |= TimeLineSpanProcessing.stayingalready;
                if (span.list != null)
                {
                    span.list.Change(span.from, span);
                }
            }
        }

        public string SearchText
        {
            get
            {
                return _SearchText;
            }
            set
            {
                if (_SearchText != value)
                {
                    _SearchText = value;
                    OnPropertyChanged("SearchText");
                }
            }
        }

        /// <summary>
        /// Setting a location refilters the grid through UpdateKnownDeliveries. Null means no
        /// location filter in DeliveryCurrentlyShown.
        /// </summary>
        public Location CurrentSelectedLocation
        {
            get
            {
                return _SelectedLocation;
            }
            set
            {
                if (_SelectedLocation != value)
                {
                    _SelectedLocation = value;
                    Model.Instance.UpdateKnownDeliveries();
                    OnPropertyChanged("CurrentSelectedLocation");
                }
            }
        }

        /// <summary>
        /// Fills the draft dialog with every delivery and picking draft, all preselected, and
        /// publishes only the rows still ticked when the user confirms. Both draft lists are
        /// cleared whether the dialog is confirmed or cancelled, so after a cancel the drafts are
        /// gone until ProcessSpans runs again. Returns true only on confirmation; setWaiting and
        /// Finished bracket the work.
        /// </summary>
        public bool PublishDNotes()
        {
            var drafts = new DNoteDrafts();
            drafts.Owner = Application.Current.MainWindow;

            foreach (var dnote in dnotes)
            {
                var draftelement = new DNoteDraftElement()
                {
                    used = true,
                    dnote = dnote
                };
                drafts.DNoteList.Add(draftelement);
            }
            foreach (var dnote in comissions)
            {
                var draftelement = new DNoteDraftElement()
                {
                    used = true,
                    dnote = dnote
                };
                drafts.DNoteList2.Add(draftelement);
            }


            bool retval = false;
            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation;
            // false or null skips publishing.
            if (drafts.ShowDialog() == true)
            {
                Model.Instance.setWaiting("");
                foreach (var element in drafts.DNoteList)
                {
                    if (element.used)
                    {
                        element.dnote.Publish();
                    }
                }
                foreach (var element in drafts.DNoteList2)
                {
                    if (element.used)
                    {
                        element.dnote.Publish();
                    }
                }
                retval = true;
            }
            dnotes.Clear();
            comissions.Clear();
            // Raised after both outcomes, so asset views reload even when nothing was published.
            Model.Instance.RaiseAssetListChangedEvent();
            Model.Instance.Finished();
            return retval;
        }

        /// <summary>
        /// Builds a comment-only line for a draft note: no asset (id 0), amount 1, no span and no
        /// process bits. Only the order item's comment and the direction flag are carried over.
        /// </summary>
        private DraftDeliveryItem DraftItemComment(OrderItem _item, bool _wayback)
        {
            DraftDeliveryItem retval = new DraftDeliveryItem()
            {
                assetid = 0,
                amount = 1,
                comment = _item.Comment,
                span = null,
                wayback = _wayback,
                bitpattern = 0,
            };
            return retval;
        }

        /// <summary>
        /// Appends one comment line per order item. It creates the item list if it is missing and
        /// does nothing when the note or the item list is null.
        /// </summary>
        private void AddItemComments(ref DraftDelivery note, List<OrderItem> commentitems, bool _wayback)
        {
            if (note == null) return;
            if (commentitems == null) return;
            if (note.items == null) note.items = new List<DraftDeliveryItem>();
            foreach (var commentitem in commentitems)
            {
                var draftitem = DraftItemComment(commentitem, _wayback);
                note.items.Add(draftitem);
            }
        }

        /// <summary>
        /// Decides for one booking span whether an outbound delivery and/or a return trip is due.
        /// It adds each one as a draft note, a picking entry, or both. Only Reserved, FixReserved
        /// and Maintenance spans are considered. lastid is the location the asset comes from, or 0 if
        /// unknown.
        /// </summary>
        private void CheckSpan(TimeLineSpan span, long lastid)
        {
            // Spans of any other type are ignored entirely and not counted in any of the counters.
            if (span.spantype.typeid != TimeLineSpan.TimeLineSpanTypes.TLST_Reserved
                && span.spantype.typeid != TimeLineSpan.TimeLineSpanTypes.TLST_FixReserved
                && span.spantype.typeid != TimeLineSpan.TimeLineSpanTypes.TLST_Maintenance
                )
                return;
            // A span starting after the horizon also ends after it, so neither an outbound nor a
            // return trip can be due yet.
            if (span.from > deadline)
            {
                numNotYet++;
                return;
            }
            // Ended more than a week before this morning. numLegitInPast counts the subset that is
            // below the stayingalready processing state. That test, like the later ones, depends
            // on the numeric order of the TimeLineSpanProcessing values.
            if (span.until < lastweek)
            {
                numInPast++;
                if (span.ProcessingState < TimeLineSpanProcessing.stayingalready)
                {
                    numLegitInPast++;
                }
                return;
            }
            // Every location fallback from here on uses the pickup default, not the general
            // default set in ProcessSpans.
            defaultlocationid = Model.Instance.Config.DefaultPickupLocationID;
            if (span.from <= deadline && span.ProcessingState < TimeLineSpanProcessing.inprogress) // abholung
            {
                // The source is the location of the previous span (lastid) and the target is this
                // span's own location; 0 means unknown.
                long locationid0 = lastid;
                long locationid1 = 0; // undefiniertes Zeitraumende
                if (span.LocationID != null)
                {
                    locationid1 = (long)span.LocationID;
                }

                // The fallback applies only when a configured default exists. It uses the asset's
                // own default location if the asset has one, and the configured default otherwise.
                // Example: lastid 0, configured default 5, asset default 9 gives a source of 9.
                if (locationid0 == 0 && defaultlocationid != null)
                {
                    locationid0 = (long)defaultlocationid;
                    if(span.asset != null && span.asset.DefaultLocation != null)
                    {
                        locationid0 = (long)span.asset.DefaultLocationID;
                    }
                }
                if (locationid1 == 0 && defaultlocationid != null)
                {
                    locationid1 = (long)defaultlocationid;
                    if (span.asset != null && span.asset.DefaultLocation != null)
                    {
                        locationid1 = (long)span.asset.DefaultLocationID;
                    }
                }
                // The early return also skips the return-trip check below, so a span with an
                // unresolvable outbound route gets no return trip either.
                if (locationid0 == 0 || locationid1 == 0)
                {
                    return; // don't know where to send from;
                }
                // Already at the target. If the start has passed, the span is collected for
                // CheckStays. As above, the return skips the return-trip branch.
                if(locationid0 == locationid1)
                {
                    if(span.from <= DateTime.Now)
                        AlreadyThereSpans.Add(span);
                    return; // same location, not needed;
                }
                if (needsPicking)
                {
                    // Picking is planned only for spans that start before the picking deadline and
                    // are still below the repairoff processing state.
                    if(span.from < deadlinePicking && span.ProcessingState < TimeLineSpanProcessing.repairoff)
                    {
                        var draftitem = new DraftDeliveryItem()
                        {
                            assetid = span.asset.AssetID,
                            amount = span.amount,
                            comment = Model.Instance.GetOrderItemComment(span),
                            wayback = false,
                            span = span,
                            Orderer = span.Order?.OrdererID,
                            OrderedAt = span.Order?.CreatedAtLocal,
                            bitpattern = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_PickingPlanned
                        };
                        var draftdelivery = new DraftDelivery()
                        {
                            from = locationid0,
                            to = locationid1,
                            when = Workdays.global.StartOfDay(span.from),
                            IsPicking = true,
                            items = new List<DraftDeliveryItem>()
                        };
                        draftdelivery.items.Add(draftitem);
                        AddNoteToPickings(draftdelivery, span, false);
                    }
                }
                // A delivery note is due when the span starts before the note deadline and has not
                // reached the nodnoteneeded state.
                if (span.ProcessingState < TimeLineSpanProcessing.nodnoteneeded && span.from < deadlineDNote)
                {
                    var item = new DraftDeliveryItem()
                    {
                        assetid = span.asset.AssetID,
                        amount = span.amount,
                        comment = Model.Instance.GetOrderItemComment(span),
                        wayback = false,
                        span = span,
                        Orderer = span.Order?.OrdererID,
                        OrderedAt = span.Order?.CreatedAtLocal,
                        bitpattern = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryPlanned
                    };
                    var note = new DraftDelivery()
                    {
                        from = locationid0,
                        to = locationid1,
                        address = Model.Instance.GetOrderAdress(span),
                        when = Workdays.global.StartOfDay(span.from),
                        items = new List<DraftDeliveryItem>()
                    };
                    // When the order has no address, the destination location's address is used
                    // instead.
                    if (note.address == null)
                    {
                        Location locx = Model.Instance.GetLocation(locationid1);
                        if (locx != null)
                        {
                            note.address = locx.AddressObject;
                        }
                    }
                    note.items.Add(item);
                    AddNoteToDNotes(note, span, false);
                }
            }
            // Return branch: the span ends within the horizon and is not yet marked as staying. A
            // span can get both an outbound and a return draft in one call.
            if (span.until < deadline && span.ProcessingState < TimeLineSpanProcessing.stayingalready) // rückgabe / Rücknahme
            {
                // The return goes from the span's location back to the default location. Both ends
                // use the same fallback, asset default first and then configured default.
                long locationid0 = 0; // undefiniertes Zeitraumende
                if (span.LocationID != null)
                {
                    locationid0 = (long)span.LocationID;
                }
                if (locationid0 == 0 && defaultlocationid != null)
                {
                    locationid0 = (long)defaultlocationid;
                    if (span.asset != null && span.asset.DefaultLocation != null)
                    {
                        locationid0 = (long)span.asset.DefaultLocationID;
                    }
                }
                if (locationid0 == 0)
                {
                    return; // don't know where to send from;
                }

                long locationid1 = 0;
                if (defaultlocationid != null)
                {
                    locationid1 = (long)defaultlocationid;
                    if (span.asset != null && span.asset.DefaultLocation != null)
                    {
                        locationid1 = (long)span.asset.DefaultLocationID;
                    }
                }
                if (locationid1 == 0)
                {
                    return; // don't know where to send to;
                }

                // Already where it would be returned to. If the end has passed, the span is
                // collected for CheckStays.
                if (locationid0 == locationid1)
                {
                    if (span.until <= DateTime.Now)
                        StaysThereSpans.Add(span);
                    return; // same location, not needed;
                }

                DateTime dayofreturn = Workdays.global.StartOfDay(span.until);

                // till is the latest day the asset may be fetched. With immediate pickup it is the
                // return day plus PickupAfter calendar days. Example: return day Monday and
                // PickupAfter 2 give Wednesday.
                DateTime till = dayofreturn.AddDays(Model.Instance.Config.PickupAfter);

                // Without immediate pickup, till starts as the return day but the location's end
                // date replaces it whenever one is set, even if that date is later. With immediate
                // pickup the end date only shortens till.
                if (!Model.Instance.Config.ImmediatePickup)
                {
                    till = dayofreturn;
                    Location temploc = Model.Instance.GetLocation(locationid0);
                    if (temploc != null && temploc.EndDate != null)
                    {
                        till = (DateTime)temploc.EndDate; // priority of the location
                    }
                }
                else
                {
                    Location temploc = Model.Instance.GetLocation(locationid0);
                    if (temploc != null && temploc.EndDate != null && till > (DateTime)temploc.EndDate)
                    {
                        till = (DateTime)temploc.EndDate; // priority of the location
                    }
                }
                // If the next booking found from the return day begins no later than till, the
                // asset is reused and no return trip is planned.
                var nextspan = span.list.getNext(dayofreturn);

                if (nextspan != null && nextspan.from <= till)
                {
                    return; // another item goes there before the next free time
                }

                // Picking is checked against till, while the draft itself is dated on the return
                // day.
                if (needsPicking && till < deadlinePicking )
                {
                    var draftitem = new DraftDeliveryItem()
                    {
                        assetid = span.asset.AssetID,
                        amount = span.amount,
                        comment = Model.Instance.GetOrderItemComment(span),
                        wayback = true,
                        span = span,
                        Orderer = span.Order?.OrdererID,
                        OrderedAt = span.Order?.CreatedAtLocal,
                        bitpattern = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_EndPickingPlanned
                    };
                    var draftdelivery = new DraftDelivery()
                    {
                        from = locationid0,
                        to = locationid1,
                        when = Workdays.global.StartOfDay(dayofreturn),
                        IsPicking = true,
                        items = new List<DraftDeliveryItem>()
                    };
                    draftdelivery.items.Add(draftitem);
                    AddNoteToPickings(draftdelivery, span, false);
                }
                // The note deadline is also compared with till, not with the return day.
                if (span.ProcessingState < TimeLineSpanProcessing.nodnoteneeded && till < deadlineDNote)
                {
                    var item = new DraftDeliveryItem()
                    {
                        assetid = span.asset.AssetID,
                        amount = span.amount,
                        comment = Model.Instance.GetOrderItemComment(span),
                        wayback = true,
                        span = span,
                        Orderer = span.Order?.OrdererID,
                        OrderedAt = span.Order?.CreatedAtLocal,
                        bitpattern = (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_EndTransportPlanned
                    };
                    var note = new DraftDelivery()
                    {
                        from = locationid0,
                        to = locationid1,
                        address = Model.Instance.GetOrderAdress(span),
                        when = Workdays.global.StartOfDay(dayofreturn),
                        items = new List<DraftDeliveryItem>()
                    };
                    if (note.address == null)
                    {
                        Location locx = Model.Instance.GetLocation(locationid1);
                        if (locx != null)
                        {
                            note.address = locx.AddressObject;
                        }
                    }
                    note.items.Add(item);
                    // true marks the added order comment lines as belonging to the way back.
                    AddNoteToDNotes(note, span, true);
                }
            }
        }

        internal void Save()
        {
            // Does nothing unless a delivery is selected and editing is on.
            if (SelectedDelivery == null)
                return;
            if (EditMode == false)
                return;
            // The server's returned delivery replaces the local one, which runs
            // SelectedDeliveryChanged and raises change notifications.
            SelectedDelivery =  Model.Instance.Client.UpdateDelivery(SelectedDelivery);
            // Leaving edit mode re-enables the main UI through setEdit.
            EditMode = false;
        }


        private bool AlmostSameTime(DateTime d0, DateTime d1)
        {
            // Same calendar date; the time of day is ignored. Example: 08:00 and 17:30 on one day
            // match.
            return d0.Date == d1.Date;
        }

        /// <summary>
        /// Two nulls are equal and one null never matches. Otherwise the strings are compared after
        /// trimming and lowercasing with the current culture. Example: " Main St" equals "main st".
        /// </summary>
        bool SameString(String a, String b)
        {
            if (a == null && b == null)
                return true;
            if (a == null)
                return false;
            if (b == null)
                return false;
            if (a.ToLower().Trim().Equals(b.ToLower().Trim()))
                return true;
            return false;
        }

        /// <summary>
        /// Compares city, street and comment; other address fields are not compared. A side that
        /// lacks a value falls back to the destination location's value. Example: adr0 null, adr1
        /// city "X", location city "X": both cities read "X", so they match. Two null addresses
        /// match at once.
        /// </summary>
        bool SameAddress(Address adr0, Address adr1, Address location)
        {
            if (adr0 == null && adr1 == null)
                return true;

            var city0 = adr0?.City;
            if (city0 == null) city0 = location?.City;
            var city1 = adr1?.City;
            if (city1 == null) city1 = location?.City;
            if (!SameString(city0, city1))
                return false;

            var street0 = adr0?.Street;
            if (street0 == null) street0 = location?.Street;
            var street1 = adr1?.Street;
            if (street1 == null) street1 = location?.Street;
            if (!SameString(street0, street1))
                return false;

            var comment0 = adr0?.Comment;
            if (comment0 == null) comment0 = location?.Comment;
            var comment1 = adr1?.Comment;
            if (comment1 == null) comment1 = location?.Comment;
            if (!SameString(comment0, comment1)) 
                return false;
            return true;
        }

        /// <summary>
        /// Clamps the note to today, counting the delay, then merges it into the first existing
        /// note with items, the same route, a matching address and the same date. When merging, the
        /// order comment and comment lines are added to the existing note only if SetOrderComment
        /// returns true. A new note always gets them.
        /// </summary>
        private void AddNoteToDNotes(DraftDelivery note, TimeLineSpan span, bool wayback)
        {
            if (note.when < todaymorning) // only the day matters here
            {
                note.when = todaymorning;
                delayedDeliveries++;
            }
            Location loc = null;
            if (note.to > 0)
            {
                loc = Model.Instance.GetLocation(note.to);
            }
            // The destination location's address is the fallback for address fields that are
            // missing in SameAddress.
            var adr2 = loc?.AddressObject;

            foreach (var dnote in dnotes)
            {
                if (dnote.items != null && dnote.items.Count >= 1
                    && dnote.to == note.to
                    && dnote.from == note.from
                    && SameAddress(dnote.address, note.address, adr2)
                    && AlmostSameTime(dnote.when, note.when))
                {
                    dnote.items.AddRange(note.items);
                    if(Model.Instance.SetOrderComment(span, ref note))
                    { 
                        AddItemComments(ref note, Model.Instance.GetCommentItems(span),wayback);
                        dnote.AddComments(note);
                    }
                    return;
                }
            }
            Model.Instance.SetOrderComment(span, ref note);
            AddItemComments(ref note, Model.Instance.GetCommentItems(span), wayback);
            dnotes.Add(note);
        }

        /// <summary>
        /// Stamps every delivery-type item's order item as completed by the current user, once
        /// only, and then the delivery itself. Changes are sent with the async update calls.
        /// </summary>
        private void CompleteDeliveries()
        {
            foreach (DeliveryItem item in SelectedDelivery.DeliveryItems)
            {
                if (item.RefOrderItem != null && item.RefOrderItem.Order != null)
                {
                    if (item.Delivery != null && item.Delivery.DeliveryType == DeliveryType.dtDelivery)
                    {
                        if (!item.RefOrderItem.CompletedAt.HasValue)
                        {
                            item.RefOrderItem.CompletedAt = DateTime.Now;
                            item.RefOrderItem.CompletedBy = DataModel.Instance.CurrentUser.UserID;
                            Model.Instance.Client.UpdateOrderAsync2(item.RefOrderItem.Order);
                        }
                    }
                }
            }
            if (!SelectedDelivery.CompletedOn.HasValue)
            {
                SelectedDelivery.CompletedOn  = DateTime.Now;
                SelectedDelivery.CompletedBy = DataModel.Instance.CurrentUser.UserID;
                Model.Instance.Client.UpdateDeliveryAsync2(SelectedDelivery);
            }
        }

        /// <summary>
        /// Has a PDF of the selected delivery rendered into a temp file named after the delivery
        /// and opens it.
        /// </summary>
        public void PrintDNote()
        {
            if (SelectedDelivery != null)
            {
                String file = ElneRel.SmartDispo.DBLogic.FileManager.Instance.GetRenderEntityTempFile(EntityTypes.etDelivery, SelectedDelivery.DeliveryID, SelectedDelivery.Name + ".pdf");
                ElneRel.SmartDispo.DBLogic.FileManager.Instance.OpenFile(file, false);
            }
        }

        /// <summary>
        /// Row filter: null rows are hidden, confirmed ones are hidden when the flag is set, and a
        /// selected location must be the source or the destination. The search text is matched
        /// last; empty or whitespace search shows every row that passed. Any exception hides the
        /// row.
        /// </summary>
        public bool DeliveryCurrentlyShown(Delivery delivery, string rowText)
        {
            if (delivery == null)
            {
                return false;
            }
            if (DontShowAlreadyConfirmed)
            {
                if (delivery.ConfirmedOn != null)
                {
                    return false;
                }
            }

            try
            {
                if (CurrentSelectedLocation != null)
                {
                    // The cast runs only after the null check, so a missing source ID falls
                    // through to the destination test.
                    if (delivery.SourceLocationID == null || ((long)(delivery.SourceLocationID)) != CurrentSelectedLocation.LocationID)
                    {
                        if (delivery.DestinationLocationID == null || ((long)(delivery.DestinationLocationID)) != CurrentSelectedLocation.LocationID)
                        {
                            return false;
                        }
                    }
                }

                var text2 = _SearchText;
                if (string.IsNullOrWhiteSpace(text2))
                    return true;

                return Common.SearchCompare(text2, rowText);
            }
            catch
            {

            }
            return false;
        }

        private static String EscapeLineBreaks(String s)
        {
            // Removes CR and turns LF into a literal backslash-n, the iCalendar text escape; null
            // stays null. Example: "a\r\nb" becomes a, backslash-n, b.
            return s?.Replace("\r", "").Replace("\n", "\\n");
        }

        /// <summary>
        /// Universal: UTC with a Z suffix, used for DTSTAMP. Otherwise local time with no suffix,
        /// to be read against the TZID on the property.
        /// </summary>
        private String GetDateTime(DateTime dt, bool universal = true)
        {
            if (universal)
            {
                return dt.ToUniversalTime().ToString("yyyyMMddTHHmmssZ");
            }
            return dt.ToLocalTime().ToString("yyyyMMddTHHmmss");
        }

        /// <summary>
        /// Builds a one-event iCalendar document. The string arguments are format templates:
        /// Beschreibung gets the item count, Posten gets amount, ErpID and name, Absender and
        /// Empfang get the location name, and Lieferschein gets the note name. The description
        /// block is written only when the delivery has a source location.
        /// </summary>
        public String GetICS(Delivery note,  String Beschreibung, String Posten, String Absender, String Empfang, String Lieferschein)
        {

            // A new UID is made on each call, so repeated exports of one delivery become separate
            // events.
            var gid = new SimpleGUID();
            String retval = "";
            String t1 = "";
            String t2 = t1 + t1;
            String t3 = t1 + t1 + t1;
            String t6 = "\r\n";

            retval += "BEGIN:VCALENDAR" + t6;
            retval += t1 + "VERSION:2.0" + t6;
            retval += t1 + "PRODID:OBMENO-Smart"+ t6;
            retval += t1 + "METHOD:PUBLISH" + t6;
            // The time zone block defines the zone that the TZID on DTSTART and DTEND refers to.
            retval += t1 + "BEGIN:VTIMEZONE" + t6;
            retval += t2 + "TZID:Europe/Berlin" + t6;
            retval += t2 + "BEGIN:STANDARD" + t6;
            retval += t3 + "DTSTART:16011028T030000" + t6;
            retval += t3 + "RRULE:FREQ=YEARLY;BYDAY=-1SU;BYMONTH=10" + t6;
            retval += t3 + "TZOFFSETFROM:+0200" + t6;
            retval += t3 + "TZOFFSETTO:+0100" + t6;
            retval += t3 + "END:STANDARD" + t6;
            retval += t2 + "BEGIN:DAYLIGHT" + t6;
            retval += t3 + "DTSTART:16010325T020000" + t6;
            retval += t3 + "RRULE:FREQ=YEARLY;BYDAY=-1SU;BYMONTH=3" + t6;
            retval += t3 + "TZOFFSETFROM:+0100" + t6;
            retval += t3 + "TZOFFSETTO:+0200" + t6;
            retval += t2 + "END:DAYLIGHT" + t6;
            retval += t1 + "END:VTIMEZONE" + t6;
            retval += t1 + "BEGIN:VEVENT" + t6;
            retval += t2 + "TZID:Europe/Berlin" + t6;
            retval += t2 + "UID:" + gid.ToString() + t6;
            if (note.SourceLocation != null)
            {
                retval += t2 + "LOCATION:" + note.SourceLocation.Name  + t6;
                if (note.SourceLocation.CoordOK)
                {
                    // InvariantCulture keeps a decimal point in the coordinates whatever the UI
                    // culture is.
                    retval += t2 + "GEO:" + note.SourceLocation.Latitude.ToString("G",CultureInfo.InvariantCulture) + ";" + note.SourceLocation.Longitude.ToString("G", CultureInfo.InvariantCulture) + t6;
                }
                // The description is written as one logical line. Real line breaks in comments
                // are turned into the escaped sequence \n, and the whole line ends with a single
                // CRLF.
                retval += t2 + "DESCRIPTION:" + String.Format(Beschreibung, note.DeliveryItems.Count);
                foreach (var item in note.DeliveryItems)
                {
                    if (item.Item != null)
                    {
                        // Items that have an article are listed with their formatted data and an
                        // optional comment; items without one show only their comment.
                        retval += "\\n- " + String.Format(Posten, item.Amount, item.Item.ErpID, item.Item.Name);
                        if (!String.IsNullOrEmpty(item.Comment))
                        {
                            retval += ", " + EscapeLineBreaks(item.Comment);
                        }
                    }
                    else
                    {
                        retval += "\\n- " + EscapeLineBreaks(item.Comment);
                    }
                }
                if (!String.IsNullOrEmpty(note.Comment))
                {
                    retval += "\\n" + EscapeLineBreaks(note.Comment);
                }
                // An empty escaped line separates the item list from the sender block.
                retval += "\\n";
                retval += "\\n" + String.Format(Absender, note.SourceLocation.Name);
                if (!String.IsNullOrEmpty(note.SourceLocation.Description))
                {
                    // Same escaping as EscapeLineBreaks, done inline.
                    var x = note.SourceLocation.Description;
                    x = x.Replace("\r", "");
                    x = x.Replace("\n", "\\n");
                    retval += "\\n" + x;
                }
                Address adr = note.SourceLocation.AddressObject;

                if (adr != null)
                {
                    // The name line is written only when a last name is present; salutation and
                    // first name are optional prefixes.
                    if (!String.IsNullOrEmpty(adr.Lastname))
                    {
                        retval += "\\n";
                        if (!String.IsNullOrEmpty(adr.Salutation))
                        {
                            retval += adr.Salutation + " ";
                        }
                        if (!String.IsNullOrEmpty(adr.Firstname))
                        {
                            retval += adr.Firstname + " ";
                        }
                        if (!String.IsNullOrEmpty(adr.Lastname))
                        {
                            retval += adr.Lastname;
                        }
                    }
                    if (!String.IsNullOrEmpty(adr.Street))
                    {
                        retval += "\\n" + adr.Street;
                    }
                    if (!String.IsNullOrEmpty(adr.City))
                    {
                        retval += "\\n";
                        if (!String.IsNullOrEmpty(adr.Zip))
                        {
                            retval += adr.Zip + " ";
                        }
                        retval += adr.City;
                    }
                    if (!String.IsNullOrEmpty(adr.Country))
                    {
                        retval += "\\n" + adr.Country;
                    }
                    if (!String.IsNullOrEmpty(adr.Comment))
                    {
                        retval += "\\n" + EscapeLineBreaks(adr.Comment);
                    }
                    retval += "\\n";
                }

                if (note.DestinationLocation != null)
                {
                    retval += "\\n" + String.Format(Empfang, note.DestinationLocation.Name); 
                    if (!String.IsNullOrEmpty(note.DestinationLocation.Description))
                    {
                        var x = note.DestinationLocation.Description;
                        x = x.Replace("\r", "");
                        x = x.Replace("\n", "\\n");
                        retval += "\\n" + x;
                    }
                    // The recipient uses the delivery's DestinationAddress, not the destination
                    // location's own address object.
                    adr = note.DestinationAddress;

                    if (adr != null)
                    {
                        if (!String.IsNullOrEmpty(adr.Lastname))
                        {
                            retval += "\\n";
                            if (!String.IsNullOrEmpty(adr.Salutation))
                            {
                                retval += adr.Salutation + " ";
                            }
                            if (!String.IsNullOrEmpty(adr.Firstname))
                            {
                                retval += adr.Firstname + " ";
                            }
                            if (!String.IsNullOrEmpty(adr.Lastname))
                            {
                                retval += adr.Lastname;
                            }
                        }
                        if (!String.IsNullOrEmpty(adr.Street))
                        {
                            retval += "\\n" + adr.Street;
                        }
                        if (!String.IsNullOrEmpty(adr.City))
                        {
                            retval += "\\n";
                            if (!String.IsNullOrEmpty(adr.Zip))
                            {
                                retval += adr.Zip + " ";
                            }
                            retval += adr.City;
                        }
                        if (!String.IsNullOrEmpty(adr.Country))
                        {
                            retval += "\\n" + adr.Country;
                        }
                        if (!String.IsNullOrEmpty(adr.Comment))
                        {
                            retval += "\\n" + EscapeLineBreaks(adr.Comment);
                        }
                    }
                }
                // A single CRLF closes the whole DESCRIPTION line.
                retval += t6;
            }

            retval += t2 + "SUMMARY:" + String.Format(Lieferschein, note.Name) + t6;
            retval += t2 + "CLASS:PUBLIC" + t6;

            // The event starts at the delivery time in local time, moved to now if it has passed.
            DateTime temp1 = note.DeliveryTime.ToLocalTime();
            if (temp1 < DateTime.Now)
            {
                temp1 = DateTime.Now;
            }
            // Snaps to the start of working time; with no such start it falls back to midnight of
            // that day.
            var starttime = Workdays.global.GetWorktimeStart(temp1) ;
            if (starttime != null)
            {
                temp1 = (DateTime)starttime;
            }
            else
            {
                temp1 = temp1.Date;
            }

            retval += t2 + "DTSTART;TZID=Europe/Berlin:" + GetDateTime(temp1, false) + t6;
            // Fixed one-hour duration.
            retval += t2 + "DTEND;TZID=Europe/Berlin:" + GetDateTime(temp1 + new TimeSpan(1, 0, 0), false) + t6;
            retval += t2 + "DTSTAMP:" + GetDateTime(DateTime.Now) + t6;
            // ORGANIZER is written only when the creating user is known.
            if (note.CreatedByUser != null)
            {
                retval += t2 + "ORGANIZER;CN=" + note.CreatedByUser.LegalName + ":MAILTO:"
                + note.CreatedByUser.EMail + t6;
            }

            retval += t1 + "END:VEVENT" + t6;
            retval += "END:VCALENDAR" + t6;
            
            return retval;
        }

        /// <summary>
        /// Probes Lieferung0.ics, Lieferung1.ics and so on in the temp folder and returns the first
        /// name that does not exist. Example: if 0 and 1 exist, it returns Lieferung2.ics. The file
        /// itself is not created.
        /// </summary>
        public String GetTempFilePath()
        {
            int x = 0;
            bool found = false;
            string filePath = "";
            do
            {
                filePath = Path.Combine(Path.GetTempPath(), String.Format("Lieferung{0}.ics", x));
                if (!File.Exists(filePath))
                {
                    found = true;
                }
                else
                {
                    x++;
                }
            } while (!found);
            return filePath;
        }

        /// <summary>
        /// Same merge as AddNoteToDNotes but for picking drafts. It does not compare addresses,
        /// check whether the existing note has items, or count delays.
        /// </summary>
        private void AddNoteToPickings(DraftDelivery note, TimeLineSpan span, bool wayback)
        {
            if (note.when < todaymorning) // only the day matters here
            {
                note.when = todaymorning;
            }
            foreach (var dnote in comissions)
            {
                if (dnote.to == note.to
                    && dnote.from == note.from
                    && AlmostSameTime(dnote.when, note.when))
                {
                    dnote.items.AddRange(note.items);
                    if (Model.Instance.SetOrderComment(span, ref note))
                    {
                        AddItemComments(ref note, Model.Instance.GetCommentItems(span), wayback);
                        dnote.AddComments(note);
                    }
                    return;
                }
            }
            Model.Instance.SetOrderComment(span, ref note);
            AddItemComments(ref note, Model.Instance.GetCommentItems(span), wayback);
            comissions.Add(note);
        }


        public void ProcessSpans()
        {
            // Both deadlines count workdays from now using the configured day counts.
            deadlinePicking = Workdays.global.WorkdaysAfter(DateTime.Now, Model.Instance.Config.DaysToPicking);
            deadlineDNote = Workdays.global.WorkdaysAfter(DateTime.Now, Model.Instance.Config.DaysToDelivery);
            // Picking is a separate step only when it needs more lead time than delivery. Example:
            // DaysToPicking 3 and DaysToDelivery 2 set needsPicking and make deadline equal
            // deadlinePicking.
            needsPicking = Model.Instance.Config.DaysToPicking > Model.Instance.Config.DaysToDelivery;
            deadline = needsPicking ? deadlinePicking : deadlineDNote;
            todaymorning = Workdays.global.StartOfDay(DateTime.Now); // Yes, this is Local (!!!)
            lastweek = todaymorning.AddDays(-7);
            // Results of the previous run are cleared, so each run starts from empty drafts and
            // counters. delayedDeliveries is not among the values reset here.
            dnotes.Clear();
            comissions.Clear();
            AlreadyThereSpans.Clear();
            StaysThereSpans.Clear();
            defaultlocationid = Model.Instance.Config.DefaultLocationID;
            numInPast = 0;
            numLegitInPast = 0;
            numNotYet = 0;

            foreach (var asset in Model.Instance.AssetList)
            {
                TimeLineSpanList spanList = asset.SpanList;
                if (spanList != null && spanList.Count >= 1)
                {
                    long lastlocid = 0;
                    DateTime? lastuntil = null;
                    // Spans are visited in list order, so each span's source is the location of
                    // the span before it.
                    foreach (var span in spanList.getList())
                    {
                        // With immediate pickup, a gap longer than PickupAfter workdays after the
                        // previous end means the asset has been fetched back. The source is then
                        // reset to 0 so CheckSpan uses the defaults. Example: previous end Monday,
                        // PickupAfter 2, next start Friday gives a reset.
                        if (Model.Instance.Config.ImmediatePickup)
                        {
                            if (lastuntil != null && lastlocid > 0)
                            {
                                if (span.from > Workdays.global.WorkdaysAfter((DateTime)lastuntil, Model.Instance.Config.PickupAfter))
                                {
                                    lastlocid = 0;
                                }
                            }
                        }
                        CheckSpan(span, lastlocid);
                        // A span without a location passes 0, which CheckSpan treats as unknown.
                        lastlocid = span.LocationID ?? 0;
                        lastuntil = span.until;
                    }
                }
            }
        }

        /// <summary>
        /// Waits up to 50 × 200 ms, which is 10 s, for pending timeline writes, then continues even
        /// if they have not finished. It then rebuilds every known asset's span list from server
        /// timestamps. Timestamps for assets not found locally are skipped.
        /// </summary>
        public void GatherAllTimestamps()
        {
            // erst mal alle laufenden DB-Updates abwarten!
            for (int i = 0; i < 50; i++)
            {
                if (Model.Instance.TimeLineWriteCacheEmpty())
                    break;
                Thread.Sleep(200);
            }

            {
                var timestamps = Model.Instance.Client.GetAssetTimestamps(null, null, false);
                foreach (var assetts in timestamps)
                {
                    var asset = Model.Instance.GetAsset(assetts.AssetID);
                    if (asset != null)
                    {
                        var spanlist = new TimeLineSpanList(asset);
                        spanlist.InsertTimestamps(assetts.Timestamps);
                        asset.SpanList = spanlist ;
                    }
                }
            }

        }

        #region Commands

        /// <summary>
        /// Each command below pairs an action with a can-execute check through RelayCommand; the
        /// command objects are created on first access and cached.
        /// </summary>
        private bool CanCancelEdit()
        {
            return EditMode;
        }

        /// <summary>
        /// Cancels the editing.
        /// </summary>
        private void CancelEdit()
        {
            // Reloads the delivery from the server, discarding local edits, then leaves edit mode.
            SelectedDelivery = Model.Instance.Client.GetDelivery(SelectedDelivery.DeliveryID);
            EditMode = false;
        }

        private ICommand _CancelEditCommand;

        /// <summary>
        /// Gets the cancel edit command.
        /// </summary>
        /// <value>
        /// The cancel edit command.
        /// </value>
        public ICommand CancelEditCommand
        {
            get
            {
                // Created once on first access and then reused, so bindings always see the same
                // command instance.
                if (_CancelEditCommand == null)
                {
                    _CancelEditCommand = new RelayCommand(
                        param => CancelEdit(),
                        param => CanCancelEdit()
                        );
                }
                return _CancelEditCommand;
            }
        }

        private bool CanSave()
        {
            return EditMode;
        }

        private ICommand _SaveCommand;

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public ICommand SaveCommand
        {
            get
            {

                if (_SaveCommand == null)
                {
                    _SaveCommand = new RelayCommand(
                        param => Save(),
                        param => CanSave()
                        );
                }
                return _SaveCommand;
            }
        }

        private bool CanPrint()
        {
            return SelectedDelivery != null;
        }

        /// <summary>
        /// Saves first (only when editing), so the rendered PDF reflects the edits.
        /// </summary>
        private void Print()
        {
            Save();
            PrintDNote();
        }

        private ICommand _PrintCommand;

        /// <summary>
        /// Gets the print command.
        /// </summary>
        /// <value>
        /// The print command.
        /// </value>
        public ICommand PrintCommand
        {
            get
            {

                if (_PrintCommand == null)
                {
                    _PrintCommand = new RelayCommand(
                        param => Print(),
                        param => CanPrint()
                        );
                }
                return _PrintCommand;
            }
        }

        private bool CanEdit()
        {
            // Editing needs a selected delivery and must not already be in progress.
            return SelectedDelivery != null && EditMode == false;
        }

        private void Edit()
        {
            EditMode = true;
        }


        private ICommand _EditCommand;

        /// <summary>
        /// Gets the edit command.
        /// </summary>
        /// <value>
        /// The edit command.
        /// </value>
        public ICommand EditCommand
        {
            get
            {
                if (_EditCommand == null)
                {
                    _EditCommand = new RelayCommand(
                        param => Edit(),
                        param => CanEdit()
                        );
                }
                return _EditCommand;
            }
        }




        private bool CanComplete()
        {
            return SelectedDelivery != null;
        }

        /// <summary>
        /// Marks the selected deliveries as completed.
        /// </summary>
        private void Complete()
        {
            // With a multi-selection, each delivery is stamped and sent, but the server results
            // are not kept. Otherwise only the single selected delivery is stamped and replaced by
            // the server result. CanComplete checks SelectedDelivery only.
            if (SelectedDeliveries != null && SelectedDeliveries.Count() > 0)
            {
                foreach (var delObj in SelectedDeliveries)
                {
                    Delivery delivery = delObj as Delivery;
                    delivery.CompletedOn = DateTime.Now;
                    delivery.CompletedBy = DataModel.Instance.CurrentUser.UserID;
                    Model.Instance.Client.UpdateDelivery(delivery);
                }
            }
            else
            {
            SelectedDelivery.CompletedOn = DateTime.Now;
            SelectedDelivery.CompletedBy= DataModel.Instance.CurrentUser.UserID;
            SelectedDelivery = Model.Instance.Client.UpdateDelivery(SelectedDelivery);
            }
        }

        private ICommand _CompleteCommand;

        /// <summary>
        /// Gets the complete command.
        /// </summary>
        /// <value>
        /// The complete command.
        /// </value>
        public ICommand CompleteCommand
        {
            get
            {

                if (_CompleteCommand == null)
                {
                    _CompleteCommand = new RelayCommand(
                        param => Complete(),
                        param => CanComplete()
                        );
                }
                return _CompleteCommand;
            }
        }

        private bool CanConfirmed()
        {
            return SelectedDelivery != null;
        }

        /// <summary>
        /// Marks the selected deliveries as confirmed.
        /// </summary>
        private void Confirmed()
        {
            // Same pattern as Complete, but it sets the confirmation stamp; confirmed deliveries
            // can then be hidden by DeliveryCurrentlyShown.
            if (SelectedDeliveries != null && SelectedDeliveries.Count() > 0)
            {
                foreach (var delObj in SelectedDeliveries)
                {
                    Delivery delivery = delObj as Delivery;
                    delivery.ConfirmedOn = DateTime.Now;
                    delivery.ConfirmedBy = DataModel.Instance.CurrentUser.UserID;
                    Model.Instance.Client.UpdateDelivery(delivery);
                }
            }
            else
            {
                SelectedDelivery.ConfirmedOn = DateTime.Now;
                SelectedDelivery.ConfirmedBy = DataModel.Instance.CurrentUser.UserID;
                SelectedDelivery = Model.Instance.Client.UpdateDelivery(SelectedDelivery);
            }
        }

        private ICommand _ConfirmedCommand;

        /// <summary>
        /// Gets the confirmed command.
        /// </summary>
        /// <value>
        /// The confirmed command.
        /// </value>
        public ICommand ConfirmedCommand
        {
            get
            {

                if (_ConfirmedCommand == null)
                {
                    _ConfirmedCommand = new RelayCommand(
                        param => Confirmed(),
                        param => CanConfirmed()
                        );
                }
                return _ConfirmedCommand;
            }
        }

        /// <summary>
        /// Reverse of SelectedDeliveryChanged: removes the selected delivery from KnownDeliveries,
        /// sets saved to false and refreshes both lists. Confirmed deliveries are not skipped here.
        /// </summary>
        void MakeUnknown()
        {
            if (SelectedDelivery == null)
                return;
            if (Model.Instance.KnownDeliveries.Contains(SelectedDelivery.DeliveryID))
            {
                if (SelectedDelivery != null && SelectedDelivery.DeliveryID != 0)
                {
                    Model.Instance.KnownDeliveries.Remove(SelectedDelivery.DeliveryID);
                    saved = false;
                }
                Model.Instance.UpdateNewDeliveries();
                Model.Instance.UpdateKnownDeliveries();
            }
        }

        private ICommand _MakeUnknownCommand;
        public ICommand MakeUnknownCommand
        {
            get
            {
                if (_MakeUnknownCommand == null)
                {
                    _MakeUnknownCommand = new RelayCommand(param => MakeUnknown());
                }
                return _MakeUnknownCommand;
            }
        }

        /// <summary>
        /// Replaces the known set with the IDs of all unconfirmed deliveries, so every open
        /// delivery counts as seen and confirmed ones are left out. Unlike MakeUnknown, it does not
        /// touch saved. The grid is refreshed directly.
        /// </summary>
        void SetAllKnown()
        {
            var knowndeliveries = new HashSet<long>();
            foreach (var delivery in Model.Instance.DeliveryList)
            {
                if(delivery.ConfirmedOn == null)
                knowndeliveries.Add(delivery.DeliveryID);
            }
            Model.Instance.KnownDeliveries = knowndeliveries;
            Model.Instance.UpdateNewDeliveries();
            Model.Instance.MainWindow.DNoteTab.UpdateGridView();
        }

        private ICommand _SetAllKnownCommand;
        public ICommand SetAllKnownCommand
        {
            get
            {
                if (_SetAllKnownCommand == null)
                {
                    _SetAllKnownCommand = new RelayCommand(param => SetAllKnown());
                }
                return _SetAllKnownCommand;
            }
        }

        private Boolean CanClearFilter()
        {
            return CurrentSelectedLocation != null;
        }

        /// <summary>
        /// Setting the location to null removes the location filter and refreshes through the
        /// property setter.
        /// </summary>
        void ClearFilter()
        {
            CurrentSelectedLocation = null;
        }

        private ICommand _ClearFilterCommand;
        public ICommand ClearFilterCommand
        {
            get
            {
                if (_ClearFilterCommand == null)
                {
                    _ClearFilterCommand = new RelayCommand(param => ClearFilter(), param => CanClearFilter());
                }
                return _ClearFilterCommand;
            }
        }



        #endregion
    }
}
