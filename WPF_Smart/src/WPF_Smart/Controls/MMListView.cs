/*
 * Keeps a ListView's column layout and sort settings in step with a per-user configuration string
 * that Model.Instance stores under ListViewName. Layout updates and focus loss reread the grid
 * columns into the current state and compare it with a copy taken just before. A change restarts a
 * one-second one-shot timer, and when it fires the state is serialized to XML with a raised
 * Version and saved. On Loaded, and on every change to the model's configuration collection, the
 * stored string is read, deserialized and applied if it differs from the current state.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WWS.Trace;

namespace WPF_Smart.Controls
{
    internal class MMListView : ListView
    {
        /// <summary>
        /// Per instance, so each list has its own pending save timer.
        /// </summary>
        System.Timers.Timer aTimer;
        /// <summary>
        /// Snapshot of one list's state that XmlSerializer turns into the stored string, which is
        /// why it has public members and a parameterless constructor.
        /// </summary>
        public class MMListViewData
        {
            public MMListViewData()
            {
            }

            /// <summary>
            /// Deep copy: each column is cloned, so a later Clear on org.Columns (as GetColumns
            /// does) leaves this copy intact.
            /// </summary>
            public MMListViewData(MMListViewData org)
            {
                Version= org.Version;
                OrderedBy = org.OrderedBy;
                Descending = org.Descending;
                Columns = new List<MMListViewColumn>();
                foreach(var c in org.Columns)
                {
                    Columns.Add(new MMListViewColumn(c));
                }
            }

            /// <summary>
            /// Raised by one on every save in GetSaveString, and compared in IsSame, so states that
            /// differ only in Version still count as different.
            /// </summary>
            public long Version;
            public bool Descending = false;
            public List<MMListViewColumn> Columns = new List<MMListViewColumn>();
            public string OrderedBy = "";


            /// <summary>
            /// Counts must match, and each column here must equal some column in data, in any
            /// order; with duplicates, [A,A] against [A,B] still returns true.
            /// </summary>
            public bool IsSame(MMListViewData data)
            {
                if (data == null)
                {
                    return false;
                }
                if ( Version != data.Version)
                {
                    return false;
                }
                // Throws if this OrderedBy is null; a null data.OrderedBy compares as greater and
                // so makes the result false.
                if ( OrderedBy.CompareTo(data.OrderedBy) != 0)
                {
                    return false;
                }
                if(Descending != data.Descending)
                {
                    return false;
                }
                if ( Columns.Count != data.Columns.Count)
                {
                    return false;
                }
                foreach( var c in Columns)
                {
                    bool foundd = false;
                    foreach(var d in data.Columns)
                    {
                        if(c.IsSame(d))
                        {
                            foundd = true;
                            break;
                        }
                    }
                    if(!foundd)
                    {
                        return false;
                    }
                }

                return true;
            }

            public string GetSerialized()
            {
                var serializer = new XmlSerializer(typeof(MMListViewData));
                var output = new StringBuilder();
                var writer = new StringWriter(output);
                serializer.Serialize(writer,this);

                return output.ToString();
            }

            /// <summary>
            /// XmlSerializer throws InvalidOperationException on malformed XML, and nothing here
            /// catches it.
            /// </summary>
            static public MMListViewData GetDeserialized(string datastr)
            {
                var deserializer = new XmlSerializer(typeof(MMListViewData));
                TextReader reader = new StringReader(datastr);
                var status = (MMListViewData)deserializer.Deserialize(reader);
                return status;
            }

        }
        /// <summary>
        /// One stored column, matched to a grid column in SetColumns by comparing Name with the
        /// header text.
        /// </summary>
        public class MMListViewColumn
        {
            public MMListViewColumn()
            {
            }

            public MMListViewColumn(MMListViewColumn c)
            {
                Name = c.Name;
                Index = c.Index;
                Width = c.Width;
                Visible = c.Visible;
            }

            public string Name { get; set; }
            public int Index { get; set; }
            public double Width { get; set; }
            public bool Visible { get; set; }

            /// <summary>
            /// All four properties must match exactly; Width is a double compared with !=, so any
            /// width change counts. A null Name throws.
            /// </summary>
            public bool IsSame(MMListViewColumn c)
            {
                if (c == null)
                {
                    return false;
                }
                if (Index != c.Index)
                {
                    return false;
                }
                if (Visible != c.Visible)
                {
                    return false;
                }
                if (Width != c.Width)
                {
                    return false;
                }
                if (Name.CompareTo(c.Name) != 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Key for the stored configuration; if still empty on Loaded, the element's Name is used.
        /// </summary>
        public string ListViewName;

        public EntityTypes IncludeAttributes;

        /// <summary>
        /// current is the latest known state; last keeps the state that SetData replaced.
        /// </summary>
        MMListViewData current = new MMListViewData();
        MMListViewData last;

        public MMListView() : base()
        {
            Loaded += MMListView_Loaded;
            // Removing the handler on Unloaded stops the long-lived model from calling into a
            // control that is no longer shown.
            Unloaded += (s, e) => Model.Instance.UserConfigurations.CollectionChanged -= UserConfigurations_CollectionChanged;
            LostFocus += MMListView_LostFocus;
            LostKeyboardFocus += MMListView_LostKeyboardFocus;

            // LayoutUpdated fires often, so WriteToConfig starts a timer only when the compared
            // state actually changed.
            LayoutUpdated += MMListView_LayoutUpdated;
            if (IncludeAttributes != 0)
            {
                foreach (var attr in Model.Instance.GetAttributeTypes(EntityTypes.etLocation))
                {
                }
            }
        }

        private void MMListView_LayoutUpdated(object sender, EventArgs e)
        {
            WriteToConfig();
        }

        private void MMListView_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            WriteToConfig();
        }

        private void WriteToConfig()
        {
            // The copy has to be taken before GetColumns, which rebuilds current.Columns in place;
            // without it the comparison would be against itself.
            var check = new MMListViewData(current);
            GetColumns();
            if (!current.IsSame(check))
            {
                // Debounce: each change stops the pending timer and starts a fresh one, so changes
                // at 0 s and 0.5 s give a single save at about 1.5 s.
                if(aTimer != null)
                {
                    aTimer.Enabled = false;
                }
                aTimer = new System.Timers.Timer(1000);
                // One-shot: with AutoReset false, Elapsed is raised once.
                aTimer.AutoReset = false;
                aTimer.Elapsed += ConfigWriteTimer_Elapsed;
                aTimer.Enabled = true;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so the
        /// columns are read and saved on the UI thread.
        /// </summary>
        private void ConfigWriteTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The save string is built when the timer fires, so it carries the columns as they are
            // then.
            Dispatcher.BeginInvoke((Action)(() => Model.Instance.SetUserConfigurationAsync(ListViewName, GetSaveString())));
        }

        private void MMListView_LostFocus(object sender, RoutedEventArgs e)
        {   
            WriteToConfig();
        }

        private void UserConfigurations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateFromConfig();
        }

        /// <summary>
        /// A null string means nothing is stored for this key, and the list is left as it is.
        /// </summary>
        void UpdateFromConfig()
        {
            var str = Model.Instance.GetUserConfiguration(ListViewName);
            if (str != null)
            {
                var data = MMListViewData.GetDeserialized(str);

                SetData(data);
            }
        }

        private void SetData(MMListViewData data)
        {
            // A state equal to current is ignored, so rereading a configuration that matches it
            // changes nothing.
            if (data != null && !current.IsSame(data))
            {
                last = new MMListViewData(current);
                current = data;

                SetColumns(current);
            }
        }

        private void MMListView_Loaded(object sender, RoutedEventArgs e)
        {
            // Fallback to the element's Name when no key was set.
            if (String.IsNullOrEmpty(ListViewName))
                ListViewName = Name;
            // Subscribed on Loaded, where ListViewName is known, and dropped on Unloaded.
            Model.Instance.UserConfigurations.CollectionChanged -= UserConfigurations_CollectionChanged;
            // Removing before adding keeps a single subscription when Loaded is raised more than
            // once.
            Model.Instance.UserConfigurations.CollectionChanged += UserConfigurations_CollectionChanged;
            UpdateFromConfig();
        }

        /// <summary>
        /// Requires View to be a GridView; otherwise the cast gives null and the loop throws.
        /// </summary>
        private void GetColumns()
        {
            current.Columns.Clear();
            foreach (var c in (View as GridView).Columns)
            {
            }
        }

        /// <summary>
        /// Needs a non-null Header on every grid column, since its ToString is compared with each
        /// stored Name.
        /// </summary>
        private void SetColumns(MMListViewData data)
        {
            foreach (var c in (View as GridView).Columns)
            {
                foreach (var oc in data.Columns)
                {
                    if (c.Header.ToString().CompareTo(oc.Name) == 0)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: refresh the columns, raise Version, then serialize, so every saved string
        /// from this list has a higher Version than the one before.
        /// </summary>
        private string GetSaveString()
        {
            GetColumns();
            current.Version++;
            return current.GetSerialized();
        }

        /// <summary>
        /// Public entry that refreshes current.Columns from the grid.
        /// </summary>
        public void SelectColumns()
        {
            GetColumns();
        }
    }
}
