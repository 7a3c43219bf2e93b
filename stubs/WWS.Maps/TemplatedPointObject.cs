// Stand-in for the WWS.Maps library (TemplatedPointObject), written from the client's calls.
using System.Windows;
using WWS.Maps.GeoObjects;

namespace WWS.Maps
{
    /// <summary>
    /// An object shown through a DataTemplate whose data is this object. The map uses one as its
    /// hover box (Map.PointCoordText): it sits beside the mouse and takes the DataObject of the
    /// object under it. The mouse does not hit it.
    /// </summary>
    public class TemplatedPointObject : GeoObject
    {
        private DataTemplate _template;

        public DataTemplate Template
        {
            get { return _template; }
            set { Set(ref _template, value); }
        }
    }
}
