using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// One row of the dispatch timeline: the spans of an asset (RAsset) over the period of
    /// Model.GlobalViewPeriod, with the asset's availabilities below them, or, without an asset,
    /// the time scale above the rows (there the wheel zooms and dragging moves the period). A
    /// click selects the span under the mouse, a double click chooses the row (IsSelectable) or
    /// edits the span; the context menu holds the TimeLineCommands. Edits lock the asset on the
    /// server (GetLock) and go through the span list and its write cache.
    /// </summary>
    public class TimeLineControl : UserControl
    {
        private readonly Canvas canvas = new Canvas { ClipToBounds = true, Background = Brushes.Transparent };
        private List<TrackerTimestamp> trackerTimestamps;
        private Asset asset;
        private Point? dragStart;

        public TimeLineControl()
        {
            Content = canvas;
            SizeChanged += (sender, e) => PeriodChanged();
            canvas.MouseLeftButtonDown += Canvas_MouseLeftButtonDown;
            canvas.MouseMove += Canvas_MouseMove;
            canvas.MouseLeftButtonUp += (sender, e) => { dragStart = null; canvas.ReleaseMouseCapture(); };
            canvas.MouseWheel += Canvas_MouseWheel;
            ContextMenuOpening += TimeLineControl_ContextMenuOpening;
        }

        #region properties
        /// <summary>
        /// The asset of the row; null makes the control the time scale.
        /// </summary>
        public Asset RAsset
        {
            get { return asset; }
            set
            {
                if (asset != null)
                    AvailabilityCache.Instance.DelUpdate(asset.AssetID);
                asset = value;
                if (asset != null)
                {
                    AvailabilityCache.Instance.AddUpdate(asset.AssetID, PeriodChanged);
                    ContextMenu = CreateContextMenu();
                }
                PeriodChanged();
            }
        }

        public TimeLineSpanList SpanList
        {
            get { return (TimeLineSpanList)GetValue(SpanListProperty); }
            set { SetValue(SpanListProperty, value); }
        }

        public static readonly DependencyProperty SpanListProperty = DependencyProperty.Register("SpanList", typeof(TimeLineSpanList), typeof(TimeLineControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimeLineControl)d).PeriodChanged()));

        public TimeLineSpan SelectedSpan
        {
            get { return (TimeLineSpan)GetValue(SelectedSpanProperty); }
            set { SetValue(SelectedSpanProperty, value); }
        }

        public static readonly DependencyProperty SelectedSpanProperty = DependencyProperty.Register("SelectedSpan", typeof(TimeLineSpan), typeof(TimeLineControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimeLineControl)d).PeriodChanged()));

        /// <summary>
        /// The row belongs to an asset that fits what is being planned; only such rows show the
        /// limits (ShowLimits).
        /// </summary>
        public bool IsMarked { get; set; }

        /// <summary>
        /// A double click chooses the row (SelectionMade) instead of editing the span.
        /// </summary>
        public bool IsSelectable { get; set; }

        /// <summary>
        /// Shows Model.GlobalLimits, the period being planned, in marked rows.
        /// </summary>
        public bool ShowLimits { get; set; }

        /// <summary>
        /// Colours the tracker marks by whether the tracked location is the planned one (green) or
        /// not (red).
        /// </summary>
        public bool ShowComparison { get; set; }

        /// <summary>
        /// Shows the tracker timestamps (SetTrackerTimestampList) as marks below the spans.
        /// </summary>
        public bool ShowTracker { get; set; }

        /// <summary>
        /// The row is part of the tracking table: it shows the tracker marks as ShowTracker does.
        /// </summary>
        public bool ShowTrackingTable { get; set; }

        /// <summary>
        /// Without it the row offers no context menu and a double click edits nothing.
        /// </summary>
        public bool CanBeEdited { get; set; } = true;

        /// <summary>
        /// Where the mouse was when the context menu opened; the commands that place a span use it.
        /// </summary>
        public double mmovex { get; private set; }

        public double CanvasWidth
        {
            get { return ActualWidth; }
        }

        public event SelectionMadeEventHandler SelectionMade
        {
            add { AddHandler(SelectionMadeEvent, value); }
            remove { RemoveHandler(SelectionMadeEvent, value); }
        }

        public static readonly RoutedEvent SelectionMadeEvent =
            EventManager.RegisterRoutedEvent("SelectionMade", RoutingStrategy.Direct, typeof(SelectionMadeEventHandler), typeof(TimeLineControl));
        #endregion

        #region locks
        private static readonly HashSet<long> lockedAssets = new HashSet<long>();

        /// <summary>
        /// Locks the asset on the server for this session; true when it is locked (also when it
        /// was already). Other sessions can then not write its timestamps.
        /// </summary>
        public static bool GetLock(long assetid)
        {
            if (assetid == 0 || Model.Instance.Client == null)
                return false;
            lock (lockedAssets)
            {
                if (lockedAssets.Contains(assetid))
                    return true;
                if (!Model.Instance.Client.LockEntity(new EntityReference(EntityTypes.etAsset, assetid)))
                    return false;
                lockedAssets.Add(assetid);
                return true;
            }
        }

        public static bool GetLock(Asset asset)
        {
            return asset != null && GetLock(asset.AssetID);
        }

        public static bool GetLock(TimeLineSpan span)
        {
            return span != null && GetLock(span.list != null ? span.list.asset : span.asset);
        }

        public static void ReleaseLock(long assetid)
        {
            lock (lockedAssets)
            {
                if (!lockedAssets.Remove(assetid))
                    return;
            }
            Model.Instance.Client?.UnlockEntity(new EntityReference(EntityTypes.etAsset, assetid));
        }

        /// <summary>
        /// Releases every lock taken through GetLock.
        /// </summary>
        public static void ReleaseAll()
        {
            List<long> ids;
            lock (lockedAssets)
                ids = lockedAssets.ToList();
            foreach (long id in ids)
                ReleaseLock(id);
        }
        #endregion

        #region time and drawing
        private ViewPeriod Period
        {
            get { return Model.Instance.GlobalViewPeriod; }
        }

        private DateTime PeriodStart
        {
            get { return Period.CenterTime.AddDays(-CanvasWidth / 2 / Period.PixelPerDay); }
        }

        private double XOf(DateTime time)
        {
            return (time - PeriodStart).TotalDays * Period.PixelPerDay;
        }

        private DateTime TimeOf(double x)
        {
            return PeriodStart.AddDays(x / Period.PixelPerDay);
        }

        /// <summary>
        /// Draws the row anew for the current period and data.
        /// </summary>
        public void PeriodChanged()
        {
            canvas.Children.Clear();
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;
            if (asset == null)
            {
                DrawScale();
                return;
            }
            // A span list loaded here is drawn by the change of SpanList.
            if (SpanList == null && OwnSpanList() != null)
                return;
            DateTime start = PeriodStart, end = TimeOf(ActualWidth);
            var availabilities = AvailabilityCache.Instance.GetList(asset.AssetID, start, end);
            if (availabilities != null)
                foreach (var availability in availabilities)
                    AddBar(availability.StartDateLocal, availability.EndDateLocal, ActualHeight - 4, 4, Brushes.LightGreen, null, null);
            var limits = Model.Instance.GlobalLimits;
            if (ShowLimits && IsMarked && limits != null)
                AddBar(limits.Start, limits.End, 0, ActualHeight, new SolidColorBrush(Color.FromArgb(60, 0, 0, 255)), null, null);
            if (SpanList != null)
                foreach (var span in SpanList.getDuring(start, end))
                    AddBar(span.from, span.until, 3, ActualHeight - 8, span.spantype != null && span.spantype.brush != null ? span.spantype.brush : Brushes.Gray,
                        span == SelectedSpan ? Brushes.Black : null, SpanText(span));
            if ((ShowTracker || ShowTrackingTable) && trackerTimestamps != null)
                DrawTracker(start, end);
        }

        private void AddBar(DateTime from, DateTime until, double top, double height, Brush fill, Brush stroke, object tooltip)
        {
            double x0 = Math.Max(0, XOf(from)), x1 = Math.Min(ActualWidth, XOf(until));
            if (x1 <= x0 || height <= 0)
                return;
            var bar = new Rectangle { Width = Math.Max(1, x1 - x0), Height = height, Fill = fill, Stroke = stroke, StrokeThickness = 2, ToolTip = tooltip };
            Canvas.SetLeft(bar, x0);
            Canvas.SetTop(bar, top);
            canvas.Children.Add(bar);
        }

        private static string SpanText(TimeLineSpan span)
        {
            string text = (span.spantype != null ? span.spantype.typename + ": " : "") + span.from.ToString("g") + " - " + span.until.ToString("g");
            if (span.location != null)
                text += Environment.NewLine + span.location.Name;
            if (span.Order != null)
                text += Environment.NewLine + span.Order.Name;
            if (span.owner != null)
                text += Environment.NewLine + span.owner.LegalName;
            return text;
        }

        /// <summary>
        /// A line per day, labelled with the date when there is room (else every Monday), and a
        /// red line at the present moment.
        /// </summary>
        private void DrawScale()
        {
            DateTime end = TimeOf(ActualWidth);
            for (DateTime day = PeriodStart.Date; day <= end; day = day.AddDays(1))
            {
                double x = XOf(day);
                canvas.Children.Add(new Line { X1 = x, X2 = x, Y1 = ActualHeight / 2, Y2 = ActualHeight, Stroke = Brushes.Gray });
                if (Period.PixelPerDay >= 60 || day.DayOfWeek == DayOfWeek.Monday)
                {
                    var label = new TextBlock { Text = day.ToString(Period.PixelPerDay >= 60 ? "ddd dd.MM." : "dd.MM.yy", CultureInfo.CurrentCulture), FontSize = 10 };
                    Canvas.SetLeft(label, x + 2);
                    canvas.Children.Add(label);
                }
            }
            double now = XOf(DateTime.Now);
            canvas.Children.Add(new Line { X1 = now, X2 = now, Y1 = 0, Y2 = ActualHeight, Stroke = Brushes.Red });
        }

        private void DrawTracker(DateTime start, DateTime end)
        {
            foreach (var stamp in trackerTimestamps.Where(t => t.TimestampLocal >= start && t.TimestampLocal <= end))
            {
                Brush brush = Brushes.DimGray;
                if (ShowComparison && SpanList != null)
                {
                    var planned = SpanList.getHit(stamp.TimestampLocal);
                    brush = planned != null && planned.LocationID == stamp.LocationID ? Brushes.Green : Brushes.Red;
                }
                double x = XOf(stamp.TimestampLocal);
                canvas.Children.Add(new Line
                {
                    X1 = x, X2 = x, Y1 = ActualHeight - 8, Y2 = ActualHeight, Stroke = brush, StrokeThickness = 2,
                    ToolTip = stamp.TimestampLocal.ToString("g") + (stamp.Location != null ? Environment.NewLine + stamp.Location.Name : "")
                });
            }
        }

        /// <summary>
        /// The tracker timestamps of the asset, shown with ShowTracker.
        /// </summary>
        public void SetTrackerTimestampList(List<TrackerTimestamp> list)
        {
            trackerTimestamps = list;
            PeriodChanged();
        }

        /// <summary>
        /// The row is no longer shown: it stops following the availabilities and drops its drawing.
        /// </summary>
        public void CleanUp()
        {
            if (asset != null)
                AvailabilityCache.Instance.DelUpdate(asset.AssetID);
            trackerTimestamps = null;
            canvas.Children.Clear();
        }
        #endregion

        #region mouse
        private TimeLineSpan SpanAt(double x)
        {
            return SpanList == null ? null : SpanList.getHit(TimeOf(x));
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double x = e.GetPosition(canvas).X;
            if (asset == null)
            {
                dragStart = e.GetPosition(canvas);
                canvas.CaptureMouse();
                return;
            }
            TimeLineSpan span = SpanAt(x);
            SelectedSpan = span;
            if (e.ClickCount < 2)
                return;
            if (IsSelectable)
            {
                RaiseEvent(new SelectionMadeEventArgs(SelectionMadeEvent, asset, span));
            }
            else if (span != null && CanBeEdited)
            {
                if (!GetLock(span))
                {
                    FailSound();
                    return;
                }
                EditSpanIntern(span);
                ReleaseAll();
            }
        }

        /// <summary>
        /// Dragging the scale moves the period shown.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point now = e.GetPosition(canvas);
            double days = (now.X - dragStart.Value.X) / Period.PixelPerDay;
            dragStart = now;
            Model.Instance.GlobalViewPeriod = new ViewPeriod(Period.CenterTime.AddDays(-days), Period.PixelPerDay);
            Model.Instance.RaiseViewPeriodChangedEvent();
        }

        /// <summary>
        /// The wheel over the scale zooms around the middle of the period.
        /// </summary>
        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (asset != null)
                return;
            double factor = e.Delta > 0 ? 1.25 : 0.8;
            double ppday = Math.Max(2, Math.Min(5000, Period.PixelPerDay * factor));
            Model.Instance.GlobalViewPeriod = new ViewPeriod(Period.CenterTime, ppday);
            Model.Instance.RaiseViewPeriodChangedEvent();
            e.Handled = true;
        }

        private void TimeLineControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!CanBeEdited || asset == null)
            {
                e.Handled = true;
                return;
            }
            mmovex = Mouse.GetPosition(canvas).X;
            Model.Instance.GlobalCurrentTimeLineControl = this;
        }

        private ContextMenu CreateContextMenu()
        {
            var menu = new ContextMenu();
            foreach (RoutedUICommand command in new[] { TimeLineCommands.EditTimeSpan, TimeLineCommands.MoveTimeSpan, TimeLineCommands.MoveFixedTimeSpan,
                TimeLineCommands.CopyTimeSpan, TimeLineCommands.CopyFixedTimeSpan, TimeLineCommands.SplitSpan, TimeLineCommands.JoinSpans, TimeLineCommands.DeleteSpan })
            {
                // The bindings of the commands are on the list around the rows; the menu is not in
                // the row's tree, so the row is named as the target.
                menu.Items.Add(new MenuItem { Command = command, CommandTarget = this });
            }
            menu.Items.Add(new Separator());
            var dnotes = new MenuItem { Header = Model.GetSR("DNotesForSpan") };
            dnotes.Click += DNotes_Click;
            menu.Items.Add(dnotes);
            return menu;
        }

        /// <summary>
        /// Opens the dialog that makes the delivery notes and picking lists of the selected span.
        /// </summary>
        private void DNotes_Click(object sender, RoutedEventArgs e)
        {
            TimeLineSpan span = Model.Instance.SelectedTimeLineSpan;
            if (span == null || span.list == null || !GetLock(span))
            {
                FailSound();
                return;
            }
            var window = new SingleSpanDNoteWindow { Owner = Window.GetWindow(this), Span = span };
            if (window.ShowDialog() == true)
                Written(span.list, span);
            ReleaseAll();
        }

        public void FailSound()
        {
            SystemSounds.Beep.Play();
        }
        #endregion

        #region editing
        /// <summary>
        /// Sends what the edit changed to the server and shows it: the selection changes to the
        /// edited span, which makes the lists draw their rows again.
        /// </summary>
        private void Written(TimeLineSpanList list, TimeLineSpan span)
        {
            list.WriteCache();
            Model.Instance.SelectedTimeLineSpan = span;
            PeriodChanged();
        }

        private TimeLineSpanList OwnSpanList()
        {
            if (SpanList == null && asset != null)
                SpanList = Model.Instance.GetSpanList(asset);
            return SpanList;
        }

        private static DateTime Snapped(DateTime time)
        {
            return SnapTo.Instance.Snapped(time, -1);
        }

        public bool hasAnyCollision(DateTime from, DateTime until)
        {
            TimeLineSpanList list = OwnSpanList();
            return list == null || list.hasAnyCollision(from, until);
        }

        /// <summary>
        /// Whether the asset is available at the location being planned for
        /// (Model.GlobalPlannedLocationID) over the whole period.
        /// </summary>
        public bool IsAvailable(DateTime from, DateTime until)
        {
            return asset != null && AvailabilityCache.Instance.AvailableBetween(asset.AssetID, Model.Instance.GlobalPlannedLocationID, from, until);
        }

        public bool CreateSpan(DateTime from, DateTime until, Location location, int amount, SpanType spantype, User user, int processingstate, long? orderitemid)
        {
            TimeLineSpanList list = OwnSpanList();
            if (list == null || !list.CreateSpan(from, until, location, amount, spantype, user, processingstate, orderitemid))
                return false;
            Written(list, list.getHit(from));
            return true;
        }

        /// <summary>
        /// Edits times, type and location of the span in a dialog; a change that would collide
        /// with another span is refused.
        /// </summary>
        public void EditSpanIntern(TimeLineSpan span)
        {
            if (span == null || span.list == null)
                return;
            var window = new EditTimeLineSpanWindow { Owner = Window.GetWindow(this), Span = new TimeLineSpan(span) };
            if (window.ShowDialog() != true)
                return;
            TimeLineSpan changed = window.Span;
            if (changed.from >= changed.until || span.list.hasCollision(changed.from, changed.until, span))
            {
                FailSound();
                return;
            }
            span.ChangeTo(changed);
            Written(span.list, changed);
        }

        /// <summary>
        /// Moves the selected span to this row, starting where the menu was opened.
        /// </summary>
        public void Replan(double x)
        {
            PlaceSelected(Snapped(TimeOf(x)), true);
        }

        public void ReplanCopy(double x)
        {
            PlaceSelected(Snapped(TimeOf(x)), false);
        }

        /// <summary>
        /// Moves the selected span to this row at its own times.
        /// </summary>
        public void MoveSpan()
        {
            PlaceSelected(null, true);
        }

        public void CopySpan()
        {
            PlaceSelected(null, false);
        }

        private void PlaceSelected(DateTime? from, bool move)
        {
            TimeLineSpan span = Model.Instance.SelectedTimeLineSpan;
            TimeLineSpanList target = OwnSpanList();
            if (span == null || span.list == null || target == null)
            {
                FailSound();
                return;
            }
            DateTime start = from ?? span.from;
            DateTime end = start + (span.until - span.from);
            if (move && target == span.list)
            {
                if (span.Move((start - span.from).TotalDays) == 0)
                    FailSound();
                Written(target, span);
                return;
            }
            if (target.hasCollision(start, end, null))
            {
                FailSound();
                return;
            }
            TimeLineSpanList source = span.list;
            TimeLineSpan copy = span.Copy(target);
            copy.from = start;
            copy.until = end;
            target.Add(copy);
            if (move)
            {
                source.Remove(span);
                source.WriteCache();
            }
            Written(target, target.getHit(start));
        }

        /// <summary>
        /// The selected span, if it is one of this row.
        /// </summary>
        private TimeLineSpan OwnSelectedSpan()
        {
            TimeLineSpan span = Model.Instance.SelectedTimeLineSpan;
            return span != null && span.list != null && span.list == SpanList ? span : null;
        }

        public void DeleteSelectedSpan()
        {
            TimeLineSpan span = OwnSelectedSpan();
            if (span == null)
            {
                FailSound();
                return;
            }
            span.list.Remove(span);
            Written(SpanList, null);
        }

        /// <summary>
        /// Splits the selected span where the menu was opened into two spans of the same values.
        /// </summary>
        public void SplitSpan(double x)
        {
            TimeLineSpan span = OwnSelectedSpan();
            DateTime at = Snapped(TimeOf(x));
            if (span == null || at <= span.from || at >= span.until)
            {
                FailSound();
                return;
            }
            TimeLineSpan follower = span.Copy(span.list);
            follower.from = at;
            TimeLineSpan head = new TimeLineSpan(span);
            head.until = at;
            span.ChangeTo(head);
            SpanList.Add(follower);
            Written(SpanList, head);
        }

        /// <summary>
        /// Joins the selected span with the span where the menu was opened; the selected one takes
        /// in the other's time. Nothing is joined over a span in between.
        /// </summary>
        public void FuseSpans(double x)
        {
            TimeLineSpan span = OwnSelectedSpan();
            TimeLineSpan other = SpanAt(x);
            if (span == null || other == null || other == span)
            {
                FailSound();
                return;
            }
            SpanList.JoinSpans(other, span);
            Written(SpanList, span);
        }
        #endregion
    }
}
