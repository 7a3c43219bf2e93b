using Infragistics.Windows.DataPresenter;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for AttributeGroupFormControl.xaml
    /// </summary>
    public partial class AttributeGroupFormControl : UserControl
    {
        /// <summary>
        /// dependency properties 
        /// </summary>

        #region dependency properties

        /// <summary>
        /// can save as dependency property
        /// </summary>
        public static readonly DependencyProperty CanSaveProperty =
            DependencyProperty.Register("CanSave",
            typeof(bool), typeof(AttributeGroupFormControl), 
            new PropertyMetadata(false));

        /// <summary>
        /// is read only as dependency property
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
           DependencyProperty.Register("IsReadOnly",
            typeof(bool), typeof(AttributeGroupFormControl),
            new PropertyMetadata(false));

        /// <summary>
        /// attributeGroup dependency property
        /// </summary>
        public static readonly DependencyProperty AttributeGroupProperty =
            DependencyProperty.Register("AttributeGroup",
            typeof(AttributeGroup), typeof(AttributeGroupFormControl),
            new PropertyMetadata(null, AttributeGroupChanged));

        /// <summary>
        /// parentGroupList dependency property
        /// </summary>
        public static readonly DependencyProperty ParentGroupListProperty =
                DependencyProperty.Register("ParentGroupList",
                typeof(List<AttributeGroup>), typeof(AttributeGroupFormControl),
                new PropertyMetadata((PropertyChangedCallback)null));
        #endregion

        /// <summary>
        /// public attributes
        /// </summary>
        #region public attributes

        /// <summary>
        /// the flag that reflects if the save button of the form should
        /// be enabled or not
        /// </summary>
        public bool CanSave
        {
            get { return (bool)GetValue(CanSaveProperty); }
            set { SetValue(CanSaveProperty, value); }
        }

        /// <summary>
        /// the flag that reflects if the form is read only
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// the attributeGroup that is edited
        /// </summary>
        public AttributeGroup AttributeGroup
        {
            get { return (AttributeGroup)GetValue(AttributeGroupProperty); }
            set { SetValue(AttributeGroupProperty, value); }
        }

        /// <summary>
        /// the list of parent-groups
        /// </summary>
        public List<AttributeGroup> ParentGroupList
        {
            get { return (List<AttributeGroup>)GetValue(ParentGroupListProperty); }
            set { SetValue(ParentGroupListProperty, value); }
        }
        #endregion

        #region constructor

        /// <summary>
        /// constructor 
        /// </summary>
        public AttributeGroupFormControl()
        {
            // The control binds its own properties through ElementName, so this DataContext only
            // feeds the CollectionViewSource, whose Source reads AllTypesForEdit from the model.
            DataContext = Model.Instance;

            InitializeComponent();

            // we have a listener to the attributeGroups list to
            // check if something has changed in the list
            DataModel.Instance.AttributeGroups.CollectionChanged += AttributeGroups_CollectionChanged;
        }

        private void AttributeGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // on collection change update the parentGroupList
            UpdateParentGroupList();
        }

        /// <summary>
        /// Places types are loaded first and incident types appended, so the source list shows
        /// place attributes ahead of incident ones.
        /// </summary>
        public void init()
        {
            // be sure that all types are joined to the 
            // model-dependency-property
            Model.Instance.AllTypesForEdit = Model.Instance.GetAttributeTypes(EntityTypes.etAsset);
            // AddRange changes the list in place, so it raises no change notification; the source
            // view only picks it up on its next Refresh.
            Model.Instance.AllTypesForEdit.AddRange(Model.Instance.GetAttributeTypes(EntityTypes.etAssetType));
        }
        #endregion

        /// <summary>
        /// attributeGroup dependency property changed
        /// </summary>
        private static void AttributeGroupChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((AttributeGroupFormControl)d).AttributeGroupHadChanged();
        }

        /// <summary>
        /// attributeGroup dependency property changed
        /// </summary>
        private void AttributeGroupHadChanged()
        {
            // if the attributeGroup had changed we call a method for
            // getting all other group-instances that could be assigned
            // as parentgroup
            if (AttributeGroup != null)
            {
                // The parent list depends on the group's ID, so it is rebuilt for each new group
                // before the attribute order is touched.
                UpdateParentGroupList();

                if (AttributeGroup.AttributeTypes != null)
                {
                    // Position subtraction gives ascending order; with positions 3 and 1 the
                    // result is 2, so the entry with position 1 comes first.
                    AttributeGroup.AttributeTypes.Sort((a, b) => { return a.Position - b.Position; });
                }

                // SortByType runs after the position sort, so entries keep their position order
                // within the place and incident blocks.
                SortByType();

                // to be sure that the ui is updated
                Refresh();
            }
        }

        /// <summary>
        /// UpdateParentGroupList
        /// </summary>
        private void UpdateParentGroupList()
        {
            List<AttributeGroup> l = new List<AttributeGroup>();
            if (AttributeGroup != null)
            {
                // the group itself and all groups that have the group
                // as one of their parents must be excluded
                foreach (AttributeGroup g in DataModel.Instance.AttributeGroups)
                {
                    // A group whose parent chain contains the edited group is one of its
                    // sub-groups; choosing it as parent would create a cycle.
                    if (g.AttributeGroupID != AttributeGroup.AttributeGroupID
                        && g.GetParents().Where(a => { return a.AttributeGroupID == AttributeGroup.AttributeGroupID; })
                                .Count() == 0)
                    {
                        l.Add(g);
                    }
                }

                // Sorting by name with CompareTo throws if any group in the list has a null Name.
                l.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
            }

            // A fresh list is assigned so the dependency property changes and the combo box
            // rebinds; with no group the list is empty.
            ParentGroupList = l;
        }

        /// <summary>
        /// the text of the namebox has been changed so the savebutton
        /// must be enabled/disabled
        /// </summary>
        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only names count as empty, so "  " leaves saving disabled.
            CanSave = tbName.Text.Trim() != "";
        }

        /// <summary>
        /// a key has been released in the attribute list
        /// </summary>
        private void lvAttributes_KeyUp(object sender, KeyEventArgs e)
        {
            // the user want to remove the currentSelectedAttribute
            if (e.Key == Key.Delete)
            {
                DeleteCurrentSelectedAttribute();
            }
        }

        /// <summary>
        /// Deletes the CurrentSelected Attribute
        /// </summary>
        private void DeleteCurrentSelectedAttribute()
        {
            if (lvAttributes.SelectedItem != null)
            {
                if (AttributeGroup != null && AttributeGroup.AttributeTypes != null)
                {
                    AttributeGroup_AttributeType deletedAtType = (AttributeGroup_AttributeType)lvAttributes.SelectedItem;

                    // The loop does not stop at a match, so if the same type ID occurs more than
                    // once, the last entry is the one removed.
                    int idx = -1;

                    // find the entry of the selected attribute
                    for (int i = 0; i < AttributeGroup.AttributeTypes.Count(); i++)
                    {
                        // Entries are matched by AttributeTypeID, not by reference, because added
                        // entries are new objects carrying only the ID.
                        if (AttributeGroup.AttributeTypes[i].AttributeTypeID == deletedAtType.AttributeTypeID)
                        {
                            idx = i;
                        }
                    }

                    // if all was found, remove it
                    if (idx >= 0)
                    {
                        AttributeGroup.AttributeTypes.RemoveAt(idx);
                    }

                    // AttributeTypes is a plain list with no change notification, so the bound
                    // list view must be refreshed by hand.
                    lvAttributes.Items.Refresh();

                    // The removed type must appear again among the available types, which needs
                    // the filter to run again.
                    Refresh();
                }
            }
        }

        /// <summary>
        /// refreshes the list
        /// </summary>
        public void Refresh()
        {
            // an attributeType is depending on an attributeGroup so
            // if an attribute has been deleted or inserted into the
            // attributeGroup we must refresh the attributeTypes-list
            if (SourceAttributes != null
                && SourceAttributes.ItemsSource != null)
            {
                ((ListCollectionView)SourceAttributes.ItemsSource).Refresh();
            }
        }

        /// <summary>
        /// filter-method for the attributeTypes cvs
        /// </summary>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // The filter reads EditAttributeGroup from the model rather than this control's
            // AttributeGroup; while that is null, no types are offered.
            if (Model.Instance.EditAttributeGroup == null)
            {
                e.Accepted = false;
                return;
            }

            if (e.Item == null)
            {
                e.Accepted = false;
                return;
            }

            if (!(e.Item is AttributeType))
            {
                e.Accepted = false;
                return;
            }

            AttributeType at = e.Item as AttributeType;

            // A type already in the edited group is hidden, so the same type cannot be offered
            // twice.
            foreach (AttributeGroup_AttributeType a in Model.Instance.EditAttributeGroup.AttributeTypes ?? Enumerable.Empty<AttributeGroup_AttributeType>())
            {
                if (a.AttributeTypeID == at.AttributeTypeID)
                {
                    e.Accepted = false;
                    return;
                }
            }

            e.Accepted = true;
        }

        /// <summary>
        /// user has double clicked on one of the listitems
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SourceAttributes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the element under the mouse; a double click on empty space or a
            // scroll bar has no AttributeType context and is ignored.
            AttributeType clicked = ((FrameworkElement)e.OriginalSource).DataContext as AttributeType;

            if (clicked != null)
            {
                // insert it to the list of extensions
                AttributeGroup.AttributeTypes.Add(new AttributeGroup_AttributeType { AttributeTypeID = clicked.AttributeTypeID });

                // Both views are refreshed: the group's list to show the new entry, and the source
                // view to hide the type just added.
                lvAttributes.Items.Refresh();

                Refresh();
            }
        }

        /// <summary>
        /// user has clicked on delete-button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtDelAttribute_Click(object sender, RoutedEventArgs e)
        {
            DeleteCurrentSelectedAttribute();
        }

        /// <summary>
        /// user has clicked on add-button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtAddAttribute_Click(object sender, RoutedEventArgs e)
        {
            if (AttributeGroup != null)
            {
                if (SourceAttributes.SelectedItem != null)
                {
                    // The source view holds only AttributeType items because the filter rejects
                    // everything else, so this cast yields a value.
                    AttributeType selectedAt = SourceAttributes.SelectedItem as AttributeType;

                    // insert it to the list of extensions
                    AttributeGroup.AttributeTypes.Add(new AttributeGroup_AttributeType { AttributeTypeID = selectedAt.AttributeTypeID });

                    lvAttributes.Items.Refresh();

                    Refresh();
                }
            }
        }

        /// <summary>
        /// list has changed, so the attributes are sorted by type
        /// </summary>
        private void LvAttributes_ListChanged(object sender, RoutedEventArgs e)
        {
            SortByType();
        }

        /// <summary>
        /// sorts the attributes so that the place attributes come
        /// before the incident attributes
        /// </summary>
        private void SortByType()
        {
            if (AttributeGroup == null)
            {
                return;
            }
            if (AttributeGroup.AttributeTypes == null)
            {
                return;
            }
            if (AttributeGroup.AttributeTypes.Count < 2)
            {
                return;
            }

            // One pass finds any incident entry directly followed by a place entry; if there is
            // none, the order already holds and the list is left as it is.
            bool wrong = false;

            for (int i = 0; i < AttributeGroup.AttributeTypes.Count - 1; i++)
            {
                AttributeGroup_AttributeType agat1 = AttributeGroup.AttributeTypes[i];
                AttributeGroup_AttributeType agat2 = AttributeGroup.AttributeTypes[i + 1];

                // Every entry must have its AttributeType loaded, or reading EntityType throws.
                if (agat1.AttributeType.EntityType == EntityTypes.etAssetType
                    && agat2.AttributeType.EntityType == EntityTypes.etAsset)
                {
                    wrong = true;
                }
            }

            if (!wrong)
            {
                return;
            }

            List<AttributeGroup_AttributeType> fix = new List<AttributeGroup_AttributeType>();
            List<AttributeGroup_AttributeType> inc = new List<AttributeGroup_AttributeType>();

            for (int i = 0; i < AttributeGroup.AttributeTypes.Count; i++)
            {
                AttributeGroup_AttributeType agat = AttributeGroup.AttributeTypes[i];

                // Any entity type other than Places goes into the second block together with
                // incidents.
                if (agat.AttributeType.EntityType == EntityTypes.etAsset)
                {
                    fix.Add(agat);
                }
                else
                {
                    inc.Add(agat);
                }
            }

            // Both groups keep their relative order, so with I1, P1, I2, P2 the result is P1, P2,
            // I1, I2.
            fix.AddRange(inc);

            // The property is given a new list object, so any view still bound to the old list
            // instance shows stale data until it rebinds.
            AttributeGroup.AttributeTypes = fix;
        }
    }
}
