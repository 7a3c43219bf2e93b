/*
 * Implements the MapCaching contract by passing every tile lookup, tile store and temporary-file
 * read or write straight to the shared MapDB.Instance. The open state also comes from that
 * database object, so this class keeps no state of its own.
 */
using ElneRel.SmartDispo.DBLogic;
using System.Security.Cryptography;
using WWS.Maps;

namespace WPF_Smart
{
	public class DBMapCaching : MapCaching
	{

		public DBMapCaching()
		{
		}

		public sealed override void Dispose()
		{
			Dispose(true);
		}

        private void Dispose(bool v)
        {
        }

        public override bool IsOpen()
		{
			return MapDB.Instance.IsOpen;
		}

		public override byte[] getTile(string layerKey, string quadKey, string culture, out bool noTile)
		{
			noTile = false;
			// The noTile result is whatever MapDB's lookup reports. The false assigned above is
			// only the starting value.
			return MapDB.Instance.getTile(layerKey, quadKey, culture, out noTile);
		}

		public override void setTile(string layerKey, string quadKey, string culture, byte[] tile, bool noTile)
		{
			MapDB.Instance.setTile(layerKey, quadKey, culture, tile, noTile);
		}

		public override byte[] getTempFile(string name)
		{
			return MapDB.Instance.getTempFile(name);
		}

		public override void setTempFile(string name, byte[] content)
		{
			MapDB.Instance.setTempFile(name, content);
		}
	}
}
