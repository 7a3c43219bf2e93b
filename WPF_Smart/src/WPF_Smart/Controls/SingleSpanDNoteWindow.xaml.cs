/*
 * A WPF dialog that, for one TimeLineSpan, lets the user pick up to four deliveries to create.
 * Picking and delivery at the span's start run from a source location into the span's location,
 * and picking and delivery at its end run from the span's location to a destination. Assigning
 * Span resolves both locations, disables the matching controls when a leg has no other location or
 * loops back to the same one, and fills the info texts. Each of the four Create flags recomputes
 * AnythingToCreate when it changes. Confirming creates the selected deliveries through
 * Model.Instance.Client, sets bits in ProcessingState and hands the span back to its list.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;

using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for SingleSpanDNoteWindow.xaml
    /// </summary>
    public partial class SingleSpanDNoteWindow : Window
    {
        public SingleSpanDNoteWindow()
        {
            InitializeComponent();
        }




        public TimeLineSpan Span
        {
            get { return (TimeLineSpan)GetValue(SpanProperty); }
            set { SetValue(SpanProperty, value); }
        }

        /// <summary>
        /// WPF change callbacks are static, so this forwards to the instance that changed.
        /// </summary>
        private static void SpanChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SingleSpanDNoteWindow)d).SpanChanged();
        }

        /// <summary>
        /// Runs only when Span gets a different value, because the dependency property system does
        /// not call the callback when the value is unchanged.
        /// </summary>
        private void SpanChanged()
        {
            UpdateAnythingToCreate();

            // These are cleared first so that each early return below leaves no locations from a
            // previous span behind.
            sourceloc = null;
            destloc = null;

            // Check if timelinespan is valid
            if (Span == null)
                return;



            // Check if Assset and Locations are loaded
            if (Span.asset == null || Span.LocationID == null || Span.list == null)
            {
                // An incomplete span leaves both locations null and leaves the controls and info
                // texts as they are.
                return;
            }

            // Fill source and destination location
            sourceloc = Span.DeliveredFrom();
            destloc = Span.DeliveredTo();

            // With no source, only the start-side pair (CheckCommiss1, CheckDNote1) is disabled,
            // and its message goes to infotext2. TryFindResource yields null for a missing key, so
            // the text is then null.
            if (sourceloc == null)
            {
                infotext2 = (string)TryFindResource("NoSource");
                CheckCommiss1.IsEnabled = false;
                CheckDNote1.IsEnabled = false;
            }
            // The end-side pair uses infotext, so infotext belongs to the end leg and infotext2 to
            // the start leg.
            if (destloc == null)
            {
                infotext = (string)TryFindResource("NoDest");
                CheckCommiss2.IsEnabled = false;
                CheckDNote2.IsEnabled = false;
            }

            // Check That Locations are Different
            if (destloc?.LocationID == Span.LocationID)
            {
                infotext = (string)TryFindResource("SameLocBack");
                CheckCommiss2.IsEnabled = false;
                CheckDNote2.IsEnabled = false;
            }

            if (sourceloc?.LocationID == Span.LocationID)
            {
                infotext2 = (string)TryFindResource("SameLoc");
                CheckCommiss1.IsEnabled = false;
                CheckDNote1.IsEnabled = false;
            }

        }



        public bool AnythingToCreate
        {
            get { return (bool)GetValue(AnythingToCreateProperty); }
            set { SetValue(AnythingToCreateProperty, value); }
        }

        /// <summary>
        /// Requires the same four members that SpanChanged checks. Otherwise the result is true
        /// when at least one flag is exactly true. For example, CreateDNote1 = null with the other
        /// three false gives false.
        /// </summary>
        private void UpdateAnythingToCreate()
        {
            if (Span == null || Span.asset == null || Span.LocationID == null || Span.list == null)
            {
                AnythingToCreate = false;
                return;
            }

            // Comparing with true makes a null (indeterminate) flag count as not selected.
            AnythingToCreate = (
                CreateDNote1 == true ||
                CreateDNote2 == true ||
                CreateComiss1 == true ||
                CreateComiss2 == true );
        }

        /// <summary>
        /// Nullable so that three-state controls can bind to it. It defaults to false, so
        /// AnythingToCreate starts false.
        /// </summary>
        public bool? CreateDNote1
        {
            get { return (bool?)GetValue(CreateDNote1Property); }
            set { SetValue(CreateDNote1Property, value); }
        }

        private static void CreateDNote1ChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SingleSpanDNoteWindow)d).CreateDNote1Changed();
        }

        /// <summary>
        /// Each of the four flag callbacks only recomputes AnythingToCreate, so it always reflects
        /// the current flags together with the span's completeness.
        /// </summary>
        private void CreateDNote1Changed()
        {
            UpdateAnythingToCreate();
        }

        public bool? CreateDNote2
        {
            get { return (bool?)GetValue(CreateDNote2Property); }
            set { SetValue(CreateDNote2Property, value); }
        }

        private static void CreateDNote2ChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SingleSpanDNoteWindow)d).CreateDNote2Changed();
        }

        private void CreateDNote2Changed()
        {
            UpdateAnythingToCreate();
        }

        public bool? CreateComiss1
        {
            get { return (bool?)GetValue(CreateComiss1Property); }
            set { SetValue(CreateComiss1Property, value); }
        }

        private static void CreateComiss1ChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SingleSpanDNoteWindow)d).CreateComiss1Changed();
        }

        private void CreateComiss1Changed()
        {
            UpdateAnythingToCreate();
        }


        public bool? CreateComiss2
        {
            get { return (bool?)GetValue(CreateComiss2Property); }
            set { SetValue(CreateComiss2Property, value); }
        }

        private static void CreateComiss2ChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SingleSpanDNoteWindow)d).CreateComiss2Changed();
        }

        private void CreateComiss2Changed()
        {
            UpdateAnythingToCreate();
        }


        /// <summary>
        /// Written only by SpanChanged from Span.DeliveredFrom(). The two start-side deliveries
        /// read it as their source.
        /// </summary>
        public Location sourceloc
        {
            get { return (Location)GetValue(sourcelocProperty); }
            set { SetValue(sourcelocProperty, value); }
        }

        /// <summary>
        /// Written from Span.DeliveredTo(). The end-side deliveries use it as their destination and
        /// take the address from its AddressObject.
        /// </summary>
        public Location destloc
        {
            get { return (Location)GetValue(destlocProperty); }
            set { SetValue(destlocProperty, value); }
        }

        public string infotext
        {
            get { return (string)GetValue(infotextProperty); }
            set { SetValue(infotextProperty, value); }
        }

        public string infotext2
        {
            get { return (string)GetValue(infotext2Property); }
            set { SetValue(infotext2Property, value); }
        }



        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult closes it, and the caller
            // receives false.
            DialogResult = false;
        }


        /// <summary>
        /// Builds a delivery with exactly one item that ties the span's order item to its asset.
        /// The item is created through the client first, so that the delivery carries the returned
        /// item.
        /// </summary>
        private void CreateDelivery(DeliveryType type, DateTime when, Location sourcelocation, Location destlocation, Address destaddress)
        {

            Delivery delivery = new Delivery
            {
                DeliveryType = type,
                DeliveryTime = when,
                DeliveryItems = new ObservableCollection<DeliveryItem>(),
                DestinationLocation = destlocation,
                DestinationAddress = destaddress,
                SourceLocation = sourcelocation
            };

            DeliveryItem item = new DeliveryItem
            {
                RefOrderItemID = Span.OrderItemID,
                ItemID = Span.asset.AssetID
            };

            // The client's return value replaces the local object; the delivery holds what the
            // client returned, not the object built above.
            item = Model.Instance.Client.CreateDeliveryItem(item);

            delivery.DeliveryItems.Add(item);

            // The return value is not used, so this method goes on without waiting for the
            // delivery to be created.
            Model.Instance.Client.CreateDeliveryAsync2(delivery);

        }


        /// <summary>
        /// The legs run in a fixed order: start picking, start delivery, end picking, end delivery.
        /// Start legs use Span.from and go from sourceloc into Span.location. End legs use
        /// Span.until and go from Span.location to destloc.
        /// </summary>
        private void CreateDNotesButton_Click(object sender, RoutedEventArgs e)
        {
            // Saved so the span is only updated and passed on when at least one new bit was
            // actually set.
            int oldstate = Span.ProcessingState;

            if (CreateComiss1 == true)
            {
                CreateDelivery(DeliveryType.dtPicking, Span.from, sourceloc, Span.location, Span.location.AddressObject);
                Span.ProcessingState |= (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_PickingPlanned;
            }

            if (CreateDNote1 == true)
            {
                CreateDelivery(DeliveryType.dtDelivery, Span.from, sourceloc, Span.location, Span.location.AddressObject);
                Span.ProcessingState |= (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryPlanned;
            }

            if (CreateComiss2 == true)
            {
                // This reads destloc.AddressObject directly, so destloc must be set when either
                // end-side flag is true.
                CreateDelivery(DeliveryType.dtPicking, Span.until, Span.location, destloc, destloc.AddressObject);
                Span.ProcessingState |= (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_EndPickingPlanned;
            }

            if (CreateDNote2 == true)
            {
                CreateDelivery(DeliveryType.dtDelivery, Span.until, Span.location, destloc, destloc.AddressObject);
                Span.ProcessingState |= (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_EndTransportPlanned;
            }

            // Update State and Status of the Span
            if (Span.ProcessingState != oldstate)
            {
                // Compares the whole integer, not a single bit. Any combined value at or above
                // TLSPS_DeliveryPlanned passes, and smaller values do not.
                if (Span.ProcessingState >= (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryPlanned)
                {
                    // Only spans of type Released or Delivered switch to Transport; other span
                    // types keep their type.
                    if (Span.spantype.typeid == TimeLineSpan.TimeLineSpanTypes.TLST_Released || Span.spantype.typeid == TimeLineSpan.TimeLineSpanTypes.TLST_Delivered)
                    {
                        Span.spantype = Model.Instance.GetSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_Transport);
                    }
                }

                // Passes the span, keyed by its start time, to the list that owns it, so the
                // changed state and type reach that list.
                Span.list.Change(Span.from, Span);
            }

            // Closes the dialog with true only after every selected delivery has been requested.
            DialogResult = true;

        }

        private void Singlespandnotewindow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #region Dependency Properties


        /// <summary>
        /// The callback is what drives SpanChanged, so Span must be set, not mutated in place, for
        /// the locations and controls to refresh.
        /// </summary>
        public static readonly DependencyProperty SpanProperty
            = DependencyProperty.Register("Span",
                typeof(TimeLineSpan), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(null, new PropertyChangedCallback(SpanChangedStatic)));


        /// <summary>
        /// Has no callback. It is written only by UpdateAnythingToCreate.
        /// </summary>
        public static readonly DependencyProperty AnythingToCreateProperty
            = DependencyProperty.Register("AnythingToCreate",
                typeof(bool), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CreateDNote1Property
            = DependencyProperty.Register("CreateDNote1",
                typeof(bool?), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(false, new PropertyChangedCallback(CreateDNote1ChangedStatic)));

        public static readonly DependencyProperty CreateDNote2Property
            = DependencyProperty.Register("CreateDNote2",
                typeof(bool?), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(false, new PropertyChangedCallback(CreateDNote2ChangedStatic)));

        public static readonly DependencyProperty CreateComiss1Property
            = DependencyProperty.Register("CreateComiss1",
                typeof(bool?), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(false, new PropertyChangedCallback(CreateComiss1ChangedStatic)));

        public static readonly DependencyProperty CreateComiss2Property
            = DependencyProperty.Register("CreateComiss2",
                typeof(bool?), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(false, new PropertyChangedCallback(CreateComiss2ChangedStatic)));


        /// <summary>
        /// Registered under the lowercase name "sourceloc", so bindings have to use exactly this
        /// name; the same applies to destloc, infotext and infotext2.
        /// </summary>
        public static readonly DependencyProperty sourcelocProperty
            = DependencyProperty.Register("sourceloc",
                typeof(Location), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(null));

        public static readonly DependencyProperty destlocProperty
            = DependencyProperty.Register("destloc",
                typeof(Location), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to null. SpanChanged sets it only when a problem is found and never clears it.
        /// </summary>
        public static readonly DependencyProperty infotextProperty
            = DependencyProperty.Register("infotext",
                typeof(string), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(null));

        public static readonly DependencyProperty infotext2Property
            = DependencyProperty.Register("infotext2",
                typeof(string), typeof(SingleSpanDNoteWindow),
                new PropertyMetadata(null));

        #endregion //  Dependency Properties


    }
}
