/*
 * Edits a form layout and shows a sample entity that previews it. Setting CurrentForm moves the
 * PropertyChanged subscription from the old form to the new one and rebuilds PreviewEntity, and a
 * later change of the form's entity type rebuilds it again. FieldTypeFromField maps a stored
 * FormField to a toolbox template type, and Toolbox_ControlFactory goes the other way: it builds a
 * FormFieldControl for a template and reuses or creates an anonymous attribute type for it. A
 * static single-slot clipboard and its ClipboardChanged event are shared by every editor, and
 * OnKeyDown drives them. FormFieldTypeConverter reuses FieldTypeFromField to look up a display
 * resource.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Documents;
using System.Diagnostics.CodeAnalysis;

using WWS.Common;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace OBMENO.SMART.Forms
{
    public partial class FormEditor : UserControl
    {
        /// <summary>
        /// The constructor fills this list with the single entry etServiceTask. The getter hands
        /// out the same mutable list, and List&lt;T&gt; raises no change notifications.
        /// </summary>
        System.Collections.Generic.List<EntityTypes> _EntityTypeList = new List<EntityTypes>();
        public List<EntityTypes> EntityTypeList
        {
            get
            {
                return _EntityTypeList;
            }
        }

        /// <summary>
        /// Created on the first OpenPreview call and reused by every later call.
        /// </summary>
        private FormPreviewWindow previewWindow;
        /// <summary>
        /// Static backing delegate for the ClipboardChanged event, so handlers from every
        /// FormEditor instance share it.
        /// </summary>
        private static ClipboardChangedHandler _clipboardChanged;

        /// <summary>
        /// The entry is added before InitializeComponent, so the list already holds it when the
        /// XAML bindings are first evaluated.
        /// </summary>
        public FormEditor()
        {
            _EntityTypeList.Add(EntityTypes.etServiceTask);
            this.InitializeComponent();
        }

        public delegate void ClipboardChangedHandler();

        /// <summary>
        /// The callback detaches the handler from the old form before attaching it to the new one,
        /// so only the current form can trigger preview rebuilds. Setting null only unsubscribes
        /// and leaves the last PreviewEntity in place.
        /// </summary>
        public static readonly DependencyProperty CurrentFormProperty = DependencyProperty.Register("CurrentForm", typeof(ElneRel.SmartDispo.BusinessObjects.Form), typeof(FormEditor),
                new PropertyMetadata(null,
                    new PropertyChangedCallback(
                        delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
                        {
                            FormEditor editor = o as FormEditor;
                            if (e.OldValue != null)
                            {
                                ((ElneRel.SmartDispo.BusinessObjects.Form)e.OldValue).PropertyChanged -= editor.FormsFormControl_PropertyChanged;
                            }
                            if (e.NewValue != null)
                            {
                                ((ElneRel.SmartDispo.BusinessObjects.Form)e.NewValue).PropertyChanged += editor.FormsFormControl_PropertyChanged;                                
                                // Builds the preview right away so it matches the newly assigned
                                // form.
                                editor.setPreviewEntity();
                            }

                        })));

        public ElneRel.SmartDispo.BusinessObjects.Form CurrentForm
        {
            get { return (ElneRel.SmartDispo.BusinessObjects.Form)GetValue(CurrentFormProperty); }
            set { SetValue(CurrentFormProperty, value); }
        }

        /// <summary>
        /// Has no explicit default and is only assigned by setPreviewEntity. OpenPreview binds the
        /// preview window's Entity to it.
        /// </summary>
        public static readonly DependencyProperty PreviewEntityProperty = DependencyProperty.Register("PreviewEntity", typeof(ElneRel.SmartDispo.BusinessObjects.EntityBase), typeof(FormEditor), new PropertyMetadata());

        public ElneRel.SmartDispo.BusinessObjects.EntityBase PreviewEntity
        {
            get { return (ElneRel.SmartDispo.BusinessObjects.EntityBase)GetValue(PreviewEntityProperty); }
            set { SetValue(PreviewEntityProperty, value); }
        }

        /// <summary>
        /// Both callers only run it while CurrentForm is non-null. For etInvalid it does nothing
        /// and keeps the previous PreviewEntity. Otherwise it builds a fresh entity of the form's
        /// type and fills it with sample values, first through reflection and then through its
        /// attribute containers.
        /// </summary>
        private void setPreviewEntity()
        {
            if (CurrentForm.FormEntityType != EntityTypes.etInvalid)
            {
                EntityBase entity = EntityBase.CreateEntity(CurrentForm.FormEntityType);
                // Only public instance properties with a setter are filled, and the value is
                // picked by property type. Properties of any other type keep their defaults.
                foreach (PropertyInfo pi in entity.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (pi.CanWrite)
                    {
                        // On a ServiceTask, AssetID and ServiceType must name real records, so
                        // they take the first entry from the DataModel lists instead of a generic
                        // sample. The continue skips the type-based fill, so with an empty list
                        // the property stays unset.
                        ServiceTask tmpTask = entity as ServiceTask;
                        if (tmpTask != null)
                        {
                            if (pi.Name == "AssetID")
                            {
                                if (DataModel.Instance.AssetList.Count > 0)
                                    tmpTask.AssetID = DataModel.Instance.AssetList.First().AssetID;
                                continue;
                            }
                            if (pi.Name == "ServiceType")
                            {
                                if (DataModel.Instance.ServiceTypeList.Count > 0)
                                    tmpTask.ServiceType = DataModel.Instance.ServiceTypeList.First();
                                continue;
                            }
                        }
                        // A property named Title, for example, gets "Beispieltext für Title", so
                        // each text field in the preview shows which property it displays.
                        if (pi.PropertyType == typeof(string))
                        {
                            pi.SetValue(entity, "Beispieltext für " + pi.Name);
                        }
                        else if ((pi.PropertyType == typeof(int))|| (pi.PropertyType == typeof(long)))
                        {
                            pi.SetValue(entity, 1234);
                        }
                        else if ((pi.PropertyType == typeof(double)) || (pi.PropertyType == typeof(Single)))
                        {
                            pi.SetValue(entity, Math.PI);
                        }
                        else if (pi.PropertyType == typeof(DateTime))
                        {
                            // The timestamp is taken on each rebuild, so the preview date changes
                            // every time the entity type changes.
                            pi.SetValue(entity, DateTime.Now);
                        }
                    }
                }
                // The preview task carries the form itself so the preview can lay out its fields.
                ServiceTask taskPreview = entity as ServiceTask;
                if (taskPreview != null)
                {
                    taskPreview.FormObject = CurrentForm;
                }
                // Each attribute container gets one sample value. List types get one new Attribute
                // tagged with the container's AttributeTypeID, and single types have
                // SingleAttribute set. Entity and entity-list containers are not filled.
                foreach (KeyValuePair<Int64, AttributeContainer> attr in entity.GetAttributeContainers())
                {
                    AttributeContainer attrc = attr.Value;
                    switch (attrc.AttributeType.DataType)
                    {
                        case AttributeDataTypes.adtDateTimeList:
                            attrc.Attributes.Add(new ElneRel.SmartDispo.BusinessObjects.Attribute() { AttributeTypeID = attrc.AttributeType.AttributeTypeID, DateTimeAttribute = DateTime.Now });
                            break;
                        case AttributeDataTypes.adtDateTime:
                            attrc.SingleAttribute.DateTimeAttribute = DateTime.Now;
                            break;
                        case AttributeDataTypes.adtDoubleList:
                            attrc.Attributes.Add(new ElneRel.SmartDispo.BusinessObjects.Attribute() { AttributeTypeID = attrc.AttributeType.AttributeTypeID, DoubleAttribute = Math.PI });
                            break;
                        case AttributeDataTypes.adtDouble:
                            attrc.SingleAttribute.DoubleAttribute = Math.PI;
                            break;
                        case AttributeDataTypes.adtIntegerList:
                            attrc.Attributes.Add(new ElneRel.SmartDispo.BusinessObjects.Attribute() { AttributeTypeID = attrc.AttributeType.AttributeTypeID, IntAttribute = 1234 });
                            break;
                        case AttributeDataTypes.adtInteger:
                            // Boolean-formatted integers get 1, which reads as checked, instead of
                            // the generic 1234.
                            if (attrc.AttributeType.ValueFormat == AttributeValueFormats.avfBoolean)
                                attrc.SingleAttribute.IntAttribute = 1;
                            else
                                attrc.SingleAttribute.IntAttribute = 1234;
                            break;
                        case AttributeDataTypes.adtTextList:
                            attrc.Attributes.Add(new ElneRel.SmartDispo.BusinessObjects.Attribute() { AttributeTypeID = attrc.AttributeType.AttributeTypeID, TextAttribute = "Beispieltext" });
                            break;
                        case AttributeDataTypes.adtText:
                            attrc.SingleAttribute.TextAttribute = "Beispieltext";
                            break;
                    }
                }
                // Assigned only after every value is filled, so bindings and the preview window
                // receive one change with a complete entity.
                PreviewEntity = entity;
            }

        }

        /// <summary>
        /// Only a change of FormEntityType rebuilds the preview, and all other form property
        /// changes are ignored.
        /// </summary>
        private void FormsFormControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FormEntityType")
            {
                setPreviewEntity();
            }
        }

        /// <summary>
        /// Defaults to false and gates the copy, cut and clear shortcuts in OnKeyDown.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode", typeof(bool), typeof(FormEditor), new PropertyMetadata(false));

        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        /// <summary>
        /// Per-field overrides of value format and data entity type win over the attribute type's
        /// own settings. For example, an adtInteger attribute whose field overrides the format to
        /// avfBoolean maps to Boolean. Containers other than field sets, fields without an
        /// attribute type and unmatched combinations all fall through to NotSet.
        /// </summary>
        public static FieldTemplateTypes FieldTypeFromField(FormField f)
        {
            if (f.IsContainer)
            {
                if (f.ConfigObject.ContainerType == FormFieldConfigContainerType.ctFieldSet)
                {
                    return FieldTemplateTypes.GroupBox;
                }
            }
            else
            {
                if (f.ConfigObject.ContainerType == FormFieldConfigContainerType.ctStaticText)
                {
                    return FieldTemplateTypes.StaticText;
                }
                else if ((f.AttributeTypeID != null) && (f.AttributeType != null))
                {
                    AttributeValueFormats valueFormat = f.ConfigObject.ValueFormatOverride == null ? f.AttributeType.ValueFormat : (AttributeValueFormats)f.ConfigObject.ValueFormatOverride;
                    EntityTypes? entityType = f.ConfigObject.DataEntityTypeOverride != null ? f.ConfigObject.DataEntityTypeOverride : f.AttributeType.DataEntityType;
                    switch (f.AttributeType.DataType)
                    {
                        case AttributeDataTypes.adtDateTime:
                            switch (valueFormat)
                            {
                                case AttributeValueFormats.avfDateTime:
                                    return FieldTemplateTypes.DateTime;
                                case AttributeValueFormats.avfDate:
                                    return FieldTemplateTypes.Date;
                                default:
                                    break;
                            }
                            // Any date format other than avfDate, including avfNotSet, is shown as
                            // DateTime.
                            return FieldTemplateTypes.DateTime;
                        // The Boolean format is checked before the select mode, so a boolean field
                        // with smRadio still maps to Boolean. An integer field in smEdit mode ends
                        // as NotSet.
                        case AttributeDataTypes.adtInteger:
                            if (valueFormat == AttributeValueFormats.avfBoolean)
                                return FieldTemplateTypes.Boolean;
                            switch (f.ConfigObject.SelectMode)
                            {
                                case FormFieldConfigSelectMode.smRadio:
                                    return FieldTemplateTypes.RadioSelection;
                                case FormFieldConfigSelectMode.smTristate:
                                    return FieldTemplateTypes.Tristate;
                                default:
                                    break;
                            }
                            break;
                        case AttributeDataTypes.adtText:
                            switch (f.ConfigObject.SelectMode)
                            {
                                case FormFieldConfigSelectMode.smEdit:
                                    return FieldTemplateTypes.Text;
                                case FormFieldConfigSelectMode.smSelect:
                                    return FieldTemplateTypes.TextSelection;
                                default:
                                    break;
                            }
                            break;
                        // Only file references map here, and entity fields of other entity types
                        // give NotSet.
                        case AttributeDataTypes.adtEntity:
                            if (entityType == EntityTypes.etFileReference)
                            {
                                switch (f.ConfigObject.SelectMode)
                                {
                                    case FormFieldConfigSelectMode.emFile:
                                        return FieldTemplateTypes.Document;
                                    case FormFieldConfigSelectMode.emPhoto:
                                        return FieldTemplateTypes.Image;
                                    case FormFieldConfigSelectMode.emSignature:
                                        return FieldTemplateTypes.Signature;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case AttributeDataTypes.adtEntityList:
                            // Any select mode other than EDIT_PICTURE on a file list is treated
                            // as MultiFiles.
                            if (entityType == EntityTypes.etFileReference)
                                if (f.ConfigObject.SelectMode == FormFieldConfigSelectMode.emEditPicture)
                                    return FieldTemplateTypes.EditPicture;
                                else
                                    return FieldTemplateTypes.MultiFiles;
                            break;
                        // Integer lists map only in multi-select mode.
                        case AttributeDataTypes.adtIntegerList:
                            if (f.ConfigObject.SelectMode == FormFieldConfigSelectMode.smMultiSelect)
                                return FieldTemplateTypes.Multiselect;
                            break;
                        // Text lists map to TextList whatever their select mode.
                        case AttributeDataTypes.adtTextList:
                            return FieldTemplateTypes.TextList;
                        default:
                            break;
                    }
                }
            }
            return FieldTemplateTypes.NotSet;
        }

        /// <summary>
        /// Returns null when no form is loaded, for an unsupported template, or when no attribute
        /// type can be obtained. GroupBox, StaticText and Attribute build plain fields without an
        /// attribute type. Every other template is only built for ServiceTask forms, and each such
        /// field is bound to an anonymous attribute type.
        /// </summary>
        private UIElement Toolbox_ControlFactory(FieldTemplateTypes type, string name)
        {
            if (CurrentForm != null)
            {
                if (type == FieldTemplateTypes.GroupBox)
                {
                    FormField container = new FormField();
                    container.IsContainer = true;
                    container.Name = type.ToString();
                    container.ConfigObject.Caption.Default = name;
                    container.ConfigObject.ContainerType = FormFieldConfigContainerType.ctFieldSet;
                    return new FormFieldControl() { Field = container };
                }
                else if (type == FieldTemplateTypes.StaticText)
                {
                    FormField text = new FormField();
                    text.Name = type.ToString();
                    text.ConfigObject.Caption.Default = name;
                    text.ConfigObject.ContainerType = FormFieldConfigContainerType.ctStaticText;
                    return new FormFieldControl() { Field = text };
                }
                else if (type == FieldTemplateTypes.Attribute)
                {
                    FormField field = new FormField();
                    field.IsContainer = false;
                    field.Name = "";
                    field.ConfigObject.ContainerType = FormFieldConfigContainerType.ctField;
                    field.ConfigObject.Caption.Default = "";
                    return new FormFieldControl() { Field = field };
                }
                else if (CurrentForm.FormEntityType == EntityTypes.etServiceTask)
                {
                    // find/create attributetype for this type
                    List<AttributeType> alreadyUsed = CurrentForm.GetUsedAttributeTypes();
                    // typesCount is taken before used types are removed, so it counts all
                    // anonymous ServiceTask types and feeds the name of any newly created one.
                    List<AttributeType> types = WPF_Smart.Model.Instance.GetAnonymAttributeTypes(EntityTypes.etServiceTask);
                    int typesCount = types.Count;      // used for naming to avoid duplicates .... 
                    // Types already used by a field of this form are dropped, so each anonymous
                    // type backs at most one field. The break right after Remove ends the inner
                    // foreach before it can continue over the changed list.
                    foreach (AttributeType usedType in alreadyUsed)
                    {
                        foreach (AttributeType tmpType in types)
                        {
                            if (usedType.AttributeTypeID == tmpType.AttributeTypeID)
                            {   // not useing a type in the toolbox if its already used in the form
                                // only fields using anonym types show up in the toolbox
                                types.Remove(tmpType);
                                break;
                            }
                        }
                    }

                    // These defaults describe a plain text edit field. Templates not handled by
                    // the switch keep them.
                    AttributeDataTypes dataType = AttributeDataTypes.adtText;
                    AttributeValueFormats? valueFormat = AttributeValueFormats.avfNotSet;
                    EntityTypes? entityType = EntityTypes.etInvalid;
                    FormFieldConfigSelectMode mode = FormFieldConfigSelectMode.smEdit;
                    switch (type)
                    {
                        case FieldTemplateTypes.Boolean:
                            dataType = AttributeDataTypes.adtInteger;
                            valueFormat = AttributeValueFormats.avfBoolean;
                            break;
                        case FieldTemplateTypes.RadioSelection:
                            valueFormat = AttributeValueFormats.avfNotSet;
                            dataType = AttributeDataTypes.adtInteger;
                            mode = FormFieldConfigSelectMode.smRadio;
                            break;
                        case FieldTemplateTypes.Tristate:
                            valueFormat = AttributeValueFormats.avfNotSet;
                            dataType = AttributeDataTypes.adtInteger;
                            mode = FormFieldConfigSelectMode.smTristate;
                            break;
                        case FieldTemplateTypes.DateTime:
                            valueFormat = AttributeValueFormats.avfDateTime;
                            dataType = AttributeDataTypes.adtDateTime;
                            break;
                        case FieldTemplateTypes.Date:
                            valueFormat = AttributeValueFormats.avfDate;
                            dataType = AttributeDataTypes.adtDateTime;
                            break;
                        case FieldTemplateTypes.Text:
                            dataType = AttributeDataTypes.adtText;
                            break;
                        case FieldTemplateTypes.TextSelection:
                            dataType = AttributeDataTypes.adtText;
                            mode = FormFieldConfigSelectMode.smSelect;
                            break;
                        case FieldTemplateTypes.Document:
                            mode = FormFieldConfigSelectMode.emFile;
                            dataType = AttributeDataTypes.adtEntity;
                            entityType = EntityTypes.etFileReference;
                            break;
                        case FieldTemplateTypes.Image:
                            mode = FormFieldConfigSelectMode.emPhoto;
                            dataType = AttributeDataTypes.adtEntity;
                            entityType = EntityTypes.etFileReference;
                            break;
                        case FieldTemplateTypes.Signature:
                            mode = FormFieldConfigSelectMode.emSignature;
                            dataType = AttributeDataTypes.adtEntity;
                            entityType = EntityTypes.etFileReference;
                            break;
                        case FieldTemplateTypes.MultiFiles:
                            dataType = AttributeDataTypes.adtEntityList;
                            entityType = EntityTypes.etFileReference;
                            break;
                        case FieldTemplateTypes.Multiselect:
                            dataType = AttributeDataTypes.adtIntegerList;
                            mode = FormFieldConfigSelectMode.smMultiSelect;
                            break;
                        case FieldTemplateTypes.TextList:
                            dataType = AttributeDataTypes.adtTextList;
                            break;
                        case FieldTemplateTypes.EditPicture:
                            mode = FormFieldConfigSelectMode.emEditPicture;
                            dataType = AttributeDataTypes.adtEntityList;
                            entityType = EntityTypes.etFileReference;
                            break;
                    }

                    // if an existing field matches the required type it is taken else a new one is Created
                    AttributeType attr = null;
                    // Reuse is decided by DataType alone. Format, select mode and entity type are
                    // stored as overrides on the field, so Date and DateTime can share adtDateTime
                    // types.
                    foreach (AttributeType t in types)
                    {
                        if (t.DataType == dataType)
                        {
                            attr = t;
                            break;
                        }
                    }
                    if (attr == null)
                    {
                        // With, say, 3 anonymous ServiceTask types, a new text type is named
                        // "adtText 3". The client creates and returns it, and a null result leads
                        // to the method returning null.
                        AttributeType tmpType = new AttributeType();
                        tmpType.EntityType = CurrentForm.FormEntityType;
                        tmpType.DataType = dataType;
                        tmpType.DataEntityType = null;
                        tmpType.ValueFormat = AttributeValueFormats.avfNotSet;
                        tmpType.Name = dataType.ToString() + " " + typesCount.ToString();
                        tmpType.IsAnonym = true;
                        attr = WPF_Smart.Model.Instance.Client.CreateAttributeType(tmpType);
                    }

                    if (attr != null)
                    {
                        // The trailing digits of the attribute type name become the field number,
                        // so "adtText 3" gives v = "3" and a Text template yields "Text_3". A name
                        // without trailing digits keeps i = 1.
                        int i = 1;
                        string v = "";
                        for (int j = attr.Name.Length - 1; j >= 0; j--)
                        {
                            if ((attr.Name[j] < '0') || (attr.Name[j] > '9'))
                                break;
                            v = attr.Name[j] + v;
                        }
                        if (v != "") i = Convert.ToInt32(v);

                        FormField field = new FormField();
                        field.Name = type.ToString() + "_" + i;
                        // The overrides record the chosen format, mode and entity type.
                        // FieldTypeFromField therefore maps the new field back to the same
                        // template, for example Document gives adtEntity with etFileReference and
                        // emFile.
                        field.ConfigObject.Caption.Default = name;
                        field.ConfigObject.SelectMode = mode;
                        field.ConfigObject.ValueFormatOverride = valueFormat;
                        field.ConfigObject.DataEntityTypeOverride = entityType;
                        field.AttributeType = attr;
                        return new FormFieldControl() { Field = field };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The bindings use this editor as source, so later changes to CurrentForm or PreviewEntity
        /// reach the open window. Repeated calls only Show the same window again.
        /// </summary>
        public void OpenPreview()
        {
            if (previewWindow == null)
            {
                previewWindow = new FormPreviewWindow();
                previewWindow.SetBinding(FormPreviewWindow.EntityProperty, new Binding("PreviewEntity") { Source = this });
                previewWindow.SetBinding(FormPreviewWindow.FormProperty, new Binding("CurrentForm") { Source = this });
            }
            previewWindow.Show();
        }

        /// <summary>
        /// One slot shared by all editors, holding a clone of the copied field, and null means
        /// empty.
        /// </summary>
        private static FormField ClipboardField = null;
        public static bool HasFieldInClipboard
        {
            get
            {
                return ClipboardField != null;
            }
        }

        /// <summary>
        /// Cloning keeps later edits to the source field out of the clipboard, and null clears the
        /// slot. Listeners are notified through Helper.callDispatcherDelegate on every call,
        /// clearing included.
        /// </summary>
        public static void SetClipboard(FormField formField)
        {
            ClipboardField = formField?.Clone();
            if (_clipboardChanged != null)
            {
                Helper.callDispatcherDelegate(_clipboardChanged, null);
            }
        }

        /// <summary>
        /// The clipboard gives its field out only once: the field is returned and the slot cleared,
        /// which also raises ClipboardChanged. A second call returns null.
        /// </summary>
        public static FormField GetClipboard()
        {
            FormField tmp = ClipboardField;
            SetClipboard(null);
            return tmp;
        }

        /// <summary>
        /// Custom accessors route the static event onto the shared backing delegate.
        /// </summary>
        public static event ClipboardChangedHandler ClipboardChanged
        {
            add { _clipboardChanged += value; }
            remove { _clipboardChanged -= value; }
        }

        /// <summary>
        /// Shortcuts only act in EditMode. Ctrl+C and Ctrl+X apply to the selected control only
        /// when its field belongs to this editor's form, since the DragDropPanel selection may
        /// belong to another editor. Escape without Ctrl clears a held clipboard field.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (EditMode)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    if (DragDropPanel.CurrentSelected != null)
                    {
                        FormFieldControl tmpFFC = DragDropPanel.CurrentSelected as FormFieldControl;
                        if ((tmpFFC != null) && (tmpFFC.Field.GetForm() == CurrentForm))
                        {
                            if (e.Key == Key.C)
                            {
                                tmpFFC.CopyAction();
                            }
                            else if (e.Key == Key.X)
                            {
                                tmpFFC.CutAction();
                            }
                        }
                    }
                }
                else
                {
                    if ((ClipboardField != null) && (e.Key == Key.Escape))
                    {
                        SetClipboard(null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One-way converter from a field to a display string taken from application resources.
    /// </summary>
    [ValueConversion(typeof(FormField), typeof(string))]
    public class FormFieldTypeConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// The key is "FieldName_" plus the template type, for example "FieldName_Date".
        /// TryFindResource returns null for a missing key, and any value that is not a FormField
        /// gives "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            FormField f = value as FormField;
            if (f != null)
            {
                FieldTemplateTypes type = FormEditor.FieldTypeFromField(f);
                return Application.Current.TryFindResource("FieldName_" + type.ToString());
            }
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back is not supported.
            throw new NotSupportedException();
        }

        #endregion
    }

}
