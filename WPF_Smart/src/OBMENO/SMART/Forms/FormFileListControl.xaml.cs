/*
 * Keeps a list of file attachments on a FormField. Each file becomes a new child Attribute holding
 * the file's ID, the etFileReference type and the FileReference, and is appended through
 * Field.Attribute.AddAttribute. Files come in from a file dialog plus upload, from clipboard
 * paste, or from drops on the list view lvDocuments, and every returned file is added. Open, edit
 * and copy take the row's Attribute as the command parameter, while delete acts on the list view's
 * current selection. Dragging a selected row out passes a temporary file path from FileManager to
 * WPF drag and drop; a static field marks the drag so the control rejects its own drop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.Client;

using WPF_Smart;

using WWS;
using WWS.Common;
using System.IO;
using System.Linq;

using Attribute = ElneRel.SmartDispo.BusinessObjects.Attribute;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Interaction logic for FormFileListControl.xaml
    /// </summary>
    public partial class FormFileListControl : UserControl
    {
        /// <summary>
        /// Static and shared by every list control. It holds the dragging instance only while
        /// DoDragDrop runs in LvDocuments_MouseMove, and the drag-over and drop handlers compare it
        /// with this.
        /// </summary>
        private static object lastDragSource = null;

        public FormFileListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null default with an empty change callback; the lists of attributes are reached through
        /// Field.Attribute each time a handler runs.
        /// </summary>
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register("Field", typeof(FormField), typeof(FormFileListControl), new PropertyMetadata(null, (DependencyObject o, DependencyPropertyChangedEventArgs e) =>
        {
        }));

        public FormField Field
        {
            get { return (FormField)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(FormFileListControl), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Defaults to ICON24, smaller than the single-file control's ICON64.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize", typeof(ThumbnailSizes), typeof(FormFileListControl), new PropertyMetadata(ThumbnailSizes.ICON24));

        public ThumbnailSizes IconSize
        {
            get { return (ThumbnailSizes)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }



        /// <summary>
        /// The filter offers documents first, then images, then all files; the combined document
        /// pair comes first and is preselected.
        /// </summary>
        private async void BtSelectFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            string filter;

            filter = "Dokumente (*.pdf;*.docx;*.doc;*.xslx;*.xls;*.odt)|*.pdf;*.docx;*.doc;*.xlsx;*.xls;*.odt|";
            filter += "PDF Dokumente (*.pdf)|*.pdf|";
            filter += "Word Dokumente (*.docx;*.doc)|*.docx;*.doc|";
            filter += "Excel Dokumente (*.xlsx;*.xls)|*.xlsx;*.xls|";
            filter += "Bild Datei (*.jpg;*.png;*.gif;*.bmp;*.tif)|*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.tif;*.tiff|";
            filter += "JPEG File Interchange Format (*.jpg)|*.jpg;*.jpeg|";
            filter += "Portable Network Graphics (*.png)|*.png|";
            filter += "Graphics Interchange Format (*.gif)|*.gif|";
            filter += "Windows Bitmap (*.bmp)|*.bmp|";
            filter += "Tagged Image File Format (*.tif)|*.tif;*.tiff|";
            filter += "Alle Dateien (*.*)|*.*";

            dlg.Filter = filter;

            // Cancelling the dialog (false or null) adds nothing.
            if (dlg.ShowDialog() == true)
            {
                string fullfilename = dlg.FileName;

                FileReference fileRef = await Model.Instance.Client.UploadFileAsync2(fullfilename);
                // A null upload result adds nothing, so no empty row appears in the list.
                if (fileRef == null)
                {
                    return;
                }

                // Each upload is appended as a new child Attribute; existing entries stay.
                Attribute attribute = new Attribute();
                attribute.EntityIDAttribute = fileRef.FileReferenceID;
                attribute.EntityTypeAttribute = EntityTypes.etFileReference;
                attribute.FileReference = fileRef;

                Field.Attribute.AddAttribute(attribute);
            }
        }


        private ICommand pasteFileCommand;

        public ICommand PasteFileCommand
        {
            get
            {
                if (pasteFileCommand == null)
                {
                    // Paste needs only the control not to be read-only.
                    pasteFileCommand = new RelayCommand(param => { pasteFile(); }, param => !IsReadOnly);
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
                    // No CanExecute predicate is passed. copyFile ignores any parameter that is
                    // not an Attribute with a FileReference.
                    _CopyFileCommand = new RelayCommand(param => { copyFile(param); });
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
                    // No predicate here either; opening only reads the file, and OpenDocument
                    // ignores unusable parameters.
                    _OpenFileCommand = new RelayCommand(param => { OpenDocument(param); });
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
                    // Edit is gated on IsReadOnly, and EditDocument checks it again.
                    _EditFileCommand = new RelayCommand(param => { EditDocument(param); }, param => !IsReadOnly);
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
                    // The command parameter is ignored; delete removes whatever rows are selected
                    // in lvDocuments.
                    _DeleteFileCommand = new RelayCommand(param => { deleteDocument(); }, param => !IsReadOnly);
                }
                return _DeleteFileCommand;
            }
        }



        private async void pasteFile()
        {
            // Called without a count, unlike the single-file control, which passes 1. Every
            // returned file becomes its own attribute, and an empty list adds nothing.
            List<FileReference> files = await FileManager.Instance.ClipboardPaste();
            foreach (FileReference file in files)
            {
                Attribute attribute = new Attribute();
                attribute.EntityIDAttribute = file.FileReferenceID;
                attribute.EntityTypeAttribute = EntityTypes.etFileReference;
                attribute.FileReference = file;

                Field.Attribute.AddAttribute(attribute);
            }
        }


        private void copyFile(object document)
        {
            // 'as' yields null for anything other than an Attribute, and the check below then does
            // nothing.
            Attribute att = document as Attribute;
            if ((att != null) && (att.FileReference != null))
                FileManager.Instance.ClipboardCopy(att.FileReference);
        }

        private void deleteDocument()
        {
            if (IsReadOnly)
                return;

            if ((lvDocuments.SelectedItems != null) && (lvDocuments.SelectedItems.Count > 0))
            {
                // The selection is copied into a list first, because removing items from
                // Attributes changes SelectedItems while it would otherwise be enumerated.
                foreach (Attribute attrib in lvDocuments.SelectedItems.Cast<Attribute>().ToList())
                {
                    Field.Attribute.Attributes.Remove(attrib);
                }
            }
        }

        /// <summary>
        /// A double-click edits when the control is editable and opens the file otherwise. Both
        /// methods ignore a null SelectedItem, such as a double-click on empty space.
        /// </summary>
        private void LvDocuments_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsReadOnly)
            {
                EditDocument(lvDocuments.SelectedItem);
            }
            else
            {
                OpenDocument(lvDocuments.SelectedItem);
            }
        }

        /// <summary>
        /// Works in read-only mode too, since opening only reads the file.
        /// </summary>
        private async void OpenDocument(object document)
        {
            Attribute att = document as Attribute;
            if ((att != null) && (att.FileReference != null))
            {
                FileReference fileRef = att.FileReference;
                await FileManager.Instance.OpenFile(fileRef);
            }
        }

        private void EditDocument(object document)
        {
            // Guard repeated from EditFileCommand, so direct callers such as the double-click
            // handler are covered as well.
            if (!IsReadOnly)
            {
                Attribute att = document as Attribute;
                if ((att != null) && (att.FileReference != null))
                {
                    FileReference fileRef = att.FileReference;
                    FileManager.Instance.EditFile(fileRef);
                }
            }
        }

        /// <summary>
        /// Attached to lvDocuments rather than overriding OnDragOver. It uses the same accept rule
        /// as the single-file control: only file data, never from this instance's own drag, and
        /// never in read-only mode.
        /// </summary>
        private void LvDocuments_DragOver(object sender, DragEventArgs e)
        {
            if (!IsReadOnly && (lastDragSource != this))
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent("FileGroupDescriptor"))
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private async void LvDocuments_Drop(object sender, DragEventArgs e)
        {
            if (IsReadOnly)
                return;
            // While this control's own DoDragDrop runs, lastDragSource equals this, so a row
            // dragged out of the list is not added back to it.
            if (lastDragSource == this)
                return;

            // Calls the UserControl's OnDrop from inside the list view's Drop event handler.
            base.OnDrop(e);

            // retrieve file paths from event
            var paths = await FileManager.Instance.DropFiles(e, false);
            // DropFiles gets no count here; every dropped file is added as a new attribute.
            foreach (FileReferenceWithPath path in paths)
            {
                Attribute attribute = new Attribute();
                attribute.EntityIDAttribute = path.FileReference.FileReferenceID;
                attribute.EntityTypeAttribute = EntityTypes.etFileReference;
                attribute.FileReference = path.FileReference;

                Field.Attribute.AddAttribute(attribute);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Mouse position at the last left-button press, relative to lvDocuments; MouseMove
        /// measures drag distance from it.
        /// </summary>
        private System.Windows.Point start;

        private void LvDocuments_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            start = e.GetPosition(lvDocuments);
            lvDocuments.Focus();
        }

        private void LvDocuments_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point mpos = e.GetPosition(lvDocuments);
            // diff points from the current position back to the press point; only the size of each
            // component matters below.
            Vector diff = start - mpos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts once either axis passes the system minimum. With a minimum of 4,
                // moving 5 pixels right gives |diff.X| = 5 > 4, which starts the drag, while 3
                // pixels does not.
                if ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                   (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    Attribute att = lvDocuments.SelectedItem as Attribute;
                    if ((att != null) && (att.FileReference != null))
                    {
                        FileReference fileRef = att.FileReference;

                        // FileDrop data must be file system paths, so FileManager supplies a local
                        // temporary file for the reference.
                        string file = FileManager.Instance.GetTempFile(fileRef);

                        // Initialize the DragDrop.DoDragDrop method's second parameter(dataObject)
                        DataObject dragData = new DataObject(DataFormats.FileDrop, new string[] { file });

                        // DoDragDrop blocks until the drop ends. Setting the marker before it and
                        // clearing it after keeps the self-drop checks active only for this drag.
                        lastDragSource = this;

                        // Initialize the drag & drop operation
                        DragDrop.DoDragDrop(lvDocuments, dragData, DragDropEffects.Copy);

                        lastDragSource = null;
                    }
                }
            }
        }
    }
}
