/*
 * Dialog code-behind holding two bindable lists of DNoteDraftElement, each wrapping a
 * DraftDelivery with a used flag. Per-list buttons tick or untick every element, and two buttons
 * close the dialog with DialogResult true or false. DraftDelivery gathers location IDs, time,
 * address, merged order comments and DraftDeliveryItem entries. GetDelivery turns these into a
 * Delivery, and Publish sends it through Model.Instance.Client.CreateDelivery. On a non-null
 * result, Publish then writes each item's processing bits back to its linked TimeLineSpan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für dnotedrafts.xaml
    /// </summary>
    public partial class DNoteDrafts
    {
        public DNoteDrafts()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Two independent draft lists, both starting null; the getters below replace null with an
        /// empty list stored in the property, so code reading through the getters never gets null.
        /// </summary>
        public static readonly DependencyProperty DNoteListProperty = DependencyProperty.Register("DNoteList",
                                                                                                  
                                                                                                  typeof(List<DNoteDraftElement>),
                                                                                                  typeof(DNoteDrafts),
                                                                                                  new PropertyMetadata(null));

        public static readonly DependencyProperty DNoteListProperty2 = DependencyProperty.Register("DNoteList2",
                                                                                                   typeof(List<DNoteDraftElement>),
                                                                                                   typeof(DNoteDrafts),
                                                                                                   new PropertyMetadata(null));

        public List<DNoteDraftElement> DNoteList
        {
            get
            {
                // The first read stores a new empty list through the setter and returns it, so
                // every later read returns that same list instance.
                if (GetValue(DNoteListProperty) == null)
                {
                    DNoteList = new List<DNoteDraftElement>();
                    return DNoteList;
                }
                return (List<DNoteDraftElement>) GetValue(DNoteListProperty);
            }

            set { SetValue(DNoteListProperty, value); }
        }

        public List<DNoteDraftElement> DNoteList2
        {
            get
            {
                if (GetValue(DNoteListProperty2) == null)
                {
                    DNoteList2 = new List<DNoteDraftElement>();
                    return DNoteList2;
                }
                return (List<DNoteDraftElement>) GetValue(DNoteListProperty2);
            }

            set { SetValue(DNoteListProperty2, value); }
        }


        /// <summary>
        /// Sets used on every element; because used is a dependency property, controls bound to it
        /// update.
        /// </summary>
        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            for (var cnt = 0; cnt < DNoteList.Count; cnt++)
            { 
                DNoteList.ElementAt(cnt).used = true;
            }
        }

        private void DeselectallButton_Click(object sender, RoutedEventArgs e)
        {
            for (var cnt = 0; cnt < DNoteList.Count; cnt++)
            {
                DNoteList.ElementAt(cnt).used = false;
            }
        }


        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog and makes that call return
        /// true; Cancel does the same with false.
        /// </summary>
        private void ImplementDraftsButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Same as the first pair of selection buttons, applied to DNoteList2.
        /// </summary>
        private void SelectAllButton2_Click(object sender, RoutedEventArgs e)
        {
            for (var cnt = 0; cnt < DNoteList2.Count; cnt++)
            {
                DNoteList2.ElementAt(cnt).used = true;
            }
        }

        private void DeselectallButton2_Click(object sender, RoutedEventArgs e)
        {
            for (var cnt = 0; cnt < DNoteList2.Count; cnt++)
            {
                DNoteList2.ElementAt(cnt).used = false;
            }
        }


        /// <summary>
        /// One planned delivery line. The asset ID, amount, comment and ordering data become a
        /// DeliveryItem, while span and bitpattern are used by UpdateSpans to mark the linked
        /// timeline span after publishing.
        /// </summary>
        public class DraftDeliveryItem
        { 
            public long assetid = 0;
            public string comment = "";
            public bool wayback = false;
            public int amount = 0;
            public TimeLineSpan span = null;
            public int bitpattern = 0;
            public long? Orderer;
            public DateTime? OrderedAt;

            public DeliveryItem GetItem()
            {
                var rv = new DeliveryItem()
                         {
                             ItemID = assetid, 
                             Comment = comment, 
                             Amount = amount, 
                             OrderedBy = Orderer, OrderedAtLocal = OrderedAt
                         };
                // RefOrderItemID is set only when a span is attached and carries an order item ID;
                // otherwise the DeliveryItem keeps its default.
                if (span != null)
                {
                    if (span.OrderItemID.HasValue)
                    {
                        rv.RefOrderItemID = span.OrderItemID.Value;
                    }
                }
                return rv;
            }
        }


        /// <summary>
        /// A delivery being assembled from draft items; Comments maps each order ID to the comment
        /// it contributed, and comment is the combined text built from those entries.
        /// </summary>
        public class DraftDelivery
        {
			private long _from = 0;
            private long _to = 0;
            private Address _address = null;

            public long from
            {
                get { return _from; }
                set { _from = value; }
            }

            public long to
            {
                get { return _to; }
                set { _to = value; }
            }

            private List<DraftDeliveryItem> _items = new List<DraftDeliveryItem>();
            private Dictionary<long, string> Comments = new Dictionary<long, string>();

            public DateTime when { get; set; }
            public string comment { get; set; }
            public bool IsPicking = false;

            public List<DraftDeliveryItem> items
            {
                get { return _items; }
                set { _items = value; }
            }

            public Address address
            {
                get { return _address; }
                set { _address = value; }
            }

            /// <summary>
            /// Adds an order's comment at most once. A known order ID returns false, while an empty
            /// comment returns true without recording the ID, so a later non-empty comment for that
            /// order is still accepted. For example, with comment "A", AddComment("B", 7) gives "A,
            /// B", and a second call with 7 returns false.
            /// </summary>
            public bool AddComment(string Comment, long orderid)
            {
                if (Comments.ContainsKey(orderid))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(Comment))
                {
                    return true;
                }

                // The ", " separator is added only when text already exists; a null comment is
                // turned into an empty string before appending.
                if (!string.IsNullOrEmpty(comment))
                {
                    comment += ", ";
                }

				if (comment == null)
				{
					comment = "";
				}

				comment += Comment;
                Comments.Add(orderid, Comment);
                return true;
            }

            /// <summary>
            /// Merges another draft's recorded order comments, skipping order IDs already present,
            /// using the same ", " joining as AddComment; the other draft's items are not copied.
            /// </summary>
            public void AddComments(DraftDelivery draft)
            {
                foreach (var pair in draft.Comments)
                {
                    if(!Comments.ContainsKey(pair.Key))
                    {
                        Comments.Add(pair.Key, pair.Value);
                        if (!string.IsNullOrEmpty(comment))
                        {
                            comment += ", ";
                        }

						if (comment == null)
						{
							comment = "";
						}

						comment += pair.Value;
						
                    }
                }
            }

            /// <summary>
            /// Builds a new Delivery on every call; IsPicking selects DeliveryType.dtPicking, otherwise
            /// dtDelivery.
            /// </summary>
            public Delivery GetDelivery()
            {
                var rv = new Delivery()
                         {
                             SourceLocationID = from, 
                             DestinationLocationID = to, 
                             DeliveryTime = when, 
                             Comment = comment,
                             DestinationAddress = address,
                             DeliveryItems = new System.Collections.ObjectModel.ObservableCollection<DeliveryItem>(), 
                             DeliveryType = IsPicking? DeliveryType.dtPicking : DeliveryType.dtDelivery
                         };
                foreach (var draftdeliveryitem in items)
                {
                    rv.DeliveryItems.Add(draftdeliveryitem.GetItem()); 
                }
                return rv;
            }

            /// <summary>
            /// ORs each item's bitpattern into its span's ProcessingState. Spans without a list get
            /// the bits but no Change call. For non-picking drafts, once the state reaches 16 (for
            /// example 8 | 16 = 24), Reserved spans become FixReserved.
            /// </summary>
            public void UpdateSpans()
            {
                foreach (var draftdeliveryitem in items)
                {
                    if (draftdeliveryitem.span == null)
                    {
                        continue;
                    }
                    draftdeliveryitem.span.ProcessingState |= draftdeliveryitem.bitpattern;
                    if (draftdeliveryitem.span.list != null)
                    {
                        if ((!IsPicking) && (draftdeliveryitem.span.ProcessingState >= (int)TimeLineSpan.TimeLineSpanProcessStates.TLSPS_DeliveryPlanned))
                        {
                            if ((draftdeliveryitem.span.spantype.typeid == TimeLineSpan.TimeLineSpanTypes.TLST_Reserved) || (draftdeliveryitem.span.spantype.typeid == TimeLineSpan.TimeLineSpanTypes.TLST_Reserved))
                            {
                                draftdeliveryitem.span.spantype = Model.Instance.GetSpanType(TimeLineSpan.TimeLineSpanTypes.TLST_FixReserved);
                            }

                        }

                        // The span's asset is locked through TimeLineControl around the change to
                        // its list, and all locks are released afterwards.
                        WPF_Smart.Controls.TimeLineControl.GetLock(draftdeliveryitem.span.asset);
                        draftdeliveryitem.span.list.Change(draftdeliveryitem.span.from,
                                                           draftdeliveryitem.span);
                        WPF_Smart.Controls.TimeLineControl.ReleaseAll();

                    }
                }
            }

            /// <summary>
            /// Spans are updated only when CreateDelivery returns non-null, so a failed creation
            /// leaves span processing states untouched; the Delivery is rebuilt here, so any draft
            /// edits made before Publish are included.
            /// </summary>
            public void Publish()
            {
                var item = GetDelivery();

                if (Model.Instance.Client.CreateDelivery(item) != null)
                {
                    UpdateSpans();
                }
            }

        }

        /// <summary>
        /// One row of a draft list; used defaults to true, so every draft starts selected, and
        /// DNoteToolTip holds the text shown for its delivery.
        /// </summary>
        public class DNoteDraftElement : DependencyObject
        {
			public static readonly DependencyProperty usedProperty =
               DependencyProperty.Register("used", typeof(bool), typeof(DNoteDraftElement),
                                           new UIPropertyMetadata(true));

            public bool used
            {
                get { return (bool)GetValue(usedProperty); }
                set { SetValue(usedProperty, value); }
            }


			public static readonly DependencyProperty DNoteToolTipProperty =
               DependencyProperty.Register("DNoteToolTip", typeof(string), typeof(DNoteDraftElement),
                                           new UIPropertyMetadata(""));

            public string DNoteToolTip
            {
                get { return (string)GetValue(DNoteToolTipProperty); }
                set { SetValue(DNoteToolTipProperty, value); }
            }

            private DraftDelivery _dnote;

            public DraftDelivery dnote
            {
                get { return _dnote; }
                set
                {
                    // Assigning a draft builds a Delivery just to compute the tooltip, and null
                    // gives an empty tooltip; later edits to the draft's items do not refresh it
                    // until dnote is assigned again.
                    _dnote = value;
                    DNoteToolTip = _dnote != null ? _dnote.GetDelivery().DeliveryItemToolTipString : "";
                }
            }

        }

    }
}
