/*
 * Holds the options of a costs report as a bindable, serializable object. Each property setter
 * stores its backing field and then calls OnPropertyChanged with the property's name. Load copies
 * every option from another instance through those setters, so listeners see each change. The
 * options travel by data contract and by XML serialization: the flags and PerXDays are written as
 * attributes, and the two column strings, which lack XmlAttribute, are written as elements.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects.Report
{
    [DataContract]
    public class CostsReportSettings : NotifyBase
    {
        
        /// <summary>
        /// Both column strings start as null, and Load copies them as they are, null included.
        /// </summary>
        private string _locationColumns;
        private string _assetColumns;
        private bool _excludeOperationHours;
        private bool _excludeActivityHours;
        private bool _excludeAvailableHours;
        private bool _excludeLockedHours;
        private bool _excludeOperationStartAndEnd;
        private bool _excludeActivityStartAndEnd;
        private bool _includeReportStartEndInRow;
        private bool _includeTransfer;

        /// <summary>
        /// Unlike the flags above, which default to false, these three start set: sums shown, the
        /// empty check on, and a period of one day. DataContractSerializer does not run field
        /// initialisers, so a deserialised instance gets these values only from the data.
        /// </summary>
        private bool _showSums = true;
        private bool _checkEmpty = true;
        private int _perXDays = 1;

        /// <summary>
        /// Copies all thirteen options from other, which must not be null. Going through the
        /// properties rather than the fields makes each copied value raise its own notification,
        /// even when it equals the current one. Any new option has to be added here as well, or
        /// Load keeps the old value.
        /// </summary>
        public void Load(CostsReportSettings other)
        {
            this.ShowSums = other.ShowSums;
            this.CheckEmpty = other.CheckEmpty;
            this.PerXDays = other.PerXDays;
            this.ExcludeOperationHours = other.ExcludeOperationHours;
            this.ExcludeActivityHours = other.ExcludeActivityHours;
            this.ExcludeAvailableHours = other.ExcludeAvailableHours;
            this.ExcludeLockedHours = other.ExcludeLockedHours;
            this.ExcludeOperationStartAndEnd = other.ExcludeOperationStartAndEnd;
            this.ExcludeActivityStartAndEnd = other.ExcludeActivityStartAndEnd;
            this.IncludeReportStartEndInRow = other.IncludeReportStartEndInRow;
            this.IncludeTransfer = other.IncludeTransfer;
            this.LocationColumns = other.LocationColumns;
            this.AssetColumns = other.AssetColumns;
        }

        [DataMember]
        [XmlAttribute]
        public bool ShowSums
        {
            get { return _showSums; }
            set { _showSums = value; OnPropertyChanged(nameof(ShowSums)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool CheckEmpty
        {
            get { return _checkEmpty; }
            set { _checkEmpty = value; OnPropertyChanged(nameof(CheckEmpty)); }
        }

        /// <summary>
        /// No range check is made, so zero or a negative count is stored and announced as given.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public int PerXDays
        {
            get { return _perXDays; }
            set { _perXDays = value; OnPropertyChanged(nameof(PerXDays)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool ExcludeOperationHours
        {
            get { return _excludeOperationHours; }
            set { _excludeOperationHours = value; OnPropertyChanged(nameof(ExcludeOperationHours)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool ExcludeActivityHours
        {
            get { return _excludeActivityHours; }
            set { _excludeActivityHours = value; OnPropertyChanged(nameof(ExcludeActivityHours)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool ExcludeAvailableHours
        {
            get { return _excludeAvailableHours; }
            set { _excludeAvailableHours = value; OnPropertyChanged(nameof(ExcludeAvailableHours)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool ExcludeLockedHours
        {
            get { return _excludeLockedHours; }
            set { _excludeLockedHours = value; OnPropertyChanged(nameof(ExcludeLockedHours)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool ExcludeOperationStartAndEnd
        {
            get { return _excludeOperationStartAndEnd; }
            set { _excludeOperationStartAndEnd = value; OnPropertyChanged(nameof(ExcludeOperationStartAndEnd)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool ExcludeActivityStartAndEnd
        {
            get { return _excludeActivityStartAndEnd; }
            set { _excludeActivityStartAndEnd = value; OnPropertyChanged(nameof(ExcludeActivityStartAndEnd)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool IncludeReportStartEndInRow
        {
            get { return _includeReportStartEndInRow; }
            set { _includeReportStartEndInRow = value; OnPropertyChanged(nameof(IncludeReportStartEndInRow)); }
        }

        [DataMember]
        [XmlAttribute]
        public bool IncludeTransfer
        {
            get { return _includeTransfer; }
            set { _includeTransfer = value; OnPropertyChanged(nameof(IncludeTransfer)); }
        }

        /// <summary>
        /// Without XmlAttribute, XmlSerializer writes this string as a child element rather than an
        /// attribute, and by default omits it when it is null.
        /// </summary>
        [DataMember]
        public string LocationColumns
        {
            get { return _locationColumns; }
            set { _locationColumns = value; OnPropertyChanged(nameof(LocationColumns)); }
        }

        [DataMember]
        public string AssetColumns
        {
            get { return _assetColumns; }
            set { _assetColumns = value; OnPropertyChanged(nameof(AssetColumns)); }
        }

    }
}
