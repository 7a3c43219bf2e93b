/*
 * Builds a two-column grid of caption labels and editors for the attributes of one entity, and
 * rebuilds it whenever the entity, the empty-entry setting or the model's attribute groups or
 * types change. The attribute types come from the attribute group chain of an asset or asset type,
 * parent groups first, or else from every type the model returns for the entity type. Each type's
 * container is looked up on the entity, filtered by emptiness and confidentiality, and turned into
 * a row whose editor depends on the data type and value format. Editors bind to the container's
 * single attribute and to this control's IsReadOnly, so switching read-only mode needs no rebuild.
 * Collection-change handlers are attached only while the control is loaded, and a burst of changes
 * is merged into one queued rebuild on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using ElneRel.SmartDispo.BusinessObjects;
using System.Diagnostics.CodeAnalysis;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for AttributeControl.xaml
    /// </summary>
    public partial class AttributeControl : UserControl
    {
        /// <summary>
        /// Model subscriptions follow the control's loaded state, so a control that is off screen
        /// neither rebuilds nor is reachable from the model's collections through its handlers.
        /// </summary>
        public AttributeControl()
        {
            InitializeComponent();

            Loaded += (s, e) =>
            {
                // Removing before adding keeps exactly one handler per collection even if Loaded
                // fires again without an Unloaded in between; removing a handler that is not
                // attached does nothing.
                Model.Instance.AttributeGroups.CollectionChanged -= AttributeGroups_CollectionChanged;
                Model.Instance.AttributeTypes.CollectionChanged -= AttributeTypes_CollectionChanged;
                Model.Instance.AttributeGroups.CollectionChanged += AttributeGroups_CollectionChanged;
                Model.Instance.AttributeTypes.CollectionChanged += AttributeTypes_CollectionChanged;
                // Changes made while the control was unloaded were missed, so it is built again.
                if (wasUnloaded)
                {
                    // The flag is cleared before the rebuild so later Loaded events without an
                    // Unloaded skip the rebuild.
                    wasUnloaded = false;
                    buildControls();
                }
            };
            // Detaching here drops the references that the model's collections hold to this
            // control; the flag makes the next Loaded rebuild from current data.
            Unloaded += (s, e) =>
            {
                Model.Instance.AttributeGroups.CollectionChanged -= AttributeGroups_CollectionChanged;
                Model.Instance.AttributeTypes.CollectionChanged -= AttributeTypes_CollectionChanged;
                wasUnloaded = true;
            };
        }

        /// <summary>
        /// True between an Unloaded and the next Loaded, when collection changes were not observed.
        /// </summary>
        private bool wasUnloaded = false;

        /// <summary>
        /// Last rebuild queued by either collection handler; both handlers share it, so one pending
        /// rebuild covers changes to both attribute types and attribute groups.
        /// </summary>
        private DispatcherOperation attrTypeChangedOperation = null;
        /// <summary>
        /// A rebuild is queued only when none is queued or the last one has completed, so ten
        /// CollectionChanged events raised in one UI-thread pass produce a single BeginInvoke and a
        /// single buildControls call after they finish.
        /// </summary>
        private void AttributeTypes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (attrTypeChangedOperation == null || attrTypeChangedOperation.Status == System.Windows.Threading.DispatcherOperationStatus.Completed)
            {
                attrTypeChangedOperation = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    buildControls();

                }));
            }
        }

        /// <summary>
        /// Group changes are acted on only for assets and asset types, because only those paths in
        /// buildControls read attribute groups; every other entity type ignores this event.
        /// </summary>
        private void AttributeGroups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (EntityType == EntityTypes.etAsset || EntityType == EntityTypes.etAssetType)
            {
                if (attrTypeChangedOperation == null || attrTypeChangedOperation.Status == System.Windows.Threading.DispatcherOperationStatus.Completed)
                {
                    attrTypeChangedOperation = this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        buildControls();
                    }));
                }
            }
        }

        /// <summary>
        /// Applied to the caption column when the grid is built, so captions of several controls
        /// under one shared size scope get the same width; with no change callback, a new value
        /// takes effect only at the next rebuild.
        /// </summary>
        public string CaptionColumnSharedSizeGroup
        {
            get { return (string)GetValue(CaptionColumnSharedSizeGroupProperty); }
            set { SetValue(CaptionColumnSharedSizeGroupProperty, value); }
        }

        public static readonly DependencyProperty CaptionColumnSharedSizeGroupProperty
            = DependencyProperty.Register("CaptionColumnSharedSizeGroup", typeof(string), typeof(AttributeControl), new PropertyMetadata(null));

        /// <summary>
        /// Chooses the attribute types that are shown and how they are resolved; the default
        /// etInvalid means none is chosen yet. There is no change callback, so changing it alone
        /// does not rebuild and it should be set before Entity.
        /// </summary>
        public EntityTypes EntityType
        {
            get { return (EntityTypes)GetValue(EntityTypeProperty); }
            set { SetValue(EntityTypeProperty, value); }
        }

        public static readonly DependencyProperty EntityTypeProperty
            = DependencyProperty.Register("EntityType", typeof(EntityTypes), typeof(AttributeControl), new PropertyMetadata(EntityTypes.etInvalid));



        /// <summary>
        /// Setting or replacing the entity discards all rows and builds them again for the new
        /// entity; null leaves the grid empty.
        /// </summary>
        public EntityBase Entity
        {
            get { return (EntityBase)GetValue(EntityProperty); }
            set { SetValue(EntityProperty, value); }
        }

        public static readonly DependencyProperty EntityProperty
            = DependencyProperty.Register("Entity", typeof(EntityBase), typeof(AttributeControl), new PropertyMetadata(null, EntityProperty_Changed));

        /// <summary>
        /// Static callback shared by all instances; it resolves the owning control from the sender
        /// and rebuilds it.
        /// </summary>
        private static void EntityProperty_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender == null)
                return;

            if (!(sender is AttributeControl))
                return;

            (sender as AttributeControl).buildControls();
        }

        /// <summary>
        /// There is no change callback because each editor binds to this property itself, so
        /// toggling it updates the editors in place.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty
             = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AttributeControl), new PropertyMetadata(false));



        /// <summary>
        /// Defaults to true, which shows every row; changing it rebuilds the grid so rows are added
        /// or removed.
        /// </summary>
        public bool ShowEmptyEntries
        {
            get { return (bool)GetValue(ShowEmptyEntriesProperty); }
            set { SetValue(ShowEmptyEntriesProperty, value); }
        }
        public static readonly DependencyProperty ShowEmptyEntriesProperty
             = DependencyProperty.Register("ShowEmptyEntries", typeof(bool), typeof(AttributeControl), new PropertyMetadata(true, ShowEmptyChanged));

        private static void ShowEmptyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AttributeControl).buildControls();
        }

        /// <summary>
        /// Collects the attribute types of a group and of its ancestors for one entity type, with
        /// ancestors first. For example, a parent with A at position 1 and B at 2 and a child with
        /// C at 1 and A at 5 give A, B, C, because the child's A is dropped as a duplicate. A null
        /// group gives an empty list.
        /// </summary>
        private List<AttributeType> GetAttributeTypesFromGroup(AttributeGroup group, EntityTypes type)
        {
            List<AttributeType> attrT = new List<AttributeType>();
            if (group != null)
            {
                if (group.ParentGroup != null)
                {
                    // The parent's types are added before the group's own, which decides both the
                    // row order and which entry wins a duplicate.
                    attrT.AddRange(GetAttributeTypesFromGroup(group.ParentGroup, type));
                }
                // Sorts the group's own list in place, ascending by Position, so the model's list
                // keeps the new order after this call.
                group.AttributeTypes.Sort(((AttributeGroup_AttributeType x, AttributeGroup_AttributeType y) => (x.Position - y.Position)));
                foreach (AttributeGroup_AttributeType agat in group.AttributeTypes)
                {
                    if (agat.AttributeType != null)
                    {
                        // Types for a different entity type are skipped, and so are IDs already in
                        // the list, which keeps the first occurrence, the one nearest the root.
                        if (agat.AttributeType.EntityType == type && !attrT.Exists((AttributeType a) => a.AttributeTypeID == agat.AttributeTypeID))
                            attrT.Add(agat.AttributeType);
                    }
                }
            }
            return attrT;
        }

        /// <summary>
        /// Clears the grid and rebuilds it from scratch: it resolves the attribute types, fetches
        /// the entity's containers, filters them, then adds one caption and one editor per row.
        /// Every editor is bound to the current container objects, so old controls are thrown away
        /// rather than updated.
        /// </summary>
        private void buildControls()
        {
            // Children, columns and rows are all cleared, so a rebuild never stacks on the
            // previous layout.
            rootGrid.Children.Clear();
            rootGrid.ColumnDefinitions.Clear();
            rootGrid.RowDefinitions.Clear();

            if (Entity != null)
            {
                // Column 0 sizes to the longest caption, or to the shared group width; column 1
                // takes the remaining width for the editors.
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, SharedSizeGroup = this.CaptionColumnSharedSizeGroup });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });

                // Set only when an attribute group was found; it decides between the group-based
                // list and the fallback list of all types.
                bool isRulebased = false;
                List<AttributeType> attrTypeList = new List<AttributeType>();

                #region Determine relevant attribute types by examining entity type and the rule with the specified attributes

                // For an asset the group comes from its asset type; an asset without an asset
                // type, or whose type has no group, falls through to the fallback.
                if (EntityType == EntityTypes.etAsset)
                {
                    // get rule with the required attributetypes from the attributegroup

                    if (Entity != null)
                    {
                        Asset asset = Entity as Asset;
                        if (asset != null && asset.AssetType != null)
                        {
                            AttributeGroup atrgrp = asset.AssetType.AttributeGroup;
                            if (atrgrp != null)
                            {
                                isRulebased = true;
                                attrTypeList.AddRange(GetAttributeTypesFromGroup(atrgrp, EntityType));
                            }
                        }
                    }
                }
                else if (EntityType == EntityTypes.etAssetType)
                {
                    if (Entity != null)
                    {
                        // An asset type carries its group directly; when the cast fails or there
                        // is no group, the fallback is used.
                        AssetType assetType = Entity as AssetType;
                        if (assetType != null)
                        {
                            AttributeGroup atrgrp = assetType.AttributeGroup;
                            if (atrgrp != null)
                            {
                                isRulebased = true;
                                attrTypeList.AddRange(GetAttributeTypesFromGroup(atrgrp, EntityType));
                            }
                        }
                    }
                }

                // if no relevant attributetypes are found are found take all relevant ones
                if (!isRulebased)
                {
                    // Replaces the empty list with every attribute type the model returns for this
                    // entity type.
                    attrTypeList = Model.Instance.GetAttributeTypes(EntityType);
                }
                #endregion

                #region Collect attribute container
                List<AttributeContainer> attrs = new List<AttributeContainer>();
                foreach (AttributeType type in attrTypeList)
                {
                    // Types the entity has no container for are skipped and get no row.
                    AttributeContainer container = this.Entity.GetAttributeContainer(type.AttributeTypeID);

                    if (container != null)
                        attrs.Add(container);
                }
                #endregion

                #region Build UI depending on attribute data type

                // Counts rows actually added, not containers, so skipped containers leave no gap
                // in row indices.
                int i = 0;
                foreach (AttributeContainer container in attrs)
                {
                    // Specification of AttributeDataType_Reworked #9021
                    if (!ShowEmptyEntries)
                    {
                        // An empty list-type attribute is one with no items.
                        if (container.AttributeType.IsListType && container.Attributes.Count == 0)
                            continue;

                        if (!container.AttributeType.IsListType)
                        {
                            // A single attribute counts as empty when every value slot is null; an
                            // entity reference counts as filled only when both its ID and its
                            // entity type are set.
                            if (container.SingleAttribute.DoubleAttribute == null &&
                                container.SingleAttribute.DateTimeAttribute == null &&
                                container.SingleAttribute.TextAttribute == null &&
                                container.SingleAttribute.IntAttribute == null &&
                                (container.SingleAttribute.EntityIDAttribute == null ||
                                container.SingleAttribute.EntityTypeAttribute == null))
                                continue;
                        }
                    }

                    // Confidential attributes, with a level above zero, are hidden entirely from
                    // users without the matching right, whatever ShowEmptyEntries says.
                    if (container.AttributeType.ConfidentialityLevel > 0 && !Model.Instance.CurrentUserRights.CanAccessConfidentialAttributes)
                        continue;

                    // A row is added only after all filters pass, which keeps row definitions in
                    // step with i.
                    rootGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    Label l = new Label();
                    Grid.SetRow(l, i);
                    // A resource reference rather than a direct style lookup, so the style follows
                    // later resource changes and a missing key does not throw.
                    l.SetResourceReference(Label.StyleProperty, "CaptionLabelStyle");
                    rootGrid.Children.Add(l);
                    l.Content = container.AttributeType.Name + ": ";

                    // Data types without a case here keep their caption with an empty editor cell.
                    switch (container.AttributeType.DataType)
                    {
                        case AttributeDataTypes.adtDateTime:

                            // A date-only value format uses a DatePicker; any other date-time
                            // format uses DateTimeControl.
                            if (container.AttributeType.ValueFormat == AttributeValueFormats.avfDate)
                            {
                                // #8787
                                DatePicker datepicker = new DatePicker();
                                datepicker.SetResourceReference(DatePicker.StyleProperty, "DateTimeAttributeStyle");
                                Grid.SetRow(datepicker, i);
                                Grid.SetColumn(datepicker, 1);
                                rootGrid.Children.Add(datepicker);

                                // No mode is given; this relies on SelectedDate binding two-way by
                                // default so picked dates are written back to the attribute.
                                datepicker.SetBinding(DatePicker.SelectedDateProperty, new Binding("DateTimeAttributeLocal") { Source = container.SingleAttribute });

                                // A read-only attribute type stays disabled for good; otherwise
                                // the enabled state follows this control's IsReadOnly through
                                // NegateBoolConverter. The same choice is made for every editor
                                // below.
                                if (container.AttributeType.IsReadOnly)
                                    datepicker.IsEnabled = false;
                                else
                                    datepicker.SetBinding(IsEnabledProperty, new Binding("IsReadOnly") { Source = this, Converter = new NegateBoolConverter() });

                                // #8787
                                datepicker.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });
                            }
                            else
                            {
                                DateTimeControl datetimectrl = new DateTimeControl();
                                Grid.SetRow(datetimectrl, i);
                                Grid.SetColumn(datetimectrl, 1);
                                rootGrid.Children.Add(datetimectrl);

                                // The mode is set to TwoWay explicitly so edits in DateTimeControl
                                // are written back to DateTimeAttributeLocal.
                                datetimectrl.SetBinding(DateTimeControl.SelectedDateTimeProperty, new Binding("DateTimeAttributeLocal") { Source = container.SingleAttribute, Mode = BindingMode.TwoWay });

                                if (container.AttributeType.IsReadOnly)
                                    datetimectrl.IsReadOnly = true;
                                else
                                    datetimectrl.SetBinding(DateTimeControl.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });

                                // #8787
                                datetimectrl.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });
                            }

                            break;
                        case AttributeDataTypes.adtDouble:

                            TextBox doubleTextBox = new TextBox();
                            doubleTextBox.SetResourceReference(TextBox.StyleProperty, "DoubleAttributeStyle");
                            Grid.SetRow(doubleTextBox, i);
                            Grid.SetColumn(doubleTextBox, 1);
                            rootGrid.Children.Add(doubleTextBox);

                            // The value is edited as text; TextBox.Text binds two-way by default
                            // and writes back when focus is lost.
                            doubleTextBox.SetBinding(TextBox.TextProperty, new Binding("DoubleAttribute") { Source = container.SingleAttribute });

                            if (container.AttributeType.IsReadOnly)
                                doubleTextBox.IsReadOnly = true;
                            else
                                doubleTextBox.SetBinding(TextBox.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });

                            // #8787
                            doubleTextBox.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });
                            break;
                        case AttributeDataTypes.adtText:
                            // The text box and, for URLs, a hyperlink label share this grid so
                            // both occupy the one editor cell.
                            Grid grid = new Grid(); // necessary for container for textbox and url

                            TextBox textbox = new TextBox();
                            textbox.TextWrapping = TextWrapping.WrapWithOverflow;
                            textbox.AcceptsReturn = true;
                            textbox.SetResourceReference(TextBox.StyleProperty, "TextAttributeStyle");
                            grid.Children.Add(textbox);

                            // For URL values the hyperlink label's visibility follows IsReadOnly
                            // through BooleanToVisibilityConverter, and the text box's visibility
                            // follows the same flag through NotBooleanToVisibilityConverter.
                            if (container.AttributeType.ValueFormat == AttributeValueFormats.avfURL)
                            {
                                Label l2 = new Label();
                                Hyperlink hl = new Hyperlink();
                                hl.Click += Hl_Click;
                                
                                TextBlock text = new TextBlock();
                                text.SetBinding(TextBlock.TextProperty, new Binding("TextAttribute") { Source = container.SingleAttribute });
                                hl.Inlines.Add(text);
                                // The Tag holds the URL text, and Hl_Click reads it from there to
                                // open it.
                                hl.SetBinding(Hyperlink.TagProperty, new Binding("TextAttribute") { Source = container.SingleAttribute });
                                l2.SetBinding(UIElement.VisibilityProperty, new Binding("IsReadOnly") { Source = this, Converter = new BooleanToVisibilityConverter() });
                                l2.Content = hl;
                                grid.Children.Add(l2);
                                textbox.SetBinding(TextBox.VisibilityProperty, new Binding("IsReadOnly") { Source = this, Converter = new NotBooleanToVisibilityConverter() });
                            }

                            Grid.SetRow(grid, i);
                            Grid.SetColumn(grid, 1);
                            rootGrid.Children.Add(grid);

                            // This text binding is set for every text attribute, URL or not, after
                            // the cell has been placed in the grid.
                            textbox.SetBinding(TextBox.TextProperty, new Binding("TextAttribute") { Source = container.SingleAttribute });
                            if (container.AttributeType.IsReadOnly)
                                textbox.IsReadOnly = true;
                            else
                                textbox.SetBinding(TextBox.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });

                            // #8787
                            textbox.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });

                            // #18129
                            if (container.AttributeType.Key == "INVENTORYNOTE")
                            {
                                // For this key the tooltip shows the attribute's ModifiedAt value.
                                textbox.SetBinding(ToolTipProperty,
                                    new Binding("ModifiedAt")
                                    {
                                        Source = container.SingleAttribute
                                    });

                                // Lets the tooltip appear even when the text box is disabled.
                                ToolTipService.SetShowOnDisabled(textbox, true);
                            }
                            break;
                        case AttributeDataTypes.adtInteger:
                            // An integer with boolean format is shown as a check box bound to
                            // BooleanAttribute instead of IntAttribute.
                            if (container.AttributeType.ValueFormat == AttributeValueFormats.avfBoolean) //Checkbox
                            {
                                CheckBox boolCB = new CheckBox();
                                boolCB.SetResourceReference(CheckBox.StyleProperty, "BooleanAttributeStyle");
                                Grid.SetRow(boolCB, i);
                                Grid.SetColumn(boolCB, 1);
                                rootGrid.Children.Add(boolCB);

                                boolCB.SetBinding(CheckBox.IsCheckedProperty, new Binding("BooleanAttribute") { Source = container.SingleAttribute });

                                if (container.AttributeType.IsReadOnly)
                                    boolCB.IsEnabled = false;
                                else
                                    boolCB.SetBinding(IsEnabledProperty, new Binding("IsReadOnly") { Source = this, Converter = new NegateBoolConverter() });

                                // #8787
                                boolCB.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });

                            }
                            else
                            {
                                TextBox intTextBox = new TextBox();

                                // Four known keys get an explanatory tooltip. The key is
                                // upper-cased first, so a key stored as PositionTracker still
                                // matches POSITIONTRACKER.
                                if (container != null && container.AttributeType != null && container.AttributeType.Key != null)
                                {
                                    string key = container.AttributeType.Key.ToUpper();

                                    if (key.CompareTo("POSITIONTRACKER") == 0)
                                    {
                                        // FindResource throws when the key is missing, so each of
                                        // these four resources must be defined whenever a row with
                                        // its key is built.
                                        string resource = (string)this.FindResource("PositiontrackerToolTip");
                                        // "$" marks line breaks in the resource text, so
                                        // "first$second" becomes two lines.
                                        resource = resource.Replace("$", Environment.NewLine);
                                        intTextBox.ToolTip = resource;
                                    }
                                    else if (key.CompareTo("POSITIONTYPE") == 0)
                                    {
                                        string resource = (string)this.FindResource("PositiontypeToolTip");
                                        resource = resource.Replace("$", Environment.NewLine);
                                        intTextBox.ToolTip = resource;
                                    }
                                    else if (key.CompareTo("EXTENDEDTYPE") == 0)
                                    {
                                        string resource = (string)this.FindResource("ExtendedtypeToolTip");
                                        resource = resource.Replace("$", Environment.NewLine);
                                        intTextBox.ToolTip = resource;
                                    }
                                    else if (key.CompareTo("REPORTTYPE") == 0)
                                    {
                                        string resource = (string)this.FindResource("ReporttypeToolTip");
                                        resource = resource.Replace("$", Environment.NewLine);
                                        intTextBox.ToolTip = resource;
                                    }
                                }

                                intTextBox.SetResourceReference(TextBox.StyleProperty, "IntegerAttributeStyle");
                                Grid.SetRow(intTextBox, i);
                                Grid.SetColumn(intTextBox, 1);
                                rootGrid.Children.Add(intTextBox);

                                // The text box edits IntAttribute through a text binding.
                                intTextBox.SetBinding(TextBox.TextProperty, new Binding("IntAttribute") { Source = container.SingleAttribute });

                                if (container.AttributeType.IsReadOnly)
                                    intTextBox.IsReadOnly = true;
                                else
                                    intTextBox.SetBinding(TextBox.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });

                                // #8787
                                intTextBox.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });
                            }
                            break;
                        case AttributeDataTypes.adtEntity:
                            // Entity references are edited with a selection box whose choices
                            // depend on the entity type the attribute points to.
                            EntityComboSelection entityCB = new EntityComboSelection();
                            Grid.SetRow(entityCB, i);
                            Grid.SetColumn(entityCB, 1);
                            rootGrid.Children.Add(entityCB);

                            List<EntityBase> availableElements = null;
                            switch (container.AttributeType.DataEntityType)
                            {
                                case EntityTypes.etAsset:
                                    availableElements = Model.Instance.AssetList.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etAssetType:
                                    availableElements = Model.Instance.AssetTypes.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etAttributeGroup:
                                    availableElements = Model.Instance.AttributeGroups.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etAttributeType:
                                    availableElements = Model.Instance.AttributeTypes.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etConfiguration:
                                    availableElements = Model.Instance.Configurations.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etDelivery:
                                    availableElements = Model.Instance.DeliveryList.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etLocation:
                                    availableElements = Model.Instance.LocationList.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etOrder:
                                    availableElements = Model.Instance.OrderList.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etTracker:
                                    availableElements = Model.Instance.TrackerList.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etTrackerType:
                                    availableElements = Model.Instance.TrackerTypes.Cast<EntityBase>().ToList();
                                    break;
                                case EntityTypes.etUser:
                                    // Users come from DataModel rather than Model, and archived or
                                    // read-only users cannot be chosen.
                                    availableElements = ElneRel.SmartDispo.DBLogic.DataModel.Instance.UserList.Cast<EntityBase>().Where(a => !a.IsArchived && !a.IsReadonly).ToList();
                                    break;
                                case EntityTypes.etUserGroup:
                                    availableElements = ElneRel.SmartDispo.DBLogic.DataModel.Instance.UserGroupList.Cast<EntityBase>().ToList();
                                    break;
                            }

                            // Entity types without a case get a list holding only the current
                            // value, if any, so it can still be shown; with no value the list is
                            // empty.
                            if (availableElements == null)
                            {
                                availableElements = new List<EntityBase>();
                                if (container.SingleAttribute.EntityAttribute != null)
                                {
                                    availableElements.Add(container.SingleAttribute.EntityAttribute);
                                }
                            }

                            entityCB.Items = availableElements;
                            // Bound TwoWay so a new selection is written to EntityAttribute.
                            entityCB.SetBinding(EntityComboSelection.SelectedItemProperty, new Binding("EntityAttribute") { Source = container.SingleAttribute, Mode = BindingMode.TwoWay });

                            if (container.AttributeType.IsReadOnly)
                                entityCB.IsReadOnly = true;
                            else
                                entityCB.SetBinding(EntityComboSelection.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });

                            // #8787
                            entityCB.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });
                            break;
                        case AttributeDataTypes.adtBooleanList:
                        case AttributeDataTypes.adtDoubleList:
                        case AttributeDataTypes.adtIntegerList:
                        case AttributeDataTypes.adtTextList:
                        case AttributeDataTypes.adtEntityList:
                            // All list data types go to AttributeListControl, which gets the whole
                            // container rather than a single attribute.
                            AttributeListControl alc = new AttributeListControl();
                            alc.Attribute = container;
                            Grid.SetRow(alc, i);
                            Grid.SetColumn(alc, 1);
                            rootGrid.Children.Add(alc);

                            if (container.AttributeType.IsReadOnly)
                                alc.IsReadOnly = true;
                            else
                                alc.SetBinding(AttributeListControl.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this });

                            // #8787
                            alc.SetBinding(Control.BorderThicknessProperty, new Binding("IsReadOnly") { Source = this, Converter = new BoolToIntConverter() });

                            break;
                    }

                    // Only reached for rows that were added; skipped containers leave through
                    // continue before this point.
                    ++i;
                }
                #endregion
            }
        }

        /// <summary>
        /// Opens the hyperlink's Tag as a web address. It trims the text, requires an absolute URI
        /// with the http or https scheme, and ignores anything else, such as a bare host name
        /// without a scheme or a file URI.
        /// </summary>
        private void Hl_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = sender as Hyperlink;
            if (hl != null)
            {
                String tag = hl.Tag as String;
                if (tag != null && !string.IsNullOrWhiteSpace(tag))
                {
                    Uri uri;
                    if (!Uri.TryCreate(tag.Trim(), UriKind.Absolute, out uri) ||
                        (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                        return;

                    try
                    {
                        // Starting the process can throw, for example when nothing handles the
                        // URI; such failures are swallowed so a click never breaks the view.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri));
                    }
                    catch (Exception)
                    {
                        // nothing to do 
                    }
                }
            }
        }
    }
}
