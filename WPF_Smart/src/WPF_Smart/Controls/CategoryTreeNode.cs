using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// One node of the category tree that the asset screens show: a category with its
    /// subcategories and assets, or an asset. A node dragged into another category's Children is
    /// moved there: its asset (or category) takes the new category as parent and the tree's
    /// Moved action saves it.
    /// </summary>
    public class CategoryTreeNode : PropertyNotifyBase
    {
        private bool _isExpanded;
        private bool _isSelected;
        private readonly Action<CategoryTreeNode> moved;

        private CategoryTreeNode(Category category, Asset asset, CategoryTreeNode parent, Action<CategoryTreeNode> moved)
        {
            Category = category;
            Asset = asset;
            Parent = parent;
            this.moved = moved;
            Children = new ObservableCollection<CategoryTreeNode>();
        }

        public Category Category { get; private set; }

        public Asset Asset { get; private set; }

        public CategoryTreeNode Parent { get; private set; }

        public ObservableCollection<CategoryTreeNode> Children { get; private set; }

        public string Name
        {
            get
            {
                if (Asset == null)
                    return Category.Name;
                return string.IsNullOrEmpty(Asset.ErpID) ? Asset.Name : Asset.ErpID + " " + Asset.Name;
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        /// <summary>
        /// Builds the nodes below a category tree root (Model.CategoryTree): categories first, then
        /// assets. With an asset filter, only assets it accepts are listed, and categories holding
        /// none of them are left out. moved is called for each node dragged to another category.
        /// </summary>
        public static ObservableCollection<CategoryTreeNode> Build(Category root, Func<Asset, bool> filter, Action<CategoryTreeNode> moved)
        {
            var top = new CategoryTreeNode(root, null, null, moved);
            if (root != null)
                top.Fill(filter);
            return top.Children;
        }

        private void Fill(Func<Asset, bool> filter)
        {
            foreach (Category c in Category.Children)
            {
                var node = new CategoryTreeNode(c, null, this, moved);
                node.Fill(filter);
                if (filter == null || node.Children.Count > 0)
                    Children.Add(node);
            }
            foreach (Asset a in Category.Assets)
            {
                if (filter == null || filter(a))
                    Children.Add(new CategoryTreeNode(null, a, this, moved));
            }
            Children.CollectionChanged += Children_CollectionChanged;
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;
            foreach (CategoryTreeNode node in e.NewItems)
            {
                // The root stands for "no category", so an ID of 0 becomes null.
                long? target = (Category == null || Category.CategoryID == 0) ? (long?)null : Category.CategoryID;
                node.Parent = this;
                if (node.Asset != null)
                    node.Asset.CategoryID = target;
                else if (node.Category != null)
                    node.Category.ParentID = target;
                moved?.Invoke(node);
            }
        }

        /// <summary>
        /// The given nodes and all nodes below them.
        /// </summary>
        public static IEnumerable<CategoryTreeNode> All(ObservableCollection<CategoryTreeNode> nodes)
        {
            if (nodes == null)
                yield break;
            foreach (var node in nodes)
            {
                yield return node;
                foreach (var child in All(node.Children))
                    yield return child;
            }
        }

        /// <summary>
        /// Depth-first search for the node of an asset (by ID) in the given nodes; null if absent.
        /// </summary>
        public static CategoryTreeNode FindAsset(ObservableCollection<CategoryTreeNode> nodes, long assetID)
        {
            if (nodes == null)
                return null;
            foreach (var node in nodes)
            {
                if (node.Asset != null && node.Asset.AssetID == assetID)
                    return node;
                var found = FindAsset(node.Children, assetID);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
