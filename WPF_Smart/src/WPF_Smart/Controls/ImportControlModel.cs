using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The state the import dialogs share (StaticInstance): the file, its rows and column names
    /// (ImportColumnNames starts with an empty entry for "not mapped"), the column chosen for
    /// each field (ImportIndices, -1 for none) and attribute (ImportAttribIndices), and the
    /// progress of a running import, which the progress window shows and can cancel.
    /// </summary>
    public class ImportControlModel : PropertyNotifyBase
    {
        private static ImportControlModel _staticInstance;

        public static ImportControlModel StaticInstance
        {
            get
            {
                if (_staticInstance == null)
                    _staticInstance = new ImportControlModel();
                return _staticInstance;
            }
        }

        private string _importFileName;
        private ObservableCollection<string> _importColumnNames;
        private DataTable _importFileData;
        private int _importCurrentIndex;
        private int _importNumAssets;
        private string _importCurrentAsset;
        private bool _importCanceled;

        public string ImportFileName
        {
            get { return _importFileName; }
            set { _importFileName = value; OnPropertyChanged("ImportFileName"); }
        }

        public ObservableCollection<string> ImportColumnNames
        {
            get { return _importColumnNames; }
            set { _importColumnNames = value; OnPropertyChanged("ImportColumnNames"); }
        }

        /// <summary>
        /// The rows of the file, one text column per file column.
        /// </summary>
        public DataTable ImportFileData
        {
            get { return _importFileData; }
            set { _importFileData = value; OnPropertyChanged("ImportFileData"); }
        }

        /// <summary>
        /// The copy of the rows that the import's worker thread reads.
        /// </summary>
        public DataTable ImportFileData2 { get; set; }

        public List<AttributeType> ImportAttribList { get; set; }

        public int ImportNumAttribs { get; set; }

        public List<int> ImportIndices { get; set; }

        public List<int> ImportAttribIndices { get; set; }

        public bool AlreadyImporting { get; set; }

        public bool ImportCanceled
        {
            get { return _importCanceled; }
            set { _importCanceled = value; OnPropertyChanged("ImportCanceled"); }
        }

        /// <summary>
        /// The row being imported; ImportNumAssets when the import has ended.
        /// </summary>
        public int ImportCurrentIndex
        {
            get { return _importCurrentIndex; }
            set { _importCurrentIndex = value; OnPropertyChanged("ImportCurrentIndex"); }
        }

        public int ImportNumAssets
        {
            get { return _importNumAssets; }
            set { _importNumAssets = value; OnPropertyChanged("ImportNumAssets"); }
        }

        public string ImportCurrentAsset
        {
            get { return _importCurrentAsset; }
            set { _importCurrentAsset = value; OnPropertyChanged("ImportCurrentAsset"); }
        }
    }
}
