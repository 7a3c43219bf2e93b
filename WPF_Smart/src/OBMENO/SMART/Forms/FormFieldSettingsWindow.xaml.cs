using System.Collections.Generic;
using System.Linq;
using System.Windows;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Settings of one form field: caption, mandatory, the attribute it shows, its choices and
    /// the path its first value is taken from. The changes go straight into the field.
    /// </summary>
    public partial class FormFieldSettingsWindow : Window
    {
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register("Field", typeof(FormField), typeof(FormFieldSettingsWindow),
            new PropertyMetadata(null, (o, e) => ((FormFieldSettingsWindow)o).FieldChanged()));

        public static readonly DependencyProperty AttributeTypesProperty = DependencyProperty.Register("AttributeTypes", typeof(List<AttributeType>), typeof(FormFieldSettingsWindow),
            new PropertyMetadata(null));

        public FormFieldSettingsWindow()
        {
            InitializeComponent();
        }

        public FormField Field
        {
            get { return (FormField)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }

        /// <summary>
        /// The named attribute types of the form's entity type a field can show.
        /// </summary>
        public List<AttributeType> AttributeTypes
        {
            get { return (List<AttributeType>)GetValue(AttributeTypesProperty); }
            set { SetValue(AttributeTypesProperty, value); }
        }

        /// <summary>
        /// Only fields without an anonymous attribute type of their own choose their attribute.
        /// </summary>
        private void FieldChanged()
        {
            Form form = Field != null ? Field.GetForm() : null;
            bool choosable = form != null && !Field.IsContainer && (Field.AttributeType == null || !Field.AttributeType.IsAnonym);
            AttributeTypes = choosable ? DataModel.Instance.GetAttributeTypes(form.FormEntityType).Where(a => !a.IsAnonym).ToList() : null;
            cbAttributeType.IsEnabled = choosable;
        }

        /// <summary>
        /// Uploads the picture an edit-picture field is drawn on.
        /// </summary>
        private async void EditPicture_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog() { Filter = "Bild Datei (*.jpg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp" };
            if (dlg.ShowDialog() != true)
                return;
            FileReference picture = await DataModel.Instance.Client.UploadFileAsync2(dlg.FileName);
            if (picture != null)
                Field.EditPictureDocument = new Document() { FileReferenceID = picture.FileReferenceID };
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
