/*
 * A checkable tree node: territories group countries, and checked state flows both down and up.
 * Setting IsChecked on a territory pushes the value into every sub-item. Each child added through
 * AddItem reports its changes back, and the parent recomputes true, false or mixed (null) from all
 * its sub-items. LoadConfig and GetConfig walk the tree recursively, turning a list of ISO3 codes
 * into checked countries and back. SubItems has no initializer here, so it must be assigned before
 * AddItem or any territory method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WPF_Smart.Controls
{
    public class CountryItem : WWS.Common.PropertyNotifyBase
    {
        private bool? _isChecked = false;
        /// <summary>
        /// True while this territory pushes its value down, so Ci_PropertyChanged ignores the
        /// notifications that push causes.
        /// </summary>
        private bool intern = false;
        public string ISO3 { get; set; }
        public string ShortName { get; set; }
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // A null given to the setter is stored as false, so only Ci_PropertyChanged ever
                // sets the mixed state.
                if (!_isChecked.HasValue)
                    _isChecked = false;

                if (IsTerritory && _isChecked.HasValue)
                {
                    intern = true;
                    foreach (CountryItem elem in this.SubItems)
                    {
                        // A child that is itself a territory passes the value on to its own
                        // sub-items.
                        elem.IsChecked = this.IsChecked;
                    }
                    intern = false;
                }
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsCountry { get; set; }
        public bool IsTerritory { get; set; }
        public int ParentID { get; set; }

        public List<CountryItem> SubItems { get; set; }

        public void AddItem(CountryItem ci)
        {
            SubItems.Add(ci);
            // Lets this parent recompute its state whenever the child changes.
            ci.PropertyChanged += Ci_PropertyChanged;
        }

        public void LoadConfig(List<string> countries)
        {
            if (IsCountry == true)
            {
                IsChecked = countries.Contains(ISO3);
            }
            else if (IsTerritory == true)
            {
                foreach(CountryItem ci in SubItems)
                {
                    ci.LoadConfig(countries);
                }
            }
        }

        /// <summary>
        /// Only appends ISO3 codes of checked countries and never clears the list; territories
        /// contribute only through their children.
        /// </summary>
        public void GetConfig(ref List<string> countries)
        {
            if (IsCountry == true)
            {
                if (IsChecked.HasValue == true)
                {
                    if (IsChecked.Value == true)
                    {
                        countries.Add(ISO3);
                    }
                }
            }
            else if (IsTerritory == true)
            {
                foreach (CountryItem ci in SubItems)
                {
                    ci.GetConfig(ref countries);
                }
            }
        }

        private void Ci_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "IsChecked" && intern == false)
            {
                // Example: children true and false clear both flags, giving null. No sub-items
                // leaves both true, giving true.
                bool? isChecked = true;
                bool? unChecked = true;
                foreach (CountryItem ci in SubItems)
                {
                    if (ci.IsChecked.HasValue == true)
                    {
                        if (ci.IsChecked.Value == true)
                            unChecked = false;
                        else
                            isChecked = false;
                    }
                    else
                    {
                        isChecked = false;
                        unChecked = false;
                    }
                }

                if (isChecked ==true)
                    _isChecked = true;
                else if (unChecked == true)
                    _isChecked = false;
                else
                    _isChecked = null;

                // Also reaches this item's own parent, so the recount moves up the tree.
                OnPropertyChanged("IsChecked");
            }

        }
    }
}
