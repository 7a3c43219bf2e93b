/*
 * Shows the list of Document entries bound through Documents and lets the user add, copy, open,
 * edit, rename and delete them, or mark one as the profile picture. New documents arrive in three
 * ways: the file dialog, a clipboard paste and drag-and-drop. Each path uploads through the client
 * or FileManager, reports progress through progressEvent into the progress properties, and appends
 * a new Document with an empty DocumentType. During an upload ShowUploadProgress is true and the
 * main window is disabled, and finally blocks undo both. Commands are created lazily and most can
 * only run while IsWritable is true; the static lastDragSource stops a control from accepting a
 * drag that it started itself.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ElneRel.SmartDispo.Client;
using System.Collections.ObjectModel;
using WWS.Common;
using System.Windows.Input;
using System.Linq;
using Infragistics.Windows.DataPresenter;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für DocumentsControl.xaml
    /// </summary>
    public partial class DocumentsControl : UserControl
    {
        /// <summary>
        /// Eigenschaft für Dokumentenliste
        /// </summary>
        public static readonly DependencyProperty DocumentsProperty =
            DependencyProperty.Register("Documents", typeof(ObservableCollection<Document>), typeof(DocumentsControl));

        /// <summary>
        /// Für Überschrift der Documents
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(DocumentsControl), new PropertyMetadata("Dokumente:"));

        /// <summary>
        /// steuert ob besonderes Menü angezeigt wird, ob Löschen etc. möglich ist
        /// </summary>
        public static readonly DependencyProperty IsWritableProperty =
            DependencyProperty.Register("IsWritable", typeof(bool), typeof(DocumentsControl), new PropertyMetadata((PropertyChangedCallback)null));


        /// <summary>
        /// Steuert, ob der Upload-Fortschritt angezeigt wird
        /// </summary>
        public static readonly DependencyProperty ShowUploadProgressProperty =
            DependencyProperty.Register("ShowUploadProgress", typeof(bool), typeof(DocumentsControl), new PropertyMetadata(false));

        /// <summary>
        /// Aktueller Prozentsatz im Upload Prozess
        /// </summary>
        public static readonly DependencyProperty UploadProgressProperty =
            DependencyProperty.Register("UploadProgress", typeof(double), typeof(DocumentsControl), new PropertyMetadata(0D));

        /// <summary>
        /// Aktuelle Position des Uploads
        /// </summary>
        public static readonly DependencyProperty ProgressPositionProperty =
            DependencyProperty.Register("ProgressPosition", typeof(long), typeof(DocumentsControl), new PropertyMetadata(0L));

        /// <summary>
        /// Gesamtlänge des Uploads
        /// </summary>
        public static readonly DependencyProperty ProgressLengthProperty =
            DependencyProperty.Register("ProgressLength", typeof(long), typeof(DocumentsControl), new PropertyMetadata(0L));

        /// <summary>
        /// Eigenschaft für die Größe der angezeigten Dokument-Icons
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty =
               DependencyProperty.Register("IconSize", typeof(ThumbnailSizes), typeof(DocumentsControl), new PropertyMetadata(ThumbnailSizes.Size24));

        /// <summary>
        /// Subscribes to the shared user configuration so that IconSize follows the
        /// DocumentThumbnailSize setting. Until that setting changes, IconSize keeps its registered
        /// default Size24 or whatever value a binding supplies.
        /// </summary>
        public DocumentsControl()
        {
            InitializeComponent();
            Model.Instance.UserConfig.PropertyChanged += UserConfig_PropertyChanged;
        }

        private void UserConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every other configuration change is ignored, and the property name is compared as a
            // literal string.
            if (e.PropertyName == "DocumentThumbnailSize")
            {
                IconSize = Model.Instance.UserConfig.DocumentThumbnailSize;
            }
        }


        /// <summary>
        /// Progress callback handed to all three upload paths. It receives bytes done and total
        /// bytes, and turns them into a percentage plus the raw values for display.
        /// </summary>
        private void progressEvent(long pos, long len)
        {
            // Rounded to one decimal: pos 512 and len 2048 give 25.0, and pos 1 and len 3 give
            // 33.3. Because this is double division, a len of 0 yields NaN or infinity instead of
            // throwing.
            var percent = Math.Round((double)pos / (double)len * 100, 1);
            // The percentage is written only when its rounded value changes, so many small chunks
            // cause few UploadProgress updates. Position and length are still written on every
            // call.
            if (percent != UploadProgress)
            {
                UploadProgress = percent;
            }
            ProgressPosition = pos;
            ProgressLength = len;
        }

        /// <summary>
        /// Lets the user pick one file, uploads it and appends it as a new document.
        /// </summary>
        private async void btSelectFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlgOpenFile = new Microsoft.Win32.OpenFileDialog();
            bool? result = dlgOpenFile.ShowDialog();
            // Only a confirmed dialog starts an upload; false and null (cancelled or closed) do
            // nothing.
            if (result == true)
            {
                // Upload document
                string filename = dlgOpenFile.FileName;
                ShowUploadProgress = true;
                // The whole main window stays disabled until the await returns, so no other edit
                // can happen while the upload runs. It is re-enabled after the upload finishes,
                // whether or not it succeeded.
                Model.Instance.MainWindow.IsEnabled = false;
                try
                {
                    // A null result adds nothing and shows no message.
                    var file = await Model.Instance.Client.UploadFile2Async(filename, null, null, progressEvent);
                    if (file != null)
                    {
                        var neuDocument = new Document();
                        // An empty DocumentType means the document is not the profile picture;
                        // defProfilePic and IsPic rely on this.
                        neuDocument.DocumentType = "";
                        neuDocument.FileReferenceID = file.FileReferenceID;
                        neuDocument.FileReference = file;

                        Documents.Add(neuDocument);
                    }
                }
                catch (Exception ex)
                {
                    // This also catches a failing Documents.Add, for example when no collection
                    // was assigned. The user sees only the message text.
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
        /// Has no default value, so the owner must bind or assign a collection before any add path
        /// runs.
        /// </summary>
        public ObservableCollection<Document> Documents
        {
            get { return (ObservableCollection<Document>)GetValue(DocumentsProperty); }
            set { SetValue(DocumentsProperty, value); }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Defaults to false, which makes the control read-only unless it is set. It gates the
        /// paste, edit, delete, rename and profile-picture commands, drag acceptance and the
        /// double-click action.
        /// </summary>
        public bool IsWritable
        {
            get { return (bool)GetValue(IsWritableProperty); }
            set { SetValue(IsWritableProperty, value); }
        }

        public bool ShowUploadProgress
        {
            get { return (bool)GetValue(ShowUploadProgressProperty); }
            set { SetValue(ShowUploadProgressProperty, value); }
        }

        /// <summary>
        /// Percentage from 0 to 100 with one decimal, as computed in progressEvent.
        /// </summary>
        public double UploadProgress
        {
            get { return (double)GetValue(UploadProgressProperty); }
            set { SetValue(UploadProgressProperty, value); }
        }
        public long ProgressPosition
        {
            get { return (long)GetValue(ProgressPositionProperty); }
            set { SetValue(ProgressPositionProperty, value); }
        }

        public long ProgressLength
        {
            get { return (long)GetValue(ProgressLengthProperty); }
            set { SetValue(ProgressLengthProperty, value); }
        }

        /// <summary>
        /// Die Größe der angezeigten Dokument-Icons
        /// </summary>
        public ThumbnailSizes IconSize
        {
            get { return (ThumbnailSizes)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }

        private ICommand pasteFileCommand;
        /// <summary>
        /// Built on first access and cached in the field. Its can-execute delegate reads IsWritable
        /// each time it is queried, so it follows later changes to that property.
        /// </summary>
        public ICommand PasteFileCommand
        {
            get
            {
                if (pasteFileCommand == null)
                {
                    pasteFileCommand = new RelayCommand(param => this.pasteFile(), param => this.IsWritable);
                }
                return pasteFileCommand;
            }
        }

        private ICommand _CopyFileCommand;
        public ICommand CopyFileCommand
        {
            get
            {
                if (_CopyFileCommand == null)
                {
                    // No can-execute delegate is given, so copying stays available when the
                    // control is read-only.
                    _CopyFileCommand = new RelayCommand(param => this.copyFile());
                }
                return _CopyFileCommand;
            }
        }


        private ICommand _OpenFileCommand;
        public ICommand OpenFileCommand
        {
            get
            {
                if (_OpenFileCommand == null)
                {
                    // Also has no can-execute delegate, so opening works when read-only; the
                    // parameter is expected to be a Document row.
                    _OpenFileCommand = new RelayCommand(param => this.OpenDocument(param));
                }
                return _OpenFileCommand;
            }
        }

        private ICommand _EditFileCommand;
        public ICommand EditFileCommand
        {
            get
            {
                if (_EditFileCommand == null)
                {
                    _EditFileCommand = new RelayCommand(param => this.EditDocument(param), param => this.IsWritable);
                }
                return _EditFileCommand;
            }
        }

        private ICommand _DeleteFileCommand;
        public ICommand DeleteFileCommand
        {
            get
            {
                if (_DeleteFileCommand == null)
                {
                    // The command parameter is ignored; deleteDocument works on the grid's current
                    // selection.
                    _DeleteFileCommand = new RelayCommand(param => this.deleteDocument(), param => this.IsWritable);
                }
                return _DeleteFileCommand;
            }
        }


        private ICommand _RenameFileCommand;
        public ICommand RenameFileCommand
        {
            get
            {
                if (_RenameFileCommand == null)
                {
                    _RenameFileCommand = new RelayCommand(param => this.renameDocument(param as Document), param => this.IsWritable);
                }
                return _RenameFileCommand;
            }
        }

        private ICommand _DefineProfilePicCommand;
        public ICommand DefineProfilePicCommand
        {
            get
            {
                if (_DefineProfilePicCommand == null)
                {
                    // Available only for writable JPG, JPEG or PNG documents that are not already
                    // the profile picture, as decided by IsPic.
                    _DefineProfilePicCommand = new RelayCommand(param => this.defProfilePic(param as Document), param => this.IsPic(param as Document));
                }
                return _DefineProfilePicCommand;
            }
        }




        /// <summary>
        /// Runs the same progress and disable pattern as the file dialog, and adds one Document for
        /// every file reference returned from the clipboard paste.
        /// </summary>
        private async void pasteFile()
        {
            ShowUploadProgress = true;
            Model.Instance.MainWindow.IsEnabled = false;
            try
            {
                var files = await FileManager.Instance.ClipboardPaste(null, progressEvent);
                foreach (var file in files)
                {
                    var neuDocument = new Document();
                    neuDocument.DocumentType = "";
                    neuDocument.FileReferenceID = file.FileReferenceID;
                    neuDocument.FileReference = file;

                    Documents.Add(neuDocument);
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

        /// <summary>
        /// Copies only the single current selection; if nothing is selected or the item is not a
        /// Document, nothing happens.
        /// </summary>
        private void copyFile()
        {
            Document document = dgDocuments.SelectedDataItem as Document;
            if (document != null)
            {
                FileManager.Instance.ClipboardCopy(document.FileReference);
            }
        }


        private void deleteDocument()
        {
            // The check is repeated here, besides the command's can-execute, so a direct call also
            // respects read-only mode.
            if (IsWritable == false)
                return;
            // delete
            if (dgDocuments.SelectedDataItems != null && dgDocuments.SelectedDataItems.Length > 0)
            {
                // Takes a snapshot of the selection before removing, so removals cannot affect the
                // items being enumerated. Items are removed only from the Documents collection;
                // the file itself is not touched here.
                foreach (Document document in dgDocuments.SelectedDataItems.Cast<Document>().ToList())
                {
                    Documents.Remove(document);
                }
            }
        }

        // rename
        private void renameDocument(Document document)
        {
            // Looks up the document in Documents by FileReferenceID and opens the rename window
            // for the entry it finds.
            if (document != null && document.FileReference != null)
            {
                Document source_document = null;
                foreach (var d in Documents)
                {
                    // The loop does not stop at a match, so when several entries share an ID, the
                    // last one is renamed.
                    if (d.FileReferenceID == document.FileReferenceID)
                        source_document = d;
                }
                if (source_document != null)
                {
                    RenameDocument w = new RenameDocument();
                    w.Owner = Model.Instance.MainWindow;
                    w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // The window is centred over the main window and receives the matched document
                    // from Documents rather than the command parameter.
                    w.ShowDialog(source_document);
                }
            }
        }
        /// <summary>
        /// Can-execute test for the profile-picture command. It returns true only when the document
        /// exists, the control is writable, the document is not already marked, and its file has an
        /// image extension.
        /// </summary>
        private bool IsPic(Document document)
        {
            if (document == null)
                return false;
            if (IsWritable == false)
                return false;
            if (!string.IsNullOrEmpty(document.DocumentType))
            {
                // The marker is compared case-insensitively here, so a value such as
                // "Profile_Foto,Default" also counts as already marked.
                if (document.DocumentType.ToLower().Equals("profile_foto,default"))
                {
                    return false;
                }
            }
            if (document.FileReference == null)
                return false;
            if (string.IsNullOrEmpty(document.FileReference.FileExtension))
                return false;
            // The extension is upper-cased before matching: ".jpg" becomes ".JPG" and returns
            // true, while ".gif" or ".pdf" falls through to false.
            var extension = document.FileReference.FileExtension.ToUpper();
            switch (extension)
            {
                case ".JPG":
                case ".JPEG":
                case ".PNG":
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Moves the profile-picture marker to the given document. It is first cleared from every
        /// entry that carries it, then set on the target, so afterwards no other entry holds
        /// exactly that value.
        /// </summary>
        private void defProfilePic(Document document)
        {
            if (document != null)
            {
                Document source_document = document;
                if (source_document.FileReference != null)
                {
                    foreach (var d in Documents)
                    {
                        // This comparison is case-sensitive, unlike the one in IsPic, so only an
                        // exact "profile_foto,default" is cleared.
                        if (d.DocumentType != null && d.DocumentType.Equals("profile_foto,default"))
                        {
                            d.DocumentType = "";
                        }
                    }
                    source_document.DocumentType = "profile_foto,default";
                }
            }
        }

        /// <summary>
        /// Opens the file of a Document row through FileManager; a null argument, a non-Document
        /// argument or a missing FileReference does nothing.
        /// </summary>
        private async void OpenDocument(object document)
        {
            Document doc = document as Document;
            if (doc != null && doc.FileReference != null)
            {
                await FileManager.Instance.OpenFile(doc.FileReference);
            }
        }
        /// <summary>
        /// Hands the file to FileManager for editing, with the same null and type guards as
        /// OpenDocument.
        /// </summary>
        private void EditDocument(object document)
        {
            Document doc = document as Document;
            if (doc != null && doc.FileReference != null)
            {
                FileManager.Instance.EditFile(doc.FileReference);
            }
        }

        /// <summary>
        /// Decides the drag cursor. Copy is offered only when the control is writable, the drag did
        /// not start in this control, and the data holds file paths (FileDrop) or a
        /// "FileGroupDescriptor" entry.
        /// </summary>
        private void lvDocuments_DragOver(object sender, DragEventArgs e)
        {
            if (IsWritable && lastDragSource != this && (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent("FileGroupDescriptor")))
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                // Handled is set in both branches, so the effect chosen here is the one shown.
                e.Handled = true;
            }
        }

        private void lvDocuments_DragEnter(object sender, DragEventArgs e)
        {

        }

        private void lvDocuments_DragLeave(object sender, DragEventArgs e)
        {

        }

        /// <summary>
        /// Uploads dropped files and appends each as a new document, using the same progress and
        /// disable pattern as the other add paths.
        /// </summary>
        private async void lvDocuments_Drop(object sender, DragEventArgs e)
        {
            if (IsWritable && lastDragSource != this)
            {
                base.OnDrop(e);
                ShowUploadProgress = true;
                Model.Instance.MainWindow.IsEnabled = false;
                try
                {
                    // Unlike the upload and paste calls, each result here wraps its file
                    // reference, which is why FileReference is read from every item.
                    var files = await FileManager.Instance.DropFiles(e, false, null, null, progressEvent);
                    foreach (var fileInfo in files)
                    {
                        var doc = new Document();
                        doc.DocumentType = "";
                        doc.FileReferenceID = fileInfo.FileReference.FileReferenceID;
                        doc.FileReference = fileInfo.FileReference;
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
                // Marks the drop as handled only when it was accepted; rejected drops are left for
                // other handlers.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Record the start point for the DragDrop operation.
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">args of the mouse event</param>
        private void LvDocuments_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded in grid coordinates on the tunnelling preview event, so the start point is
            // stored before the grid processes the click.
            start = e.GetPosition(dgDocuments);
        }

        /// <summary>
        /// Mouse position of the last left-button press, compared against later moves to detect a
        /// drag.
        /// </summary>
        private Point start = new Point();
        /// <summary>
        /// Static, so it is shared by every DocumentsControl. It is non-null only while a drag
        /// started by one of these controls is running, which lets the drag and drop handlers
        /// reject drops onto the control that started the drag.
        /// </summary>
        private static object lastDragSource = null;

        /// <summary>
        /// Calculate the distance of the mouse cursor from the origin of the DragDrop operation
        /// </summary>
        /// <param name="sender">the source of the event</param>
        /// <param name="e">The mouse event args</param>
        private void LvDocuments_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(dgDocuments);
            // Distance from the press point; only its absolute size on each axis matters below.
            Vector diff = start - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts when movement on either axis exceeds the system minimum for that
                // axis, so small jitters during a click do not start one.
                if ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    // Without a selected row there is nothing to export, so no drag starts.
                    if (dgDocuments.SelectedDataItem == null)
                    {
                        return;
                    }
                    Document item = dgDocuments.SelectedDataItem as Document;
                    // The file is written to a temporary path so that drop targets receive an
                    // ordinary file path in FileDrop format.
                    var tempName = FileManager.Instance.GetTempFile(item.FileReference, false);
                    DataObject dataObject = new DataObject(DataFormats.FileDrop, new string[] { tempName });
                    lastDragSource = this;
                    // DoDragDrop blocks until the drop completes or is cancelled, so
                    // lastDragSource is reset only after the whole operation ends.
                    DragDrop.DoDragDrop(dgDocuments, dataObject, DragDropEffects.Copy);
                    lastDragSource = null;
                }
            }
        }

        /// <summary>
        /// Filter for the grid's collection view. A Document is shown when its confidentiality
        /// level is 0, or when the current user may access confidential documents.
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            var d = e.Item as Document;
            // Items that are not a Document leave Accepted unchanged.
            if (d != null)
            {
                e.Accepted =
                    d.FileReference.ConfidentialityLevel == 0 ||
                    Model.Instance.CurrentUserRights.CanAccessConfidentialDocuments;
            }
        }

        /// <summary>
        /// Edits the selected document when writable and opens it otherwise. With no selection both
        /// paths receive null and do nothing.
        /// </summary>
        private void DgDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsWritable)
                EditDocument(dgDocuments.SelectedDataItem);
            else
                OpenDocument(dgDocuments.SelectedDataItem);
        }
    }
}
