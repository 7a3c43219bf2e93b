/*
 * Represents one node of a category tree that holds child categories and assets. AddChildren and
 * AddAsset keep both lists in case-insensitive name order. TreeChildren merges the two lists,
 * categories first, into one observable collection and rebuilds it whenever its count no longer
 * matches. ParentCategory and CategoryPath resolve the parent chain through Common.DatabaseHelper
 * and cache the parent, and ChildrenChanged clears those caches throughout the subtree. Expansion
 * and selection flags serve the display, and IsExpanded is also stored through the helper.
 * EntityBase receives the ID, name and table metadata through the protected overrides.
 */
namespace ElneRel.SmartDispo.BusinessObjects
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract]    
    public class Category : EntityBase
    {
        public static string TableName = "category";
        /// <summary>
        /// ImportKey, Status, Version and the created, deleted and modified columns have no field
        /// in this class.
        /// </summary>
        public static List<string> Columns = new List<string>()
        {
            "CategoryID",
            "ParentID",
            "Name",
            "Description",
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
        public static string PrimaryKey = "CategoryID";
        private long _categoryID;
        private long? _parentID;
        /// <summary>
        /// Cache for the parent that ParentCategory looks up. It is reset to null on copy and in
        /// ChildrenChanged, so the parent is looked up again.
        /// </summary>
        private Category _parentCategory;
        private string _name;
        private string _description;
        private List<Category> _children;
        private List<Asset> _assets;
        /// <summary>
        /// Combined view of Children and Assets, rebuilt by GenerateTreeChildren. The constructors
        /// do not copy it, so a new instance starts with an empty collection.
        /// </summary>
        private ObservableCollection<object> _treeChildren = new ObservableCollection<object>();
        /// <summary>
        /// _isExpanded is stored through the database helper when set, while _isExpandedLocal lives
        /// only in memory.
        /// </summary>
        private bool _isExpanded;
        private bool _isExpandedLocal = false;
        private bool _isSelected;

        /// <summary>
        /// Starts with empty lists and no parent. The ID stays 0, so equality is by reference until
        /// an ID is assigned.
        /// </summary>
        public Category()
        {
            this._children = new List<Category>();
            this._assets = new List<Asset>();
            this._description = "";
            this._name = "";
            this._parentCategory = null;
        }

        /// <summary>
        /// Deep copy: children are copied recursively through this constructor and assets through
        /// the Asset copy constructor, so the copy shares no list with the original.
        /// </summary>
        public Category(Category node)
            : this(node, true)
        {
        }

        /// <summary>
        /// Without content the copy gets empty children and asset lists.
        /// </summary>
        private Category(Category node, bool withContent)
            : base(node)
        {
            this._categoryID = node._categoryID;
            this._parentID = node._parentID;
            this._name = node._name;
            this._description = node._description;
            this._isExpanded = node._isExpanded;
            this._isExpandedLocal = node._isExpandedLocal;
            this._isSelected = node._isSelected;
            // The parent cache is not carried over, so the copy resolves its parent from ParentID
            // the first time it is asked.
            this._parentCategory = null;

            this._children = new List<Category>();
            this._assets = new List<Asset>();
            // SimpleClone stops here, keeping the new empty lists.
            if (!withContent)
                return;
            if (node._children != null)
                foreach (Category c in node._children)
                    this._children.Add(new Category(c));

            if (node._assets != null)
            {
                foreach (Asset a in node._assets)
                    this._assets.Add(new Asset(a));
            }
        }

        public override EntityBase Clone()
        {
            return new Category(this);
        }

        /// <summary>
        /// A copy of the category's own values, without children and assets, for building a
        /// filtered tree.
        /// </summary>
        public Category SimpleClone()
        {
            return new Category(this, false);
        }

        protected override long GetEntityID()
        {
            return _categoryID;
        }

        protected override EntityTypes GetEntityType()
        {
            return EntityTypes.etCategory;
        }

        #region Equality Comparers
        /// <summary>
        /// Hashes the ID alone. Equals below treats a positive ID as identity and falls back to
        /// reference comparison for an ID of 0 or below, so two copies of a stored category are
        /// equal.
        /// </summary>
        public override int GetHashCode()
        {
            return this._categoryID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Category))
                return false;

            return Equals((Category)obj);
        }

        public bool Equals(Category other)
        {
            if (this._categoryID <= 0)
                return (object)this == (object)other;
            else
                return this._categoryID == other._categoryID;
        }
        #endregion

        protected override string GetName()
        {
            return this._name;
        }
        protected override string GetTableName()
        {
            return TableName;
        }
        protected override List<string> GetColumns()
        {
            return Columns;
        }
        protected override string GetPrimaryKey()
        {
            return PrimaryKey;
        }

        #region Properties
        [DataMember]
        public long CategoryID
        {
            get
            {
                return this._categoryID;
            }

            set
            {
                this._categoryID = value;
                this.OnPropertyChanged("CategoryID");
            }
        }

        [DataMember]
        public long? ParentID
        {
            get
            {
                return this._parentID;
            }

            set
            {
                this._parentID = value;
                this.OnPropertyChanged("ParentID");
                this.OnPropertyChanged("ParentCategory");
            }
        }

        [DataMember]
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        [DataMember]
        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                this._description = value;
                this.OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Unlike Assets, this list is part of the data contract, so serialization carries child
        /// categories but not assets. The getter creates an empty list when the field is null.
        /// </summary>
        [DataMember]
        public List<Category> Children
        {
            get
            {
                if (_children == null)
                    _children = new List<Category>();
                return this._children;
            }

            set
            {
                // Replacing the list does not rebuild TreeChildren; that happens on the next
                // TreeChildren read, and only if the count differs.
                this._children = value;
                this.OnPropertyChanged("Children");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public List<Asset> Assets
        {
            get
            {
                if (_assets == null)
                    _assets = new List<Asset>();
                return this._assets;
            }

            set
            {
                this._assets = value;
                this.OnPropertyChanged("Assets");
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public ObservableCollection<object>  TreeChildren
        {
            get
            {
                // Rebuilds only when the count differs from the number of children plus assets.
                // For example, 2 categories and 3 assets against a collection of 5 entries returns
                // the collection as is. A change that keeps the count, such as swapping one child
                // for another, needs ChildrenChanged or ReorderAssets to show up.
                if (_treeChildren == null || ((Assets != null ? Assets.Count : 0) + (Children != null ? Children.Count : 0)) != _treeChildren.Count)
                {
                    GenerateTreeChildren();
                }
                return _treeChildren;
            }
        }

        private void GenerateTreeChildren()
        {
            // Build tree children collection
            if (_treeChildren == null)
            {
                _treeChildren = new ObservableCollection<object>();
            }
            else
            {
                // Clearing instead of replacing keeps the same collection instance, so anything
                // bound to it stays attached.
                _treeChildren.Clear();
            }

            // Categories are added before assets, each in list order.
            if (Children != null)
            {
                foreach (Category cat in Children)
                    _treeChildren.Add(cat);
            }
            if (Assets != null)
            {
                foreach (Asset cat in Assets)
                    _treeChildren.Add(cat);
            }
            OnPropertyChanged("TreeChildren");
        }

        /// <summary>
        /// Call this after the tree structure changes. It clears the parent cache of this category
        /// and, recursively, of every child category and every asset, so paths are looked up again.
        /// It then raises change events, rebuilds TreeChildren, and announces CategoryPath last,
        /// after the subtree has been reset.
        /// </summary>
        public void ChildrenChanged()
        {
            _parentCategory = null;

            if (Children != null)
            {
                foreach (Category c in Children)
                    c.ChildrenChanged();
            }
            if (Assets != null)
            {
                foreach (Asset cat in Assets)
                    cat.ClearParentCategory();
            }

            OnPropertyChanged("Children");
            OnPropertyChanged("Assets");
            GenerateTreeChildren();

            OnPropertyChanged("CategoryPath");
        }

        /// <summary>
        /// Inserts c in order of lower-cased name, assuming the list is already in that order. A
        /// name that sorts after the last one is appended; otherwise c goes before the first name
        /// that is equal or greater. Example with a, c, e and new d: e is not smaller, the loop
        /// passes a and c, and d is inserted at index 2, giving a, c, d, e. A duplicate name goes
        /// before the existing one.
        /// </summary>
        public void AddChildren(Category c)
        {
            if (_children == null)
                _children = new List<Category>();
            int size = _children.Count;
            if (size == 0)
            {
                _children.Add(c);
                return;
            }
            string str = c.Name.ToLower();
            if (this._children[size - 1].Name.ToLower().CompareTo(str) < 0)
            {
                this._children.Add(c);
            }
            else
            {
                for (int index = 0; index < size - 1; ++index)
                {
                    if (this._children[index].Name.ToLower().CompareTo(str) >= 0)
                    {
                        this._children.Insert(index, c);
                        return;
                    }
                }
                // Reached only when every name before the last one is smaller and the last one is
                // not, so c belongs just before the last entry.
                this._children.Insert(size - 1, c);
            }
        }

        /// <summary>
        /// The node is removed first and then re-inserted by name, so nc may end up at a different
        /// index from the one it replaced.
        /// </summary>
        public void ReplaceChildren(int index, Category nc)
        {
            _children.RemoveAt(index);
            this.AddChildren(nc);
        }

        /// <summary>
        /// Sort key for assets: the lower-cased name or, with SortByErp, the ErpID, a space and the
        /// name. The comparison is textual, so keys starting with ErpID 10 sort before keys
        /// starting with 9.
        /// </summary>
        private string CompName(Asset a, bool SortByErp)
        {
            var name = a.Name;
            if (SortByErp)
                name = a.ErpID + " " + name;
            return name.ToLower(); 
        }

        /// <summary>
        /// Uses the same ordered insertion as AddChildren with CompName as the key, so the list
        /// must already be sorted with the same SortByERP setting.
        /// </summary>
        public void AddAsset(Asset a, bool SortByERP)
        {
            if (_assets == null)
                _assets = new List<Asset>();
            int size = _assets.Count;
            if (size == 0)
            {
                _assets.Add(a);
                return;
            }
            string str = CompName(a, SortByERP);
            if (CompName(this._assets[size - 1], SortByERP).CompareTo(str) < 0)
            {
                this._assets.Add(a);
            }
            else
            {
                for (int index = 0; index < size - 1; ++index)
                {
                    if (CompName(this._assets[index], SortByERP).CompareTo(str) >= 0)
                    {
                        this._assets.Insert(index, a);
                        return;
                    }
                }
                this._assets.Insert(size - 1, a);
            }
        }

        public void ReplaceAsset(int index, Asset a, bool SortByERP)
        {
            _assets.RemoveAt(index);
            this.AddAsset(a, SortByERP);
        }

        /// <summary>
        /// Re-sorts the assets of this category and of every descendant with the given key.
        /// List.Sort is not stable, so assets with equal keys may swap places.
        /// </summary>
        public void ReorderAssets(bool SortByERP)
        {
            if (_assets != null)
            {
                _assets.Sort((a, b) => CompName(a, SortByERP).CompareTo(CompName(b, SortByERP)));
            }

            if (Children != null)
            {
                foreach (Category c in Children)
                    c.ReorderAssets(SortByERP);
            }

            OnPropertyChanged("Assets");
            GenerateTreeChildren();
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsExpanded
        {
            set
            {
                _isExpanded = value;
                // The state is stored through the database helper when one is set, keyed by
                // CategoryID; without a helper, only the field changes.
                if (Common.DatabaseHelper != null)
                    Common.DatabaseHelper.StoreCategoryIsExpanded(this.CategoryID, _isExpanded);
                this.OnPropertyChanged("IsExpanded");
            }
            get
            {
                return _isExpanded;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsExpandedLocal
        {
            set
            {
                _isExpandedLocal = value;
                this.OnPropertyChanged("IsExpandedLocal");
            }
            get
            {
                return _isExpandedLocal;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public bool IsSelected
        {
            set
            {
                this._isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
            get
            {
                return _isSelected;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public Category ParentCategory
        {
            get
            {
                // Returns null for a category without a ParentID or when no database helper is
                // set. The cache is reused only while its CategoryID still equals ParentID, so a
                // new ParentID leads to a fresh lookup.
                if (_parentID != null && Common.DatabaseHelper != null)
                {
                    if (_parentCategory == null || _parentCategory.CategoryID != _parentID)
                        _parentCategory = Common.DatabaseHelper.GetCategory(_parentID.Value);
                    return _parentCategory;
                }
                return null;
            }

            set
            {
                if (value == null)
                {
                    // Going through ParentID raises change events for both ParentID and
                    // ParentCategory, and the cache is corrected on the next get.
                    this.ParentID = null;
                    return;
                }
                this.ParentID = value.CategoryID;
            }
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public string CategoryPath
        {
            // Joins the names from the top ancestor down with " / "; for example, Drill under
            // Tools under Workshop gives Workshop / Tools / Drill. ids records each visited
            // ancestor, and the walk stops at the first repeat, so a cycle in parent IDs cannot
            // loop forever. The category's own ID is not recorded first, so in a two-node cycle of
            // A and B, A yields A / B / A.
            get
            {
                var name = Name;
                var ids = new List<long>();
                Category c = ParentCategory;
                while (c != null)
                {
                    if (ids.Contains(c.CategoryID))
                        break;

                    name = c.Name + " / " + name;
                    ids.Add(c.CategoryID);
                    c = c.ParentCategory;
                }
                return name;
            }
        }
        #endregion
    }
}
