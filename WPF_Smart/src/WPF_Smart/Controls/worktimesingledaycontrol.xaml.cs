/*
 * A WPF user control that draws one day's work spans on a horizontal timeline, shows their total
 * as H:MM, and lets the user select, resize, move, create, edit, copy, cut, paste and delete spans
 * by mouse, context menu and keyboard. The span list is a dependency property whose collection
 * changes are watched to recompute WorkingHours, and IsFree switches a set of color-name
 * properties. Mouse x positions map to a time of day scaled over MaxHoursPerDay. Hovering sets
 * mouseState and the cursor, pressing records starttime, and dragging passes minute deltas to the
 * shared WorkTimeSelection. Releasing either changes the selection or saves through model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Interop;
using Microsoft.Win32.SafeHandles;

namespace WPF_Smart.Controls
{
    public partial class WorkTimeSingleDayControl : UserControl
    {
        /// <summary>
        /// Shared by every instance of the control. MyItemPanel_MouseEnter sets it, and Ctrl+V in
        /// TopGrid_KeyDown pastes into that day. It stays -1 until the mouse has entered some
        /// panel.
        /// </summary>
        static int LastWorkDay = -1;

        public WorkTimeSingleDayControl()
        {
            InitializeComponent();
            // The metadata default is one collection shared by all instances, so each control gets
            // its own here. Setting it also runs CurrentSpansChanged, which hooks the collection
            // and sets WorkingHours to "0:00".
            SetCurrentValue(CurrentSpansProperty, new ObservableCollection<SelectableWorkSpan>());
        }
        /// <summary>
        /// The full control Width stands for this many hours. With Width 720, one pixel is 3
        /// minutes and x = 240 maps to 12:00.
        /// </summary>
        public const double MaxHoursPerDay = 36;

        /// <summary>
        /// Raised only through NotifyPropertyChanged. The dependency properties in this class do
        /// not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #region CurrentSpans
        /// <summary>
        /// Time under the pointer at the last move with no button held. The context menu and its
        /// New and Edit items use it to find the span that was right-clicked.
        /// </summary>
        private WorkTime lasttime = new WorkTime();
        /// <summary>
        /// Set once a CollectionChanged handler has been attached, so later changes remove it
        /// before adding it again.
        /// </summary>
        bool connected;
        public ObservableCollection<SelectableWorkSpan> CurrentSpans
        {
            get { return (ObservableCollection<SelectableWorkSpan>)GetValue(CurrentSpansProperty); }
            set { SetValue(CurrentSpansProperty, value); }
        }

        public static readonly DependencyProperty CurrentSpansProperty =
            DependencyProperty.Register("CurrentSpans", typeof(ObservableCollection<SelectableWorkSpan>),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata(new ObservableCollection<SelectableWorkSpan>(),
            new PropertyChangedCallback(WorkTimeSingleDayControl.CurrentSpansChangedStatic)));

        private static void CurrentSpansChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WorkTimeSingleDayControl usr = (WorkTimeSingleDayControl)d;
            usr.CurrentSpansChanged();
        }
        /// <summary>
        /// When the value isn't null, the handler is removed from and re-added to the current
        /// collection, so that collection carries it once. A null value just leaves the total at
        /// 0:00.
        /// </summary>
        private void CurrentSpansChanged()
        {
            if (CurrentSpans != null)
            {
                if (connected)
                {
                    CurrentSpans.CollectionChanged -= CurrentSpans_CollectionChanged;
                }
                CurrentSpans.CollectionChanged += CurrentSpans_CollectionChanged;
                connected = true;
            }
            CheckWorkingHours();
        }

        private void CurrentSpans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CheckWorkingHours();
        }
        #endregion

        public bool IsFree
        {
            get { return (bool)GetValue(IsFreeProperty); }
            set { SetValue(IsFreeProperty, value); }
        }

        public static readonly DependencyProperty IsFreeProperty =
            DependencyProperty.Register("IsFree", typeof(bool),
             typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata(false,
            new PropertyChangedCallback(WorkTimeSingleDayControl.IsFreeChangedCallback)));


        /// <summary>
        /// false restores the light palette, which matches the registered defaults below. true
        /// switches to a darker palette. All values are strings naming WPF colors.
        /// </summary>
        private static void IsFreeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WorkTimeSingleDayControl ctrl = (WorkTimeSingleDayControl)d;
            if (!ctrl.IsFree)
            {
                ctrl.BackgroundColor = "Gainsboro";
                ctrl.BackgroundColor2 = "LightGray";
                ctrl.BackgroundColorN = "PowderBlue";
                ctrl.BackgroundColorN2 = "LightBlue";
                ctrl.SpanColor = "LightGreen";
            }
            else
            {
                ctrl.BackgroundColor = "LightSlateGray";
                ctrl.BackgroundColor2 = "Gray";
                ctrl.BackgroundColorN = "DarkSlateBlue";
                ctrl.BackgroundColorN2 = "MidnightBlue";
                ctrl.SpanColor = "DarkOliveGreen";
            }
        }
        public string BackgroundColor
        {
            get { return (string)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof(string),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata("Gainsboro"));

        public string BackgroundColor2
        {
            get { return (string)GetValue(BackgroundColor2Property); }
            set { SetValue(BackgroundColor2Property, value); }
        }

        public static readonly DependencyProperty BackgroundColor2Property =
            DependencyProperty.Register("BackgroundColor2", typeof(string),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata("LightGray"));

        public string BackgroundColorN
        {
            get { return (string)GetValue(BackgroundColorNProperty); }
            set { SetValue(BackgroundColorNProperty, value); }
        }

        public static readonly DependencyProperty BackgroundColorNProperty =
            DependencyProperty.Register("BackgroundColorN", typeof(string),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata("PowderBlue"));

        public string BackgroundColorN2
        {
            get { return (string)GetValue(BackgroundColorN2Property); }
            set { SetValue(BackgroundColorN2Property, value); }
        }

        public static readonly DependencyProperty BackgroundColorN2Property =
            DependencyProperty.Register("BackgroundColorN2", typeof(string),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata("LightBlue"));

        public string SpanColor
        {
            get { return (string)GetValue(SpanColorProperty); }
            set { SetValue(SpanColorProperty, value); }
        }

        public static readonly DependencyProperty SpanColorProperty =
            DependencyProperty.Register("SpanColor", typeof(string),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata("LightGreen"));

         

        /// <summary>
        /// The default -1 means no day is assigned. Both WorkDayChanged and SelectionChanged
        /// require a day of 0 or more before registering with Selection.
        /// </summary>
        public int WorkDay
        {
            get { return (int)GetValue(WorkDayProperty); }
            set { SetValue(WorkDayProperty, value); }
        }

        public static readonly DependencyProperty WorkDayProperty =
            DependencyProperty.Register("WorkDay", typeof(int),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata(-1,
            new PropertyChangedCallback(WorkTimeSingleDayControl.WorkDayChangedStatic)));

        private static void WorkDayChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WorkTimeSingleDayControl usr = (WorkTimeSingleDayControl)d;
            usr.WorkDayChanged();
        }
        /// <summary>
        /// WorkDay and Selection can be set in either order, so both callbacks do the same
        /// registration. It runs once both are valid and again whenever either one changes.
        /// </summary>
        private void WorkDayChanged()
        {
            if (Selection != null && WorkDay >= 0)
            {
                Selection.SetControl(this, WorkDay);
            }
        }

        public WorkTimeSelection Selection
        {
            get { return (WorkTimeSelection)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register("Selection", typeof(WorkTimeSelection),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata(null,
            new PropertyChangedCallback(WorkTimeSingleDayControl.SelectionChangedStatic)));

        private static void SelectionChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WorkTimeSingleDayControl usr = (WorkTimeSingleDayControl)d;
            usr.SelectionChanged();
        }
        private void SelectionChanged()
        {
            if (Selection != null && WorkDay >= 0)
            {
                Selection.SetControl(this, WorkDay);
            }
        }

        private void worktimecontrol_Loaded(object sender, RoutedEventArgs e)
        {
            CheckWorkingHours();
        }
        /// <summary>
        /// Adds up span.Length as hours and truncates to whole minutes. A total of 7.75 gives hrs 7
        /// and min 45, so "7:45". A total of 8.999 gives "8:59", not "9:00". Empty or null spans
        /// give "0:00".
        /// </summary>
        private void CheckWorkingHours()
        {
            double h = 0;
            // Without braces, the foreach is the body of this if.
            if (CurrentSpans != null)
            foreach(SelectableWorkSpan span in CurrentSpans)
            {
                h += span.Length;
            }
            int hrs = (int)h;
            int min = (int)((h - hrs) * 60);
            WorkingHours = hrs.ToString() + ":" + min.ToString("D2");
        }

        public string WorkingHours
        {
            get { return (string)GetValue(WorkingHoursProperty); }
            set { SetValue(WorkingHoursProperty, value); }
        }

        public static readonly DependencyProperty WorkingHoursProperty =
            DependencyProperty.Register("WorkingHours", typeof(string),
            typeof(WorkTimeSingleDayControl), new FrameworkPropertyMetadata(""));


        public WorkTimeInterface model
        {
            get { return (WorkTimeInterface)GetValue(modelProperty); }
            set { SetValue(modelProperty, value); }
        }

        public static readonly DependencyProperty modelProperty =
            DependencyProperty.Register("model", typeof(WorkTimeInterface), typeof(WorkTimeSingleDayControl), new PropertyMetadata(null));
        /// <summary>
        /// Converts x to seconds as x·36·3600/Width and drops the seconds. With Width 720 and x
        /// 300, that is 54000 s, which is 15:00.
        /// </summary>
        private WorkTime TimeFromPos(double x)
        {
            return new WorkTime(x * MaxHoursPerDay * 60 * 60 / Width) { Second = 0 };
        }

        /// <summary>
        /// Returns the first span whose IsIn accepts the time, or null over empty space.
        /// </summary>
        private SelectableWorkSpan SpanAtTime(WorkTime time)
        {
            foreach (SelectableWorkSpan span in CurrentSpans)
            {
                if (span.IsIn(time)) return span;
            }
            return null;
        }
        /// <summary>
        /// Clears every span carrying the ID. SelectSpanID stops at the first match.
        /// </summary>
        public void DeselectSpanID(long ID)
        {
            foreach (SelectableWorkSpan span in CurrentSpans)
            {
                if (span.SelectableWorkSpanID == ID) span.Selected = false;
            }
        }
        internal void SelectSpanID(long iD)
        {
            foreach (SelectableWorkSpan span in CurrentSpans)
            {
                if (span.SelectableWorkSpanID == iD)
                {
                    span.Selected = true;
                    return;
                }
            }
        }

        #region MouseState

        /// <summary>
        /// Drag state. Mouse down anchors starttime, each accepted drag step advances it, and mouse
        /// up clears it. moved tells mouse up whether to save or to change the selection.
        /// </summary>
        private MouseState _mouseState;
        private WorkTime starttime;
        bool moved;

        enum MouseState
        {
            MS_None = 0,
            MS_Span = 1,
            MS_Move = 2,
            MS_Left = 3,
            MS_Right = 4
        }
        /// <summary>
        /// The cursor is updated only when the state actually changes. The edge states wrap the
        /// Windows Forms VSplit cursor handle through CursorInteropHelper, with ownsHandle false so
        /// the handle is not released by the wrapper.
        /// </summary>
        private MouseState mouseState
        {
            get { return _mouseState; }

            set
            {
                if (_mouseState != value)
                {
                    _mouseState = value;
                    switch (_mouseState)
                    {
                        case MouseState.MS_None:
                            TopGrid.Cursor = System.Windows.Input.Cursors.Arrow;
                            break;
                        case MouseState.MS_Span:
                            TopGrid.Cursor = System.Windows.Input.Cursors.Hand;
                            break;
                        case MouseState.MS_Move:
                            TopGrid.Cursor = System.Windows.Input.Cursors.SizeWE;
                            break;

                        case MouseState.MS_Left:
                        case MouseState.MS_Right:
                            System.Windows.Input.Cursor loadCursor = System.Windows.Interop.CursorInteropHelper.Create(new SafeFileHandle(System.Windows.Forms.Cursors.VSplit.Handle, false));
                            TopGrid.Cursor = loadCursor;
                            break;
                    }
                }
            }
        }
        #endregion MouseState

        /// <summary>
        /// Changes the state only while no button is held, so the mode chosen on hover stays fixed
        /// for the whole drag. Over a selected span, within 600 s (ten minutes) of StartHour gives
        /// MS_Left and within ten minutes of EndHour gives MS_Right. The left edge is tested first
        /// and wins when both hold. The rest of a selected span gives MS_Move, an unselected span
        /// gives MS_Span and empty space gives MS_None.
        /// </summary>
        private void CheckMouseState(WorkTime t, SelectableWorkSpan currentspan, bool mousebuttonpressed)
        {
            if (!mousebuttonpressed)
            {
                if (currentspan != null)
                {
                    if (currentspan.Selected)
                    {
                        if (currentspan.StartHour.SecondsTo(t) < 600)
                        {
                            mouseState = MouseState.MS_Left;
                        }
                        else if (currentspan.EndHour.SecondsTo(t) < 600)
                        {
                            mouseState = MouseState.MS_Right;
                        }
                        else
                        {
                            mouseState = MouseState.MS_Move;
                        }
                    }
                    else
                    {
                        mouseState = MouseState.MS_Span;
                    }
                }
                else
                {
                    mouseState = MouseState.MS_None;
                }
            }
        }
        /// <summary>
        /// With no button held, this refreshes lasttime, the tooltip and the hover mode. With the
        /// left button held, the minute-rounded time since starttime goes to the Selection
        /// operation for the current mode. starttime advances only when that operation returns
        /// true, so a rejected step is added to the next attempt.
        /// </summary>
        private void TopGrid_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(this);
            WorkTime t = TimeFromPos(pt.X);
            bool mousebuttonpressed = (e.LeftButton == MouseButtonState.Pressed);
            if (!mousebuttonpressed)
            {
                lasttime = t;
                string tooltip = t.HourMinString;
                SelectableWorkSpan span = SpanAtTime(t);
                if (span != null)
                {
                    tooltip += Environment.NewLine + span.HourMinuteSpanString;
                }
                // The tooltip is created once per sender and then only moved. It sits 10 px right
                // of and below the pointer, relative to the sender.
                if ((sender as FrameworkElement).ToolTip == null)
                {
                    (sender as FrameworkElement).ToolTip = new ToolTip() { Placement = System.Windows.Controls.Primitives.PlacementMode.Relative };
                }
                double xOffset = e.GetPosition(sender as FrameworkElement).X;
                double yOffset = e.GetPosition(sender as FrameworkElement).Y;
                ToolTip tool = (sender as FrameworkElement).ToolTip as ToolTip;
                tool.Content = tooltip;
                tool.HorizontalOffset = xOffset + 10;
                tool.VerticalOffset = yOffset + 10;

                CheckMouseState(t,span, mousebuttonpressed);
            }
            else
            {
                WorkTime currenttime = new WorkTime(t);
                currenttime.Second = 0;
                switch (mouseState)
                {
                    case MouseState.MS_Left:
                        if (starttime != null)
                        {
                            if (Selection.MoveLeft(currenttime - starttime))
                            {
                                starttime = currenttime;
                            }
                            // moved is set even when Selection rejects the step, so mouse up saves
                            // instead of treating the release as a click.
                            moved = true;
                        }
                        break;

                    case MouseState.MS_Right:
                        if (starttime != null)
                        {
                            if (Selection.MoveRight(currenttime - starttime))
                            {
                                starttime = currenttime;
                            }
                            moved = true;
                        }
                        break;
                    case MouseState.MS_Move:
                        if (starttime != null)
                        {
                            if (Selection.MoveAll(currenttime - starttime))
                            {
                                starttime = currenttime;
                            }
                            moved = true;
                        }
                        break;
                    case MouseState.MS_None:
                        break;
                    case MouseState.MS_Span:
                        break;
                }
                
                // The total is recomputed after each drag step because resizing changes span
                // lengths.
                CheckWorkingHours();
            }
        }
        /// <summary>
        /// Capturing TopGrid keeps move and up events arriving while the pointer is outside the
        /// grid. starttime is the anchor for the drag deltas.
        /// </summary>
        private void TopGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Input.Mouse.Capture(TopGrid);
            Point pt = e.GetPosition(this);
            starttime = TimeFromPos(pt.X);
            starttime.Second = 0;
        }

        /// <summary>
        /// The state is reset and capture released for any button, but only the left button goes
        /// on. A right button release returns early and leaves moved and starttime unchanged.
        /// </summary>
        private void TopGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseState = MouseState.MS_None;
            System.Windows.Input.Mouse.Capture(null);
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) 
                return;
            // A click without a drag picks a span (Ctrl toggles through ChangeSelection) or clears
            // all when clicking empty space without Ctrl. CheckMouseState then re-evaluates, so a
            // span that is now selected shows its move or resize cursor at once.
            if (!moved)
            {
                Point pt = e.GetPosition(this);
                WorkTime t = TimeFromPos(pt.X);
                if (t != null)
                {
                    bool control_pressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
                    SelectableWorkSpan span = SpanAtTime(t);
                    if (span != null)
                    {
                        if (Selection != null)
                        {
                            Selection.ChangeSelection(span, control_pressed);
                        }

                    }
                    else if (!control_pressed)
                    {
                        if (Selection != null) Selection.ClearAll();
                    }
                    CheckMouseState(t, span, false);
                }
            }
            else
            {
                 // A drag changed span times, so the model is persisted. This assumes model has
                 // been set.
                 this.model.Save();
            }
            // Reset so the next press starts a new click or drag.
            moved = false;
            starttime = null;
        }

        /// <summary>
        /// Items depend on what was under the pointer at the last hover. Delete and Edit need a
        /// span there. New needs empty space and fewer than two selected spans. Copy and Move need
        /// all selected spans on one day.
        /// </summary>
        private void WorkTimeContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            bool existing = SpanAtTime(lasttime) != null;
            MI_DEL.IsEnabled = existing;
            MI_EDIT.IsEnabled = existing;
            MI_NEW.IsEnabled = !existing && (Selection == null || Selection.NumSelected < 2);
            MI_Copy.IsEnabled = Selection != null && Selection.AllSelectedOneDay();
            MI_Move.IsEnabled = Selection != null && Selection.AllSelectedOneDay();
            MI_Insert.IsEnabled = Selection != null && !Selection.ClipboardEmpty();
        }

        /// <summary>
        /// Proposes the free gap around lasttime, bounded by 0:00 and 24:00. It uses the nearest
        /// span start after lasttime and the nearest span end at or before it. With spans
        /// 8:00–12:00 and 13:00–17:00 and lasttime 12:30, the proposal is 12:00–13:00.
        /// </summary>
        private void MI_NEW_Click(object sender, RoutedEventArgs e)
        {
            WorkTime starthour = new WorkTime(0, 0, 0);
            WorkTime endhour = new WorkTime(24, 0, 0);
            foreach (SelectableWorkSpan span in CurrentSpans)
            {
                if (span.StartHour > lasttime && span.StartHour < endhour)
                {
                    endhour = span.StartHour;
                }
                if (span.EndHour <= lasttime && span.EndHour > starthour)
                {
                    starthour = span.EndHour;
                }
            }
            SelectableWorkSpan newSpan = new SelectableWorkSpan(new WorkTime(starthour), new WorkTime(endhour), WorkDay);
            WorkSpanEditDialog dlg = new WorkSpanEditDialog()
            {
                Owner = Model.Instance.MainWindow,
                EditWorkSpan = newSpan
            };
            if (dlg.ShowDialog() == true)
            {
                // An empty or inverted span is dropped without a message, as is one that collides
                // with an existing span.
                if (newSpan.StartHour >= newSpan.EndHour) return;
                foreach (SelectableWorkSpan span in CurrentSpans)
                {
                    if (newSpan.CollisionWith(span)) return;
                }
                // Adding raises CollectionChanged, which updates WorkingHours, before the model is
                // saved.
                CurrentSpans.Add(newSpan);
                model.Save();
            }
        }

        /// <summary>
        /// The dialog edits a copy, so cancelling leaves the original untouched. The collision
        /// check skips the original span.
        /// </summary>
        private void MI_EDIT_Click(object sender, RoutedEventArgs e)
        {
            SelectableWorkSpan span = SpanAtTime(lasttime);
            
            SelectableWorkSpan editSpan = new SelectableWorkSpan(span);
            WorkSpanEditDialog dlg = new WorkSpanEditDialog()
            {
                Owner = Model.Instance.MainWindow,
                EditWorkSpan = editSpan
            };
            if (dlg.ShowDialog() == true)
            {
                if (editSpan.StartHour >= editSpan.EndHour) return;
                foreach (SelectableWorkSpan s in CurrentSpans)
                {
                    if (s != span && editSpan.CollisionWith(s)) return;
                }
                foreach (SelectableWorkSpan s in CurrentSpans)
                {
                    if (s == span)
                    {
                        // The loop breaks right after changing CurrentSpans. Continuing the
                        // foreach on a modified ObservableCollection would throw.
                        CurrentSpans.Remove(s);
                        CurrentSpans.Add(editSpan);
                        model.Save();
                        // The span is replaced by a new object, so the item list is refreshed to
                        // redraw it.
                        TimeLine.Items.Refresh();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The menu commands below act on the shared Selection. Copy leaves the spans unchanged and
        /// does not save. Move, Insert and Delete change spans and save afterward. Insert pastes
        /// into this control's WorkDay.
        /// </summary>
        private void MI_SelectAll_Click(object sender, RoutedEventArgs e)
        {
            Selection.SelectDay(WorkDay);
        }

        private void MI_COPY_Click(object sender, RoutedEventArgs e)
        {
            Selection.CopyToClipboard();
        }

        private void MI_MOVE_Click(object sender, RoutedEventArgs e)
        {
            Selection.MoveToClipboard();
            model.Save();
        }

        private void MI_Insert_Click(object sender, RoutedEventArgs e)
        {
            Selection.InsertClipboard(WorkDay);
            model.Save();
        }

        private void MI_DEL_Click(object sender, RoutedEventArgs e)
        {
            Selection.RemoveAll();
            model.Save();
        }

        /// <summary>
        /// Returns the first span with the ID, or null.
        /// </summary>
        internal SelectableWorkSpan GetSpanFromID(long iD)
        {
            foreach(SelectableWorkSpan span in CurrentSpans)
            {
                if (span.SelectableWorkSpanID == iD)
                    return span;
            }
            return null;
        }
        public void DeleteSpanID(long iD)
        {
            SelectableWorkSpan span = GetSpanFromID(iD);
            if (span == null) return;
            CurrentSpans.Remove(span);
        }

        /// <summary>
        /// Missing or inverted bounds count as a collision. Bounds are inclusive, so touching spans
        /// collide. An existing 8:00–12:00 against 12:00–13:00 gives 8:00 ≤ 13:00 and 12:00 ≥
        /// 12:00, which is true. IgnoreSpan is matched by ID, not by reference.
        /// </summary>
        public bool Collision(WorkTime StartTime, WorkTime EndTime, SelectableWorkSpan IgnoreSpan)
        {
            if (StartTime == null || EndTime == null) return true;
            if (StartTime > EndTime) return true;
            foreach (SelectableWorkSpan span in CurrentSpans)
            {
                if(IgnoreSpan == null || span.SelectableWorkSpanID != IgnoreSpan.SelectableWorkSpanID)
                { 
                    if (span.StartHour <= EndTime && span.EndHour >= StartTime)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delete removes the selected spans, saves and returns. Ctrl+C copies, Ctrl+X cuts and
        /// saves, and Ctrl+V pastes into LastWorkDay and saves. LastWorkDay is the day the mouse
        /// last entered and can differ from this control's WorkDay.
        /// </summary>
        private void TopGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                Selection.RemoveAll();
                model.Save();
                return;
            }
            if (e.Key == System.Windows.Input.Key.C && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                Selection.CopyToClipboard();
            }
            if (e.Key == System.Windows.Input.Key.X && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                Selection.MoveToClipboard();
                model.Save();
            }
            if (e.Key == System.Windows.Input.Key.V && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                Selection.InsertClipboard(LastWorkDay);
                model.Save();
            }
        }

        /// <summary>
        /// Adds without any collision check. The collection change still updates WorkingHours.
        /// </summary>
        public void AddSpan(SelectableWorkSpan span)
        {
            CurrentSpans.Add(span);
        }

        /// <summary>
        /// Records this day in the shared static so keyboard paste targets the day last under the
        /// mouse.
        /// </summary>
        private void MyItemPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            LastWorkDay = WorkDay;
        }

        private void worktimecontrol_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }
    }
}
