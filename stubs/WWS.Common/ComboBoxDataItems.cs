// Stand-in for the WWS.Common library (ComboBoxDataItem, ComboBoxDataItems), written from the
// client's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace WWS.Common
{
    /// <summary>
    /// One key/text pair of a combo box list.
    /// </summary>
    public class ComboBoxDataItem
    {
        public ComboBoxDataItem(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// The items of a combo box with the selected one.
    /// </summary>
    public class ComboBoxDataItems : ObservableCollection<ComboBoxDataItem>
    {
        private ComboBoxDataItem _selectedItem;

        public ComboBoxDataItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SelectedItem"));
                OnPropertyChanged(new PropertyChangedEventArgs("SelectedKey"));
            }
        }

        /// <summary>
        /// Key of the selected item, null when nothing is selected.
        /// </summary>
        public string SelectedKey
        {
            get { return _selectedItem?.Key; }
        }

        public void Add(string key, string value)
        {
            Add(new ComboBoxDataItem(key, value));
        }

        /// <summary>
        /// The first item with the key, or null.
        /// </summary>
        public ComboBoxDataItem GetItem(string key)
        {
            return this.FirstOrDefault(a => a.Key == key);
        }

        /// <summary>
        /// Sorts the items in place; bound views see the moves.
        /// </summary>
        public void Sort(Comparison<ComboBoxDataItem> comparison)
        {
            List<ComboBoxDataItem> sorted = new List<ComboBoxDataItem>(this);
            sorted.Sort(comparison);
            for (int i = 0; i < sorted.Count; i++)
            {
                int old = IndexOf(sorted[i]);
                if (old != i)
                    Move(old, i);
            }
        }
    }
}
