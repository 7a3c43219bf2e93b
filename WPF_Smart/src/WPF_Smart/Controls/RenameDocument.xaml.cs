/*
 * A modal dialog for editing a document's type, display name and confidential flag, which writes
 * the edits back to the document only when the user confirms. ShowDialog(Document) fills the three
 * fields from the document, opens the window and waits. After OK it compares each trimmed field
 * with the document and copies over only what differs. BtOK_Click lets the dialog close with a
 * true result only when the name passes the checks; otherwise it shows a message and the window
 * stays open.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für RenameDocument.xaml
    /// </summary>
    public partial class RenameDocument : Window
    {

        public RenameDocument()
        {
            InitializeComponent();
           
        }

        /// <summary>
        /// Changes the passed document in place and returns true only when the user confirmed and
        /// at least one of the three values actually differed; cancelling or closing the window
        /// returns false and leaves the document untouched.
        /// </summary>
        public Boolean ShowDialog(Document doc)
        {
            tbDocType.Text = doc.DocumentType;
            tbName.Text = doc.FileReference.Name;
            cbConfidential.IsChecked = doc.FileReference.IsConfidential;

            if (this.ShowDialog() == true)
            {
                Boolean isModified = false;
                if (doc.DocumentType != tbDocType.Text.Trim())
                {
                    doc.DocumentType = tbDocType.Text.Trim();
                    isModified = true;
                }
               // A rename also rebuilds FileName as the new Name with FileExtension appended as
               // is, with no separator added, so Name "Report" gives FileName "Report" followed by
               // the unchanged extension.
               if (doc.FileReference.Name != tbName.Text.Trim())
                {
                    isModified = true;
                    doc.FileReference.Name=  tbName.Text.Trim();
                    doc.FileReference.FileName = doc.FileReference.Name + doc.FileReference.FileExtension;
                }
               if (doc.FileReference.IsConfidential != (Boolean)cbConfidential.IsChecked)
                {
                    isModified = true;
                    doc.FileReference.IsConfidential = (Boolean)cbConfidential.IsChecked;
                }
               return isModified;
            }
            else
            {
                return false;
            }
            
        }

        /// <summary>
        /// Returns false as soon as n contains any one of the listed characters or a line feed; any
        /// other text, including an empty string, passes.
        /// </summary>
        private Boolean CheckFilename(String n)
        {
            return ((!n.Contains(':'))
                    && (!n.Contains('/'))
                    && (!n.Contains('\\'))
                    && (!n.Contains('<'))
                    && (!n.Contains('>'))
                    && (!n.Contains('*'))
                    && (!n.Contains('?'))
                    && (!n.Contains('"'))
                    && (!n.Contains('|'))
                     && (!n.Contains('\n')));
        }

        private void BtOK_Click(object sender, RoutedEventArgs e)
        {
            // Both checks run on the untrimmed text, so a whitespace-only name is refused here,
            // but padded names pass and are trimmed later in ShowDialog(Document). Setting
            // DialogResult closes the window and makes the inner ShowDialog return true.
            if (!string.IsNullOrWhiteSpace(tbName.Text) && CheckFilename(tbName.Text))
            { 
                this.DialogResult = true;
                return;
            }
            else
            {
                MessageBox.Show("Bitte geben Sie einen Namen an!\r\nEin Dateiname darf keines der folgenden Zeichen enthalten: \\ / : * ? \" < > |");
                return;
            }
        }
    }
}
