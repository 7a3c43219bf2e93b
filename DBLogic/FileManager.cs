using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// The server's files on the local disk: opened, edited, copied and dragged out as copies in
    /// a temp folder (&lt;temp&gt;/SmartDispo/Files/&lt;FileReferenceID&gt;/&lt;file name&gt;), and
    /// files pasted or dropped uploaded, all through DataModel.Instance.Client.
    /// </summary>
    public class FileManager
    {
        #region Fields

        static FileManager _instance;

        readonly string _folder = Path.Combine(Path.GetTempPath(), "SmartDispo", "Files");
        readonly Dictionary<string, FileSystemWatcher> _edited = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);

        #endregion

        public static FileManager Instance => _instance ?? (_instance = new FileManager());

        /// <summary>
        /// The file ClipboardCopy put on the clipboard. Pasting that copy gives this reference
        /// instead of a new upload; the screens clear it when they show another entity, so there
        /// the file is uploaded anew.
        /// </summary>
        public FileReference LastFileCopied { get; set; }

        static CachedClient Client => DataModel.Instance.Client;

        #region Local copies

        /// <summary>
        /// The path of the local copy, null when the server has no content. With useCache a copy
        /// of the file's length that is already there is taken.
        /// </summary>
        public string GetTempFile(FileReference fileRef, bool useCache = true)
        {
            string path = TempPath(fileRef);
            if (useCache && File.Exists(path) && new FileInfo(path).Length == fileRef.FileLength)
                return path;
            byte[] content = Client.GetFileContent(fileRef.FileReferenceID, useCache);
            return content == null ? null : Write(path, content);
        }

        string TempPath(FileReference fileRef)
        {
            return Path.Combine(_folder, fileRef.FileReferenceID.ToString(), SafeName(fileRef.FileName ?? fileRef.Name ?? fileRef.FileReferenceID.ToString()));
        }

        /// <summary>
        /// The server's rendering of the entity (the PDF of a delivery note) as a temp file of
        /// the name; null when the server can't render it.
        /// </summary>
        public string GetRenderEntityTempFile(EntityTypes type, long entityID, string fileName)
        {
            byte[] content = Client.GetRenderEntityContent(type, entityID);
            return content == null ? null : Write(Path.Combine(_folder, "render", SafeName(fileName)), content);
        }

        static string SafeName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        static string Write(string path, byte[] content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (File.Exists(path))
                File.SetAttributes(path, FileAttributes.Normal);
            File.WriteAllBytes(path, content);
            return path;
        }

        #endregion

        #region Open and edit

        /// <summary>
        /// Opens a read-only copy with the program the system has for it; changes go back to the
        /// server only through EditFile.
        /// </summary>
        public async Task OpenFile(FileReference fileRef)
        {
            string path = await Task.Run(() => GetTempFile(fileRef));
            OpenFile(path, true);
        }

        /// <summary>
        /// Opens a local file; readOnly marks it read-only first.
        /// </summary>
        public void OpenFile(string path, bool readOnly)
        {
            if (path == null)
                return;
            if (readOnly)
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        /// <summary>
        /// Opens a fresh, writable copy; whenever it is saved, its content is uploaded to the same
        /// file reference.
        /// </summary>
        public void EditFile(FileReference fileRef)
        {
            string path = GetTempFile(fileRef, false);
            if (path == null)
                return;
            if (!_edited.ContainsKey(path))
            {
                var watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path)) { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size };
                long id = fileRef.FileReferenceID;
                watcher.Changed += (s, e) =>
                {
                    // The editor may still hold the file; its next write raises Changed again.
                    try
                    {
                        using (FileStream content = File.OpenRead(path))
                            Client.UploadStream(content, id);
                    }
                    catch (IOException)
                    {
                    }
                };
                watcher.EnableRaisingEvents = true;
                _edited[path] = watcher;
            }
            OpenFile(path, false);
        }

        #endregion

        #region Clipboard and drop

        /// <summary>
        /// Puts a local copy of the file on the clipboard, as a file other programs can paste.
        /// </summary>
        public void ClipboardCopy(FileReference fileRef)
        {
            string path = GetTempFile(fileRef);
            if (path == null)
                return;
            Clipboard.SetFileDropList(new StringCollection { path });
            LastFileCopied = fileRef;
        }

        /// <summary>
        /// Uploads the files on the clipboard (at most maxCount) and gives their references, in
        /// the clipboard's order; progress gets (bytes, length) of the file being uploaded.
        /// </summary>
        public async Task<List<FileReference>> ClipboardPaste(int? maxCount = null, Action<long, long> progress = null)
        {
            var result = new List<FileReference>();
            if (!Clipboard.ContainsFileDropList())
                return result;
            string lastCopied = LastFileCopied == null ? null : TempPath(LastFileCopied);
            foreach (string path in Clipboard.GetFileDropList().Cast<string>().Where(File.Exists).Take(maxCount ?? int.MaxValue))
            {
                FileReference file = string.Equals(path, lastCopied, StringComparison.OrdinalIgnoreCase)
                    ? LastFileCopied
                    : await Client.UploadFile2Async(path, null, null, progress);
                if (file != null)
                    result.Add(file);
            }
            return result;
        }

        /// <summary>
        /// Uploads the dropped files (at most maxCount): files from the explorer and, with
        /// withFolders, the files in dropped folders with their folder path below the drop; or the
        /// first file of a mail program's drop (FileGroupDescriptorW with FileContents).
        /// </summary>
        public async Task<List<FileReferenceWithPath>> DropFiles(DragEventArgs e, bool withFolders, int? maxCount = null, int? confidentialityLevel = null, Action<long, long> progress = null)
        {
            var files = new List<Tuple<string, string>>();
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (string dropped in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    if (File.Exists(dropped))
                        files.Add(Tuple.Create(dropped, ""));
                    else if (withFolders && Directory.Exists(dropped))
                    {
                        string parent = Path.GetDirectoryName(dropped.TrimEnd(Path.DirectorySeparatorChar));
                        foreach (string file in Directory.EnumerateFiles(dropped, "*", SearchOption.AllDirectories))
                            files.Add(Tuple.Create(file, Path.GetDirectoryName(file).Substring(parent.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/')));
                    }
                }
            }
            else if (e.Data.GetData("FileGroupDescriptorW") is MemoryStream descriptor && e.Data.GetData("FileContents") is MemoryStream content)
            {
                // FILEGROUPDESCRIPTORW: the count, then FILEDESCRIPTORW entries whose file name
                // (260 UTF-16 characters) starts 72 bytes into the entry.
                string name = Encoding.Unicode.GetString(descriptor.ToArray(), 4 + 72, 520).Split('\0')[0];
                files.Add(Tuple.Create(Write(Path.Combine(_folder, "dropped", Guid.NewGuid().ToString("N"), SafeName(name)), content.ToArray()), ""));
            }

            var result = new List<FileReferenceWithPath>();
            foreach (var file in files.Take(maxCount ?? int.MaxValue))
            {
                FileReference uploaded = await Client.UploadFile2Async(file.Item1, null, confidentialityLevel, progress);
                if (uploaded != null)
                    result.Add(new FileReferenceWithPath(uploaded, file.Item2));
            }
            return result;
        }

        #endregion
    }
}
