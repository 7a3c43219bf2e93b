using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// The list of the asset types, filtered by the text above it, in which one type or several
    /// are chosen. The Delete key asks to delete the chosen types (DeleteType).
    /// </summary>
    public partial class TypeSelectionControl : UserControl
    {
        public static readonly DependencyProperty SelectedTypeProperty =
            DependencyProperty.Register("SelectedType", typeof(AssetType), typeof(TypeSelectionControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, e) => ((TypeSelectionControl)o).ShowSelected()));

        public static readonly RoutedEvent DeleteTypeEvent = EventManager.RegisterRoutedEvent(
            "DeleteType", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TypeSelectionControl));

        /// <summary>
        /// Raised when the user chose another type or types.
        /// </summary>
        public event EventHandler SelectedTypeChanged;

        public event RoutedEventHandler DeleteType
        {
            add { AddHandler(DeleteTypeEvent, value); }
            remove { RemoveHandler(DeleteTypeEvent, value); }
        }

        private bool selecting;

        public TypeSelectionControl()
        {
            InitializeComponent();
            RefreshList();
            Model.Instance.AssetTypes.CollectionChanged += (s, e) => RefreshList();
        }

        public AssetType SelectedType
        {
            get { return (AssetType)GetValue(SelectedTypeProperty); }
            set { SetValue(SelectedTypeProperty, value); }
        }

        /// <summary>
        /// The chosen types; null while none is chosen.
        /// </summary>
        public List<AssetType> SelectedTypes { get; private set; }

        /// <summary>
        /// Lists the types whose name or manufacturer matches the filter text, by name.
        /// </summary>
        public void RefreshList()
        {
            string filter = FilterBox.Text;
            selecting = true;
            TypeList.ItemsSource = Model.Instance.AssetTypes
                .Where(t => string.IsNullOrWhiteSpace(filter) || Common.SearchCompare(filter, t.combinedName ?? ""))
                .OrderBy(t => t.combinedName).ToList();
            selecting = false;
            ShowSelected();
        }

        public void ClearFilter()
        {
            FilterBox.Text = "";
        }

        public void FocusFilter()
        {
            FilterBox.Focus();
            Keyboard.Focus(FilterBox);
        }

        /// <summary>
        /// Marks SelectedType in the list and scrolls to it.
        /// </summary>
        public void ShowSelected()
        {
            if (selecting || TypeList.ItemsSource == null)
                return;
            selecting = true;
            AssetType type = SelectedType == null ? null : TypeList.Items.Cast<AssetType>().FirstOrDefault(t => t.AssetTypeID == SelectedType.AssetTypeID);
            TypeList.SelectedItem = type;
            if (type != null)
                TypeList.ScrollIntoView(type);
            selecting = false;
            UpdateSelectedTypes();
        }

        /// <summary>
        /// Takes over the types again after the list or the selected type changed elsewhere.
        /// </summary>
        public void UpdateRefreshSelection()
        {
            RefreshList();
            SelectedTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateSelectedTypes()
        {
            SelectedTypes = TypeList.SelectedItems.Count == 0 ? null : TypeList.SelectedItems.Cast<AssetType>().ToList();
        }

        private void TypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (selecting)
                return;
            UpdateSelectedTypes();
            selecting = true;
            SelectedType = TypeList.SelectedItem as AssetType;
            selecting = false;
            SelectedTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void TypeList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && SelectedTypes != null)
                RaiseEvent(new DeleteTypeEventArgs(DeleteTypeEvent, SelectedTypes));
        }

        private void FilterBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RefreshList();
        }

        private void ButtonClearFilter_Click(object sender, RoutedEventArgs e)
        {
            ClearFilter();
        }
    }

    /// <summary>
    /// The types the user asked to delete.
    /// </summary>
    public class DeleteTypeEventArgs : RoutedEventArgs
    {
        public List<AssetType> deletedTypes;

        public DeleteTypeEventArgs(RoutedEvent routedEvent, List<AssetType> types)
            : base(routedEvent)
        {
            deletedTypes = types;
        }
    }
}
