using System.Collections.Generic;
using Newtonsoft.Json;

namespace WPF_Smart
{
    /// <summary>
    /// Assets and their documents.
    /// </summary>
    public partial class Config
    {
        public const string PREDEFINEDVIRTUALFOLDERS = "PREDEFINEDVIRTUALFOLDERS";

        /// <summary>
        /// The document folders every asset shows, also when empty (a JSON list of folders in the
        /// global configuration); none when the key has no value or cannot be read.
        /// </summary>
        public List<PredefinedFolder> PredefinedVirtualFolders
        {
            get
            {
                string value = GetValue(PREDEFINEDVIRTUALFOLDERS);
                if (string.IsNullOrWhiteSpace(value))
                    return new List<PredefinedFolder>();
                try
                {
                    return JsonConvert.DeserializeObject<List<PredefinedFolder>>(value) ?? new List<PredefinedFolder>();
                }
                catch (JsonException)
                {
                    return new List<PredefinedFolder>();
                }
            }
        }
    }

    /// <summary>
    /// A document folder every asset shows: its path ("/Verträge/2024") and whether only users
    /// with the right to confidential documents see it.
    /// </summary>
    public class PredefinedFolder
    {
        public string Path { get; set; }

        public bool IsConfidential { get; set; }
    }
}
