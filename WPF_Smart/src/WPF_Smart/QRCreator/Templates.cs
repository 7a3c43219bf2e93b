using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.QRCreator
{
    /// <summary>
    /// The QR label templates all users share: the .qrjs documents of the global configuration
    /// rows QRTEMPLATES (the users' templates) and BUILTIN_QRTEMPLATES (the built-in ones, read
    /// only). The designer sees them as the files of the virtual folder FolderPath, named after
    /// the template.
    /// </summary>
    public class Templates
    {
        public static string FileEnd
        {
            get { return ".qrjs"; }
        }

        /// <summary>
        /// The virtual folder the templates appear in; nothing is stored there.
        /// </summary>
        public static string FolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBMENO", "Smart", "Templates"); }
        }

        public static Templates Instance { get; } = new Templates();

        /// <summary>
        /// Raised when the templates changed, here or on the server.
        /// </summary>
        public event EventHandler Changed;

        private readonly EntityCollection<Configuration> _rows;

        private Templates()
        {
            _rows = new EntityCollection<Configuration>(DataModel.Instance.DataCache,
                c => c.UserID == null && (c.Name == ConfigurationNames.QrTemplates || c.Name == ConfigurationNames.BuiltInQrTemplates));
            _rows.CollectionChanged += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The template name of a path or file name: "C:/x/Palette.qrjs" gives "Palette".
        /// </summary>
        public static string NormalizeName(string path)
        {
            return Path.GetFileNameWithoutExtension(path.Replace("/", "\\").Split('\\').Last());
        }

        private Configuration Row(string name)
        {
            return _rows.FirstOrDefault(c => c.Name == name);
        }

        public IEnumerable<LabelDocument> LabelTemplates
        {
            get
            {
                var templates = new List<LabelDocument>();
                foreach (Configuration row in _rows)
                    foreach (Document document in row.Documents)
                        templates.Add(new LabelDocument { Document = document, isBuildIn = row.Name == ConfigurationNames.BuiltInQrTemplates });
                return templates;
            }
        }

        /// <summary>
        /// The template of the name (or path), null if there is none.
        /// </summary>
        public LabelDocument Get(string name)
        {
            name = NormalizeName(name);
            return LabelTemplates.FirstOrDefault(t => t.FileReference != null && string.Equals(NormalizeName(t.FileReference.FileName), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The content of the template of the name (or path), null if there is none.
        /// </summary>
        public string Read(string name)
        {
            LabelDocument template = Get(name);
            return template == null ? null : Read(template.FileReference);
        }

        public string Read(FileReference file)
        {
            if (file == null)
                return null;
            byte[] content = DataModel.Instance.Client.GetFileContent(file.FileReferenceID);
            return content == null ? null : Encoding.UTF8.GetString(content);
        }

        public bool Write(string name, string data)
        {
            LabelDocument template = Get(name);
            return Write(name, data, template?.FileReference != null ? template.FileReference.CreatedAt : DateTime.UtcNow, true);
        }

        /// <summary>
        /// Stores the content as the users' template of the name (or path), replacing one of the
        /// same name; notify raises Changed. False when the name is a built-in template or the
        /// server refused.
        /// </summary>
        public bool Write(string name, string data, DateTime createdAt, bool notify)
        {
            LabelDocument old = Get(name);
            if (old != null && old.isBuildIn)
                return false;

            var client = DataModel.Instance.Client;
            FileReference file = client.PreCreateFileReference(NormalizeName(name) + FileEnd, createdAt, DateTime.UtcNow);
            if (file == null || !client.UploadStream(new MemoryStream(Encoding.UTF8.GetBytes(data ?? "")), file.FileReferenceID))
                return false;
            file.Name = NormalizeName(name);

            var document = new Document { EntityType = EntityTypes.etConfiguration, FileReferenceID = file.FileReferenceID, FileReference = file };
            if (!Store(old, document))
                return false;
            if (notify)
                Changed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Removes the users' template of the name (or path); notify raises Changed. False when
        /// there is none, it is built in, or the server refused.
        /// </summary>
        public bool Delete(string name, bool notify)
        {
            LabelDocument old = Get(name);
            if (old == null || old.isBuildIn || !Store(old, null))
                return false;
            if (notify)
                Changed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Writes the users' templates row with old left out and added put in (either may be
        /// null); the row is created when there is none yet.
        /// </summary>
        private bool Store(LabelDocument old, Document added)
        {
            var client = DataModel.Instance.Client;
            Configuration row = Row(ConfigurationNames.QrTemplates);
            Configuration changed = row == null ? new Configuration { Name = ConfigurationNames.QrTemplates, Value = "" } : (Configuration)row.Clone();
            var documents = new ObservableCollection<Document>(row == null ? new Document[0] : row.Documents.Where(d => old == null || d != old.Document));
            if (added != null)
            {
                added.EntityID = row?.ConfigurationID;
                documents.Add(added);
            }
            changed.Documents = documents;
            return (row == null ? client.CreateConfiguration(changed) : client.UpdateConfiguration(changed)) != null;
        }
    }
}
