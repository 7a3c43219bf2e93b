namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// The kinds of fields the form editor's toolbox offers; FormEditor.FieldTypeFromField maps a
    /// stored field back to one of them, NotSet when none fits.
    /// </summary>
    public enum FieldTemplateTypes
    {
        NotSet,
        GroupBox,
        StaticText,
        Attribute,
        Text,
        TextSelection,
        TextList,
        Boolean,
        RadioSelection,
        Tristate,
        Multiselect,
        Date,
        DateTime,
        Document,
        Image,
        Signature,
        MultiFiles,
        EditPicture
    }

    /// <summary>
    /// Raised by a DragDropPanel after its children changed order or count; e is the element that
    /// was copied in, null for a move.
    /// </summary>
    public delegate void ElementCollectionChangedHandler(object sender, object e);
}
