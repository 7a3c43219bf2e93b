// Stand-in for the WWS.Maps library (MapCaching), written from the client's calls.
using System;

namespace WWS.Maps
{
    /// <summary>
    /// Store of map tiles and temporary files that the map reads its tiles from. This base class
    /// stores nothing; the client derives its own store from it.
    /// </summary>
    public class MapCaching : IDisposable
    {
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Whether the store can be read; the map asks for tiles only then.
        /// </summary>
        public virtual bool IsOpen()
        {
            return false;
        }

        /// <summary>
        /// The tile image (PNG/JPEG bytes) of a layer at a quad key, or null; noTile tells that
        /// the store knows there is no tile there.
        /// </summary>
        public virtual byte[] getTile(string layerKey, string quadKey, string culture, out bool noTile)
        {
            noTile = false;
            return null;
        }

        public virtual void setTile(string layerKey, string quadKey, string culture, byte[] tile, bool noTile)
        {
        }

        public virtual byte[] getTempFile(string name)
        {
            return null;
        }

        public virtual void setTempFile(string name, byte[] content)
        {
        }
    }
}
