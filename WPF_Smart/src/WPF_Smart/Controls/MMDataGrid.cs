/*
 * Keeps a DataGrid's column layout (order, width, visibility and sort) stored per user as XML
 * through Model.Instance, under the key DataGridName. On Loaded it reads the stored string,
 * deserializes it, and applies it to the columns when it differs from the in-memory snapshot. On
 * focus loss and on Unloaded it reads the columns back into that snapshot, compares it with the
 * previous one, and saves a new versioned XML string when anything changed. The fields current and
 * last are the shared state between reading the columns and applying them. SelectColumns passes a
 * copy of the snapshot through a dialog and saves the result.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace WPF_Smart.Controls
{
    public class MMDataGrid : DataGrid
    {
        /// <summary>
        /// Key for the stored configuration. If it is empty, Loaded falls back to the control's
        /// Name.
        /// </summary>
        public string DataGridName;
        public EntityTypes IncludeAttributes;

        public MMDataGrid()
        {
            Loaded += MMDataGrid_Loaded;
            Unloaded += MMDataGrid_Unloaded;
            LostFocus += MMDataGrid_LostFocus;
        }

        private void MMDataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the check on the dispatcher, so it runs after this handler
            // returns instead of inside the focus event.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    CheckConfig();
                }));
        }

        ~MMDataGrid()
        {

        }

        private void MMDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the Model.Instance collection, so that the collection no longer holds
            // a delegate to this grid once it is unloaded.
            Model.Instance.UserConfigurations.CollectionChanged -= UserConfigurations_CollectionChanged;

            // Without a current Application there is no dispatcher to queue on, so the unload save
            // is skipped.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    CheckConfig();
                }));
            }
        }

        /// <summary>
        /// GetColumns returns true only when the layout read from the columns differs from the
        /// previous snapshot. GetSaveString then reads the columns again, increments Version and
        /// serializes the snapshot. The asynchronous save is not awaited.
        /// </summary>
        private void CheckConfig()
        {
            if (GetColumns())
            {
                string save = GetSaveString();
                Model.Instance.SetUserConfigurationAsync(DataGridName, save);
            }
        }

        private void StartTimer()
        {

        }

        private void UserConfigurations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        private void UpdateFromConfig()
        {
            // A null result means nothing is stored, and the grid keeps its declared layout.
            string config = Model.Instance.GetUserConfiguration(DataGridName);
            if (config != null)
            {
                // Malformed XML makes XmlSerializer throw InvalidOperationException. Nothing
                // catches it here, so it propagates out of the Loaded handler.
                var newdata = MMDataGridData.GetDeserialized(config);
                SetData(newdata);
            }
        }

        /// <summary>
        /// current is the latest snapshot, whether read from the columns or applied from the
        /// configuration. last is a deep copy taken just before current was replaced or re-read.
        /// </summary>
        private MMDataGridData current = new MMDataGridData();
        private MMDataGridData last;
        /// <summary>
        /// The data is applied only when it is non-null and differs from current. For example, a
        /// stored Version of 5 against a current Version of 0 counts as different even if every
        /// column is identical, so the columns are set and true is returned.
        /// </summary>
        private bool SetData(MMDataGridData data)
        {
            if (data != null && !current.IsSame(data))
            {
                last = new MMDataGridData(current);
                current = data;

                SetColumns(current);
                return true;
            }

            return false;
        }

        private void MMDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(DataGridName))
            {
                DataGridName = Name;
            }

            // Removing the handler before adding it keeps a single subscription if Loaded fires
            // more than once.
            Model.Instance.UserConfigurations.CollectionChanged -= UserConfigurations_CollectionChanged;
            Model.Instance.UserConfigurations.CollectionChanged += UserConfigurations_CollectionChanged;

            UpdateFromConfig();

            StartTimer();
        }

        /// <summary>
        /// XmlSerializer writes and reads the public fields of this class and needs its
        /// parameterless constructor. Because that constructor runs, a missing OrderedBy element
        /// leaves the "" default in place.
        /// </summary>
        public class MMDataGridData
        {
            public long Version;
            public List<MMDataGridColumn> Columns = new List<MMDataGridColumn>();
            public string OrderedBy = "";
            public bool Descending;

            public MMDataGridData()
            {
            }

            /// <summary>
            /// Deep copy: the columns are cloned, so later edits to the original's column list or
            /// entries do not affect this copy.
            /// </summary>
            public MMDataGridData(MMDataGridData org)
            {
                Version = org.Version;
                OrderedBy = org.OrderedBy;
                Descending = org.Descending;
                Columns = new List<MMDataGridColumn>();
                foreach(var c in org.Columns)
                {
                    Columns.Add(new MMDataGridColumn(c));
                }
            }

            /// <summary>
            /// Columns are matched without regard to order. The counts must be equal, and each
            /// column here must find an equal column in the other list.
            /// </summary>
            public bool IsSame(MMDataGridData data)
            {
                if (data == null)
                {
                    return false;
                }

                if (Version != data.Version)
                {
                    return false;
                }

                if (OrderedBy.CompareTo(data.OrderedBy) != 0)
                {
                    return false;
                }

                if (Descending != data.Descending)
                {
                   return false;
                }

                if (Columns.Count != data.Columns.Count)
                {
                    return false;
                }

                foreach(var myC in Columns)
                {
                    bool found = false;
                    foreach (var otherC in  data.Columns)
                    {
                        if (myC.IsSame(otherC))
                        {
                            found = true;
                            break;
                        }
                    }

                    if(!found)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// StringWriter reports UTF-16, so the XML declaration in the result names utf-16.
            /// </summary>
            public string GetSerialized()
            {
                var serializer = new XmlSerializer(typeof(MMDataGridData));

                var buffer = new StringBuilder();
                var textWriter = new StringWriter(buffer);
                serializer.Serialize(textWriter, this);

                return buffer.ToString();
            }

            public static MMDataGridData GetDeserialized(string datastr)
            {
                var deserializer = new XmlSerializer(typeof(MMDataGridData));

                TextReader textReader = new StringReader(datastr);
                var result = deserializer.Deserialize(textReader);

                return (MMDataGridData)result;
            }

        }

        /// <summary>
        /// Name holds the header text and is the key used to match columns when applying a layout.
        /// Index is the DisplayIndex, and Width is the DisplayValue in device-independent units.
        /// </summary>
        public class MMDataGridColumn
        {
            public MMDataGridColumn()
            {

            }

            public MMDataGridColumn(MMDataGridColumn c)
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

            public bool IsSame(MMDataGridColumn c)
            {
                if(c == null)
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

                // Widths are compared exactly, so any fractional difference counts as a change and
                // triggers a save.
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
        /// Get the column settings.
        /// </summary>
        /// <returns>true if any column has been changed.</returns>
        private bool GetColumns()
        {
            var result = false;
            // The previous state is copied before reading, so the return value reflects what
            // changed since the last read or apply.
            last = new MMDataGridData(current);
            // Only the column list is cleared. OrderedBy and Descending keep their old values when
            // no column is currently sorted.
            current.Columns.Clear();
            foreach (DataGridColumn c in Columns)
            {
                MMDataGridColumn col = new MMDataGridColumn() 
                { 
                    Visible = c.Visibility == Visibility.Visible,
                    Width = c.Width.DisplayValue,
                    Index = c.DisplayIndex,
                    Name = c.Header.ToString()
                };
                current.Columns.Add(col);

                // If several columns show a sort direction, the last one in Columns order is
                // stored.
                if (c.SortDirection == ListSortDirection.Ascending)
                {
                    current.OrderedBy = col.Name;
                    current.Descending = false;
                }
                else if (c.SortDirection == ListSortDirection.Descending)
                {
                    current.OrderedBy = col.Name;
                    current.Descending = true;
                }
            }

            result = !last.IsSame(current);
            return result;
        }

        private void SetColumns(MMDataGridData data)
        {
            foreach(var c in Columns)
            {
                foreach(var c2 in data.Columns)
                {
                    // Columns are matched by header text. A grid column with no stored entry keeps
                    // its current settings.
                    if (c.Header.ToString().CompareTo(c2.Name) == 0)
                    {
                        // Indices outside 0..Count-1 become 0. For example, a stored Index of 7
                        // with 5 columns, or of -1, places the column first.
                        c.DisplayIndex = c2.Index >= 0 ? (c2.Index < Columns.Count ? c2.Index : 0) : 0;
                        c.Visibility = c2.Visible ? Visibility.Visible : Visibility.Collapsed;

                        // The sort is restored only when the sorted column is stored as visible.
                        if(c2.Visible && c2.Name.CompareTo(data.OrderedBy) == 0)
                        {
                            if (data.Descending)
                            {
                                c.SortDirection = ListSortDirection.Descending;
                            }
                            else
                            {
                                c.SortDirection = ListSortDirection.Ascending;
                            }

                            // The view's existing sort descriptions are replaced with a single one
                            // on the column's SortMemberPath, matching the stored direction.
                            System.Windows.Data.CollectionViewSource.GetDefaultView(Items).SortDescriptions.Clear();
                            System.Windows.Data.CollectionViewSource.GetDefaultView(Items).SortDescriptions.Add(new System.ComponentModel.SortDescription(c.SortMemberPath, data.Descending ? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending));
                        }

                        // Only the first stored entry with a matching name is used.
                        break;
                    }
                }
            }
        }

        private string GetSaveString()
        {
            // Reads the columns again so that the serialized data matches the grid at this moment.
            GetColumns();
            // Version is incremented in place, so current equals the saved data afterwards.
            current.Version++;
            return current.GetSerialized();
        }

        public void SelectColumns()
        {
            GetColumns();


            ColumnSelectWindow window = new ColumnSelectWindow();
            // The dialog edits a copy, so cancelling leaves current unchanged.
            window.data = new MMDataGridData(current);
            if (window.ShowDialog() == true)
            {
                // SetColumns changes only the grid columns, not current. CheckConfig then reads
                // them back, finds a difference from the old snapshot and saves.
                SetColumns(window.data);
                CheckConfig();
            }
        }
    }
}
