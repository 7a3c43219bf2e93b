using System.Windows.Controls;

namespace OBMENO.SMART.Map
{
    /// <summary>
    /// A place for the one map of the program (GlobalMap, whose model is MapModel.GlobalMapModel):
    /// the screens that show the map each hold a dock, and the screen shown takes the map into its
    /// dock with MakeCurrent. Only the current dock's screen may set up and follow the map.
    /// </summary>
    public class MapDockControl : ContentControl
    {
        static MapControl _globalMap;

        /// <summary>
        /// The dock the map was in before it went to the map window; it goes back there when the
        /// window closes.
        /// </summary>
        internal static MapDockControl BeforeWindow { get; set; }

        public static MapControl GlobalMap
        {
            get
            {
                if (_globalMap == null)
                    _globalMap = new MapControl();
                return _globalMap;
            }
        }

        /// <summary>
        /// Whether the map is in this dock.
        /// </summary>
        public bool IsCurrent
        {
            get { return GlobalMap.Parent == this; }
        }

        /// <summary>
        /// Takes the map into this dock, out of the one it was in.
        /// </summary>
        public void MakeCurrent()
        {
            if (IsCurrent)
                return;
            var previous = GlobalMap.Parent as MapDockControl;
            if (previous != null)
                previous.Content = null;
            Content = GlobalMap;
        }
    }
}
