/*
 * Stacks its children and lets them be reordered, moved to another panel or copied by drag and
 * drop while EditMode is on. Drag events arrive directly or are forwarded from
 * DragDropPanelAdorner instances. DragOver records the dragged element and pointer position
 * through ElementMoving, ArrangeOverride turns that state into a preview line or gap, and Drop
 * calls EndMoving, which computes the insertion index and edits the Children collections.
 * Selection is the attached IsSelected property, with the static CurrentSelected shared by every
 * panel. While FormEditor reports a field on its clipboard, the panel draws insert lines,
 * hit-tests them on mouse move and raises InsertClipboardElement on mouse up.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Converters;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using WWS.Common;
using System.Windows.Threading;
namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// The DragDropPanel supports drag and drop for all items in the panel.
    /// </summary>
    public class DragDropPanel : StackPanel
    {
        /// <summary>
        /// The currently selected control.
        /// </summary>
        public static UIElement CurrentSelected = null;

        /// <summary>
        /// <see cref="DependencyProperty"/> class for the <see cref="IsSelected"/> attribute.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(DragDropPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, (o, e) =>
        {
            // Only elements whose logical Parent is a DragDropPanel react to the change; on any
            // other element the value is just stored.
            var fe = o as FrameworkElement;
            if (fe != null)
            {
                var c = fe.Parent as DragDropPanel;
                if (c != null)
                {
                    c.SelectionChanged(fe, e);
                }
            }
        }));

        /// <summary>
        /// Raised after EndMoving changes a Children collection; the second argument is the
        /// inserted element for a copy and null for a move or reorder.
        /// </summary>
        private ElementCollectionChangedHandler _elementCollectionChanged;
        public event ElementCollectionChangedHandler ElementCollectionChanged
        {
            add { _elementCollectionChanged += value; }
            remove { _elementCollectionChanged -= value; }
        }

        /// <summary>
        /// Gates every drag handler and all edit-time drawing; when false, drag events pass through
        /// untouched.
        /// </summary>
        private bool _editMode;

        /// <summary>
        /// -1 means no insert line is highlighted, 0 is the line above the first child, and i + 1
        /// is the line below child i.
        /// </summary>
        private int _highlightedInsertLineIndex = -1;

        /// <summary>
        /// Drag state written by ElementMoving and cleared by EndMoving or DragLeave;
        /// ArrangeOverride, OnRender and EndMoving all read it, so it must describe the latest
        /// DragOver.
        /// </summary>
        private UIElement movingElement;

        private DragDropPanel movingParent;

        private Point movingElementPosition;

        /// <summary>
        /// Fractions of the element size that calcPreviewRect trims from each side of the preview
        /// rectangle.
        /// </summary>
        private double shrinkWidth = 0.02;
        private double shrinkHeight = 0.1;
        public DragDropPanel()
        {
            AllowDrop = true;
            IsHitTestVisible = true;
            // A transparent brush, unlike a null background, makes the empty areas of the panel
            // hit-testable, so drops and mouse moves between or below children still reach it.
            Background = Brushes.Transparent;
            Loaded += DragDropPanel_Loaded;
            Unloaded += DragDropPanel_Unloaded;
            // This subscribes to a static event; the subscription is dropped on Unloaded and
            // restored on Loaded.
            FormEditor.ClipboardChanged += FormEditor_ClipboardChanged;
        }

        private void DragDropPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // A static event keeps its subscribers alive, so an unloaded panel drops its handler
            // here and re-attaches in DragDropPanel_Loaded.
            FormEditor.ClipboardChanged -= FormEditor_ClipboardChanged;
        }

        private void FormEditor_ClipboardChanged()
        {
            // Redraws so the clipboard insert lines in OnRender appear or disappear with the
            // clipboard state.
            InvalidateVisual();
        }

        public bool EditMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                _editMode = value;
            }
        }

        /// <summary>
        /// Deselecting the previous element re-enters this method through the property callback
        /// with NewValue false; that nested call leaves CurrentSelected as it is and only refreshes
        /// the old element's adorner. The outer call then records fe when it was selected.
        /// </summary>
        private void SelectionChanged(FrameworkElement fe, DependencyPropertyChangedEventArgs e)
        {
            if (CurrentSelected != null && CurrentSelected != fe)
            {
                SetIsSelected(CurrentSelected, false);
            }

            if ((bool)e.NewValue == true)
            {
                CurrentSelected = fe;
            }

            // The adorner draws the selection state, so it has to be repainted after each change.
            var a = GetAdorner(fe);
            if (a != null)
            {
                a.InvalidateVisual();
            }
        }

        #region IsSelected

        static public void SetIsSelected(UIElement element, bool value)
        {
            element.SetValue(IsSelectedProperty, value);
        }

        static public bool GetIsSelected(UIElement element)
        {
            return (bool)element.GetValue(IsSelectedProperty);
        }

        #endregion

        #region Adorner

        /// <summary>
        /// Returns the first DragDropPanelAdorner on the element, or null when the element has no
        /// adorner layer or no such adorner.
        /// </summary>
        private DragDropPanelAdorner GetAdorner(UIElement element)
        {
            var l = AdornerLayer.GetAdornerLayer(element);
            if (l != null)
            {
                var l2 = l.GetAdorners(element);
                if (l2 != null)
                {
                    foreach (var e in l2)
                    {
                        var ddpa = e as DragDropPanelAdorner;
                        if (ddpa != null)
                        {
                            return ddpa;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        private void DragDropPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The constructor has already subscribed, and Loaded can fire more than once; removing
            // before adding keeps exactly one subscription per panel.
            FormEditor.ClipboardChanged -= FormEditor_ClipboardChanged;
            FormEditor.ClipboardChanged += FormEditor_ClipboardChanged;
            if (EditMode)
            {
                // In edit mode, adorners that the collection marked as stale are rebuilt once the
                // panel is in the visual tree.
                var c = Children as DragDropPanelCollection;
                if (c != null && c.NeedUpdate)
                {
                    c.UpdateAdorners();
                }
            }

        }

        /// <summary>
        /// Replaces the default collection, so Children is a DragDropPanelCollection; the casts in
        /// DragDropPanel_Loaded and MeasureOverride rely on this.
        /// </summary>
        protected override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            return new DragDropPanelCollection(this, logicalParent);
        }

        #region DragDrop

        new private void _DragEnter(DragEventArgs e)
        {
            if (!EditMode)
            {
                return;
            }

            // Only DragDropPanelDraggedObject payloads are accepted; any other data gets the
            // no-drop effect.
            var d = e.Data.GetData(typeof(DragDropPanelDraggedObject)) as DragDropPanelDraggedObject;
            if (d != null)
            {
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Adorners placed over children forward their drag events here, so a drag over an adorned
        /// child is handled as if it were over the panel.
        /// </summary>
        internal void DragEnterFromAdorner(DragDropPanelAdorner sender, DragEventArgs e)
        {
            _DragEnter(e);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            _DragEnter(e);
        }

        private void _DragLeave(DragEventArgs e)
        {
            if (!EditMode)
            {
                return;
            }

            // Passing a null element clears the recorded drag, which removes the preview line or
            // gap on the next layout and render.
            ElementMoving(null, null, new Point());

            e.Handled = true;
        }

        internal void DragLeaveFromAdorner(DragDropPanelAdorner sender, DragEventArgs e)
        {
            // A leave reported by one of this panel's own adorners is ignored, so moving from an
            // adorned child onto the panel itself does not clear the preview.
            if (sender.Panel != this)
            {
                _DragLeave(e);
            }
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            _DragLeave(e);
        }

        private void _DragOver(DragEventArgs e)
        {
            if (!EditMode)
            {
                return;
            }

            // The position is relative to this panel, which is the coordinate space that
            // ArrangeOverride and EndMoving compare against child sizes.
            Point pos = e.GetPosition(this);
            var d = e.Data.GetData(typeof(DragDropPanelDraggedObject)) as DragDropPanelDraggedObject;
            if (d != null)
            {
                // Recording the element on every DragOver lets InvalidateVisual start a new layout
                // pass, so ArrangeOverride moves the preview to follow the pointer.
                ElementMoving(d.Object, d.Panel, pos);
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        internal void DragOverFromAdorner(DragDropPanelAdorner sender, DragEventArgs e)
        {
            _DragOver(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            _DragOver(e);
        }

        private void _Drop(DragEventArgs e)
        {
            if (!EditMode)
            {
                return;
            }

            Point pos = e.GetPosition(this);
            var d = e.Data.GetData(typeof(DragDropPanelDraggedObject)) as DragDropPanelDraggedObject;
            // A panel dropped onto itself is ignored; a Copy effect makes EndMoving leave the
            // source panel unchanged.
            if (d != null && this != d.Object)
            {
                EndMoving(d.Panel, d.Object, e.Effects == DragDropEffects.Copy);
                // After the drop, the dropped element is the only selected child here, and
                // selecting it also deselects CurrentSelected in any other panel.
                foreach (UIElement c in Children)
                {
                    SetIsSelected(c, c == d.Object);
                }
                e.Handled = true;
            }

        }

        protected override void OnDrop(DragEventArgs e)
        {
            _Drop(e);
        }

        internal void DropFromAdorner(DragDropPanelAdorner sender, DragEventArgs e)
        {
            _Drop(e);
        }

        #endregion

        internal void ElementMoving(UIElement element, DragDropPanel parent, Point newPosition)
        {
            movingElement = element;
            movingParent = parent;
            movingElementPosition = newPosition;
            InvalidateVisual();
        }

        /// <summary>
        /// Picks the insertion index from the last position recorded by ElementMoving, then
        /// reorders within this panel or moves or copies the element from the source panel, raising
        /// ElementCollectionChanged on each panel it changes.
        /// </summary>
        internal void EndMoving(DragDropPanel source, UIElement element, bool isCopy)
        {
            // Only the element recorded by the last DragOver over this panel is inserted; for any
            // other element nothing changes.
            if (movingElement != element)
            {
                return;
            }

            int idx = -1;

            // Finds the child whose vertical span contains Y and inserts before or after it,
            // whichever edge is nearer. Example with heights 20 and 30 and Y = 42: the second
            // child spans 20–50, a = 22 and b = 8, so idx = 2 (after it). A negative Y selects
            // index 0.
            if (Orientation == Orientation.Vertical)
            {
                double y = 0.0;
                for (int i = 0; i < Children.Count; i++)
                {
                    var c = Children[i];
                    if ((movingElementPosition.Y < 0 && y == 0) || movingElementPosition.Y > y)
                    {
                        if (movingElementPosition.Y < y + c.DesiredSize.Height)
                        {
                            double a = movingElementPosition.Y - y;
                            double b = y + c.DesiredSize.Height - movingElementPosition.Y;
                            if (a < b || movingElementPosition.Y < 0)
                            {
                                idx = i;
                            }
                            else
                            {
                                idx = i + 1;
                            }
                        }
                    }
                    y += c.DesiredSize.Height;
                }
            }
            else
            {
                // Horizontally, the moving element is skipped while widths are summed, and the
                // element goes before the first other child whose span contains X; there is no
                // nearer-edge choice here.
                double x = 0.0;
                for (int i = 0; i < Children.Count; i++)
                {
                    var c = Children[i];
                    if (c != movingElement)
                    {
                        if (idx == -1)
                        {
                            if ((movingElementPosition.X < 0 && x == 0) || movingElementPosition.X > x)
                            {
                                if (movingElementPosition.X < x + c.DesiredSize.Width)
                                {
                                    idx = i;
                                }
                            }
                        }
                        x += c.DesiredSize.Width;
                    }
                }
            }

            // last position
            if (idx < 0)
            {
                // No child contains the position, for example below the last child or in an empty
                // panel, so the element is appended.
                idx = Children.Count;
            }

            // precaution
            if (idx < 0)
            {
                idx = 0;
            }

            if (source == this)
            {
                // Removing the element first shifts later indexes down by one. Example: with A, B,
                // C, moving A (index 0) to idx 2 gives idx 1, and the result is B, A, C.
                int sourceIdx = Children.IndexOf(movingElement);
                if (sourceIdx < idx && idx > 0)
                {
                    idx--;
                }

                if (sourceIdx != idx)
                {
                    this.Children.Remove(movingElement);
                    this.Children.Insert(idx, movingElement);

                    _elementCollectionChanged?.Invoke(this, null);
                }
            }
            else
            {
                // A move takes the element out of the source panel and notifies that panel; a copy
                // leaves the source as it is and passes the element to this panel's handlers.
                if (!isCopy && source != null)
                {
                    source.Children.Remove(movingElement);
                    source._elementCollectionChanged?.Invoke(source, null);
                }

                this.Children.Insert(idx, movingElement);
                _elementCollectionChanged?.Invoke(this, isCopy ? movingElement : null);
            }

            // Clearing the drag state and re-arranging removes the preview gap and puts the
            // children into their new order.
            movingElement = null;
            movingParent = null;
            InvalidateArrange();
        }

        private int highlightedInsertLineIndex
        {
            get { return _highlightedInsertLineIndex; }
            // Repaints only when the index actually changes, so MouseMove over the same line does
            // not redraw on every event.
            set
            {
                if (_highlightedInsertLineIndex != value)
                {
                    _highlightedInsertLineIndex = value;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// insertPosition is the highlighted line index: 0 before the first child, n after the n-th
        /// child.
        /// </summary>
        public delegate void InsertClipboardElementHandler(int insertPosition);

        private InsertClipboardElementHandler _insertClipboard;
        public event InsertClipboardElementHandler InsertClipboardElement
        {
            add { _insertClipboard += value; }
            remove { _insertClipboard -= value; }
        }

        internal void LeftMouseUp(MouseButtonEventArgs e)
        {
            // The position is handed on only when a field is on the clipboard, a line is
            // highlighted and at least one handler is attached.
            if (FormEditor.HasFieldInClipboard && highlightedInsertLineIndex > -1 && _insertClipboard != null)
            {
                Helper.callDispatcherDelegate(_insertClipboard, new object[] { highlightedInsertLineIndex });
            }
        }

        internal void MouseMove(MouseEventArgs e)
        {
            if (FormEditor.HasFieldInClipboard)
            {
                bool highlightLineSet = false;
                Point pos = e.GetPosition(this);
                if (PointOnArrow(5, pos.X, pos.Y))
                {
                    highlightedInsertLineIndex = 0;
                    highlightLineSet = true;
                }
                else
                {
                    double ay = 0.0;
                    for (int i = 0; i < Children.Count; i++)
                    {
                        ay += Children[i].DesiredSize.Height;
                        if (PointOnArrow(ay, pos.X, pos.Y))
                        {
                            highlightedInsertLineIndex = i + 1;
                            highlightLineSet = true;
                            break;
                        }
                    }
                }

                if (!highlightLineSet)
                {
                    highlightedInsertLineIndex = -1;
                }
            }
        }

        /// <summary>
        /// A point hits either the arrow box (x from 1 to 8, within 6 of the line) or a 2-pixel
        /// band across the full width. For ay = 20, (4, 25) and (100, 21) hit, but (100, 23)
        /// misses.
        /// </summary>
        private bool PointOnArrow(double ay, double x, double y)
        {
            return ((x >= 1 && x <= 8) && (y >= (ay - 6) && y <= (ay + 6)))
                || ((y <= (ay + 2)) && (y >= (ay - 2)));
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Fills the whole render area with the background, so it is drawn even where no child
            // covers it.
            dc.DrawRectangle(Background, null, new Rect(new Point(0, 0), RenderSize));

            if (!EditMode)
            {
                return;
            }

            if (movingElement != null)
            {
                Pen p = new Pen(Brushes.Black, 1);
                p.DashStyle = DashStyles.Dash;
                // previewStart and previewEnd are set by ArrangeOverride from the recorded drag
                // position.
                dc.DrawLine(p, previewStart, previewEnd);
            }
            if (FormEditor.HasFieldInClipboard)
            {
                int i = 0;
                var br = i == highlightedInsertLineIndex ? Brushes.Red : Brushes.Orange;
                var thickness = i == highlightedInsertLineIndex ?  2 : 1;
                var dashStyle = i == highlightedInsertLineIndex ? DashStyles.Solid : DashStyles.DashDotDot;
                DrawArrow(dc, 2, 5, 5, br);
                // The line starts at x = 7, the tip of the arrow drawn from x = 2 with size 5.
                dc.DrawLine(new Pen(br, thickness) { DashStyle = dashStyle }, new Point(7, 5), new Point(RenderSize.Width, 5));
                double ay = 0.0;
                i++;
                foreach (UIElement c in Children)
                {
                    br = i == highlightedInsertLineIndex ? Brushes.Red : Brushes.Orange;
                    thickness = i == highlightedInsertLineIndex ? 2 : 1;
                    dashStyle = i == highlightedInsertLineIndex ? DashStyles.Solid : DashStyles.DashDotDot;
                    ay = ay + c.DesiredSize.Height;
                    DrawArrow(dc, 2, ay, 5, br);
                    dc.DrawLine(new Pen(br, thickness) { DashStyle = dashStyle }, new Point(7, ay), new Point(RenderSize.Width, ay));
                    i++;
                }
            }
        }

        /// <summary>
        /// Draws a filled triangle pointing right, with corners (x, y − size), (x + size, y) and
        /// (x, y + size), so its tip lies on the line at height y.
        /// </summary>
        private void DrawArrow(DrawingContext dc, double x, double y, double size, Brush brush)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(new Point(x,y - size), true /* is filled */, true /* is closed */);
                ctx.LineTo(new Point(x + size, y), true, true);
                ctx.LineTo(new Point(x, y + size), true, true);
                ctx.LineTo(new Point(x, y - size), true, true);
            }

            dc.DrawGeometry(brush, new Pen(brush, 1), geometry);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Adorners flagged as stale are rebuilt before children are measured.
            var c = Children as DragDropPanelCollection;
            if (c != null && c.NeedUpdate)
            {
                c.UpdateAdorners();
            }

            if (Orientation == Orientation.Vertical)
            {
                var totalHeight = 0.0;
                var width = 10.0;
                foreach (UIElement child in Children)
                {
                    child.Measure(availableSize);
                    totalHeight += child.DesiredSize.Height;
                    if (child.DesiredSize.Width > width)
                    {
                        width = child.DesiredSize.Width;
                    }
                }
                // An empty panel asks for 20 units of height so it remains a drop target; in edit
                // mode, 25 extra units leave room below the last child. Width is at least 10, or
                // the widest child if wider.
                return new Size(width, totalHeight == 0 
                    ? (20)
                    : (totalHeight + (EditMode
                    ? 25 : 0)));
            }
            else
            {
                var totalWidth = 0.0;
                var height = 10.0;
                foreach (UIElement child in Children)
                {
                    child.Measure(availableSize);
                    totalWidth += child.DesiredSize.Width;
                    if (child.DesiredSize.Height > height)
                    {
                        height = child.DesiredSize.Height;
                    }
                }
                // Horizontally, the desired width is 20 only when the children's widths sum to
                // zero and 0 otherwise; the height is at least 10.
                return new Size(totalWidth == 0
                    ? (20)
                    : (0),
                height);
            }
        }

        /// <summary>
        /// Insets the rectangle by a fraction of its size on each side, applied only to a side
        /// longer than 10. Vertical example with w = 200 and h = 40: dw = 4 and dh = 4, giving
        /// width 192 and height 32. Horizontally, the fractions swap, so dw = 20 and dh = 0.8.
        /// </summary>
        private void calcPreviewRect(double x, double y, double w, double h)
        {
            var dw = (w > 10) ? (Orientation == Orientation.Vertical ? w * shrinkWidth : w * shrinkHeight) : 0.0;
            var dh = (h > 10) ? (Orientation == Orientation.Vertical ? h * shrinkHeight : h * shrinkWidth) : 0.0;

            previewRect = new Rect(x + dw, y + dh, w - 2 * dw, h - 2 * dh);
        }

        private Rect previewRect;
        private Point previewStart;
        private Point previewEnd;

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Stacks children at full width; during a drag, the preview line goes on the nearer
            // edge of the hovered child, with the same test that EndMoving uses, so the line marks
            // where the drop will land.
            if (Orientation == Orientation.Vertical)
            {
                var y = 0.0;
                var done = false;
                foreach (UIElement child in Children)
                {
                    if (movingElement != null)
                    {
                        if ((movingElementPosition.Y < 0 && y == 0) || movingElementPosition.Y > y)
                        {
                            if (movingElementPosition.Y < y + child.DesiredSize.Height)
                            {
                                double a = movingElementPosition.Y - y;
                                double b = y + child.DesiredSize.Height - movingElementPosition.Y;
                                if (a < b || movingElementPosition.Y < 0)
                                {
                                    previewStart = new Point(0, y);
                                    previewEnd = new Point(finalSize.Width, y);
                                }
                                else
                                {
                                    previewStart = new Point(0, y + child.DesiredSize.Height);
                                    previewEnd = new Point(finalSize.Width, y + child.DesiredSize.Height);
                                }
                                done = true;
                            }
                        }
                    }
                    child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));
                    y += child.DesiredSize.Height;
                }

                // When the position matches no child, the line marks the bottom, which matches
                // EndMoving appending the element.
                if (movingElement != null && !done)
                {
                    previewStart = new Point(0, y);
                    previewEnd = new Point(finalSize.Width, y);
                }

                return finalSize;
            }
            else
            {
                // Horizontally, the moving element is left out of the flow, and a gap of its width
                // opens at the hovered slot; calcPreviewRect sizes the preview to that gap.
                var x = 0.0;
                var done = false;
                foreach (UIElement child in Children)
                {
                    if (movingElement != null)
                    {
                        if ((movingElementPosition.X < 0 && x == 0) || movingElementPosition.X > x)
                        {
                            if (movingElementPosition.X < x + child.DesiredSize.Width)
                            {
                                if (movingParent == this)
                                {
                                    // When the element is dragged within its own panel, it is
                                    // arranged at the pointer's X so it follows the mouse.
                                    movingElement.Arrange(new Rect(movingElementPosition.X, 0, movingElement.DesiredSize.Width, finalSize.Height));
                                }
                                calcPreviewRect(x, 0, movingElement.DesiredSize.Width, finalSize.Height);
                                x += movingElement.DesiredSize.Width;
                                done = true;

                            }
                        }
                        if (child != movingElement)
                        {
                            child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
                            x += child.DesiredSize.Width;
                        }
                    }
                    else
                    {
                        child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
                        x += child.DesiredSize.Width;
                    }
                }
                // If no child was hovered, the gap and preview go after the last child.
                if (movingElement != null && !done)
                {
                    calcPreviewRect(x, 0, movingElement.DesiredSize.Width, finalSize.Height);
                    if (movingParent == this)
                    {
                        movingElement.Arrange(new Rect(movingElementPosition.X, 0, movingElement.DesiredSize.Width, finalSize.Height));
                    }
                }
                return finalSize;
            }
        }
    }
}
