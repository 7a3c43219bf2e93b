/*
 * Presents a flat collection of documents as an editable folder tree and keeps the two in step.
 * Each document's VirtualFolder string is split on '/' to place the document under a
 * FolderTreeNode. FolderTreeNode in turn writes its computed path back into VirtualFolder whenever
 * documents or folders are added, moved or renamed. An unnamed holder node, _Root, has a single
 * child named "/" that acts as the visible top folder, and the lookups assume that child exists.
 * Uploads, clipboard pastes and drag-and-drop add each new document to both the flat Documents
 * collection and a tree node, with the main window disabled and progress reported; the editing
 * commands are enabled only while IsWritable is true.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.Client;
using ElneRel.SmartDispo.DBLogic;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using WWS.Common;
using WWS.Controls;
using WWS.Trace;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// View model behind the documents tree. It owns the tree in _Root and also changes the flat
    /// Documents collection handed to it, so additions and removals must be applied to both.
    /// </summary>
    internal class DocumentsTreeModel : ViewModelBase
    {
        private ObservableCollection<ElneRel.SmartDispo.BusinessObjects.Document> _Documents;
        private EntityBase _Entity;
        private bool _IsWritable = false;
        private bool _ShowUploadProgress = false;
        private double _UploadProgress = 0;
        private long _ProgressPosition = 0;
        private long _ProgressLength = 0;
        /// <summary>
        /// Lower-case extensions with a leading dot, compared against the lower-cased
        /// FileReference.FileExtension to decide whether a document may become the profile photo.
        /// </summary>
        private static readonly string[] PhotoFileExtensions = new string[] { ".png", ".jpg", ".bmp", ".tif", ".jpeg" };
        /// <summary>
        /// Invisible holder node; after a rebuild its only child is the "/" folder, which
        /// GetParentFolder and SelectedFolder treat as the top of the tree.
        /// </summary>
        private FolderTreeNode _Root = new FolderTreeNode("");
        private string _Header = "";
        private ICommand _profilePhotoChanged;
        private ThumbnailSizes _IconSize = ThumbnailSizes.Size24;
        private bool _IsInNameEditMode = false;

        public DocumentsTreeModel()
        {
            // Keeps IconSize in step with the user's thumbnail size setting; the subscription is
            // not removed in this class.
            this.UserConfig.PropertyChanged += UserConfig_PropertyChanged;
        }

        public ObservableCollection<Document> Documents
        {
            get
            {
                return _Documents;
            }
            // Only replacing the whole collection rebuilds the tree. Items later added to or
            // removed from the collection are not observed here, which is why the upload, paste,
            // drop and delete methods also update a tree node themselves.
            set
            {
                _Documents = value;
                OnPropertyChanged("Documents");
                RebuildTree();
            }
        }
        public EntityBase Entity
        {
            get
            {
                return _Entity;
            }
            set
            {
                _Entity = value;
                OnPropertyChanged("Entity");
                // Clears the file manager's last copied file whenever the entity changes.
                FileManager.Instance.LastFileCopied = null;
            }
        }
        /// <summary>
        /// Walks the '/'-separated path down from the "/" folder, creating any missing folder on
        /// the way, and returns the deepest node. Empty segments are dropped, so "" and "/" resolve
        /// to the "/" folder and "A//B/" resolves like "A/B". Requires _Root to already hold the
        /// "/" folder, otherwise indexing SubFolders[0] fails. A null path returns null.
        /// </summary>
        private FolderTreeNode GetParentFolder(string virtualFolder, bool isPredefined = false)
        {
            if (virtualFolder == null)
            {
                return null;
            }
            string[] tokens = virtualFolder.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            FolderTreeNode parent = _Root.SubFolders[0];
            foreach (string token in tokens)
            {
                bool found = false;
                foreach (FolderTreeNode subFolder in parent.SubFolders)
                {
                    if (subFolder.Name == token)
                    {
                        parent = subFolder;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    FolderTreeNode node = new FolderTreeNode(token);
                    // isPredefined is applied only to nodes created by this call; folders that
                    // already exist keep their flag.
                    node.IsPredefined = isPredefined;
                    parent.SubFolders.Add(node);
                    parent = node;
                }
            }
            return parent;
        }

        /// <summary>
        /// Rebuilds the tree from Documents and the configured predefined folders, then restores
        /// the previous selection by path. Predefined folders are created first so they exist even
        /// when empty, and documents are then hung under the folder their VirtualFolder names. The
        /// method is async void, so callers such as the Documents setter return before the
        /// selection is applied.
        /// </summary>
        private async void RebuildTree()
        {
            FolderTreeNode selectedNode = SelectedFolder();
            // SelectedFolder falls back to the "/" folder, whose GetPath() is "", so "/" is used
            // here only when the tree is still empty, as on the first build.
            string selectedPath = (selectedNode != null) ? selectedNode.GetPath() : "/";
            // Emptying _Root is required so that _Root.SubFolders[0], used by GetParentFolder, is
            // the new "/" folder and not the old one.
            _Root.Clear();
            if (Documents != null)
            {
                FolderTreeNode nselected = null;
                FolderTreeNode rootFolder = new FolderTreeNode("/");
                rootFolder.IsPredefined = true;
                if (selectedPath == "/")
                {
                    nselected = rootFolder;
                }
                _Root.SubFolders.Add(rootFolder);

                foreach (PredefinedFolder folder in Config.PredefinedVirtualFolders)
                {
                    if (!string.IsNullOrWhiteSpace(folder.Path))
                    {
                        // Wenn der Benutzer die notwendigen Rechte hat da oder der Ordner nicht den Vertraulichkeits Flag hat, anzeigen
                        if (folder.IsConfidential == false || (Model.Instance.CurrentUserRights != null && Model.Instance.CurrentUserRights.CanAccessConfidentialDocuments))
                        {
                            // Confidential predefined folders are skipped entirely for users
                            // without CanAccessConfidentialDocuments, so they do not appear even
                            // as empty folders.
                            FolderTreeNode parent = GetParentFolder(folder.Path, true);
                            // Exact string match against the previous selection path; across both
                            // loops the last match wins.
                            if (folder.Path == selectedPath)
                            {
                                nselected = parent;
                            }
                            // The flag on the node is what SelectFile, DropFiles and MoveDocument
                            // read when putting documents into this folder.
                            parent.IsConfidential = folder.IsConfidential;
                        }
                    }
                }

                foreach (Document doc in Documents)
                {
                    // Wenn der Benutzer die notwendigen Rechte hat da oder der Ordner nicht den Vertraulichkeits Flag hat, anzeigen
                    if (!doc.FileReference.IsConfidential || (Model.Instance.CurrentUserRights != null && Model.Instance.CurrentUserRights.CanAccessConfidentialDocuments))
                    {
                        // A null VirtualFolder is treated as "", which places the document in the
                        // "/" folder. Documents hidden by the confidentiality check stay in
                        // Documents but get no tree node.
                        FolderTreeNode parent = GetParentFolder(doc.VirtualFolder ?? "");
                        if (doc.VirtualFolder == selectedPath)
                        {
                            nselected = parent;
                        }
                        // Adding raises the node's CollectionChanged, which rewrites VirtualFolder
                        // from the node's path, so a value like "/A/B/" becomes "A/B".
                        parent.Documents.Add(doc);
                    }
                }
                // Sorts folder names at every level once all nodes exist.
                rootFolder.SortFolders();
                // The selection is set only after this delay, once the method has yielded back to
                // the dispatcher.
                await Task.Delay(200);
                if (nselected != null)
                {
                    nselected.IsSelected = true;
                }
                else
                {
                    // Falls back to the "/" folder when no previous path matched.
                    rootFolder.IsSelected = true;
                }
            }
        }

        public FolderTreeNode Root
        {
            get
            {
                return _Root;
            }
        }

        public string Header
        {
            get
            {
                return _Header;
            }
            set
            {
                _Header = value;
                OnPropertyChanged("Header");
            }
        }

        public bool IsWritable
        {
            get
            {
                return _IsWritable;
            }
            set
            {
                _IsWritable = value;
                OnPropertyChanged("IsWritable");
                // Makes WPF re-query the CanExecute predicates of the commands below, which depend
                // on IsWritable.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool ShowUploadProgress
        {
            get
            {
                return _ShowUploadProgress;
            }
            set
            {
                _ShowUploadProgress = value;
                OnPropertyChanged("ShowUploadProgress");
            }
        }

        public double UploadProgress
        {
            get
            {
                return _UploadProgress;
            }
            set
            {
                _UploadProgress = value;
                OnPropertyChanged("UploadProgress");
            }
        }

        public long ProgressPosition
        {
            get
            {
                return _ProgressPosition;
            }
            set
            {
                _ProgressPosition = value;
                OnPropertyChanged("ProgressPosition");
            }
        }
        public long ProgressLength
        {
            get
            {
                return _ProgressLength;
            }
            set
            {
                _ProgressLength = value;
                OnPropertyChanged("ProgressLength");
            }
        }

        public ThumbnailSizes IconSize
        {
            get
            {
                return _IconSize;
            }
            set
            {
                _IconSize = value;
                OnPropertyChanged("IconSize");
                // IconSizeInt is derived from IconSize, so both notifications are raised.
                OnPropertyChanged("IconSizeInt");
            }
        }
        public int IconSizeInt
        {
            get
            {
                // The enum value is used directly as the numeric size.
                return (int)_IconSize;
            }
        }

        public bool IsInNameEditMode
        {
            get
            {
                return _IsInNameEditMode;
            }
            set
            {
                _IsInNameEditMode = value;
                OnPropertyChanged("IsInNameEditMode");
            }
        }

        private ISmartDataGrid _DocDataGrid;
        public ISmartDataGrid DocDataGrid
        {
            get
            {
                return _DocDataGrid;
            }
            set
            {
                _DocDataGrid = value;
                OnPropertyChanged("DocDataGrid");
            }
        }

        /// <summary>
        /// Each command getter builds a new RelayCommand on every access; the second lambda, where
        /// present, is the CanExecute predicate.
        /// </summary>
        public ICommand SelectFileCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    SelectFile(param as FolderTreeNode);

                }, (param) => IsWritable);
            }
        }

        public ICommand PasteFileCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    PasteFile();

                }, (param) => IsWritable);
            }
        }

        /// <summary>
        /// Copy and open have no CanExecute predicate, so they stay available when the tree is
        /// read-only.
        /// </summary>
        public ICommand CopyFileCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    CopyFile(param as Document);

                });
            }
        }

        public ICommand OpenFileCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    OpenDocument(param);

                });
            }
        }
        public ICommand EditFileCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    EditDocument(param);

                }, (param) => IsWritable);
            }
        }
        public ICommand DeleteFileCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    DeleteDocument(param as Document);

                }, (param) => IsWritable);
            }
        }
        public ICommand RenameFileCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    RenameDocument(param as Document);

                }, (param) => IsWritable);
            }
        }
        /// <summary>
        /// Predefined folders and parameters that are not folder nodes disable delete and rename;
        /// the action methods repeat these checks.
        /// </summary>
        public ICommand DeleteFolderCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    DeleteFolder(param as FolderTreeNode);

                }, (param) => IsWritable && (param as FolderTreeNode) != null && !(param as FolderTreeNode).IsPredefined);
            }
        }
        public ICommand RenameFolderCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    RenameFolder(param as FolderTreeNode);

                }, (param) => IsWritable && (param as FolderTreeNode) != null && !(param as FolderTreeNode).IsPredefined);
            }
        }
        /// <summary>
        /// Any non-null parameter enables this, so predefined folders can also receive subfolders.
        /// </summary>
        public ICommand NewSubFolderCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    NewSubFolder(param as FolderTreeNode);

                }, (param) => IsWritable && param != null);
            }
        }
        /// <summary>
        /// Enabled only for a writable tree and documents whose extension is in
        /// PhotoFileExtensions.
        /// </summary>
        public ICommand SetAsProfilePhotoCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    SetAsProfilePhoto(param as Document);

                }, (param) => CanSetAsProfilePhoto(param as Document));
            }
        }

        /// <summary>
        /// Converts transferred bytes to a percentage rounded to one decimal; pos 512 with len 2048
        /// gives 25.0. With len 0 the double division yields NaN or infinity instead of throwing.
        /// UploadProgress is set only when the rounded value changes, which limits notifications
        /// for small steps, while position and length are always pushed.
        /// </summary>
        private void progressEvent(long pos, long len)
        {
            double progress = Math.Round(((double)pos) / ((double)len) * 100.0, 1);
            if (progress != UploadProgress)
            {
                UploadProgress = progress;
            }
            ProgressPosition = pos;
            ProgressLength = len;
        }

        private void UserConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DocumentThumbnailSize")
            {
                // Reads the new size from Model.Instance.UserConfig rather than from sender.
                IconSize = Model.Instance.UserConfig.DocumentThumbnailSize;
            }
        }

        /// <summary>
        /// Lets the user pick one file, uploads it and places the new document under parentNode.
        /// The main window is disabled during the upload, and the finally block re-enables it and
        /// hides progress even when the upload throws; errors are shown in a message box. A
        /// cancelled dialog or a null upload result adds nothing.
        /// </summary>
        private async void SelectFile(FolderTreeNode parentNode)
        {
            if (parentNode == null)
            {
                return;
            }
            OpenFileDialog ofd = new OpenFileDialog();
            bool? res = ofd.ShowDialog();
            if (res == true)
            {
                string fileToUpload = ofd.FileName;

                ShowUploadProgress = true;
                Model.Instance.MainWindow.IsEnabled = false;
                try
                {
                    FileReference fileRef = await Model.Instance.Client.UploadFile2Async(fileToUpload, null, null, progressEvent);
                    if (fileRef != null)
                    {
                        Document doc = new Document();
                        doc.DocumentType = "";
                        doc.FileReferenceID = fileRef.FileReferenceID;
                        doc.FileReference = fileRef;
                        // Documents uploaded into a confidential folder get the flag; an existing
                        // flag is not cleared.
                        if (parentNode.IsConfidential)
                        {
                            doc.FileReference.IsConfidential = true;
                        }
                        // Both the flat collection and the tree node must receive the document,
                        // because the Documents setter only rebuilds on replacement.
                        Documents.Add(doc);
                        parentNode.Documents.Add(doc);
                        // Rewrites VirtualFolder for every document in parentNode and its
                        // subfolders.
                        parentNode.UpdateDocumentPath();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    ShowUploadProgress = false;
                    Model.Instance.MainWindow.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Depth-first search for the selected folder starting at the "/" folder. When nothing is
        /// selected it returns the "/" folder, and returns null only when the tree is empty.
        /// Because the recursive calls fall back to the "/" folder as well, each result is checked
        /// again for IsSelected before it is accepted.
        /// </summary>
        private FolderTreeNode SelectedFolder(FolderTreeNode node = null)
        {
            if (node == null)
            {
                node = (_Root.SubFolders.Count > 0) ? _Root.SubFolders[0] : null;
            }
            if (node == null)
            {
                return null;
            }
            if (node.IsSelected)
            {
                return node;
            }
            foreach (FolderTreeNode subNode in node.SubFolders)
            {
                FolderTreeNode selNode = SelectedFolder(subNode);
                if (selNode != null)
                {
                    if (selNode.IsSelected)
                    {
                        return selNode;
                    }
                }
            }
            return (_Root.SubFolders.Count > 0) ? _Root.SubFolders[0] : null;
        }

        /// <summary>
        /// Pastes clipboard content as uploaded files into the currently selected folder, not into
        /// the command parameter, using the same disable, progress and error handling as
        /// SelectFile.
        /// </summary>
        private async void PasteFile()
        {
            FolderTreeNode selectedNode = SelectedFolder();
            if (selectedNode == null)
            {
                return;
            }

            ShowUploadProgress = true;
            Model.Instance.MainWindow.IsEnabled = false;
            try
            {
                IEnumerable<FileReference> result = await FileManager.Instance.ClipboardPaste(null, progressEvent);
                foreach (FileReference fileRef in result)
                {
                    Document doc = new Document();
                    doc.DocumentType = "";
                    doc.FileReferenceID = fileRef.FileReferenceID;
                    doc.FileReference = fileRef;
                    Documents.Add(doc);
                    selectedNode.Documents.Add(doc);
                }
                // Called once, after all pasted documents have been added.
                selectedNode.UpdateDocumentPath();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ShowUploadProgress = false;
                Model.Instance.MainWindow.IsEnabled = true;
            }
        }

        private void CopyFile(Document doc)
        {
            if (doc != null)
            {
                // Passes only the FileReference to the file manager; PasteFile later builds new
                // Document objects from the pasted references.
                FileManager.Instance.ClipboardCopy(doc.FileReference);
            }
        }

        /// <summary>
        /// Removes the document from the flat list and from whichever tree node holds it;
        /// IsWritable is checked here as well as in the command.
        /// </summary>
        private void DeleteDocument(Document doc)
        {
            if (doc != null && IsWritable)
            {
                Documents.Remove(doc);
                Root.RemoveDocument(doc);
            }
        }
        /// <summary>
        /// Looks the document up in Documents by FileReferenceID, so the dialog edits the instance
        /// held in the flat collection; with duplicates the last match is used. Nothing happens
        /// when no instance matches.
        /// </summary>
        private void RenameDocument(Document document)
        {
            if (document != null && document.FileReference != null)
            {
                Document doc = null;
                foreach (Document d in Documents)
                {
                    if (d.FileReferenceID == document.FileReferenceID)
                        doc = d;
                }
                if (doc != null)
                {
                    RenameDocument rn = new RenameDocument();
                    // Centers the modal rename dialog over the main window.
                    rn.Owner = Model.Instance.MainWindow;
                    rn.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    rn.ShowDialog(doc);
                }
            }
        }

        private async void OpenDocument(object document)
        {
            Document doc = document as Document;
            if (doc != null && doc.FileReference != null)
            {
                await FileManager.Instance.OpenFile(doc.FileReference);
            }
        }

        private void EditDocument(object document)
        {
            Document doc = document as Document;
            if (doc != null && doc.FileReference != null)
            {
                FileManager.Instance.EditFile(doc.FileReference);
            }
        }

        /// <summary>
        /// Deletes a non-predefined folder with its whole subtree. When the subtree holds documents
        /// the user must confirm first, and the prompt shows the count from DocumentCountInTree.
        /// </summary>
        private void DeleteFolder(FolderTreeNode node)
        {
            if (node != null && !node.IsPredefined && IsWritable)
            {
                bool canDeleteFolder = false;
                if (node.DocumentCountInTree > 0)
                {
                    if (MessageBox.Show($"Im ausgewählten Ordner liegen {node.DocumentCountInTree} Dokumente.\r\nWollen Sie den Ordner inklusive dieser Dokumente löschen?", "Ordner löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        canDeleteFolder = true;
                    }
                }
                else
                {
                    canDeleteFolder = true;
                }
                if (canDeleteFolder)
                {
                    // The removed node keeps its Parent reference, because the parent's
                    // CollectionChanged handler reassigns Parent only for the children that
                    // remain, so node.Parent is still usable on the next lines.
                    node.Parent.SubFolders.Remove(node);
                    // Documents in the removed subtree are dropped from the flat collection too;
                    // otherwise they would reappear on the next rebuild.
                    RemoveSubDocuments(node);
                    // Moves the selection to the parent, a folder still in the tree.
                    node.Parent.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// Recursively removes each document of node and its subfolders from the flat Documents
        /// collection; the tree nodes themselves are left untouched.
        /// </summary>
        private void RemoveSubDocuments(FolderTreeNode node)
        {
            foreach (Document doc in node.Documents)
            {
                Documents.Remove(doc);
            }
            foreach (FolderTreeNode subFolder in node.SubFolders)
            {
                RemoveSubDocuments(subFolder);
            }
        }
        /// <summary>
        /// Only switches on the shared name edit mode; the node argument is used just for the
        /// checks.
        /// </summary>
        private void RenameFolder(FolderTreeNode node)
        {
            if (node != null && !node.IsPredefined && IsWritable)
            {
                IsInNameEditMode = true;
            }
        }
        private void NewSubFolder(FolderTreeNode node)
        {
            if (node != null && IsWritable)
            {
                // The new folder gets a fixed default name, is sorted among its siblings and
                // becomes the selection.
                FolderTreeNode subNode = new FolderTreeNode("Neuer Ordner");
                node.SubFolders.Add(subNode);
                node.SortFolders(false);
                node.IsExpanded = true;
                subNode.IsSelected = true;
                // Edit mode is queued at ApplicationIdle priority so it takes effect after the
                // dispatcher has handled the new node and its selection.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsInNameEditMode = true;
                }), DispatcherPriority.ApplicationIdle);
            }
        }
        /// <summary>
        /// Requires a writable tree and a document whose lower-cased FileReference extension is one
        /// of PhotoFileExtensions.
        /// </summary>
        private bool CanSetAsProfilePhoto(Document doc)
        {
            return IsWritable && doc != null && doc.FileReference != null && PhotoFileExtensions.Contains(doc.FileReference.FileExtension.ToLower());
        }
        /// <summary>
        /// Makes doc the only default profile photo: any document currently typed
        /// "profile_foto,default" is demoted to "profile_foto" before doc is marked. The
        /// ProfilePhotoChanged command, if set and executable, then runs with a null parameter so
        /// its owner can react.
        /// </summary>
        public void SetAsProfilePhoto(Document doc)
        {
            if (!CanSetAsProfilePhoto(doc))
            {
                return;
            }
            foreach (Document d in Documents)
            {
                if (d.DocumentType.Equals("profile_foto,default"))
                    d.DocumentType = "profile_foto";
            }
            doc.DocumentType = "profile_foto,default";
            if (_profilePhotoChanged != null && _profilePhotoChanged.CanExecute(null))
            {
                _profilePhotoChanged.Execute(null);
            }
        }
        /// <summary>
        /// Optional command supplied from outside; no change notification is raised when it is
        /// replaced.
        /// </summary>
        public ICommand ProfilePhotoChanged
        {
            get
            {
                return _profilePhotoChanged;
            }
            set
            {
                _profilePhotoChanged = value;
            }
        }

        /// <summary>
        /// Moves a document between two tree nodes only; the flat Documents list is unchanged.
        /// Adding to newNode raises its CollectionChanged, which rewrites the document's
        /// VirtualFolder to newNode's path. Moving into a confidential folder sets the flag, and
        /// moving out does not clear it.
        /// </summary>
        public void MoveDocument(FolderTreeNode oldNode, FolderTreeNode newNode, Document doc)
        {
            oldNode.Documents.Remove(doc);
            newNode.Documents.Add(doc);
            if (newNode.IsConfidential)
            {
                doc.FileReference.IsConfidential = true;
            }
        }
        /// <summary>
        /// Re-parents a folder. Adding it to newParent's SubFolders sets its Parent, which rewrites
        /// VirtualFolder for every document in the moved subtree. Only the direct children of
        /// newParent are re-sorted.
        /// </summary>
        public void MoveFolder(FolderTreeNode node, FolderTreeNode newParent)
        {
            node.Parent.SubFolders.Remove(node);
            newParent.SubFolders.Add(node);
            newParent.SortFolders(false);
        }
        /// <summary>
        /// Uploads dropped files into targetNode. Each result carries a relative path; a non-empty
        /// one is appended to targetNode's path and resolved through GetParentFolder, which creates
        /// folders as needed. For a target path "A" and a file path "x/y", the lookup path is
        /// "A/x/y", so the document lands in folder y under A/x. Each document gets the target's
        /// confidential flag, including documents placed in newly created subfolders.
        /// </summary>
        public async Task DropFiles(DragEventArgs e, FolderTreeNode targetNode)
        {
            ShowUploadProgress = true;
            Model.Instance.MainWindow.IsEnabled = false;
            try
            {
                IEnumerable<FileReferenceWithPath> result = await FileManager.Instance.DropFiles(e, true, null, null, progressEvent);
                foreach (FileReferenceWithPath fileRef in result)
                {
                    Document doc = new Document();
                    doc.DocumentType = "";
                    doc.FileReferenceID = fileRef.FileReference.FileReferenceID;
                    doc.FileReference = fileRef.FileReference;
                    if (targetNode.IsConfidential)
                    {
                        doc.FileReference.IsConfidential = true;
                    }
                    if (fileRef.Path != "")
                    {
                        FolderTreeNode node = GetParentFolder(targetNode.GetPath() + "/" + fileRef.Path);
                        node.Documents.Add(doc);
                    }
                    else
                    {
                        targetNode.Documents.Add(doc);
                    }
                    Documents.Add(doc);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ShowUploadProgress = false;
                Model.Instance.MainWindow.IsEnabled = true;
            }
            // These lines run after the finally block, so paths are updated and folders sorted
            // even when the upload failed.
            targetNode.UpdateDocumentPath();
            Root.SortFolders();
        }
    }

    /// <summary>
    /// Folder node holding its documents and subfolders. Parent links are kept by the SubFolders
    /// collection handler, and a node's path is built from its chain of Names, so structural and
    /// name changes rewrite the VirtualFolder of the affected documents.
    /// </summary>
    public class FolderTreeNode : PropertyNotifyBase
    {
        private ObservableCollectionEx<FolderTreeNode> _SubFolders = new ObservableCollectionEx<FolderTreeNode>();
        public ObservableCollectionEx<FolderTreeNode> SubFolders
        {
            get
            {
                return _SubFolders;
            }
        }
        private ObservableCollectionEx<Document> _Documents = new ObservableCollectionEx<Document>();
        public ObservableCollectionEx<Document> Documents
        {
            get
            {
                return _Documents;
            }
        }
        private bool _isExpanded = true;
        private string _Name;
        private bool _isSelected = false;
        private FolderTreeNode _parent;
        public FolderTreeNode(string name)
        {
            _Name = name;
            Documents.CollectionChanged += Documents_CollectionChanged;
            SubFolders.CollectionChanged += SubFolders_CollectionChanged;
        }

        /// <summary>
        /// On any change to SubFolders, reassigns Parent for every remaining child; each assignment
        /// rewrites the VirtualFolder of that child's documents and subtree.
        /// </summary>
        private void SubFolders_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (FolderTreeNode node in SubFolders)
            {
                node.Parent = this;
            }
        }
        /// <summary>
        /// Any add or remove refreshes HasDocuments and rewrites VirtualFolder for this node's
        /// documents and its subtree.
        /// </summary>
        private void Documents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("HasDocuments");
            UpdateDocumentPath();
        }
        /// <summary>
        /// Empties the children depth-first before emptying this node, so nested nodes do not keep
        /// their documents.
        /// </summary>
        public void Clear()
        {
            foreach (FolderTreeNode node in SubFolders)
            {
                node.Clear();
            }
            _SubFolders.Clear();
            _Documents.Clear();
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            // Renaming rewrites VirtualFolder for documents in this node and below, since their
            // paths include this name.
            set
            {
                _Name = value;
                UpdateDocumentPath();
                OnPropertyChanged("Name");
            }
        }
        public bool IsPredefined
        {
            get;
            set;
        }
        /// <summary>
        /// Set by RebuildTree for configured folders; read when documents are uploaded, dropped or
        /// moved into the folder.
        /// </summary>
        public bool IsConfidential
        {
            get;
            set;
        }
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public bool HasDocuments
        {
            get
            {
                return _Documents.Count > 0;
            }
        }
        public FolderTreeNode Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
                OnPropertyChanged("Parent");
                UpdateDocumentPath();
            }
        }
        /// <summary>
        /// Writes GetPath() into the VirtualFolder of each document here and recurses into all
        /// subfolders, so the cost grows with the size of the subtree.
        /// </summary>
        public void UpdateDocumentPath()
        {
            foreach (Document doc in Documents)
            {
                doc.VirtualFolder = GetPath();
            }
            foreach (FolderTreeNode node in SubFolders)
            {
                node.UpdateDocumentPath();
            }
        }
        /// <summary>
        /// Builds the path by climbing Parent links up to, but not including, the parentless holder
        /// node, skipping the "/" folder's name. For folder B under A under "/", the list is B, A,
        /// reversed to "A/B"; the "/" folder itself yields "". Paths therefore have no leading or
        /// trailing slash.
        /// </summary>
        public string GetPath()
        {
            List<string> paths = new List<string>();
            FolderTreeNode node = this;
            while (node.Parent != null)
            {
                if (node.Name != "/")
                {
                    paths.Add(node.Name);
                }
                node = node.Parent;
            }
            paths.Reverse();
            return string.Join("/", paths);
        }

        /// <summary>
        /// True when node is a descendant at any depth, not only a direct child; a node is not
        /// reported as its own child.
        /// </summary>
        public bool IsChildren(FolderTreeNode node)
        {
            if (SubFolders.Contains(node))
            {
                return true;
            }
            foreach (FolderTreeNode subFolder in SubFolders)
            {
                if (subFolder.IsChildren(node))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes doc from this node if it holds it; otherwise searches all subfolders, and the
        /// search goes on in later siblings even after one of them has removed it.
        /// </summary>
        public void RemoveDocument(Document doc)
        {
            if (Documents.Contains(doc))
            {
                Documents.Remove(doc);
            }
            else
            {
                foreach (FolderTreeNode subFolder in SubFolders)
                {
                    subFolder.RemoveDocument(doc);
                }
            }
        }

        /// <summary>
        /// Counts the documents in this node and in every descendant.
        /// </summary>
        public int DocumentCountInTree
        {
            get
            {
                int count = _Documents.Count;
                foreach (FolderTreeNode node in SubFolders)
                {
                    count += node.DocumentCountInTree;
                }
                return count;
            }
        }

        /// <summary>
        /// Orders subfolders by Name using string.CompareTo, a culture-sensitive comparison; with
        /// recursive set to false only the direct children are sorted.
        /// </summary>
        public void SortFolders(bool recursive = true)
        {
            SubFolders.Sort((FolderTreeNode a, FolderTreeNode b) =>
            {
                return a.Name.CompareTo(b.Name);
            });
            if (recursive)
            {
                foreach (FolderTreeNode subFolder in SubFolders)
                {
                    subFolder.SortFolders();
                }
            }
        }
    }
}
