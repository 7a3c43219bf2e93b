// Stand-in for the WWS.Common library (ListViewDragDropManager), written from the client's calls.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WWS.Common
{
    /// <summary>
    /// Lets the user reorder the items of a ListView by dragging them. The list's ItemsSource has
    /// to be an ObservableCollection of T; the manager moves the dropped item to the place under
    /// the mouse. It lives as long as the list view's event handlers.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private readonly ListView _listView;
        private int _dragIndex = -1;
        private Point _dragStart;

        public ListViewDragDropManager(ListView listView)
        {
            _listView = listView;
            _listView.AllowDrop = true;
            _listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            _listView.PreviewMouseMove += ListView_PreviewMouseMove;
            _listView.DragOver += ListView_DragOver;
            _listView.Drop += ListView_Drop;
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragIndex = IndexUnderMouse();
            _dragStart = MouseUtilities.GetMousePosition(_listView);
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragIndex < 0 || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point pos = MouseUtilities.GetMousePosition(_listView);
            if (Math.Abs(pos.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(pos.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            T item = _dragIndex < _listView.Items.Count ? _listView.Items[_dragIndex] as T : null;
            _dragIndex = -1;
            if (item != null)
                DragDrop.DoDragDrop(_listView, new DataObject(typeof(T), item), DragDropEffects.Move);
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(typeof(T)) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            T item = e.Data.GetData(typeof(T)) as T;
            ObservableCollection<T> items = _listView.ItemsSource as ObservableCollection<T>;
            if (item == null || items == null)
                return;
            int from = items.IndexOf(item);
            if (from < 0)
                return;
            // A drop below the last item moves the item to the end.
            int to = IndexUnderMouse();
            if (to < 0)
                to = items.Count - 1;
            if (to != from)
                items.Move(from, to);
            e.Handled = true;
        }

        private int IndexUnderMouse()
        {
            for (int i = 0; i < _listView.Items.Count; i++)
            {
                ListViewItem container = _listView.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                if (container == null)
                    continue;
                Rect bounds = VisualTreeHelper.GetDescendantBounds(container);
                if (bounds.Contains(MouseUtilities.GetMousePosition(container)))
                    return i;
            }
            return -1;
        }
    }
}
