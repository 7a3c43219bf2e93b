using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// View model of the asset table (TableControl): the columns shown and all columns that can
    /// be shown (the asset's fields and the attributes of assets and asset types), the active
    /// filter set and the filter sets saved during the session.
    /// </summary>
    public class TableControlViewModel : PropertyNotifyBase
    {
        private TableControlFilterSet _filterSet = new TableControlFilterSet();
        private TableControlFilter _selectedFilter;
        private TableControlFilter _currentFilter;

        public TableControlViewModel()
        {
            Columns = new ObservableCollection<TableControlElement>();
            AllColumns = new ObservableCollection<TableControlElement>();
            FilterSetList = new ObservableCollection<TableControlFilterSet>();
        }

        public ObservableCollection<TableControlElement> Columns { get; private set; }

        public ObservableCollection<TableControlElement> AllColumns { get; private set; }

        public ObservableCollection<TableControlFilterSet> FilterSetList { get; private set; }

        public TableControlFilterSet FilterSet
        {
            get { return _filterSet; }
            private set { _filterSet = value; OnPropertyChanged("FilterSet"); }
        }

        public TableControlFilter SelectedFilter
        {
            get { return _selectedFilter; }
            set { _selectedFilter = value; OnPropertyChanged("SelectedFilter"); }
        }

        /// <summary>
        /// The filter being made; null when none is.
        /// </summary>
        public TableControlFilter CurrentFilter
        {
            get { return _currentFilter; }
            set { _currentFilter = value; OnPropertyChanged("CurrentFilter"); }
        }

        /// <summary>
        /// The number of assets in the table (not archived).
        /// </summary>
        public int AssetCount
        {
            get { return Model.Instance.AssetList.Count(a => !a.IsArchived); }
        }

        public void NotifyAssetListChanged()
        {
            OnPropertyChanged("AssetCount");
        }

        /// <summary>
        /// Builds AllColumns: every field of an asset, then one column per attribute type of
        /// assets and of asset types.
        /// </summary>
        public void CreateColumns()
        {
            AllColumns.Clear();
            foreach (TableControlElement.TableControlElementType type in Enum.GetValues(typeof(TableControlElement.TableControlElementType)))
            {
                if (type != TableControlElement.TableControlElementType.TCET_Attribute && type != TableControlElement.TableControlElementType.TCET_TypeAttribute)
                    AllColumns.Add(new TableControlElement(type));
            }
            foreach (AttributeType at in Model.Instance.GetAttributeTypes(EntityTypes.etAsset).Where(a => !a.IsAnonym).OrderBy(a => a.Name))
                AllColumns.Add(new TableControlElement(TableControlElement.TableControlElementType.TCET_Attribute, at.AttributeTypeID));
            foreach (AttributeType at in Model.Instance.GetAttributeTypes(EntityTypes.etAssetType).Where(a => !a.IsAnonym).OrderBy(a => a.Name))
                AllColumns.Add(new TableControlElement(TableControlElement.TableControlElementType.TCET_TypeAttribute, at.AttributeTypeID));
        }

        public bool IsKnownColumn(TableControlElement column)
        {
            return column != null && AllColumns.Any(c => c.IsSame(column));
        }

        /// <summary>
        /// Drops shown columns that can no longer be shown (an attribute type that was deleted).
        /// </summary>
        public void CheckForNotExistingColumns()
        {
            foreach (TableControlElement column in Columns.Where(c => !IsKnownColumn(c)).ToList())
                Columns.Remove(column);
        }

        /// <summary>
        /// Shows the columns saved as XML (by the table), or inventory number, name, type,
        /// location and category when none are saved or the saved ones cannot be read.
        /// </summary>
        public void InitColumns(string xml)
        {
            Columns.Clear();
            if (!string.IsNullOrWhiteSpace(xml))
            {
                try
                {
                    var serializer = new XmlSerializer(Columns.GetType());
                    using (var reader = new StringReader(xml))
                    {
                        var saved = (ObservableCollection<TableControlElement>)serializer.Deserialize(reader);
                        foreach (TableControlElement column in saved)
                            Columns.Add(column);
                    }
                }
                catch (InvalidOperationException)
                {
                    Columns.Clear();
                }
            }
            if (Columns.Count > 0)
                return;
            foreach (var type in new[] { TableControlElement.TableControlElementType.TCET_ERP, TableControlElement.TableControlElementType.TCET_Name, TableControlElement.TableControlElementType.TCET_Type, TableControlElement.TableControlElementType.TCET_Location, TableControlElement.TableControlElementType.TCET_Category })
                Columns.Add(new TableControlElement(type));
        }

        /// <summary>
        /// Keeps a copy of the filter set under its name, replacing one of the same name.
        /// </summary>
        public void AddFilterSet(TableControlFilterSet set)
        {
            if (set == null || string.IsNullOrWhiteSpace(set.Name))
                return;
            foreach (var same in FilterSetList.Where(s => s.Name == set.Name).ToList())
                FilterSetList.Remove(same);
            FilterSetList.Add(new TableControlFilterSet(set));
        }

        /// <summary>
        /// Makes a copy of the saved set the active one.
        /// </summary>
        public void SetFilterSet(TableControlFilterSet set)
        {
            if (set == null)
                return;
            FilterSet = new TableControlFilterSet(set);
            SelectedFilter = null;
        }
    }

    /// <summary>
    /// A named set of filters; an asset is shown when all of them accept it.
    /// </summary>
    public class TableControlFilterSet : PropertyNotifyBase
    {
        private string _name = "";

        public TableControlFilterSet()
        {
            Filter = new ObservableCollection<TableControlFilter>();
        }

        public TableControlFilterSet(TableControlFilterSet other)
            : this()
        {
            _name = other.Name;
            foreach (TableControlFilter filter in other.Filter)
                Filter.Add(filter);
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public ObservableCollection<TableControlFilter> Filter { get; private set; }

        public bool AnyFilter
        {
            get { return Filter.Count > 0; }
        }

        public void Add(TableControlFilter filter)
        {
            Filter.Add(filter);
        }

        public void Remove(TableControlFilter filter)
        {
            Filter.Remove(filter);
        }

        public void Clear()
        {
            Filter.Clear();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
