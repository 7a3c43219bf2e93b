using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// The local store of map tiles and of the map's temporary files, shared by all maps of the
    /// program: one file per entry below Folder. A tile known to be missing is kept as an empty
    /// ".none" file, so it is not asked for again.
    /// </summary>
    public class MapDB
    {
        static MapDB _instance;

        public static MapDB Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MapDB(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBMENO", "Smart", "MapCache"));
                return _instance;
            }
        }

        public MapDB(string folder)
        {
            Folder = folder;
            try
            {
                Directory.CreateDirectory(Path.Combine(folder, "tiles"));
                Directory.CreateDirectory(Path.Combine(folder, "temp"));
                IsOpen = true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                IsOpen = false;
            }
        }

        public string Folder { get; }

        /// <summary>
        /// Whether the store's folder could be made; nothing is read or written otherwise.
        /// </summary>
        public bool IsOpen { get; }

        /// <summary>
        /// The tile of the layer at the quad key in the culture, or null; noTile tells that the
        /// tile is known to be missing.
        /// </summary>
        public byte[] getTile(string layerKey, string quadKey, string culture, out bool noTile)
        {
            noTile = false;
            if (!IsOpen)
                return null;
            string path = TilePath(layerKey, quadKey, culture);
            if (File.Exists(path + ".none"))
            {
                noTile = true;
                return null;
            }
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void setTile(string layerKey, string quadKey, string culture, byte[] tile, bool noTile)
        {
            if (!IsOpen)
                return;
            string path = TilePath(layerKey, quadKey, culture);
            if (noTile || tile == null)
            {
                File.WriteAllBytes(path + ".none", new byte[0]);
                return;
            }
            File.WriteAllBytes(path, tile);
            File.Delete(path + ".none");
        }

        public byte[] getTempFile(string name)
        {
            string path = TempPath(name);
            return IsOpen && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void setTempFile(string name, byte[] content)
        {
            if (!IsOpen)
                return;
            if (content == null)
                File.Delete(TempPath(name));
            else
                File.WriteAllBytes(TempPath(name), content);
        }

        string TilePath(string layerKey, string quadKey, string culture)
        {
            return Path.Combine(Folder, "tiles", FileName(layerKey + "|" + culture + "|" + quadKey));
        }

        string TempPath(string name)
        {
            return Path.Combine(Folder, "temp", FileName(name));
        }

        /// <summary>
        /// Keys may hold any character, so the file name is the hash of the key.
        /// </summary>
        static string FileName(string key)
        {
            using (var sha = SHA1.Create())
            {
                var name = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? "")))
                    name.Append(b.ToString("x2"));
                return name.ToString();
            }
        }
    }
}
