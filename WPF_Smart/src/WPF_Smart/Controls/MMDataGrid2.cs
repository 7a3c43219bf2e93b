/*
 * Saves this grid's layout customizations, filtering included, to a per-user configuration entry
 * keyed by DataGridName, and applies them again from that entry. On Loaded the grid resolves its
 * key, subscribes to the configuration collection, applies the stored layout and hooks focus loss
 * and field moves. Each of those events captures the layout and compares it with the last capture.
 * A changed layout is written after a one-second delay, and a newer change cancels the pending
 * write. On application shutdown the write happens at once. The stored string is a LayoutState: a
 * version counter plus the customization XML, serialized with XmlSerializer.
 */
using System;
using System.Xml.Serialization;

using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

using WPF_Smart.Controls;

using LayoutState = WPF_Smart.Controls.MMDataGrid2.LayoutState;

namespace WPF_Smart.Controls
{
    public class MMDataGrid2 : Infragistics.Windows.DataPresenter.XamDataGrid
    {
        /// <summary>
        /// Public fields and a parameterless constructor let XmlSerializer round-trip it; version
        /// counts writes from this grid and xml holds the output of SaveCustomizations.
        /// </summary>
        public class LayoutState
        {
            public int version;
            public string xml;

            public LayoutState() { }

            /// <summary>
            /// Serializes into a StringBuilder through a StringWriter; the text returned is what
            /// gets stored as the user configuration value.
            /// </summary>
            public string GetSerialized()
            {
                XmlSerializer ser = new XmlSerializer(typeof(LayoutState));
                StringBuilder sb = new StringBuilder();
                StringWriter w = new StringWriter(sb);
                ser.Serialize(w, this);
                return sb.ToString();
            }
            /// <summary>
            /// Inverse of GetSerialized; XmlSerializer throws InvalidOperationException if datastr
            /// is not a serialized LayoutState.
            /// </summary>
            static public LayoutState GetDeserialized(string datastr)
            {
                XmlSerializer ser = new XmlSerializer(typeof(LayoutState));
                StringReader r = new StringReader(datastr);
                LayoutState state = (LayoutState)ser.Deserialize(r);
                return state;
            }
        }

        /// <summary>
        /// Per instance, so each grid has its own pending timer and its own pair of old/current
        /// states. A change in one grid leaves another grid's pending write alone.
        /// </summary>
        System.Timers.Timer aTimer = null;


        /// <summary>
        /// Last layout that was scheduled or written; it stays null until the first capture, so the
        /// first WriteToConfig always counts as a change.
        /// </summary>
        LayoutState old = null;
        LayoutState current = new LayoutState();
        /// <summary>
        /// Key of the user configuration entry; if it is left empty, Loaded fills it from the
        /// element's Name.
        /// </summary>
        public string DataGridName;

        public EntityTypes IncludeAttributes;

        public MMDataGrid2()
        {
            Loaded += MMDataGrid_Loaded;
            Unloaded += (s, e) => Model.Instance.UserConfigurations.CollectionChanged -= UserConfigurations_CollectionChanged;
            // Shutdown may come before a pending lazy write runs, so the layout is then written
            // synchronously.
            DataModel.Instance.OnShutdown += Instance_OnShutdown;
            if( IncludeAttributes != EntityTypes.etInvalid)
            {
                foreach ( AttributeType at in Model.Instance.GetAttributeTypes(EntityTypes.etAssetType))
                {
                }
            }

        }

        private void Instance_OnShutdown()
        {
            WriteToConfig(true);
        }


        private void MMDataGrid2_FieldPositionChanged(object sender, Infragistics.Windows.DataPresenter.Events.FieldPositionChangedEventArgs e)
        {
            WriteToConfig();
        }

        private void MMDataGrid_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            WriteToConfig();
        }

        private void WriteToConfig(bool forcewrite=false)
        {
            // current is replaced below, so its version is carried over to keep the counter rising
            // across captures.
            var version = current.version;
            current = new LayoutState { version = version, xml = SaveCustomizations(includeFiltering: true) };

            // Check if changed
            if (old==null || !current.xml.Equals(old.xml))
            {
                old = current;
                if (aTimer != null)
                {
                    // Stopping the pending timer leaves only the newest layout to be written, so
                    // repeated changes within a second end in a single write.
                    aTimer.Enabled = false;
                }

                if (!forcewrite)
                { 
                    // Lazy write
                    aTimer = new System.Timers.Timer(1000);
                    // Fires once; a new timer is made for each change.
                    aTimer.AutoReset = false;
                    aTimer.Elapsed += ConfigWriteTimer_Elapsed;
                    aTimer.Start();
                }
                else
                {
                    // Write immediately, no lazy write
                    Model.Instance.SetUserConfiguration(DataGridName, GetSaveString());
                }
            }

        }

        /// <summary>
        /// With no SynchronizingObject, System.Timers.Timer raises Elapsed on a thread-pool thread;
        /// GetSaveString bumps the version at the moment of writing.
        /// </summary>
        private void ConfigWriteTimer_Elapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            Model.Instance.SetUserConfigurationAsync(DataGridName, GetSaveString());
        }

        private void MMDataGrid_LostFocus(object sender, RoutedEventArgs e)
        {
            WriteToConfig();
        }

        /// <summary>
        /// Any change to the configuration collection applies this grid's stored layout again.
        /// </summary>
        private void UserConfigurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateFromConfig();
        }

        private void UpdateFromConfig()
        {
            // A null entry leaves the grid's current layout as it is.
            var str = Model.Instance.GetUserConfiguration(DataGridName);
            if (str != null)
            {
                LayoutState state = LayoutState.GetDeserialized(str);
                LoadCustomizations(state.xml);
            }
        }

        private void MMDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if( string.IsNullOrEmpty(DataGridName))
            {
                DataGridName = this.Name;
            }
            // Registered on every Loaded event and dropped first, so a grid loaded again keeps
            // one handler each; the configuration handler is dropped on Unloaded.
            Model.Instance.UserConfigurations.CollectionChanged -= UserConfigurations_CollectionChanged;
            Model.Instance.UserConfigurations.CollectionChanged += UserConfigurations_CollectionChanged;
            UpdateFromConfig();
            LostFocus -= MMDataGrid_LostFocus;
            LostKeyboardFocus -= MMDataGrid_LostKeyboardFocus;
            FieldPositionChanged -= MMDataGrid2_FieldPositionChanged;
            LostFocus += MMDataGrid_LostFocus;
            LostKeyboardFocus += MMDataGrid_LostKeyboardFocus;
            FieldPositionChanged += MMDataGrid2_FieldPositionChanged;

        }
        /// <summary>
        /// The version is raised before serializing, so each stored string carries a higher number
        /// than the last one from this instance; for example, the first write stores 1.
        /// </summary>
        private string GetSaveString()
        {
            current.version++;
            return current.GetSerialized();
        }
    }
}
