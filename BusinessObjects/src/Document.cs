/*
 * Links a stored file to an entity of any type through the pair EntityID and EntityType, with a
 * free-text document type and a folder path for display. Unlike the delivery classes it derives
 * from NotifyBase and has no Clone. It serializes its FileReference object along with the
 * FileReferenceID. Equality and hashing follow DocumentID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class Document : NotifyBase
    {
        /// <summary>
        /// Persistence metadata; this class has no overrides that return it, so callers read the
        /// statics directly.
        /// </summary>
        public static string TableName = "document";

        public static List<string> Columns = new List<string>() {
            "DocumentID",
            "EntityID",
            "EntityType",
            "DocumentType",
            "FileReferenceID",
            "VirtualFolder"
        };

        public static string PrimaryKey = "DocumentID";

        private Int64      _documentID;
        /// <summary>
        /// Nullable, so a document need not belong to an entity; when set, _entityType says what
        /// kind of entity the ID refers to.
        /// </summary>
        private Int64?     _entityID;
        private EntityTypes _entityType;
        private string     _documentType;
        private Int64      _fileReferenceID;
        private FileReference _fileReference;
        private string     _virtualFolder;

        /// <summary>
        /// Only the document type gets a default; VirtualFolder stays null until set.
        /// </summary>
        public Document() 
        {
            this._fileReference  = null;

            this._documentType   = "";
        }

        /// <summary>
        /// Field-by-field copy; FileReference is taken over as it is, not passed through a copy
        /// constructor.
        /// </summary>
        public Document(Document node)
        {
            this._documentID     = node._documentID;
            this._entityID       = node._entityID;
            this._entityType     = node._entityType;
            this._documentType   = node._documentType;
            this._fileReferenceID= node._fileReferenceID;
            this._fileReference  = node._fileReference;
            this._virtualFolder  = node._virtualFolder;
        }

        /// <summary>
        /// Hash and equality follow DocumentID: a positive ID decides alone, otherwise only ==
        /// does.
        /// </summary>
        public override int GetHashCode()
        {
            return this._documentID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Document))
            {
                return false;
            }

            return Equals((Document) obj);
        }

        public bool Equals(Document other)
        {
            if (this._documentID > 0)
            {
                return (this._documentID == other._documentID);
            }
            else
            {
                return (this == other);
            }
        }

        [DataMember]
        public Int64 DocumentID
        {
            get { return this._documentID; }
            set
            {
                this._documentID = value;
                this.OnPropertyChanged("DocumentID");
            }
        }

        [DataMember]
        public Int64? EntityID
        {
            get { return this._entityID; }
            set
            {
                this._entityID = value;
                this.OnPropertyChanged("EntityID");
            }
        }

        [DataMember]
        public EntityTypes EntityType
        {
            get { return this._entityType; }
            set
            {
                this._entityType = value;
                this.OnPropertyChanged("EntityType");
            }
        }

        [DataMember]
        public string DocumentType
        {
            get { return this._documentType; }
            set
            {
                this._documentType = value;
                this.OnPropertyChanged("DocumentType");
            }
        }

        [DataMember]
        public Int64 FileReferenceID
        {
            get { return this._fileReferenceID; }
            set
            {
                this._fileReferenceID = value;
                this.OnPropertyChanged("FileReferenceID");
            }
        }

        [DataMember]
        public FileReference FileReference
        {
            get { return this._fileReference; }
            set
            {
                this._fileReference = value;
                this.OnPropertyChanged("FileReference");
            }
        }

        /// <summary>
        /// The folder path the document is shown under in the documents tree.
        /// </summary>
        [DataMember]
        public string VirtualFolder
        {
            get { return this._virtualFolder; }
            set
            {
                this._virtualFolder = value;
                this.OnPropertyChanged("VirtualFolder");
            }
        }
    }
}
