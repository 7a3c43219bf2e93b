/*
 * Lets the user build the dotted InitValuePath of a form field as a chain of combo boxes, one per
 * path segment. Each box lists the properties and attribute types of one entity type, filtered to
 * those that fit the field's AttributeType. Choosing a property that refers to another entity, or
 * the current user, makes the next box list that entity's fields. Setting Field rebuilds the chain
 * from the stored path. Each selection change trims the later boxes, adds the next box and writes
 * the joined path back to Field.ConfigObject, and the clear button resets the path.
 */
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using WPF_Smart;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// Interaction logic for InitValuePathControl.xaml
    /// </summary>
    public partial class InitValuePathControl : UserControl
    {
        /// <summary>
        /// The change callback rebuilds the combo boxes whenever Field is set, including to null,
        /// which leaves the panel empty.
        /// </summary>
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register("Field", typeof(FormField), typeof(InitValuePathControl), new PropertyMetadata(null, (DependencyObject o, DependencyPropertyChangedEventArgs e) => { (o as InitValuePathControl).InitControl(); }));

        public FormField Field
        {
            get { return (FormField)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }

        /// <summary>
        /// Boxes in path order: entry i edits segment i of InitValuePath. wrapPanel shows the same
        /// boxes with a "&gt;" spacer between neighbours.
        /// </summary>
        private List<ComboBox> valuePath = new List<ComboBox>();

        /// <summary>
        /// One choice in a box. Field is the text written into the path: a property name,
        /// "CurrentUser", or "A:" plus an attribute type id. Name is the optional display label.
        /// </summary>
        private class FieldItem
        {
            public string Name { get; set; }

            public string Field { get; set; }

            public bool IsAttribute { get; set; }

            /// <summary>
            /// The combo box shows this text and GetEntityFields sorts by it, so an item without a
            /// label appears under its raw Field value.
            /// </summary>
            public override string ToString()
            {
                if(!String.IsNullOrEmpty(Name))
                {
                    return Name;
                }
                return Field;
            }
        }

        public InitValuePathControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// selected must be an item taken from fields itself, or null for no selection. The handler
        /// is attached after the initializer, so setting SelectedItem here does not trigger
        /// ComboBox_SelectionChanged.
        /// </summary>
        private ComboBox CreateCombobox(List<FieldItem> fields, FieldItem selected)
        {
            

            var cb = new ComboBox()
            {
                Margin = new Thickness(0, 2, 0, 2),
                MinWidth = 100,
                ItemsSource = fields,
                SelectedItem = selected,
            };
            cb.SelectionChanged += ComboBox_SelectionChanged;
            return cb;
        }

        private System.Windows.UIElement CreateSpacer()
        {
            return new TextBlock()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0, 3, 0),
                Text = ">",
            };
        }

        /// <summary>
        /// Rebuilds the chain from the stored InitValuePath without writing it back. Boxes are
        /// created only up to the last segment, so after loading no empty box follows the path
        /// until the user changes a selection.
        /// </summary>
        private void InitControl()
        {
            // Detaching the handlers first keeps the discarded boxes from changing the path if
            // they raise events later.
            foreach(var cb in valuePath)
            {
                cb.SelectionChanged -= ComboBox_SelectionChanged;
            }
            valuePath.Clear();
            wrapPanel.Children.Clear();
            if (Field != null)
            {
                var form = Field.GetForm();
                if (form != null)
                {
                    if (!string.IsNullOrEmpty(Field.ConfigObject.InitValuePath))
                    {
                        var options = GetEntityFields(form.FormEntityType, Field.AttributeType);

                        // "CurrentUser" is offered only in the first box. It is appended after
                        // GetEntityFields has sorted the list, so it stays last.
                        options.Add(CurrentUserFieldItem());

                        var path = Field.ConfigObject.InitValuePath.Split(new char[] { '.' }).ToList();
                        EntityTypes? cType = form.FormEntityType;
                        // The type for segment i is derived from segment i-1: for "CurrentUser.X"
                        // the second box lists etUser fields. If the previous segment is an
                        // attribute, a plain value or an unknown name, no type results and the
                        // remaining segments get no box.
                        for (int i = 0; i < path.Count; i++)
                        {
                            if (i > 0)
                            {
                                if (path[i - 1] == "CurrentUser")
                                {
                                    cType = EntityTypes.etUser;
                                }
                                else
                                {
                                    cType = GetEntityType(cType.Value, path[i - 1]);
                                }
                                if (!cType.HasValue)
                                {
                                    break;
                                }
                                options = GetEntityFields(cType.Value, Field.AttributeType);
                            }

                            // A segment that is not found among the options still gets a box, but
                            // with no selection.
                            var cb = CreateCombobox(options, options.Where(a => a.Field == path[i]).FirstOrDefault());
                            valuePath.Add(cb);
                            if (wrapPanel.Children.Count > 0)
                            {
                                wrapPanel.Children.Add(CreateSpacer());
                            }
                            wrapPanel.Children.Add(cb);
                        }
                    }
                    else
                    {
                        var options = GetEntityFields(form.FormEntityType, Field.AttributeType);
                        options.Add(CurrentUserFieldItem());

                        var combobox = CreateCombobox(options, null);
                        valuePath.Add(combobox);
                        wrapPanel.Children.Add(combobox);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to a choice in one box. It drops every box after that box, then walks the
        /// remaining selections from the form's entity type to find the type reached. It adds an
        /// empty box for that type when there is one, then redraws the panel and stores the new
        /// path.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var senderBox = sender as ComboBox;
            if (senderBox != null)
            {
                for (int i = valuePath.Count - 1; i > valuePath.IndexOf(senderBox); i--)
                {
                    valuePath[i].SelectionChanged -= ComboBox_SelectionChanged;
                    valuePath.RemoveAt(i);
                }

                EntityTypes? cType = Field.GetForm().FormEntityType;
                // A box with no selection or with an attribute ends the walk with no type, since
                // neither can lead further. A value property also yields no type through
                // GetEntityType, so only "CurrentUser" or an entity-typed property keeps the walk
                // going.
                for (int i = 0; i < valuePath.Count; i++)
                {
                    var item = valuePath[i].SelectedItem as FieldItem;
                    if (item != null && !item.IsAttribute)
                    {
                        if(item.Field == "CurrentUser")
                        {
                            cType = EntityTypes.etUser;
                        }
                        else
                        {
                            cType = GetEntityType(cType.Value, item.Field);
                        }
                    }
                    else
                    {
                        cType = null;
                        break;
                    }
                    if (!cType.HasValue)
                    {
                        break;
                    }
                }
                // Appending an empty box here is how the chain grows by one level per selection;
                // choosing in that box runs this handler again.
                if (cType.HasValue)
                {
                    var options = GetEntityFields(cType.Value, Field.AttributeType);
                    var cb = CreateCombobox(options, null);
                    valuePath.Add(cb);
                }
                wrapPanel.Children.Clear();
                List<string> path = new List<string>();
                // Boxes without a selection are left out of the path, so the new empty box adds
                // nothing. Example: "CurrentUser" in the first box and the attribute with id 12 in
                // the second give "CurrentUser.A:12".
                for(int i = 0; i < valuePath.Count; i++)
                {
                    if(i > 0)
                    {
                        wrapPanel.Children.Add(CreateSpacer());
                    }
                    wrapPanel.Children.Add(valuePath[i]);

                    var item = valuePath[i].SelectedItem as FieldItem;
                    if (item != null)
                    {
                        path.Add(item.Field);
                    }
                }

                Field.ConfigObject.InitValuePath = string.Join(".", path);
            }
        }

        /// <summary>
        /// Maps the nine entity types this control supports to their classes. Any other value gives
        /// null, which makes GetEntityFields return an empty list and GetEntityType return null.
        /// </summary>
        private Type GetTypeFromEntityType(EntityTypes type)
        {
            Type result = null;
            switch (type)
            {
                case EntityTypes.etAsset:
                    result = typeof(Asset);
                    break;
                case EntityTypes.etAssetType:
                    result = typeof(AssetType);
                    break;
                case EntityTypes.etTrackerType:
                    result = typeof(TrackerType);
                    break;
                case EntityTypes.etTracker:
                    result = typeof(Tracker);
                    break;
                case EntityTypes.etCategory:
                    result = typeof(Category);
                    break;
                case EntityTypes.etLocation:
                    result = typeof(Location);
                    break;
                case EntityTypes.etServiceTask:
                    result = typeof(ServiceTask);
                    break;
                case EntityTypes.etUser:
                    result = typeof(User);
                    break;
                case EntityTypes.etServiceType:
                    result = typeof(ServiceType);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Looks up the named public property on the class of bt and returns the entity type of
        /// that property's type, the reverse of GetTypeFromEntityType. The result is null when the
        /// property does not exist, is not derived from EntityBase, or is an EntityBase subclass
        /// outside the nine mapped classes.
        /// </summary>
        private EntityTypes? GetEntityType(EntityTypes bt, string property)
        {
            Type t = GetTypeFromEntityType(bt);
            if (t != null)
            {
                var prop = t.GetProperty(property);
                if (prop != null && prop.PropertyType.IsSubclassOf(typeof(EntityBase)))
                {
                    if(prop.PropertyType == typeof(Asset))
                    {
                        return EntityTypes.etAsset;
                    }
                    if (prop.PropertyType == typeof(AssetType))
                    {
                        return EntityTypes.etAssetType;
                    }
                    if (prop.PropertyType == typeof(Tracker))
                    {
                        return EntityTypes.etTracker;
                    }
                    if (prop.PropertyType == typeof(Category))
                    {
                        return EntityTypes.etCategory;
                    }
                    if (prop.PropertyType == typeof(Location))
                    {
                        return EntityTypes.etLocation;
                    }
                    if (prop.PropertyType == typeof(ServiceTask))
                    {
                        return EntityTypes.etServiceTask;
                    }
                    if (prop.PropertyType == typeof(User))
                    {
                        return EntityTypes.etUser;
                    }
                    if (prop.PropertyType == typeof(TrackerType))
                    {
                        return EntityTypes.etTrackerType;
                    }
                    if(prop.PropertyType == typeof(ServiceType))
                    {
                        return EntityTypes.etServiceType;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// IsAttribute stays false, so choosing this item lets the chain continue with etUser
        /// fields.
        /// </summary>
        private FieldItem CurrentUserFieldItem()
        {
            return new FieldItem()
            {
                Field = "CurrentUser",
                Name = WPF_Smart.Model.GetSR("Label_CurrentUser")
            };
        }

        /// <summary>
        /// Builds the options for one box. It takes the properties named in the entity class's
        /// static ValuePathFields list that match at's data type, adds the attribute types defined
        /// for the entity type, and sorts the result by display text. A null at or an unmapped type
        /// gives an empty list.
        /// </summary>
        private List<FieldItem> GetEntityFields(EntityTypes type, AttributeType at)
        {
            List<FieldItem> result = new List<FieldItem>();
            if (at == null)
            {
                return result;
            }
            var t = GetTypeFromEntityType(type);
            if (t != null)
            {
                var fi = t.GetField("ValuePathFields", BindingFlags.Public | BindingFlags.Static);
                if (fi != null)
                {
                    var values = (List<string>)fi.GetValue(null);

                    // Create list of allowed types
                    var allowValue = false;
                    var allowString = false;
                    List<Type> supportedTypes = new List<Type>();
                    // Allowed value types per target data type: DateTime for date fields; int,
                    // long, bool and enums for integers; double and float for doubles; strings,
                    // int, long, double, bool and enums for text. Any other data type allows only
                    // entity references.
                    switch (at.DataType)
                    {
                        case AttributeDataTypes.adtDateTime:
                            supportedTypes.Add(typeof(DateTime));
                            break;
                        case AttributeDataTypes.adtInteger:
                            supportedTypes.Add(typeof(int));
                            supportedTypes.Add(typeof(long));
                            supportedTypes.Add(typeof(bool));
                            allowValue = true;
                            break;
                        case AttributeDataTypes.adtDouble:
                            supportedTypes.Add(typeof(double));
                            supportedTypes.Add(typeof(float));
                            break;
                        case AttributeDataTypes.adtText:
                            allowString = true;
                            supportedTypes.Add(typeof(int));
                            supportedTypes.Add(typeof(long));
                            supportedTypes.Add(typeof(double));
                            supportedTypes.Add(typeof(bool));
                            allowValue = true;
                            break;
                    }
                    // get all value and subclasses of entitybase
                    foreach (var value in values)
                    {
                        var pi = t.GetProperty(value);
                        if (pi != null)
                        {
                            var tt = pi.PropertyType;
                            // Nullable wrappers are removed first, so an int? property counts as
                            // int; other generic types, such as lists, are skipped.
                            var ut = Nullable.GetUnderlyingType(tt) ?? tt;
                            if (!ut.IsGenericType)
                            {
                                String f = null;
                                // Enums are value types too, but an enum accepted here keeps f,
                                // because the value-type branch below only sets f and never clears
                                // it.
                                if ((ut.IsEnum) && allowValue)
                                {
                                    f = pi.Name;
                                }
                                if ((ut == typeof(string)) && allowString)
                                {
                                    f = pi.Name;
                                }
                                else if (ut.IsValueType)
                                {
                                    if (supportedTypes.Contains(ut))
                                    {
                                        f = pi.Name;
                                    }
                                }
                                else if (ut.IsSubclassOf(typeof(EntityBase)))
                                {
                                    // Entity-typed properties are offered for every data type,
                                    // because they lead to a further box rather than to a value.
                                    f = pi.Name;
                                }

                                if (f != null)
                                {
                                    string name = null;
                                    // A property Name on class Asset would look up
                                    // "Label_Asset_Name". A blank result leaves Name null, so the
                                    // raw property name is shown.
                                    name = WPF_Smart.Model.GetSR("Label_" + t.Name + "_" + f);
                                    result.Add(new FieldItem()
                                    {
                                        Field = f,
                                        Name = String.IsNullOrWhiteSpace(name) ? null : name,
                                    });
                                }
                            }
                        }
                    }
                    // add attribute types
                    var attribs = DataModel.Instance.GetAttributeTypes(type);
                    foreach(var at2 in attribs)
                    {
                        if(!at2.IsAnonym && !at2.IsListType)
                        {
                            // An attribute type qualifies when its data type equals the field's
                            // data type or, for a text field, when it is anything but DateTime.
                            // Example: an integer attribute type is offered for a text field but
                            // not for a double field.
                            if((at2.DataType == at.DataType) || ((at.DataType == AttributeDataTypes.adtText) && (at2.DataType != AttributeDataTypes.adtDateTime)))
                            {
                                result.Add(new FieldItem()
                                {
                                    Field = "A:" + at2.AttributeTypeID.ToString(),
                                    Name = "Attribut " + at2.Name,
                                    IsAttribute = true,
                                });
                            }
                        }
                    }

                    // Properties, entity references and attributes end up in one list, ordered by
                    // their shown text.
                    result.Sort((a, b) => { return a.ToString().CompareTo(b.ToString()); });
                }
            }
            return result;
        }

        /// <summary>
        /// Clearing sets the path to null and rebuilds, which leaves one first box with no
        /// selection, listing the form entity's fields and "CurrentUser".
        /// </summary>
        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            if(Field != null)
            {
                Field.ConfigObject.InitValuePath = null;
                InitControl();
            }
        }
    }
}
