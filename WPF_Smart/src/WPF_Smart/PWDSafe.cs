using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WPF_Smart
{
    /// <summary>
    /// Process-wide store of remembered logins, one entry per server. Server names and logins are
    /// lower-cased and trimmed before they are stored or looked up.
    /// </summary>
    internal class PWDSafe
    {
        private static PWDSafe _Instance;

        #region Properties

        List<SafeEntry> data = new List<SafeEntry>();
        #endregion

        /// <summary>
        /// The same key is passed to StringCipher in Write and in GetPWD; passwords already stored
        /// are read back with it.
        /// </summary>
        readonly string Key =
            "<ENCRYPTION_KEY_PLACEHOLDER>";
        #region Constructors, Singelton, QOL
        private PWDSafe() { }

        public static PWDSafe Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new PWDSafe();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Wandelt in Kleinbuchstaben um und entfernt Leerzeichen am Rand
        /// </summary>
        /// <param name="dirty"></param>
        /// <returns></returns>
        private string Clean(string dirty)
        {
            // The input must not be null. ToLower uses the current culture.
            return dirty.ToLower().Trim();
        }
        #endregion

        #region Get-intern

        /// <summary>
        /// Sucht den Eintrag zum angegebenen Server
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="login"></param>
        /// <returns></returns>
        private SafeEntry GetEntry(string servername, string login = null)
        {
            // The comparison is exact and case-sensitive, so callers pass names already run
            // through Clean.
            foreach (var s in data)
            {
                if (s.servername.Equals(servername))
                {
                    if (login != null && s.login.Equals(login) == false)
                    {
                        return null;
                    }
                    return s;
                }
            }
            return null;
        }
        #endregion

        #region Verändern-intern
        /// <summary>
        /// Fügt einen neuen Eintrag hinzu
        /// </summary>
        /// <param name="entry"></param>
        private void AddEntry(SafeEntry entry)
        {
            data.Add(entry);
        }

        /// <summary>
        /// Verändert den Eintrag eines Servers
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="ignoreLogin"></param>
        private void UpdateEntry(SafeEntry entry, bool ignoreLogin = true)
        {
            // With ignoreLogin true, the default used by Write, every entry for the server is
            // replaced whatever its login.
            for (int i = 0; i < data.Count; i++)
            {
                // Bei gleichen Servern
                if (data[i].servername.Equals(entry.servername))
                {
                    // Bei gleichem Login oder beliebigem Login...
                    if ((ignoreLogin == true || data[i].login.Equals(entry.login)))
                    {
                        // Eintrag ist immer vollständig, also wird hier die 
                        // Wert-Referenz überschrieben.
                        data[i] = entry;
                    }
                }
            }
        }
        #endregion

        #region Verändern-extern
        /// <summary>
        /// Schreibt Werte für angegebenen Server (ersetzt vorherigen Eintrag)
        /// </summary>
        /// <param name="Servername"></param>
        /// <param name="Login"></param>
        /// <param name="Pwd"></param>
        public void Write(string Servername, string Login, string Pwd)
        {
            // Encoding des Passwordes, Login und Servername sollen klein sein.
            string ePWD = string.IsNullOrEmpty(Pwd)
                            ? ""
                            : StringCipher.Encrypt(Pwd, Key);
            // A null or empty password is stored as "" without encryption, and GetPWD returns ""
            // for it without decrypting.
            string eServ = Clean(Servername);

            var entry = new SafeEntry() { servername = eServ, login = Clean(Login), encryptedPWD = ePWD };
            
            // Prüfen ob Server bereits bekannt
            if (GetEntry(eServ) != null)
            {
                // For a known server the entry is replaced, so a different login overwrites the
                // old one rather than adding a second entry.
                UpdateEntry(entry);
            }
            else
            {
                AddEntry(entry);
            }
        }
        #endregion

        #region Get-extern
        /// <summary>
        /// Findet den Nutzernamen für einen bestimmten Server
        /// </summary>
        /// <param name="servername"></param>
        /// <returns></returns>
        public string GetLogin(string servername)
        {
            var entry = GetEntry(Clean(servername));
            return entry != null ? entry.login : null;
        }

        /// <summary>
        /// Findet das Password für einen bestimmten Server
        /// </summary>
        /// <param name="Servername"></param>
        /// <returns></returns>
        public string GetPWD(string Servername)
        {
            string sn = Clean(Servername);
            var entry = GetEntry(sn);
            
            if (entry == null)
            {
                return null;
            }

            // Returns null for an unknown server and "" for one saved without a password.
            return entry.encryptedPWD.Equals("") ? "" : StringCipher.Decrypt(entry.encryptedPWD, Key);
        }

        /// <summary>
        /// Prüft ob es einen Eintrag für den angegebenen Server gibt
        /// </summary>
        /// <param name="servername"></param>
        /// <returns></returns>
        public bool HasEntry(string servername)
        {
            return GetEntry(Clean(servername)) != null;
        }
        #endregion

        #region XML IO

        /// <summary>
        /// Parst XML und ersetzt daten falls möglich
        /// </summary>
        /// <param name="xmldata"></param>
        public void SetData(string xmldata)
        {
            // Null leaves the current list untouched; otherwise the whole list is replaced. DTDs
            // are prohibited and no resolver is set, so no external entities are loaded. If
            // Deserialize throws, data keeps its previous contents because the assignment never
            // happens.
            if (xmldata != null)
            {
                using (StringReader read = new StringReader(xmldata))
                using (XmlReader xmlReader = XmlReader.Create(read, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<SafeEntry>));

                    //Deserialize
                    data = (List<SafeEntry>)serializer.Deserialize(xmlReader);
                }
            }

        }

        /// <summary>
        /// XML Serialisieren
        /// </summary>
        /// <returns>String mit XML</returns>
        public string GetData()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<SafeEntry>));            
            
            using (StringWriter textWriter = new StringWriter())
            {
                // Produces the format SetData reads back; passwords stay in their encrypted form.
                serializer.Serialize(textWriter, data);
                return textWriter.ToString();
            }
        }
        #endregion
    }
}
