namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// A stored file together with the folder path, relative to where it was dropped, that it came
    /// from; an empty Path means it lay directly in the dropped place.
    /// </summary>
    public class FileReferenceWithPath
    {
        public FileReferenceWithPath(FileReference fileReference, string path)
        {
            FileReference = fileReference;
            Path = path ?? "";
        }

        public FileReference FileReference { get; set; }

        public string Path { get; set; }
    }
}
