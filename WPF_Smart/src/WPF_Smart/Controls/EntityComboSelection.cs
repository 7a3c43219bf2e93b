/*
 * Wraps a ComboBox that offers Items sorted by EntityName and copies the user's choice into the
 * two-way SelectedItem property. The updating flag breaks the loop between the two: while the code
 * itself sets the combo's ItemsSource or SelectedItem, the SelectionChanged handler writes nothing
 * back. A new SelectedItem value and each new Items list both call ShowSelected, which finds the
 * matching entry by type and ID rather than by reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Chooses one entity of Items (by name) as the value of an entity attribute. Read-only, the
    /// choice cannot be changed.
    /// </summary>
    public class EntityComboSelection : UserControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(EntityBase), typeof(EntityComboSelection),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, e) => ((EntityComboSelection)o).ShowSelected()));

        /// <summary>
        /// Read-only disables the whole combo.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EntityComboSelection),
                new PropertyMetadata(false, (o, e) => ((EntityComboSelection)o).combo.IsEnabled = !(bool)e.NewValue));

        private readonly ComboBox combo = new ComboBox { DisplayMemberPath = "EntityName", IsTextSearchEnabled = true };
        /// <summary>
        /// Never null, because the setter swaps null for an empty list, so ShowSelected can always
        /// search it.
        /// </summary>
        private List<EntityBase> items = new List<EntityBase>();
        private bool updating;

        public EntityComboSelection()
        {
            Content = combo;
            combo.SelectionChanged += (s, e) =>
            {
                // Skipped during the code's own updates, because replacing ItemsSource clears the
                // combo's selection, and that would otherwise write null into the bound property.
                if (!updating)
                    SelectedItem = combo.SelectedItem as EntityBase;
            };
        }

        /// <summary>
        /// The entities offered, by name.
        /// </summary>
        public List<EntityBase> Items
        {
            get { return items; }
            set
            {
                items = value ?? new List<EntityBase>();
                updating = true;
                // The combo gets a sorted copy, so the Items list keeps its own order.
                combo.ItemsSource = items.OrderBy(i => i.EntityName).ToList();
                updating = false;
                ShowSelected();
            }
        }

        public EntityBase SelectedItem
        {
            get { return (EntityBase)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Marks the item with the selected entity's type and ID.
        /// </summary>
        private void ShowSelected()
        {
            var selected = SelectedItem;
            updating = true;
            // When no item matches, the combo shows nothing, while SelectedItem keeps its value
            // because updating blocks the write-back.
            combo.SelectedItem = selected == null ? null : items.FirstOrDefault(i => i.InheritEntityType == selected.InheritEntityType && i.EntityID == selected.EntityID);
            updating = false;
        }
    }
}
