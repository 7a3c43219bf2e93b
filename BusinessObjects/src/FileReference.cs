/*
 * Describes a file as a persisted entity: its display name, confidentiality level, path, name
 * parts, size, timestamps and hash. The static TableName, Columns and PrimaryKey are handed to
 * EntityBase through the protected Get overrides, and Clone goes through the copy constructor.
 * Each stored property's setter saves the value and then passes the property name to
 * OnPropertyChanged. IsConfidential and the two Local properties hold no state of their own and
 * read and write through the stored properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
	[DataContract(Namespace = SmartDispoSchemaConstants.XmlNameSpace)]
	public class FileReference : EntityBase
	{
		/// <summary>
		/// Zero until an ID is assigned; Equals treats any value at or below zero as having no
		/// identity yet.
		/// </summary>
		private Int64 _fileReferenceID = 0;
		private string _name;
		private int _ConfidentialityLevel = 0;
		private string _fullFileName;
		private string _fileName;
		private string _fileExtension;
		private Int64 _fileLength = 0;
		private DateTime _fileCreationTime = default(DateTime);
		private DateTime _fileLastWriteTime = default(DateTime);
		private string _fileHash;

		/// <summary>
		/// Columns also names FullFilePath and FileHash, which both serializers skip. The names
		/// from ImportKey onward have no field in this class.
		/// </summary>
		public static string TableName = "filereference";
		public static List<string> Columns = new List<string>
		{
			"FileReferenceID",
			"Name",
			"ConfidentialityLevel",
			"FullFilePath",
			"FileName",
			"FileExtension",
			"FileLength",
			"FileCreationTime",
			"FileLastWriteTime",
			"FileHash",
			"ImportKey",
			"Status",
			"Version",
			"CreatedAt",
			"CreatedBy",
			"DeletedAt",
			"DeletedBy",
			"ModifiedAt",
			"ModifiedBy"
		};
		public static string PrimaryKey = "FileReferenceID";

		public FileReference() { }
		/// <summary>
		/// Copies every field of this class after the base constructor runs with fr. Strings and
		/// DateTime values are immutable, so sharing them does not tie the two objects together.
		/// </summary>
		public FileReference(FileReference fr)
			: base(fr)
		{
			_fileReferenceID = fr._fileReferenceID;
			_name = fr._name;
			_ConfidentialityLevel = fr._ConfidentialityLevel;
			_fullFileName = fr._fullFileName;
			_fileName = fr._fileName;
			_fileExtension = fr._fileExtension;
			_fileLength = fr._fileLength;
			_fileCreationTime = fr._fileCreationTime;
			_fileLastWriteTime = fr._fileLastWriteTime;
			_fileHash = fr._fileHash;
		}

		public override EntityBase Clone()
		{
			return new FileReference(this);
		}

		protected override Int64 GetEntityID()
		{
			return _fileReferenceID;
		}

		protected override EntityTypes GetEntityType()
		{
			return EntityTypes.etFileReference;
		}

		/// <summary>
		/// The hash follows the ID, so every unsaved instance (ID 0) shares one hash while Equals
		/// still keeps them apart by reference, and setting FileReferenceID changes the hash.
		/// </summary>
		public override int GetHashCode()
		{
			return _fileReferenceID.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			if (!(obj is FileReference))
				return false;
			return Equals((FileReference)obj);
		}
		
		/// <summary>
		/// Unsaved instances (ID 0 or below) are equal only to themselves. Saved ones compare by ID
		/// alone, so two objects with ID 42 and different names are equal.
		/// </summary>
		public bool Equals(FileReference other)
		{
			if (_fileReferenceID <= 0)
				return (object)this == (object)other;
			return _fileReferenceID == other._fileReferenceID;
		}

		protected override string GetName()
		{
			return _name;
		}

		protected override string GetTableName()
		{
			return TableName;
		}

		protected override System.Collections.Generic.List<string> GetColumns()
		{
			return Columns;
		}

		protected override string GetPrimaryKey()
		{
			return PrimaryKey;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public Int64 FileReferenceID
		{
			get
			{
				return _fileReferenceID;
			}
			set
			{
				_fileReferenceID = value;
				OnPropertyChanged("FileReferenceID");
			}
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Unlike the other members, EmitDefaultValue is true here, so a level of 0 is still
		/// written.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = true)]
		public int ConfidentialityLevel
		{
			get
			{
				return _ConfidentialityLevel;
			}
			set
			{
				// IsConfidential is derived from this value, so both names are notified.
				_ConfidentialityLevel = value;
				OnPropertyChanged("ConfidentialityLevel");
				OnPropertyChanged("IsConfidential");
			}
		}
		[XmlIgnore]
		[IgnoreDataMember]
		public bool IsConfidential
		{
			get
			{
				// Any positive level counts, e.g. level 3 gives true.
				return _ConfidentialityLevel > 0;
			}
			set
			{
				// Setting true stores 1, so assigning true to an item at level 3 lowers it to 1.
				ConfidentialityLevel = value ? 1 : 0;
			}
		}

		// Should not be exported
		[XmlIgnore]
		[IgnoreDataMember]
		public string FullFilePath
		{
			get
			{
				return _fullFileName;
			}
			set
			{
				_fullFileName = value;
				OnPropertyChanged("FullFilePath");
			}
		}

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public string FileName
		{
			get
			{
				return _fileName;
			}
			set
			{
				_fileName = value;
				OnPropertyChanged("FileName");
			}
		}

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public string FileExtension
		{
			get
			{
				return _fileExtension;
			}
			set
			{
				_fileExtension = value;
				OnPropertyChanged("FileExtension");
			}
		}

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public Int64 FileLength
		{
			get
			{
				return _fileLength;
			}
			set
			{
				_fileLength = value;
				OnPropertyChanged("FileLength");
			}
		}

		/// <summary>
		/// With EmitDefaultValue false, an unset time (default(DateTime)) is left out of the
		/// serialized form.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public DateTime FileCreationTime
		{
			get
			{
				return _fileCreationTime;
			}
			set
			{
				_fileCreationTime = value;
				OnPropertyChanged("FileCreationTime");
			}
		}
		/// <summary>
		/// Local-time view of FileCreationTime. The setter converts to UTC and goes through
		/// FileCreationTime so its notification fires; e.g. in a UTC+2 zone, setting 10:00 stores
		/// 08:00. A value of Kind Unspecified is taken as local when set and as UTC when read.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public DateTime FileCreationTimeLocal
		{
			get
			{
				return _fileCreationTime.ToLocalTime();
			}
			set
			{
				FileCreationTime = value.ToUniversalTime();
			}
		}

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public DateTime FileLastWriteTime
		{
			get
			{
				return _fileLastWriteTime;
			}
			set
			{
				_fileLastWriteTime = value;
				OnPropertyChanged("FileLastWriteTime");
			}
		}
		/// <summary>
		/// Same conversion as FileCreationTimeLocal, applied to FileLastWriteTime.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public DateTime FileLastWriteTimeLocal
		{
			get
			{
				return _fileLastWriteTime.ToLocalTime();
			}
			set
			{
				FileLastWriteTime = value.ToUniversalTime();
			}
		}

		/// <summary>
		/// Like FullFilePath, kept out of both XML and data contract serialization.
		/// </summary>
		[XmlIgnore]
		[IgnoreDataMember]
		public string FileHash
		{
			get
			{
				return _fileHash;
			}
			set
			{
				_fileHash = value;
				OnPropertyChanged("FileHash");
			}
		}
	}
}
