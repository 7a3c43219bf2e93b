/*
 * A user control for picking items: clicking an item in the source list box moves it into
 * SelectedList, and the remove button moves the selected one back. The source list box shows
 * possibleList, which updatePossibles rebuilds from SourceList minus whatever SelectedList already
 * holds. Changes to either list property trigger that rebuild. After a click moves an item,
 * mouselocked blocks further source selections until the mouse button is released or the pointer
 * leaves the list box. IsReadOnly turns off both list boxes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace WPF_Smart.Controls
{
    public partial class MultiSelectControl : UserControl
    {
        public static readonly DependencyProperty SourceListProperty =
        DependencyProperty.Register("SourceList", typeof(object), typeof(MultiSelectControl), new PropertyMetadata(null, new PropertyChangedCallback((o, e) =>
        {
            (o as MultiSelectControl).updatePossibles();
        })));
        public static readonly DependencyProperty SourceListItemTemplateProperty =
        DependencyProperty.Register("SourceListItemTemplate", typeof(DataTemplate), typeof(MultiSelectControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectedListItemTemplateProperty =
        DependencyProperty.Register("SelectedListItemTemplate", typeof(DataTemplate), typeof(MultiSelectControl), new PropertyMetadata(null));
        /// <summary>
        /// The default value here is a single list object that all instances share, so the
        /// constructor gives each instance its own.
        /// </summary>
        public static readonly DependencyProperty SelectedListProperty =
        DependencyProperty.Register("SelectedList", typeof(object), typeof(MultiSelectControl), new PropertyMetadata(new List<object>(), new PropertyChangedCallback((o, e) =>
        {
            (o as MultiSelectControl).updatePossibles();
        })));
        public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MultiSelectControl), new PropertyMetadata(false, new PropertyChangedCallback((o, e) =>
        {
            var source = (o as MultiSelectControl);
            source.lbSelected.IsEnabled = !source.IsReadOnly;
            source.lbSource.IsEnabled = !source.IsReadOnly;
        })));

        private bool mouselocked = false;

        public MultiSelectControl()
        {
            this.InitializeComponent();
            // SetCurrentValue sets the value without replacing any binding a host later puts on
            // SelectedList.
            SetCurrentValue(SelectedListProperty, new List<object>());

            // The source box is bound to the observable possibleList. The selected box shows
            // SelectedList, which may not raise change notifications, so code that changes it
            // calls Items.Refresh afterwards.
            lbSource.ItemsSource = possibleList;
            lbSelected.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Path = new PropertyPath("SelectedList"), Source = this });
            lbSource.SetBinding(ItemsControl.ItemTemplateProperty, new Binding() { Path = new PropertyPath("SourceListItemTemplate"), Source = this });
            lbSelected.SetBinding(ItemsControl.ItemTemplateProperty, new Binding() { Path = new PropertyPath("SelectedListItemTemplate"), Source = this });
        }

        public object SourceList
        {
            get { return GetValue(SourceListProperty); }
            set { SetValue(SourceListProperty, value); }
        }

        public DataTemplate SourceListItemTemplate
        {
            get { return (DataTemplate)GetValue(SourceListItemTemplateProperty); }
            set { SetValue(SourceListItemTemplateProperty, value); }
        }

        public DataTemplate SelectedListItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedListItemTemplateProperty); }
            set { SetValue(SelectedListItemTemplateProperty, value); }
        }

        public object SelectedList
        {
            get { return GetValue(SelectedListProperty); }
            set { SetValue(SelectedListProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        ObservableCollection<object> possibleList = new ObservableCollection<object>();
        /// <summary>
        /// The list is rebuilt in SourceList order and uses Contains (Equals) to skip chosen items.
        /// For example, SourceList {A, B, C} with SelectedList [B] gives A, C. If SelectedList is
        /// not an IList, every source item is shown. If SourceList is null or not enumerable, the
        /// list stays empty.
        /// </summary>
        private void updatePossibles()
        {
            possibleList.Clear();
            if (SourceList != null && SourceList is IEnumerable)
            {
                var source = SourceList as IEnumerable;
                IList selected = null;
                if (SelectedList is IList)
                    selected = SelectedList as IList;

                foreach (var item in source)
                {
                    if (selected == null || !selected.Contains(item))
                        possibleList.Add(item);
                }
            }
        }

        /// <summary>
        /// Does nothing when no selected item is chosen. A removed item reappears in the source box
        /// at its SourceList position because the whole possible list is rebuilt.
        /// </summary>
        private void btRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lbSelected.SelectedItem != null)
            {
                var item = lbSelected.SelectedItem;
                if (SelectedList is IList)
                    (SelectedList as IList).Remove(item);

                updatePossibles();
                lbSelected.Items.Refresh();
            }
        }

        private void lbSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection made while a click is still held is cleared rather than moving a
            // second item.
            if (mouselocked)
            {
                lbSource.SelectedItem = null;
                lbSource.SelectedIndex = -1;
                return;
            }

            if (lbSource.SelectedItem != null)
            {
                var item = lbSource.SelectedItem;
                // The selection is cleared before the item leaves possibleList. Clearing raises
                // this handler again, which then stops at the null check.
                lbSource.SelectedItem = null;
                lbSource.SelectedIndex = -1;

                UpdateLayout();

                // Only this one item is taken out; a full rebuild is not needed because
                // SelectedList gets exactly that item.
                possibleList.Remove(item);
                if (SelectedList is IList)
                    (SelectedList as IList).Add(item);

                lbSelected.Items.Refresh();

                // The lock stays set until one of the three mouse handlers below resets it.
                mouselocked = true;
            }
        }

        /// <summary>
        /// Releasing the button ends the click that moved an item, so later selections work again.
        /// </summary>
        private void LbSource_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mouselocked = false;
        }

        /// <summary>
        /// Leaving the list box also unlocks, so a release outside the box cannot leave it locked.
        /// </summary>
        private void LbSource_MouseLeave(object sender, MouseEventArgs e)
        {
            mouselocked = false;
        }

        private void LbSource_MouseUp(object sender, MouseButtonEventArgs e) {
            mouselocked = false;
        }
    }
}
