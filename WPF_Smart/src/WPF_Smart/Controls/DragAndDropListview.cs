/*
 * A generic ListView that lets the user reorder its own ItemsSource by dragging. Pressing the
 * mouse remembers the position and the item under the pointer. Once the pointer moves past the
 * system drag distance with the left button held, a Move drag starts that carries the item under
 * its type T as the data format. Drags are accepted only when they carry a T and ItemsSource is an
 * IList. On drop, the item is taken out, reinserted at the target's place, the view is refreshed
 * and ListChanged bubbles up.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// A list view whose items the user puts in another order by dragging them. The items are
    /// moved in the ItemsSource list (an IList of T) and ListChanged is raised after each move.
    /// </summary>
    public class DragAndDropListview<T> : ListView where T : class
    {
        public static readonly RoutedEvent ListChangedEvent = EventManager.RegisterRoutedEvent(
            "ListChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragAndDropListview<T>));

        private Point dragStart;
        /// <summary>
        /// Cleared when the drag starts, so one press starts at most one drag.
        /// </summary>
        private T dragged;

        public DragAndDropListview()
        {
            AllowDrop = true;
        }

        public event RoutedEventHandler ListChanged
        {
            add { AddHandler(ListChangedEvent, value); }
            remove { RemoveHandler(ListChangedEvent, value); }
        }

        /// <summary>
        /// Walks up the visual tree from the element hit to its ListViewItem container and maps it
        /// back to its data item. Returns null over empty space or for items that are not T.
        /// </summary>
        private T ItemAt(object source)
        {
            var element = source as DependencyObject;
            while (element != null && !(element is ListViewItem))
                element = VisualTreeHelper.GetParent(element);
            return element == null ? null : ItemContainerGenerator.ItemFromContainer(element) as T;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragStart = e.GetPosition(this);
            dragged = ItemAt(e.OriginalSource);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (dragged == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(this) - dragStart;
            // Returns only while both axes stay under the threshold, so moving far enough on
            // either axis starts the drag, even a purely horizontal move.
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            var item = dragged;
            dragged = null;
            DragDrop.DoDragDrop(this, new DataObject(typeof(T), item), DragDropEffects.Move);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Marked handled so the effect computed here is the one reported back to the drag
            // source.
            e.Effects = e.Data.GetDataPresent(typeof(T)) && ItemsSource is IList ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Puts the dropped item at the place of the item it was dropped on, or at the end.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var list = ItemsSource as IList;
            var item = e.Data.GetData(typeof(T)) as T;
            // Read-only or fixed-size lists cannot take Remove and Insert, so they are left
            // unchanged.
            if (list == null || item == null || list.IsReadOnly || list.IsFixedSize)
                return;
            e.Handled = true;
            var target = ItemAt(e.OriginalSource);
            if (target == item)
                return;
            list.Remove(item);
            // The index is looked up after the removal, so the item lands in front of the target.
            // With [A,B,C,D], dropping A on C gives [B,C,D], IndexOf(C)=1, then [B,A,C,D]. With
            // [A,B,C,D], dropping D on B gives [A,B,C], IndexOf(B)=1, then [A,D,B,C]. A target
            // missing from the list gives -1 and appends.
            int index = target == null ? list.Count : list.IndexOf(target);
            list.Insert(index < 0 ? list.Count : index, item);
            Items.Refresh();
            RaiseEvent(new RoutedEventArgs(ListChangedEvent));
        }
    }
}
