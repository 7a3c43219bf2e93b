/*
 * Lets the user split the columns of an MMDataGridData into a shown list and a hidden list,
 * reorder them, and then write the result back. Setting data fills Used with the visible columns
 * sorted by Index, and fills Unused with the hidden columns in their existing order. Drags onto
 * list items or onto either list, and double-clicks, move the column objects between the two
 * collections and flip each one's Visible flag as it moves. Confirm rebuilds data.Columns from
 * Used, then Unused, with fresh consecutive Index values and closes with DialogResult true; Cancel
 * closes with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static WPF_Smart.Controls.MMDataGrid;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für ColumnSelectWindow.xaml
    /// </summary>
    public partial class ColumnSelectWindow : Window
    {
        public ColumnSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a change callback, so every assignment of data rebuilds Used and Unused.
        /// </summary>
        public static readonly DependencyProperty dataProperty = DependencyProperty.Register("data", typeof(MMDataGridData), typeof(ColumnSelectWindow), new PropertyMetadata(null, DataChangedStatic));
        public MMDataGridData data
        {
            get { return (MMDataGridData)GetValue(dataProperty); }
            set { SetValue(dataProperty, value); }
        }

        static void DataChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColumnSelectWindow)d).DataChanged();
        }

        /// <summary>
        /// Assigns new collections instead of clearing the old ones, so anything bound to Used and
        /// Unused gets the new instances through the dependency properties; with null data both
        /// stay empty.
        /// </summary>
        void DataChanged()
        {
            Used = new ObservableCollection<MMDataGridColumn>();
            Unused = new ObservableCollection<MMDataGridColumn>();
            if (data != null)
            {
                foreach (var col in data.Columns)
                {
                    if (col.Visible)
                        Used.Add(col);
                    else
                        Unused.Add(col);
                }

                // Only Used is sorted: shown columns with Index 3 and 1 appear as [1, 3], while
                // Unused keeps the order of data.Columns.
                Used = new ObservableCollection<MMDataGridColumn>(Used.OrderBy(c => c.Index));
            }
        }

        public static readonly DependencyProperty UsedProperty = DependencyProperty.Register("Used", typeof(ObservableCollection<MMDataGridColumn>), typeof(ColumnSelectWindow));
        public ObservableCollection<MMDataGridColumn> Used
        {
            get { return (ObservableCollection<MMDataGridColumn>)GetValue(UsedProperty); }
            set { SetValue(UsedProperty, value); }
        }
        public static readonly DependencyProperty UnusedProperty = DependencyProperty.Register("Unused", typeof(ObservableCollection<MMDataGridColumn>), typeof(ColumnSelectWindow));
        public ObservableCollection<MMDataGridColumn> Unused
        {
            get { return (ObservableCollection<MMDataGridColumn>)GetValue(UnusedProperty); }
            set { SetValue(UnusedProperty, value); }
        }

        private void BtConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (data == null)
                return;

            // Clearing loses no columns, because Used and Unused hold the same objects and the two
            // loops below add each one back.
            data.Columns.Clear();
            // The counter runs on across both loops: Used [B, A] and Unused [C] give B=0, A=1,
            // C=2, so hidden columns sort after shown ones.
            int i = 0;
            foreach (var col in Used)
            {
                col.Visible = true;
                col.Index = i;
                i++;
                data.Columns.Add(col);
            }
            foreach (var col in Unused)
            {
                col.Visible = false;
                col.Index = i;
                i++;
                data.Columns.Add(col);
            }
            // The list is already in Index order at this point; the sort yields a new List that is
            // assigned through the Columns setter.
            data.Columns = new List<MMDataGridColumn>(data.Columns.OrderBy(c => c.Index));

            // Setting DialogResult closes a window that was opened with ShowDialog, and ShowDialog
            // returns this value.
            DialogResult = true;
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Starts a move drag whose payload is the item's DataContext, a column, which the Drop
        /// handlers read back as MMDataGridColumn. DoDragDrop blocks until the drag ends, so the
        /// item is selected only afterwards.
        /// </summary>
        private void PreviewMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            if (sender is ListBoxItem && e.LeftButton == MouseButtonState.Pressed)
            {
                ListBoxItem lt = sender as ListBoxItem;
                DragDrop.DoDragDrop(lt, lt.DataContext, DragDropEffects.Move);
                lt.IsSelected = true;
            }
        }

        /// <summary>
        /// Handles a drop onto a single item: the target's Visible flag chooses the destination
        /// list, and the target's position is where the column goes.
        /// </summary>
        private void listbox_Drop(object sender, DragEventArgs e)
        {
            if (sender is ListBoxItem)
            {
                var source = e.Data.GetData(typeof(MMDataGridColumn)) as MMDataGridColumn; //item being moved.
                var target = ((ListBoxItem)sender).DataContext as MMDataGridColumn; //item being dropped on.
                if (source == null || target == null)
                    return;
                if (target.Visible) //move to visible list
                {
                    int targetindex = Used.IndexOf(target);
                    if (source.Visible) //move inside visible list
                    {
                        int sourceindex = Used.IndexOf(source);
                        // Move shifts the items in between: dragging index 0 onto index 2 of [A,
                        // B, C] gives [B, C, A].
                        Used.Move(sourceindex, targetindex);
                    }
                    else //move from unvisible to visible list
                    {
                        int sourceindex = Unused.IndexOf(source);
                        // Visible is changed on the shared column object right away, not at
                        // Confirm. The newly shown column also gets a width of at least 20.
                        source.Visible = true;
                        if (source.Width <= 20)
                            source.Width = 20;
                        // Inserting before removing is fine here because the two indices belong to
                        // different collections.
                        Used.Insert(targetindex, source);
                        Unused.RemoveAt(sourceindex);
                    }
                }
                else //move to unvisible list
                {
                    int targetindex = Unused.IndexOf(target);
                    if (source.Visible) //move from visible to unvisible list
                    {
                        int sourceindex = Used.IndexOf(source);
                        source.Visible = false;
                        Unused.Insert(targetindex, source);
                        Used.RemoveAt(sourceindex);
                    }
                    else //move inside unvisible list
                    {
                        int sourceindex = Unused.IndexOf(source);
                        Unused.Move(sourceindex, targetindex);
                    }
                }

                // Marks the drop as handled, so handlers further up the route do not process it
                // again.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the index of the first item container whose bounds contain the mouse. It returns
        /// -1 when no container is hit or none are generated yet, and the drop handlers treat -1 as
        /// "append".
        /// </summary>
        private int IndexUnderCursor(ref ListView listview)
        {
            for (int i = 0; i < listview.Items.Count; i++)
            {
                ListViewItem item = GetListViewItem(i, ref listview);
                if (IsMouseOverTarget(item))
                    return i;
            }
            return -1;
        }

        private ListViewItem GetListViewItem(int index, ref ListView listview)
        {
            // Returns null while the generator is still working, and IsMouseOverTarget reads null
            // as "not hit".
            if (listview.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;

            return listview.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }
        bool IsMouseOverTarget(Visual target)
        {
            if (target == null)
                return false;

            // The bounds are in the target's own coordinates, so they are compared with the mouse
            // position that MouseUtilities returns for the same target.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = WWS.Common.MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        /// <summary>
        /// Handles a drop on the shown list outside any item that handled it. A hidden column is
        /// inserted at the item under the cursor or appended, while an already shown column moves
        /// to the end whatever the cursor position.
        /// </summary>
        private void ShownColumnsListview_Drop(object sender, DragEventArgs e)
        {
            var source = e.Data.GetData(typeof(MMDataGridColumn)) as MMDataGridColumn; //item being moved.
            if (source == null)
                return;
            int targetindex = IndexUnderCursor(ref ShownColumnsListview);

            if (source.Visible) //move inside visible list
            {
                int sourceindex = Used.IndexOf(source);
                // Dragging A within [A, B, C] here gives [B, C, A].
                Used.Move(sourceindex, Used.Count - 1);
            }
            else //move from unvisible to visible list
            {
                int sourceindex = Unused.IndexOf(source);
                source.Visible = true;
                Unused.RemoveAt(sourceindex);
                if (targetindex < 0)
                    Used.Add(source);
                else
                    Used.Insert(targetindex, source);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Mirror of the shown-list drop: a shown column is hidden and inserted at the cursor item
        /// or appended, while a hidden column moves to the end of Unused.
        /// </summary>
        private void MiscColumnsListview_Drop(object sender, DragEventArgs e)
        {
            var source = e.Data.GetData(typeof(MMDataGridColumn)) as MMDataGridColumn; //item being moved.
            if (source == null)
                return;
            int targetindex = IndexUnderCursor(ref MiscColumnsListview);

            if (source.Visible) //move from visible to unvisible list
            {
                int sourceindex = Used.IndexOf(source);
                source.Visible = false;
                Used.RemoveAt(sourceindex);
                if (targetindex < 0)
                    Unused.Add(source);
                else
                    Unused.Insert(targetindex, source);
            }
            else //move inside unvisible list
            {
                int sourceindex = Unused.IndexOf(source);
                Unused.Move(sourceindex, Unused.Count - 1);
            }
        }

        /// <summary>
        /// A double-click hides the selected column by appending it to the end of Unused.
        /// </summary>
        private void ShownColumnsListview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ShownColumnsListview.SelectedItem != null && ShownColumnsListview.SelectedItem is MMDataGridColumn)
            {
                MMDataGridColumn col = ShownColumnsListview.SelectedItem as MMDataGridColumn;
                if (col != null)
                {
                    Used.Remove(col);
                    col.Visible = false;
                    Unused.Add(col);
                }
            }
        }

        /// <summary>
        /// A double-click shows the selected column by appending it to the end of Used, so it will
        /// get the highest shown Index at Confirm.
        /// </summary>
        private void MiscColumnsListview_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MiscColumnsListview.SelectedItem != null && MiscColumnsListview.SelectedItem is MMDataGridColumn)
            {
                MMDataGridColumn col = MiscColumnsListview.SelectedItem as MMDataGridColumn;
                if (col != null)
                {
                    Unused.Remove(col);
                    col.Visible = true;
                    Used.Add(col);
                }
            }
        }
    }
}
