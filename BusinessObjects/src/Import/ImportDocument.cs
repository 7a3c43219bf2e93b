using System;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects.Import
{
    /// <summary>
    /// External document to import. Has no database representation I.e. is not stored to database. Serves as argument for document importer plugins.
    /// </summary>
    [DataContract]
    public class ImportDocument
    {
        /// <summary>
        /// Key containing info about the source of the document.
        /// </summary>
        [DataMember]
        public string Key { get; set; }
        /// <summary>
        /// Original filename of the document.
        /// </summary>
        [DataMember]
        public string Filename { get; set; }
        /// <summary>
        /// Time of creation of the source file.
        /// </summary>
        [DataMember]
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Time of last change of the source file.
        /// </summary>
        [DataMember]
        public DateTime LastWriteTime { get; set; }
        /// <summary>
        /// File length in character count.
        /// </summary>
        [DataMember]
        public long FileLength { get; set; }
        /// <summary>
        /// Type of document.
        /// </summary>
        [DataMember]
        public string DocumentType { get; set; }
    }
}
