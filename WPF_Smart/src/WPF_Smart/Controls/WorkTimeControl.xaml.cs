/*
 * Shows one day's work spans on a 24-hour strip that spans the control's width, and lets the user
 * add, edit and delete spans through a context menu. Mouse movement turns the cursor's x position
 * into a time of day, shows it in a tooltip and stores it in lasttime. The context menu handlers
 * then act on lasttime, so they always work on the spot where the mouse last moved rather than
 * where the menu was clicked. Each accepted change to CurrentSpans is followed by
 * Workdays.global.SaveWorkTime().
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WPF_Smart.Controls;


namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for WorkTimeControl.xaml
    /// </summary>
    public partial class WorkTimeControl : UserControl
    {
        public WorkTimeControl()
        {
            InitializeComponent();
            // The metadata default below is one collection instance shared by every
            // WorkTimeControl, so each instance gets its own empty collection here.
            SetCurrentValue(CurrentSpansProperty, new ObservableCollection<WorkSpan>());
        }

        public static readonly DependencyProperty CurrentSpansProperty = DependencyProperty.Register(
            "CurrentSpans", typeof(ObservableCollection<WorkSpan>), typeof(WorkTimeControl), 
            new PropertyMetadata(new ObservableCollection<WorkSpan>(), new PropertyChangedCallback(CurrentSpansChanged)));

        public ObservableCollection<WorkSpan> CurrentSpans
        {
            get { return (ObservableCollection<WorkSpan>)GetValue(CurrentSpansProperty); }
            set { SetValue(CurrentSpansProperty, value); }
        }

        public static readonly DependencyProperty IsFreeProperty = DependencyProperty.Register(
            "IsFree", typeof(bool), typeof(WorkTimeControl),
            new PropertyMetadata(
                false,
                new PropertyChangedCallback(IsFreeChangedCallback)
            )
        );

        public bool IsFree
        {
            get { return (bool)GetValue(IsFreeProperty); }
            set { SetValue(IsFreeProperty, value); }
        }

        private static void IsFreeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Not free restores the registered defaults LightGray and LightGreen; free switches
            // both colours to darker shades.
            if (!(d as WorkTimeControl).IsFree)
            {
                (d as WorkTimeControl).BackgroundColor = "LightGray";
                (d as WorkTimeControl).SpanColor = "LightGreen";
            }
            else
            {
                (d as WorkTimeControl).BackgroundColor = "Gray";
                (d as WorkTimeControl).SpanColor = "DarkOliveGreen";
            }
        }

        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor", typeof(String), typeof(WorkTimeControl),
            new PropertyMetadata("LightGray")
        );

        public String BackgroundColor
        {
            get { return (String)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public static readonly DependencyProperty SpanColorProperty = DependencyProperty.Register(
            "SpanColor", typeof(String), typeof(WorkTimeControl),
            new PropertyMetadata("LightGreen")
        );

        public String SpanColor
        {
            get { return (String)GetValue(SpanColorProperty); }
            set { SetValue(SpanColorProperty, value); }
        }


        private static void CurrentSpansChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Last time of day under the mouse, written on every mouse move and read by all context
        /// menu handlers.
        /// </summary>
        WorkTime lasttime = new WorkTime();
        private WorkTime TimeFromPos(double x)
        {
            // Scales x linearly onto the 86400 seconds of a day, e.g. x = 240 on a control 480
            // wide gives 43200, half the day.
            return new WorkTime( (x * 24 * 60 * 60) / Width );
        }
        private WorkSpan SpanAtTime(WorkTime time)
        {
            // Returns the first span whose IsIn accepts the time, or null when none does,
            // including when the collection is empty.
            foreach (var span in this.CurrentSpans)
            {
                if (span.IsIn(time))
                    return span;
            }
            return null;
        }
        private void TopGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // The time comes from the position relative to the whole control, the same reference
            // that Width in TimeFromPos uses.
            Point pos = e.GetPosition((IInputElement)this);
            WorkTime time = TimeFromPos(pos.X);
            lasttime = time;
            String tooltiptext = time.HourMinString;
            var span = SpanAtTime(time);
            if (span != null)
                tooltiptext += System.Environment.NewLine + span.HourMinuteSpanString;
            // The tooltip is created once per element and then reused, so later moves only update
            // its text and offset.
            if ((sender as FrameworkElement).ToolTip == null)
            {
                (sender as FrameworkElement).ToolTip = new ToolTip() {
                    Placement = PlacementMode.Relative,
                };
                
            }
            
    
            // With Relative placement the offsets count from the element's top-left, so adding 10
            // puts the tooltip just below and right of the cursor.
            double xx = e.GetPosition((sender as FrameworkElement)).X;
            double yy = e.GetPosition((sender as FrameworkElement)).Y;

            ToolTip tt = ((sender as FrameworkElement).ToolTip as ToolTip);
            tt.Content = tooltiptext;
            tt.HorizontalOffset = xx + 10;
            tt.VerticalOffset = yy + 10;
                
        }


        private void WorkTimeContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Over a span only Edit and Delete are offered; over a gap only New is offered.
            bool ispan = SpanAtTime(lasttime) != null;

            MI_DEL.IsEnabled = ispan;
            MI_EDIT.IsEnabled = ispan;
            MI_NEW.IsEnabled = !ispan;
        }

        private void MI_NEW_Click(object sender, RoutedEventArgs e)
        {
            // Proposes the whole gap around lasttime: from the latest span end at or before it
            // (floor 00:00) to the earliest span start after it (cap 24:00), e.g. spans
            // 08:00–12:00 and 13:00–17:00 with lasttime 12:30 give 12:00–13:00.
            WorkTime prevspanend = new WorkTime(00, 0, 0);
            WorkTime nextspanend = new WorkTime(24, 0, 0);
            foreach (var span in this.CurrentSpans)
            {
                if (span.StartHour > lasttime && span.StartHour < nextspanend)
                    nextspanend = span.StartHour;
                if (span.EndHour <= lasttime && span.EndHour > prevspanend)
                    prevspanend = span.EndHour;
            }
            WorkSpan newspan = new WorkSpan(new WorkTime(prevspanend), new WorkTime(nextspanend));

            var dlg = new WorkSpanEditDialog()
            {
                Owner = Model.Instance.MainWindow,
                EditWorkSpan = newspan
            };
            if (dlg.ShowDialog() == true)
            {
                // A span with start not before end, or one that collides with any existing span,
                // is dropped without a message.
                if (newspan.StartHour >= newspan.EndHour)
                    return;
                foreach (var span in this.CurrentSpans)
                {
                    if (newspan.CollisionWith(span))
                        return;
                }
                this.CurrentSpans.Add(newspan);
                Workdays.global.SaveWorkTime();
            }
        }

        private void MI_EDIT_Click(object sender, RoutedEventArgs e)
        {
            WorkSpan oldspan = SpanAtTime(lasttime);
            // Edits a copy, so the stored span stays unchanged when the dialog is cancelled or its
            // result is rejected.
            WorkSpan newspan = new WorkSpan(new WorkTime(oldspan.StartHour), new WorkTime(oldspan.EndHour));

            var dlg = new WorkSpanEditDialog()
            {
                Owner = Model.Instance.MainWindow,
                EditWorkSpan = newspan
            };
            if (dlg.ShowDialog() == true)
            {
                if (newspan.StartHour >= newspan.EndHour)
                    return;
                foreach (var span in this.CurrentSpans)
                {
                    // The span being edited is left out of the collision check, so the edited span
                    // may overlap the old range it replaces.
                    if (span != oldspan && newspan.CollisionWith(span))
                        return;
                }
                foreach (var span in this.CurrentSpans)
                {
                    if (span == oldspan)
                    {
                        // The loop returns right after Remove, so the collection is not enumerated
                        // again after it is changed. The edited span is appended at the end rather
                        // than kept in its old position.
                        this.CurrentSpans.Remove(span);
                        this.CurrentSpans.Add(newspan);
                        Workdays.global.SaveWorkTime();
                        this.TimeLine.Items.Refresh();
                        return;
                    }
                }
            }
        }

        private void MI_DEL_Click(object sender, RoutedEventArgs e)
        {
            WorkSpan span = SpanAtTime(lasttime);
            // Does nothing when no span lies under lasttime.
            if (span != null)
            {
                this.CurrentSpans.Remove(span);
                Workdays.global.SaveWorkTime();
            }
        }
    }
}
