/*
 * Keeps a single file attached to a FormField. The file is stored in
 * Field.Attribute.SingleAttribute as three values: an entity ID, the entity type etFileReference
 * and the FileReference object. A file can arrive by file dialog plus upload, by clipboard paste
 * or by drag and drop, and each of these paths writes the same three values. Deleting sets all
 * three to null. Commands created on first use expose select, paste, open, edit, copy and delete
 * to the XAML; each is gated by IsReadOnly, by an attached FileReference, or by both. Opening,
 * editing, clipboard access and drop decoding are handed to the FileManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.Client;

using WPF_Smart;

using WWS;
using WWS.Common;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Interaction logic for FormFileControl.xaml
    /// </summary>
    public partial class FormFileControl : UserControl
    {
        /// <summary>
        /// Static, so every instance of this control shares one value; OnDragOver and OnDrop reject
        /// input while it equals this instance.
        /// </summary>
        private static object lastDragSource = null;

        public FormFileControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registers Field with a null default; the change callback is empty, so assigning another
        /// field does nothing here beyond the normal binding updates.
        /// </summary>
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register("Field", typeof(FormField), typeof(FormFileControl), new PropertyMetadata(null, (DependencyObject o, DependencyPropertyChangedEventArgs e) =>
        {
        }));

        public FormField Field
        {
            get { return (FormField)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }

        /// <summary>
        /// False by default; read by several CanExecute predicates and checked again inside the
        /// handlers that change the field.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(FormFileControl), new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Defaults to ICON64, while the list control's IconSize defaults to ICON24.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize", typeof(ThumbnailSizes), typeof(FormFileControl), new PropertyMetadata(ThumbnailSizes.ICON64));

        public ThumbnailSizes IconSize
        {
            get { return (ThumbnailSizes)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }


        /// <summary>
        /// Built on the first get and cached, so every later read returns the same command
        /// instance.
        /// </summary>
        private ICommand pasteFileCommand;

        public ICommand PasteFileCommand
        {
            get
            {
                if (pasteFileCommand == null)
                {
                    // The handler receives null for both sender and args and uses neither. Paste
                    // is enabled whenever the control is not read-only, whatever the clipboard
                    // holds.
                    pasteFileCommand = new RelayCommand(param => { MiPasteDocument_Click(null, null); }, param => !IsReadOnly);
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
                    // Copy is enabled in read-only mode too; it needs only Field, Attribute,
                    // SingleAttribute and FileReference all to be non-null.
                    _CopyFileCommand = new RelayCommand(param => { MiCopyDocument_Click(null, null); },
                                                        param => ((this.Field != null) && (this.Field.Attribute != null) && (this.Field.Attribute.SingleAttribute != null) && (this.Field.Attribute.SingleAttribute.FileReference != null)));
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
                    // Same rule as copy: reading a file does not depend on IsReadOnly.
                    _OpenFileCommand = new RelayCommand(param => { MiOpenDocument_Click(null, null); },
                                                        param => ((this.Field != null) && (this.Field.Attribute != null) && (this.Field.Attribute.SingleAttribute != null) && (this.Field.Attribute.SingleAttribute.FileReference != null)));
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
                    // Edit uses the copy rule plus the requirement that the control is not
                    // read-only.
                    _EditFileCommand = new RelayCommand(param => { MiEditDocument_Click(null, null); },
                                                        param => !IsReadOnly && (this.Field != null) && (this.Field.Attribute != null) && (this.Field.Attribute.SingleAttribute != null) && (this.Field.Attribute.SingleAttribute.FileReference != null));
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
                    // Delete uses the same rule as edit.
                    _DeleteFileCommand = new RelayCommand(param => { MiDeleteDocument_Click(null, null); },
                                                          param => !IsReadOnly &&(this.Field != null) && (this.Field.Attribute != null) && (this.Field.Attribute.SingleAttribute != null) && (this.Field.Attribute.SingleAttribute.FileReference != null));
                }
                return _DeleteFileCommand;
            }
        }

        private ICommand _SelectFileCommand;
        public ICommand SelectFileCommand
        {
            get
            {
                if (_SelectFileCommand == null)
                {
                    // Select needs only IsReadOnly to be false; it works whether or not a file is
                    // already attached, and a new file replaces the old one.
                    _SelectFileCommand = new RelayCommand(param => { MiSelectDocument_Click(null, null); },
                                                            param => !IsReadOnly);
                }
                return _SelectFileCommand;
            }
        }


        /// <summary>
        /// The upload is awaited, so the field changes only once the server has returned a
        /// reference; cancelling the dialog or a failed upload leaves the field as it was.
        /// </summary>
        private async void MiSelectDocument_Click(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly || Field == null)
                return;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Photo fields get image filters only. The first pair, the combined image filter, is
            // preselected because the dialog's FilterIndex starts at 1.
            if (Field.ConfigObject.SelectMode == FormFieldConfigSelectMode.emPhoto)
            {
                string filter;

                // Each filter is a display text followed by a semicolon-separated pattern list,
                // with pairs joined by '|'. The last pair has no trailing '|'.
                filter = "Bild Datei (*.jpg;*.png;*.gif;*.bmp;*.tif)|*.jpg;*.jpeg;*.png;*.gif;*.bmp;*.tif;*.tiff|";
                filter += "JPEG File Interchange Format (*.jpg)|*.jpg;*.jpeg|";
                filter += "Portable Network Graphics (*.png)|*.png|";
                filter += "Graphics Interchange Format (*.gif)|*.gif|";
                filter += "Windows Bitmap (*.bmp)|*.bmp|";
                filter += "Tagged Image File Format (*.tif)|*.tif;*.tiff";

                dlg.Filter = filter;
            }
            else
            {
                string filter;

                // All other fields get document filters that end with an all-files entry.
                filter = "Dokumente (*.pdf;*.docx;*.doc;*.xslx;*.xls;*.odt)|*.pdf;*.docx;*.doc;*.xlsx;*.xls;*.odt|";
                filter += "PDF Dokumente (*.pdf)|*.pdf|";
                filter += "Word Dokumente (*.docx;*.doc)|*.docx;*.doc|";
                filter += "Excel Dokumente (*.xlsx;*.xls)|*.xlsx;*.xls|";
                filter += "Alle Dateien (*.*)|*.*";

                dlg.Filter = filter;
            }
            // ShowDialog returns bool?, so comparing with true treats both false (cancel) and null
            // as no selection.
            if (dlg.ShowDialog() == true)
            {
                string fullfilename = dlg.FileName;
                // A null reference means nothing usable came back, so the method returns without
                // touching the field.
                FileReference fileRef = await Model.Instance.Client.UploadFileAsync2(fullfilename);
                if (fileRef == null)
                {
                    return;
                }

                // Paste and drop perform the same three assignments, so every input path leaves
                // the attribute in the same shape.
                Field.Attribute.SingleAttribute.EntityIDAttribute = fileRef.FileReferenceID;
                Field.Attribute.SingleAttribute.EntityTypeAttribute = EntityTypes.etFileReference;

                Field.Attribute.SingleAttribute.FileReference = fileRef;
            }
        }

        private async void MiOpenDocument_Click(object sender, RoutedEventArgs e)
        {
            // Returns quietly when no file is attached. When called through OpenFileCommand,
            // CanExecute has already required Field and Field.Attribute to be non-null.
            if ((Field.Attribute.SingleAttribute == null) || (Field.Attribute.SingleAttribute.FileReference == null))
                return;

            // FileManager receives the FileReference itself, not a local path.
            await FileManager.Instance.OpenFile(Field.Attribute.SingleAttribute.FileReference);
        }

        private void MiEditDocument_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the IsReadOnly guard from EditFileCommand's CanExecute, so the handler does
            // nothing in read-only mode however it is reached.
            if (IsReadOnly || (Field.Attribute.SingleAttribute == null) || (Field.Attribute.SingleAttribute.FileReference == null))
                return;

            FileManager.Instance.EditFile(Field.Attribute.SingleAttribute.FileReference);
        }

        private void MiCopyDocument_Click(object sender, RoutedEventArgs e)
        {
            // Copy leaves the field unchanged, so it has no read-only guard.
            if ((Field.Attribute.SingleAttribute != null) && (Field.Attribute.SingleAttribute.FileReference != null))
                FileManager.Instance.ClipboardCopy(Field.Attribute.SingleAttribute.FileReference);
        }

        private async void MiPasteDocument_Click(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly)
                return;

            // Passes 1, where the list control calls ClipboardPaste with no argument; only
            // files[0] is used.
            List<FileReference> files = await FileManager.Instance.ClipboardPaste(1);
            // An empty result keeps the current file; otherwise the clipboard file replaces it.
            if (files.Count > 0)
            {
                FileReference file = files[0];

                Field.Attribute.SingleAttribute.EntityIDAttribute = file.FileReferenceID;
                Field.Attribute.SingleAttribute.EntityTypeAttribute = EntityTypes.etFileReference;

                Field.Attribute.SingleAttribute.FileReference = file;
            }
        }

        private void MiDeleteDocument_Click(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly)
                return;

            if ((Field.Attribute.SingleAttribute == null) || (Field.Attribute.SingleAttribute.FileReference == null))
                return;

            // The attribute values are cleared only after a Yes answer; this method does nothing
            // with the stored file itself.
            if (MessageBox.Show("Wollen Sie die Daten wirklich löschen?", "Datei", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Clears ID, type and reference together, undoing what select, paste and drop set.
                Field.Attribute.SingleAttribute.EntityIDAttribute = null;
                Field.Attribute.SingleAttribute.EntityTypeAttribute = null;
                Field.Attribute.SingleAttribute.FileReference = null;
            }
        }

        /// <summary>
        /// Shows Copy only for Windows FileDrop data or shell FileGroupDescriptor data, and only
        /// when the control is editable and the drag did not come from this instance. Everything
        /// else shows None.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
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

            // Handled is set in both branches, so the effect chosen here is what the drag shows.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Repeats the read-only and self-drag checks from OnDragOver, so a drop that still reaches
        /// this method is ignored.
        /// </summary>
        protected override async void OnDrop(DragEventArgs e)
        {
            if (IsReadOnly)
                return;
            if (lastDragSource == this)
                return;

            base.OnDrop(e);

            // retrieve file paths from event
            var paths = await FileManager.Instance.DropFiles(e, false, 1);
            // DropFiles is called with false and 1. Only the first entry is used, and its
            // FileReference is stored, not its path.
            if (paths.Count > 0)
            {
                FileReferenceWithPath path = paths[0];

                Field.Attribute.SingleAttribute.EntityIDAttribute = path.FileReference.FileReferenceID;
                Field.Attribute.SingleAttribute.EntityTypeAttribute = EntityTypes.etFileReference;

                Field.Attribute.SingleAttribute.FileReference = path.FileReference;
            }

            e.Handled = true;
        }
    }
}
