namespace ElneRel.SmartDispo.DBLogic
{
    /// <summary>
    /// The size of the thumbnails of documents and files; the value is the size in pixels.
    /// </summary>
    public enum ThumbnailSizes
    {
        Size24 = 24,
        ICON24 = Size24,
        Medium = 48,
        ICON64 = 64
    }
}
