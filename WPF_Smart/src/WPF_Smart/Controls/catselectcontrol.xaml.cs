/*
 * A category picker that shows a filtered copy of Model.Instance.CategoryTree in the Tree control,
 * rebuilt whenever the model reports a new tree or the search text changes. Filtering keeps a
 * category if its path or any descendant's path matches searchText, copying nodes so the model's
 * tree is never changed. Double-clicking the tree raises the bubbling CatSelected routed event
 * with the selected category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for CatSelectControl.xaml
    /// </summary>
    public partial class CatSelectControl : UserControl
    {
        public static readonly DependencyProperty CatTreeProperty = DependencyProperty.Register("CatTree", typeof(Category), typeof(CatSelectControl), new PropertyMetadata(null));

        private string searchText = "";

        public CatSelectControl()
        {
            this.InitializeComponent();
            this.UpdateTree();

            Model.Instance.PropertyChanged += Instance_PropertyChanged;
            // Removing before adding on Loaded keeps exactly one subscription even when the
            // constructor's is still active, and Unloaded drops it so an unloaded control stops
            // rebuilding.
            this.Loaded += (s, e) =>
            {
                Model.Instance.PropertyChanged -= Instance_PropertyChanged;
                Model.Instance.PropertyChanged += Instance_PropertyChanged;
                this.UpdateTree();
            };
            this.Unloaded += (s, e) => Model.Instance.PropertyChanged -= Instance_PropertyChanged;
        }

        void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CategoryTree")
                this.UpdateTree();
        }

        /// <summary>
        /// Returns true if this category or any descendant matches, so ancestors of a match stay
        /// visible: a search matching only a grandchild keeps its parent and child too. A null path
        /// is compared as "".
        /// </summary>
        bool CheckCategory(Category c)
        {
            if (Common.SearchCompare(this.searchText, c.CategoryPath ?? ""))
                return true;

            foreach (Category cat in c.Children)
            {
                if (this.CheckCategory(cat))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each kept category is added to the copied parent as a SimpleClone and recursion follows
        /// the original children. The parent's IsExpanded is set only when at least one child is
        /// added; expand is true while a search is active, so matches open up.
        /// </summary>
        void AddSubCategories(Category parent, List<Category> children, bool expand = false)
        {
            foreach (Category c in children)
            {
                if (this.CheckCategory(c))
                {
                    Category copy = c.SimpleClone();
              
                    parent.Children.Add(copy);
                    parent.IsExpanded = expand;
                    this.AddSubCategories(copy, c.Children, expand);
                }
            }
        }

        void UpdateTree()
        {
            // A fresh empty root every time; with no model tree the control just shows this empty
            // root.
            this.CatTree = new Category();

            if(Model.Instance.CategoryTree == null)
                return; // nothing to do here...

            this.AddSubCategories(this.CatTree, Model.Instance.CategoryTree.Children, !String.IsNullOrWhiteSpace (this.searchText));
            
            this.Tree.Items.Refresh();
        }

        public Category CatTree
        {
            get { return (Category)GetValue(CatTreeProperty); }
            set { SetValue(CatTreeProperty, value); }
        }

        /// <summary>
        /// Clears Assets on the category and, recursively, on every descendant.
        /// </summary>
        void DelAssets(Category cat)
        {
            cat.Assets.Clear();

            foreach (Category cat2 in cat.Children)
                this.DelAssets(cat2);
        }

        // Add a new routed event to CatSelectControl
        public event CatSelectionMadeEventHandler CatSelected
        {
            add { AddHandler(CatSelectedEvent, value); }
            remove { RemoveHandler(CatSelectedEvent, value); }
        }

        // The RoutedEvent to be used for both Add and Remove methods to register/unregister the event link
        public static readonly RoutedEvent CatSelectedEvent = EventManager.RegisterRoutedEvent(
        "CatSelected", RoutingStrategy.Bubble, typeof(CatSelectionMadeEventHandler), typeof(CatSelectControl));

        // A method that raises the event
        void RaiseCatSelectedEvent()
        {
            // With nothing selected the cast yields null, so the event then carries a null
            // category.
            Category c = (Category)this.Tree.SelectedItem;
            CatSelectionMadeEventArgs newEventArgs = new CatSelectionMadeEventArgs(CatSelectedEvent, c);
            RaiseEvent(newEventArgs);
        }

        private void CatSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Skips rebuilding when the text has not really changed.
            if (this.searchText != this.CatSearch.Text)
            {
                this.searchText = this.CatSearch.Text;
                this.UpdateTree();
            }
        }

        private void ButtonClearSearch_Click(object sender, RoutedEventArgs e)
        {
            // Setting the text fires CatSearch_TextChanged, which clears the filter and rebuilds
            // the full tree.
            this.CatSearch.Text = "";
        }

        private void Tree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.RaiseCatSelectedEvent();
        }
    }

    /// <summary>
    /// Carries the selected category, which may be null, to CatSelected handlers in the public
    /// field cat.
    /// </summary>
    public class CatSelectionMadeEventArgs : RoutedEventArgs
    {
        public Category cat;

        public CatSelectionMadeEventArgs(RoutedEvent e, Category selected_cat)
            : base(e)
        {
            this.cat = selected_cat;
        }
    }
}
