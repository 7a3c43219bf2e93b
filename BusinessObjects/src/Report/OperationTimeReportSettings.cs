/*
 * Holds the column choices and mode of an operation-time report. Each setter calls
 * OnPropertyChanged after storing its field, and Load copies all three values from another
 * instance through those setters.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects.Report
{
    [DataContract]
    public class OperationTimeReportSettings : NotifyBase
    {
        
        private string _locationColumns;
        private string _assetColumns;
        /// <summary>
        /// This field is not initialised, so Mode starts at the enum's zero value.
        /// </summary>
        private OperationTimeModes _mode;

        /// <summary>
        /// other must not be null.
        /// </summary>
        public void Load(OperationTimeReportSettings other)
        {
            this.LocationColumns = other.LocationColumns;
            this.AssetColumns = other.AssetColumns;
            this.Mode = other.Mode;
        }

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

        [DataMember]
        public OperationTimeModes Mode
        {
            get { return _mode; }
            set { _mode = value; OnPropertyChanged(nameof(Mode)); }
        }

    }
}
