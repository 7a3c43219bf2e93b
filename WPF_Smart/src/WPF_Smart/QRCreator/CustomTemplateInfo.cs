/*
 * Holds a template's name, its creation and change stamps with their authors, a BuildIn flag and a
 * path, with no logic of its own.
 */
namespace WPF_Smart.QRCreator
{
    public class CustomTemplateInfo
    {
        public string Name { get; set; }
        public long CreatedAt { get; set; }
        public string CreatedBy { get; set; }
        public long ChangedAt { get; set; }
        public string ChangedBy { get; set; }
        public bool BuildIn { get; set; }
        public string Path { get; set; }
    }
}
