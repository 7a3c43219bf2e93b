using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Assets, categories, asset types, attribute types and attribute groups.
    /// </summary>
    public partial class Model
    {
        #region assets
        public EntityCollection<Asset> AssetList { get { return DataModel.Instance.AssetList; } }

        public Asset GetAsset(long assetID)
        {
            return DataModel.Instance.AssetList.Get(assetID);
        }

        /// <summary>
        /// Stores the asset through the cached client, so the lists follow; null when the server
        /// refused.
        /// </summary>
        public Asset UpdateAsset(Asset asset)
        {
            return Client.UpdateAsset(asset);
        }

        /// <summary>
        /// Stores the asset past the cache, for bulk updates that run while the cache is blocked.
        /// </summary>
        public Asset UpdateAssetIntern(Asset asset)
        {
            return DataCache.InternalClient.UpdateAsset(asset);
        }

        /// <summary>
        /// The names of the cost types, indexed by CalculationMethods.
        /// </summary>
        public List<string> AssetCostTypes
        {
            get
            {
                return Enum.GetValues(typeof(CalculationMethods)).Cast<CalculationMethods>().OrderBy(c => (int)c)
                    .Select(c => GetSR("CalculationMethods_" + c)).ToList();
            }
        }
        #endregion

        #region categories
        private EntityCollection<Category> _categories;
        private Category _categoryTree;
        private DispatcherOperation _categoryTreeRebuild;

        /// <summary>
        /// All categories, kept current by the data cache.
        /// </summary>
        public EntityCollection<Category> Categories
        {
            get
            {
                if (_categories == null)
                {
                    _categories = new EntityCollection<Category>(DataModel.Instance.DataCache);
                    _categories.CollectionChanged += CategoryTreeSource_CollectionChanged;
                    DataModel.Instance.AssetList.CollectionChanged += CategoryTreeSource_CollectionChanged;
                }
                return _categories;
            }
        }

        /// <summary>
        /// The root of the category tree: the top categories as its Children, the assets without a
        /// category as its Assets, each category holding its subcategories and its assets that are
        /// not archived. It is built anew (announced as a change of CategoryTree) when categories
        /// or assets change.
        /// </summary>
        public Category CategoryTree
        {
            get
            {
                if (_categoryTree == null)
                    _categoryTree = BuildCategoryTree();
                return _categoryTree;
            }
        }

        private Category BuildCategoryTree()
        {
            var root = new Category { Name = "" };
            var categories = Categories.Select(c => c.SimpleClone()).ToDictionary(c => c.CategoryID);
            foreach (Category c in categories.Values)
            {
                Category parent;
                if (c.ParentID == null || !categories.TryGetValue(c.ParentID.Value, out parent))
                    parent = root;
                parent.AddChildren(c);
            }
            foreach (Asset a in DataModel.Instance.AssetList.Where(a => !a.IsArchived))
            {
                Category parent;
                if (a.CategoryID == null || !categories.TryGetValue(a.CategoryID.Value, out parent))
                    parent = root;
                parent.AddAsset(a, false);
            }
            return root;
        }

        private void CategoryTreeSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A burst of changes (the first load, an import) builds the tree once.
            if (_categoryTreeRebuild != null && _categoryTreeRebuild.Status == DispatcherOperationStatus.Pending)
                return;
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
            _categoryTreeRebuild = dispatcher.BeginInvoke(new Action(() =>
            {
                _categoryTree = BuildCategoryTree();
                OnPropertyChanged(nameof(CategoryTree));
            }));
        }
        #endregion

        #region asset types
        private EntityCollection<AssetType> _assetTypes;
        private AssetType _selectedAssetType;
        private AssetType _editAssetType;

        /// <summary>
        /// All asset types, kept current by the data cache.
        /// </summary>
        public EntityCollection<AssetType> AssetTypes
        {
            get
            {
                if (_assetTypes == null)
                    _assetTypes = new EntityCollection<AssetType>(DataModel.Instance.DataCache);
                return _assetTypes;
            }
        }

        /// <summary>
        /// The asset type shown on the type page.
        /// </summary>
        public AssetType SelectedAssetType
        {
            get { return _selectedAssetType; }
            set
            {
                _selectedAssetType = value;
                OnPropertyChanged(nameof(SelectedAssetType));
            }
        }

        /// <summary>
        /// The copy of an asset type that the type page edits; null when none is edited.
        /// </summary>
        public AssetType EditAssetType
        {
            get { return _editAssetType; }
            set
            {
                _editAssetType = value;
                OnPropertyChanged(nameof(EditAssetType));
            }
        }

        /// <summary>
        /// The symbols an asset type can show: "default" and those the asset types use.
        /// </summary>
        public List<AssetIcon> AssetIconList
        {
            get
            {
                return new[] { "default" }.Concat(AssetTypes.Select(t => t.Symbol))
                    .Where(s => !string.IsNullOrEmpty(s)).Distinct().OrderBy(s => s)
                    .Select(s => new AssetIcon(s)).ToList();
            }
        }
        #endregion

        #region attribute types and groups
        private EntityCollection<AttributeType> _attributeTypes;
        private AttributeGroup _selectedAttributeGroup;
        private AttributeGroup _editAttributeGroup;
        private List<AttributeType> _allTypesForEdit;

        /// <summary>
        /// All attribute types, kept current by the data cache.
        /// </summary>
        public EntityCollection<AttributeType> AttributeTypes
        {
            get
            {
                if (_attributeTypes == null)
                    _attributeTypes = new EntityCollection<AttributeType>(DataModel.Instance.DataCache);
                return _attributeTypes;
            }
        }

        public EntityCollection<AttributeGroup> AttributeGroups { get { return DataModel.Instance.AttributeGroups; } }

        public List<AttributeType> GetAttributeTypes(EntityTypes type)
        {
            return DataModel.Instance.GetAttributeTypes(type);
        }

        /// <summary>
        /// The attribute type with the key (e.g. "ACTIVITYHOURS") for the entity type, or null.
        /// </summary>
        public AttributeType GetFixAttributeType(string key, EntityTypes type)
        {
            return DataModel.Instance.GetFixAttributeType(key, type);
        }

        public AttributeType GetAttributeType(long attributeTypeID)
        {
            return DataModel.Instance.DataCache.GetAttributeType(attributeTypeID);
        }

        public AttributeGroup SelectedAttributeGroup
        {
            get { return _selectedAttributeGroup; }
            set
            {
                _selectedAttributeGroup = value;
                OnPropertyChanged(nameof(SelectedAttributeGroup));
            }
        }

        /// <summary>
        /// The attribute group the attribute group page edits; null when none is edited.
        /// </summary>
        public AttributeGroup EditAttributeGroup
        {
            get { return _editAttributeGroup; }
            set
            {
                _editAttributeGroup = value;
                OnPropertyChanged(nameof(EditAttributeGroup));
            }
        }

        /// <summary>
        /// The attribute types the attribute group form offers.
        /// </summary>
        public List<AttributeType> AllTypesForEdit
        {
            get { return _allTypesForEdit; }
            set
            {
                _allTypesForEdit = value;
                OnPropertyChanged(nameof(AllTypesForEdit));
            }
        }
        #endregion
    }

    /// <summary>
    /// A symbol an asset type can show, by its tag.
    /// </summary>
    public class AssetIcon
    {
        public AssetIcon(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; private set; }

        /// <summary>
        /// The symbol's display name, or its tag when the resources have none for it.
        /// </summary>
        public string Name
        {
            get
            {
                string name = Model.GetSR("AssetIcon_" + Tag);
                return name == "AssetIcon_" + Tag ? Tag : name;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            return obj is AssetIcon && ((AssetIcon)obj).Tag == Tag;
        }

        public override int GetHashCode()
        {
            return Tag == null ? 0 : Tag.GetHashCode();
        }
    }
}
