using WWS.Maps;

namespace OBMENO.SMART.Map
{
    /// <summary>
    /// MapTileCaching hinter den Implementierung für den Einsatz von DBMap
    /// </summary>
    public class DBMapCaching : MapCaching
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public DBMapCaching()
        {
        }

        /// <summary>
        /// Disposing releases nothing here. All reads and writes go through the shared MapDB
        /// instance, and this class holds no state of its own.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool v)
        {
        }

        /// <summary>
        /// Prüft ob die Datenbank geöffnet ist
        /// </summary>
        /// <returns>Wenn <c>true</c> ist die Datenbank geöffnet</returns>
        public override bool IsOpen()
        {
            // Reports the state of the shared MapDB instance, so every DBMapCaching object sees
            // the same open state.
            return ElneRel.SmartDispo.DBLogic.MapDB.Instance.IsOpen;
        }

        /// <summary>
        /// Ermittelt den Karten-Ausschnitt au der Datenbank
        /// </summary>
        /// <param name="layerKey">Schlüssel des Kachel-Layers</param>
        /// <param name="quadKey">Koordinaten des Kartenausschnitts im QuadKey-Format</param>
        /// <param name="culture">Kennung der verwendeten Landessprache</param>
        /// <param name="noTile">Gab die Anfrage an dieser Stelle keine Kartenkachel wird hier <c>true</c> gesetzt</param>
        /// <returns>Die eigentliche Kachel</returns>
        public override byte[] GetTile(string layerKey, string quadKey, string culture, out bool noTile)
        {
            noTile = false;
            // Tiles are looked up by layer, quad key and culture together, so each culture keeps
            // its own tiles. noTile takes the value the database returns.
            return ElneRel.SmartDispo.DBLogic.MapDB.Instance.getTile(layerKey, quadKey, culture, out noTile);
        }

        /// <summary>
        /// Schreibt die Kartenkachel in die Datenbank
        /// </summary>
        /// <param name="layerKey">Schlüssel des Kachel-Layers</param>
        /// <param name="quadKey">Koordinaten des Kartenausschnitts im QuadKey-Format</param>
        /// <param name="culture">Kennung der verwendeten Landessprache</param>
        /// <param name="tile">Die eigentliche Kartenkachel</param>
        /// <param name="noTile">Gab die Anfrage an dieser Stelle keine Kartenkachel wird hier <c>true</c> gesetzt</param>
        public override void SetTile(string layerKey, string quadKey, string culture, byte[] tile, bool noTile)
        {
            // The noTile flag is stored with the tile so a later GetTile can report it.
            ElneRel.SmartDispo.DBLogic.MapDB.Instance.setTile(layerKey, quadKey, culture, tile, noTile);
        }

        /// <summary>
        /// Liest den Inhalt einer temporären Datei
        /// </summary>
        /// <param name="name">Name der Datei</param>
        /// <returns>Der Inhalt der temporären Datei</returns>
        public override byte[] GetTempFile(string name)
        {
            // Temporary files live in the same map database as the tiles and are keyed only by
            // name.
            return ElneRel.SmartDispo.DBLogic.MapDB.Instance.getTempFile(name);
        }

        /// <summary>
        /// Schreibt den Inhalt für eine temporäre Datei in die Datenbank
        /// </summary>
        /// <param name="name">Name der Datei</param>
        /// <param name="content">Der Inhalt dieser Datei</param>
        public override void SetTempFile(string name, byte[] content)
        {
            ElneRel.SmartDispo.DBLogic.MapDB.Instance.setTempFile(name, content);
        }
    }
}
