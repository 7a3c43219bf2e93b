/*
 * Holds the settings of one form field and converts them to and from an XML string. The settings
 * are the caption and text in several languages, the container type, text style, edit and
 * mandatory flags, value limits and an optional list of choices. The constructor parses the XML
 * with LoadConfig, and SaveConfig writes the same element names back. The choice list is also tied
 * to the parent FormField's AttributeContainer. LoadValue copies the attribute's stored value onto
 * the list selection, and user changes to the selection (SelectedInputItem or an item's
 * IsSelected) are written back to the attribute according to the select mode; the internChange
 * flag keeps loading from writing back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Xml;
using System.IO;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Raises change notifications through OnPropertyChanged from NotifyBase for every settable
    /// property, so bound views follow both loaded and edited values.
    /// </summary>
    public class FormField_Config : NotifyBase
    {
        /// <summary>
        /// Caption and text strings per language. They are created here, so they are never null,
        /// and LoadConfig fills them in place rather than replacing them, so the constructor's
        /// PropertyChanged subscriptions stay on the live objects.
        /// </summary>
        LocalizedString _caption = new LocalizedString();
        LocalizedString _text = new LocalizedString();
        /// <summary>
        /// Starts true, so a config with no Editable element gives an editable field; _mandatory
        /// likewise defaults to false.
        /// </summary>
        bool _editable = true;
        /// <summary>
        /// The choices; null when the config has no InputList element, and in that case LoadValue
        /// returns without touching anything.
        /// </summary>
        ObservableCollection<FormInputListItem> _inputList;
        /// <summary>
        /// The single chosen item; its setter writes to the attribute only in smSelect mode.
        /// </summary>
        FormInputListItem _selectedInputItem;
        FormFieldConfigSelectMode _selectMode;
        /// <summary>
        /// Null in these nullable overrides and limits means not set, and SaveConfig then leaves
        /// out the matching XML element or attribute.
        /// </summary>
        AttributeValueFormats? _valueFormatOverride;
        EntityTypes? _dataEntityTypeOverride;
        DateTime? _minimumDate;
        DateTime? _maximumDate;
        Int64? _minimumInteger;
        Int64? _maximumInteger;
        Double? _minimumDouble;
        Double? _maximumDouble;
        int? _maximumListEntries;
        int? _fixListEntries;
        ObservableCollection<LocalizedString> _possibleListNames;
        bool _mandatory = false;
        FormFieldConfigContainerType _containerType;
        FormFieldTextStyle _textStyle;
        string _initValuePath;

        /// <summary>
        /// Owning field, whose Attribute property is the container that selections are read from
        /// and written to.
        /// </summary>
        FormField _parent;

        /// <summary>
        /// Builds the object from a config XML string; an empty or unparsable string leaves the
        /// defaults set here and in the field initialisers.
        /// </summary>
        public FormField_Config(string config, FormField parent)
        {
            _parent = parent;

            // Default used when the XML has no ContainerType element or the string is empty, since
            // LoadConfig then never assigns this field.
            _containerType = FormFieldConfigContainerType.ctField;
            LoadConfig(config);
            // The handlers are attached only after LoadConfig, so filling Caption and Text while
            // loading raises no Caption or Text notification from this object.
            _caption.PropertyChanged += _caption_PropertyChanged;
            _text.PropertyChanged += _text_PropertyChanged;
        }

        /// <summary>
        /// Forwards any change inside the caption's strings as a change of the Caption property, so
        /// bindings to Caption refresh.
        /// </summary>
        private void _caption_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Caption");
        }

        /// <summary>
        /// Same forwarding as for the caption, for the Text property.
        /// </summary>
        private void _text_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Text");
        }

        public FormFieldConfigContainerType ContainerType
        {
            get { return _containerType; }
            set { _containerType = value; OnPropertyChanged("ContainerType"); }
        }
        public LocalizedString Caption
        {
            get { return _caption; }
        }
        public LocalizedString Text
        {
            get { return _text; }
        }
        /// <summary>
        /// Assigning the list moves the CollectionChanged subscription from the old collection to
        /// the new one. Items already in an assigned collection are neither renumbered nor
        /// subscribed, because both happen only in the change handler.
        /// </summary>
        public ObservableCollection<FormInputListItem> InputList
        {
            get => _inputList;
            set
            {
                if (_inputList != null) _inputList.CollectionChanged -= _inputList_CollectionChanged;

                _inputList = value;
                if (_inputList != null) _inputList.CollectionChanged += _inputList_CollectionChanged;

                OnPropertyChanged("InputList");
            }
        }

        /// <summary>
        /// Runs after every change to the list. It first sets each item's Key to its 1-based
        /// position as a string, then adjusts the item PropertyChanged subscriptions to match the
        /// kind of change.
        /// </summary>
        private void _inputList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keys always follow list order: three items get "1", "2", "3", and removing the first
            // leaves "1", "2". Stored selections match on these keys, so after a reorder a stored
            // number refers to whatever item now holds that position.
            for (int i = 0; i < _inputList.Count; i++)
            {
                FormInputListItem item = _inputList[i];
                item.Key = (i + 1).ToString();
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (FormInputListItem item in e.NewItems)
                    {
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                    break;

                // For a move, the old and new items are the same objects, so unsubscribing then
                // subscribing leaves exactly one subscription.
                case NotifyCollectionChangedAction.Move:
                    foreach (FormInputListItem item in e.OldItems)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                    foreach (FormInputListItem item in e.NewItems)
                    {
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (FormInputListItem item in e.OldItems)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (FormInputListItem item in e.OldItems)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                    foreach (FormInputListItem item in e.NewItems)
                    {
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                    break;

                // A reset carries no old or new items in its event args, so every item now in the
                // list is subscribed.
                case NotifyCollectionChangedAction.Reset:
                    foreach (FormInputListItem item in InputList)
                    {
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                    break;


            }
        }

        /// <summary>
        /// Writes the user's choice back to the attribute when an item's IsSelected changes outside
        /// LoadValue. Only radio mode (integer attribute) and multi-select mode (integer-list
        /// attribute) are handled here; select mode writes through the SelectedInputItem setter
        /// instead.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" && !internChange)
            {
                if (_selectMode == FormFieldConfigSelectMode.smRadio)
                {
                    //Es kann immer nur eines ausgewählt sein
                    AttributeContainer ac = _parent.Attribute;

                    // Every selected item is scanned, so if several are selected the last one in
                    // list order wins. A key that is not an integer is skipped, and if nothing is
                    // selected the old value stays, though SingleAttributeChanged is still raised.
                    if (ac != null && ac.AttributeType.DataType == AttributeDataTypes.adtInteger)
                    {

                        foreach (FormInputListItem item in InputList)
                        {
                            if (item.IsSelected)
                            {
                                int val = 0;
                                if (int.TryParse(item.Key, out val))
                                {
                                    ac.SingleAttribute.IntAttribute = val;
                                }
                            }
                        }
                        // One notification is raised after the scan rather than one per item.
                        ac.SingleAttributeChanged();
                    }

                } else if (_selectMode == FormFieldConfigSelectMode.smMultiSelect)
                {
                    //Bei MultiSelect, darf auch die Eigenschaften geändert werden
                    
                     AttributeContainer ac = _parent.Attribute;

                    // The attribute list is rewritten in place. The i-th selected key goes into
                    // the i-th existing attribute, extra selections append new Attribute objects,
                    // and leftover attributes are removed. Example: three stored attributes and
                    // selected keys "2" and "4" leave two attributes holding 2 and 4.
                    if (ac != null && ac.AttributeType.DataType == AttributeDataTypes.adtIntegerList)
                    {
                        int i = 0;
                        foreach (FormInputListItem item in InputList)
                        {
                            if(item.IsSelected)
                            {
                                int val = 0;
                                if(int.TryParse(item.Key, out val))
                                {
                                    if (i<ac.Attributes.Count)
                                        ac.Attributes[i].IntAttribute = val;
                                    else
                                    {
                                        Attribute attr = new Attribute();
                                        attr.IntAttribute = val;
                                        ac.AddAttribute(attr);
                                    }
                                    // Only counts items whose key parsed, so i is the number of
                                    // values written so far and the index of the next slot.
                                    i++;
                                }
                            }
                        }
                        //Nicht nötige attribute entfernen
                        while (i < ac.Attributes.Count)
                        {
                            // Always removes at the same index; each removal shifts the tail down,
                            // and the loop ends when the count equals i.
                            ac.Attributes.RemoveAt(i);
                        }
                        // A single notification covers all the edits made above.
                        ac.AttributesChanged();
                    }
                }
            }

        }

        /// <summary>
        /// True while LoadValue pushes the stored value onto the list. It makes SelectedInputItem
        /// and Item_PropertyChanged skip writing back to the attribute, so loading cannot feed back
        /// into the value it is reading.
        /// </summary>
        bool internChange = false;
        /// <summary>
        /// Shows the attribute's current value as the list selection, according to the select mode.
        /// ac is used directly, so callers pass a container, and the flag must be cleared on every
        /// exit path.
        /// </summary>
        internal void LoadValue(AttributeContainer ac)
        {
            internChange = true;

            // With no choice list there is nothing to select; the flag is cleared before the early
            // return so later user changes still write back.
            if (InputList == null)
            {
                internChange = false;
                return;
            }


            //Vormaligen wert suchen
            if (_selectMode == FormFieldConfigSelectMode.smSelect)
            {

                string value = null;
                //Den Wert übernehmen
                switch (ac.AttributeType.DataType)
                {
                    case AttributeDataTypes.adtDouble:
                        if (ac.SingleAttribute.DoubleAttribute != null)
                        {
                            value = ac.SingleAttribute.DoubleAttribute.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case AttributeDataTypes.adtInteger:
                        if (ac.SingleAttribute.IntAttribute != null)
                        {
                            value = ac.SingleAttribute.IntAttribute.Value.ToString();
                        }
                        break;
                    case AttributeDataTypes.adtText:
                        value = ac.SingleAttribute.TextAttribute;
                        break;

                }

                // With no stored value, the first item's key becomes the default and is written
                // directly into the attribute by data type. Example: an empty integer attribute
                // with three items gets IntAttribute = 1, because the first key is "1".
                if(value==null && InputList.Count>0)
                {
                    value = InputList[0].Key;
                    switch(ac.AttributeType.DataType)
                    {
                        case AttributeDataTypes.adtDouble:
                            double d;
                            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                                ac.SingleAttribute.DoubleAttribute = d;
                                break;
                        case AttributeDataTypes.adtInteger:
                            int i;
                            if (int.TryParse(value, out i))
                                ac.SingleAttribute.IntAttribute = i;
                            break;
                        case AttributeDataTypes.adtText:
                            ac.SingleAttribute.TextAttribute = value;
                            break;

                    }
                }

                // The first item whose key equals value becomes the selection. A value with no
                // matching key, or an empty list, clears the selection; while internChange is set,
                // the setter does not touch the attribute.
                bool found = false;

                if (value != null)
                {
                    foreach (FormInputListItem item in InputList)
                    {
                        if (item.Key == value)
                        {
                            found = true;
                            SelectedInputItem = item;
                            break;
                        }
                    }
                }

                if(!found)
                {
                    SelectedInputItem = null;
                }

            }             
            else if (_selectMode == FormFieldConfigSelectMode.smRadio)
            {
                // Radio mode reads only integer attributes. With no stored value the first item is
                // marked selected, but unlike select mode the attribute itself is not written
                // here.
                string value = null;
                //Den Wert übernehmen
                if (ac.AttributeType.DataType == AttributeDataTypes.adtInteger)
                {
                    if (ac.SingleAttribute.IntAttribute != null)
                    {
                        value = ac.SingleAttribute.IntAttribute.Value.ToString();
                    }
                }

                if (value == null && InputList.Count > 0)
                {
                    value = InputList[0].Key;
                }

                foreach (FormInputListItem item in InputList)
                {
                    // Marks exactly one item, the one whose key matches; every other item is
                    // cleared, so selections from an earlier load do not linger.
                    if(value!=null && item.Key == value)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }

                    // Every item gets the same GroupKey built from the attribute type id, so all
                    // items of one attribute share a group and items of different attributes do
                    // not.
                    item.GroupKey = "Radio_" + ac.AttributeType.AttributeTypeID;
                }

            }
            else if (_selectMode == FormFieldConfigSelectMode.smMultiSelect)
            {

                // In multi-select mode the integers of all attributes are collected as strings,
                // and exactly the items whose key is among them are marked. No default is chosen,
                // so an empty attribute list leaves nothing selected.
                List<string> values = new List<string>();

                //Den Wert übernehmen
                if (ac.AttributeType.DataType == AttributeDataTypes.adtIntegerList)
                {
                    foreach(Attribute attr in ac.Attributes)
                    {
                        if (attr.IntAttribute != null)
                        {
                            values.Add(attr.IntAttribute.Value.ToString());
                        }
                    }
                }

                foreach (FormInputListItem item in InputList)
                {
                    if (values.Contains(item.Key))
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }

            }


            // Cleared only at the end, after every IsSelected and SelectedInputItem change above
            // has been made.
            internChange = false;
        }
        /// <summary>
        /// In select mode and outside LoadValue, the new item's key is parsed by the attribute's
        /// data type and stored; a null item or an unparsable key stores null. In other modes, or
        /// while loading, the item is only stored and announced.
        /// </summary>
        public FormInputListItem SelectedInputItem
        {
            get => _selectedInputItem;
            set
            {
                if(_selectMode==FormFieldConfigSelectMode.smSelect && !internChange)
                {
                    AttributeContainer ac = _parent.Attribute;
                    if (ac!=null)
                    {
                        switch(ac.AttributeType.DataType)
                        {
                            case AttributeDataTypes.adtDouble:
                                if (value == null)
                                {
                                    ac.SingleAttribute.DoubleAttribute = default(double?);
                                }
                                else
                                {
                                    double d = 0;
                                    // The invariant culture matches the formatting in LoadValue,
                                    // so a key such as "2.5" parses the same whatever the current
                                    // culture.
                                    if (double.TryParse(value.Key, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                                    {
                                        ac.SingleAttribute.DoubleAttribute = d;
                                    }
                                    else
                                        ac.SingleAttribute.DoubleAttribute = default(double?);
                                }
                                break;
                            case AttributeDataTypes.adtInteger:
                                if (value == null)
                                {
                                    ac.SingleAttribute.IntAttribute = default(int?);
                                }
                                else
                                {
                                    int d = 0;
                                    if (int.TryParse(value.Key, out d))
                                    {
                                        ac.SingleAttribute.IntAttribute = d;
                                    }
                                    else
                                        ac.SingleAttribute.IntAttribute = default(int?);
                                }
                                break;
                            case AttributeDataTypes.adtText:
                                if (value == null)
                                {
                                    ac.SingleAttribute.TextAttribute = null;
                                }
                                else
                                {
                                    // For text attributes the key string is stored as it is, with
                                    // no parsing.
                                    ac.SingleAttribute.TextAttribute = value.Key;
                                }
                                break;
                        }
                    }
                }

                // The field is updated and the notification raised in every case, after any write
                // to the attribute.
                _selectedInputItem = value;
                OnPropertyChanged("SelectedInputItem");
            }
        }
        public bool Editable
        {
            get { return _editable; }
            set { _editable = value; OnPropertyChanged("Editable"); }
        }

        /// <summary>
        /// Changing SelectMode does not re-run LoadValue, so the list selection and attribute stay
        /// as they are until LoadValue is called again.
        /// </summary>
        public FormFieldConfigSelectMode SelectMode { get => _selectMode; set { _selectMode = value; OnPropertyChanged("SelectMode"); } }
        public AttributeValueFormats? ValueFormatOverride { get => _valueFormatOverride; set { _valueFormatOverride = value; OnPropertyChanged("ValueFormatOverride"); } }
        public EntityTypes? DataEntityTypeOverride { get => _dataEntityTypeOverride; set { _dataEntityTypeOverride = value; OnPropertyChanged("DataEntityTypeOverride"); } }
        public DateTime? MinimumDate { get => _minimumDate; set { _minimumDate = value; OnPropertyChanged("MinimumDate"); } }
        public DateTime? MaximumDate { get => _maximumDate; set { _maximumDate = value; OnPropertyChanged("MaximumDate"); } }
        public long? MinimumInteger { get => _minimumInteger; set { _minimumInteger = value; OnPropertyChanged("MinimumInteger"); } }
        public long? MaximumInteger { get => _maximumInteger; set { _maximumInteger = value; OnPropertyChanged("MaximumInteger"); } }
        public double? MinimumDouble { get => _minimumDouble; set { _minimumDouble = value; OnPropertyChanged("MinimumDouble"); } }
        public double? MaximumDouble { get => _maximumDouble; set { _maximumDouble = value; OnPropertyChanged("MaximumDouble"); } }
        public int? MaximumListEntries { get => _maximumListEntries; set { _maximumListEntries = value; OnPropertyChanged("MaximumListEntries"); } }
        public int? FixListEntries { get => _fixListEntries; set { _fixListEntries = value; OnPropertyChanged("FixListEntries"); } }
        /// <summary>
        /// Null when the config had no PossibleListNames element; SaveConfig writes the element
        /// only when this holds at least one name.
        /// </summary>
        public ObservableCollection<LocalizedString> PossibleListNames { get => _possibleListNames; set { _possibleListNames = value; OnPropertyChanged("PossibleListNames"); } }
        public bool Mandatory { get => _mandatory; set { _mandatory = value; OnPropertyChanged("Mandatory"); } }
        /// <summary>
        /// Dot-separated path the field's initial value is taken from; null when none.
        /// </summary>
        public string InitValuePath { get => _initValuePath; set { _initValuePath = value; OnPropertyChanged("InitValuePath"); } }

        /// <summary>
        /// Holds style flags. A real change also raises notifications for the three derived bool
        /// properties, since they are computed from this value; assigning the same value raises
        /// nothing.
        /// </summary>
        public FormFieldTextStyle TextStyle
        {
            get => _textStyle; 
            set
            {
                if (_textStyle != value)
                {
                    _textStyle = value;
                    OnPropertyChanged("TextStyle");
                    OnPropertyChanged("TextStyleUnderline");
                    OnPropertyChanged("TextStyleBold");
                    OnPropertyChanged("TextStyleItalic");
                }
            }
        }

        /// <summary>
        /// Each flag property reads its bit with HasFlag and sets or clears only that bit through
        /// the TextStyle setter, which raises all the notifications. Example: from Bold, setting
        /// TextStyleUnderline to true gives Bold | Underline.
        /// </summary>
        public Boolean TextStyleUnderline {
            get
            {
                return TextStyle.HasFlag(FormFieldTextStyle.Underline);
            }
            set
            {
                if (TextStyleUnderline != value)
                {
                    if (value)
                    {
                        TextStyle |= FormFieldTextStyle.Underline;
                    }
                    else
                    {
                        TextStyle &= ~FormFieldTextStyle.Underline;
                    }
                }
            }
        }

        public Boolean TextStyleBold
        {
            get
            {
                return TextStyle.HasFlag(FormFieldTextStyle.Bold);
            }
            set
            {
                if (TextStyleBold != value)
                {
                    if (value)
                    {
                        TextStyle |= FormFieldTextStyle.Bold;
                    }
                    else
                    {
                        TextStyle &= ~FormFieldTextStyle.Bold;
                    }
                }
            }
        }

        public Boolean TextStyleItalic 
        {
            get
            {
                return TextStyle.HasFlag(FormFieldTextStyle.Italic);
            }
            set
            {
                if (TextStyleItalic != value)
                {
                    if (value)
                    {
                        TextStyle |= FormFieldTextStyle.Italic;
                    }
                    else
                    {
                        TextStyle &= ~FormFieldTextStyle.Italic;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the XML string into the fields, writing most of them directly, so loading raises
        /// no notifications; only InputList is set through its property. Empty or whitespace input
        /// keeps all defaults. Elements are recognised by name after the FormFieldConfig start tag,
        /// in any order, and unknown ones are stepped over.
        /// </summary>
        private void LoadConfig(string config)
        {
            if (string.IsNullOrWhiteSpace(config))
                return;

            MemoryStream memStream = null;
            XmlReader reader = null;
            try
            {
                // The string is turned into UTF-8 bytes so that XmlReader can read it from a
                // stream.
                memStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(config));

                reader = XmlReader.Create(memStream);

                // If there is no FormFieldConfig element, ReadToFollowing leaves the reader at end
                // of file and the loop below does nothing.
                reader.ReadToFollowing("FormFieldConfig");

                // Every branch must move the reader forward, by Read, by
                // ReadElementContentAsString or by a consumed subtree, or this loop would never
                // end.
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Caption")
                        {
                            // Each attribute of Caption is a language key and its string. The
                            // strings are cleared first, so the element replaces the old set
                            // rather than merging with it.
                            _caption.Strings.Clear();
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                string key = reader.Name;
                                string val = reader.GetAttribute(i);
                                _caption.Strings[key] = val;
                            }
                            // MoveToAttribute left the reader on an attribute; Read moves on to
                            // the next node after the element.
                            reader.Read();
                        }
                        else if (reader.Name == "Text")
                        {
                            _text.Strings.Clear();
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                string key = reader.Name;
                                string val = reader.GetAttribute(i);
                                _text.Strings[key] = val;
                            }
                            reader.Read();
                        }
                        else if (reader.Name == "ContainerType")
                        {
                            // The element text is the enum member name, as SaveConfig writes it
                            // with ToString.
                            string val = reader.ReadElementContentAsString();
                            _containerType = FormFieldConfigContainerType.ctField;
                            Enum.TryParse<FormFieldConfigContainerType>(val, out _containerType);
                        }
                        else if (reader.Name == "TextStyle")
                        {
                            string val = reader.ReadElementContentAsString();
                            _textStyle = FormFieldTextStyle.None;
                            Enum.TryParse<FormFieldTextStyle>(val, out _textStyle);
                        }
                        else if (reader.Name == "AttributeTypeOverride")
                        {
                            // Both overrides are reset first, then set from the ValueFormat and
                            // DataEntityType attributes when they are present and parse, so a
                            // missing or unknown name leaves the override null.
                            _valueFormatOverride = null;
                            AttributeValueFormats vf;
                            if (reader.GetAttribute("ValueFormat") != null && Enum.TryParse<AttributeValueFormats>(reader.GetAttribute("ValueFormat"), out vf))
                            {
                                _valueFormatOverride = vf;
                            }

                            _dataEntityTypeOverride = null;
                            EntityTypes et;
                            if (reader.GetAttribute("DataEntityType") != null && Enum.TryParse<EntityTypes>(reader.GetAttribute("DataEntityType"), out et))
                            {
                                _dataEntityTypeOverride = et;
                            }

                            reader.Read();
                        }
                        else if (reader.Name == "Editable")
                        {
                            // Only the text "1" means true, matching SaveConfig; any other text,
                            // such as "true", gives false.
                            _editable = reader.ReadElementContentAsString() == "1";
                        }
                        else if (reader.Name == "Mandatory")
                        {
                            _mandatory = reader.ReadElementContentAsString() == "1";
                        }
                        else if (reader.Name == "InitValuePath")
                        {
                            _initValuePath = reader.ReadElementContentAsString();
                        }
                        else if (reader.Name == "SelectMode")
                        {
                            string val = reader.ReadElementContentAsString();
                            _selectMode = FormFieldConfigSelectMode.smEdit;
                            Enum.TryParse<FormFieldConfigSelectMode>(val, out _selectMode);
                        }
                        else if (reader.Name == "InputList")
                        {
                            // A new collection is assigned through the property, so the
                            // renumbering and subscription handler is attached before items are
                            // added.
                            InputList = new ObservableCollection<FormInputListItem>();

                            // The subtree reader covers only the InputList element and its
                            // children. Disposing it leaves the outer reader on the InputList end
                            // tag, which the outer loop then skips as a non-element node.
                            XmlReader subreader = reader.ReadSubtree();
                            while (!subreader.EOF)
                            {
                                if (subreader.NodeType == XmlNodeType.Element)
                                {
                                    if (subreader.Name == "Item")
                                    {
                                        // The Index attribute goes into key and every other
                                        // attribute into the caption by language. Because Add runs
                                        // the renumbering handler, the item's Key ends up as its
                                        // 1-based position, whatever Index held.
                                        string key = "";
                                        LocalizedString name = new LocalizedString();
                                        for (int i = 0; i < reader.AttributeCount; i++)
                                        {
                                            reader.MoveToAttribute(i);
                                            string akey = reader.Name;
                                            string aval = reader.GetAttribute(i);
                                            if (akey == "Index")
                                            {
                                                key = aval;
                                            }
                                            else
                                            {
                                                name.Strings[akey] = aval;
                                            }
                                        }

                                        FormInputListItem listitem = new FormInputListItem();
                                        listitem.Key = key;
                                        listitem.Caption = name;

                                        InputList.Add(listitem);
                                        subreader.Read();
                                    }
                                    else
                                    {
                                        subreader.Read();
                                    }
                                }
                                else
                                {
                                    subreader.Read();
                                }

                            }
                            subreader.Dispose();
                        }
                        else if (reader.Name == "DateLimit")
                        {
                            // Dates are parsed with Convert.ToDateTime under the current culture;
                            // SaveConfig writes them as yyyy-MM-dd HH:mm:ss. Only attributes that
                            // are present are set, so a missing one keeps its previous value,
                            // which is null on a new object.
                            string att = reader.GetAttribute("Minimum");
                            if (att != null)
                            {
                                _minimumDate = Convert.ToDateTime(att);
                            }
                            string att2 = reader.GetAttribute("Maximum");
                            if (att2 != null)
                            {
                                _maximumDate = Convert.ToDateTime(att2);
                            }

                            reader.Read();
                        }
                        else if (reader.Name == "IntegerLimit")
                        {
                            // Text that is not a number makes Convert throw, and the catch below
                            // then ends the whole load with the fields read up to that point.
                            string att = reader.GetAttribute("Minimum");
                            if (att != null)
                            {
                                _minimumInteger = Convert.ToInt64(att);
                            }
                            string att2 = reader.GetAttribute("Maximum");
                            if (att2 != null)
                            {
                                _maximumInteger = Convert.ToInt64(att2);
                            }

                            reader.Read();
                        }
                        else if (reader.Name == "DoubleLimit")
                        {
                            string att = reader.GetAttribute("Minimum");
                            if (att != null)
                            {
                                // Invariant culture, matching SaveConfig, so "1.5" always means
                                // one and a half.
                                _minimumDouble = Convert.ToDouble(att, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            string att2 = reader.GetAttribute("Maximum");
                            if (att2 != null)
                            {
                                _maximumDouble = Convert.ToDouble(att2, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            reader.Read();
                        }
                        else if (reader.Name == "ListLimit")
                        {
                            // MaximumEntries and FixEntries are independent and optional; each is
                            // set only when its attribute exists.
                            string att = reader.GetAttribute("MaximumEntries");
                            if (att != null)
                            {
                                _maximumListEntries = Convert.ToInt32(att);
                            }

                            att = reader.GetAttribute("FixEntries");
                            if (att != null)
                            {
                                _fixListEntries = Convert.ToInt32(att);
                            }
                            reader.Read();
                        }
                        else if (reader.Name == "PossibleListNames")
                        {
                            // Each Name element becomes one LocalizedString whose attributes are
                            // language keys, read the same way as the Caption element.
                            _possibleListNames = new ObservableCollection<LocalizedString>();

                            XmlReader subreader = reader.ReadSubtree();
                            while (!subreader.EOF)
                            {
                                if (subreader.NodeType == XmlNodeType.Element)
                                {
                                    if (subreader.Name == "Name")
                                    {
                                        LocalizedString name = new LocalizedString();
                                        for (int i = 0; i < reader.AttributeCount; i++)
                                        {
                                            reader.MoveToAttribute(i);
                                            string akey = reader.Name;
                                            string aval = reader.GetAttribute(i);
                                            name.Strings[akey] = aval;                                          
                                        }

                                        _possibleListNames.Add(name);
                                        subreader.Read();
                                    }
                                    else
                                    {
                                        subreader.Read();
                                    }
                                }
                                else
                                {
                                    subreader.Read();
                                }

                            }
                            subreader.Dispose();
                        }

                        
                        else
                        {
                            reader.Read();
                        }

                    }
                    else
                    {
                        reader.Read();
                    }
                }


                return;

            }
            catch (Exception)
            {
                // Any parsing error ends the load without reporting it; fields already set keep
                // their values and the rest keep their defaults.
                return;
            }
            finally
            {
                // The reader is disposed before the stream it reads from; both are null-checked
                // because either constructor call may have thrown.
                if (reader != null) reader.Dispose();
                if (memStream != null) memStream.Dispose();
            }
        }

        /// <summary>
        /// Writes the current state as a FormFieldConfig XML document, using the element names
        /// LoadConfig reads, and returns it as a string. Caption, Text, ContainerType, TextStyle,
        /// Editable, Mandatory and SelectMode are always written; the rest only when set, so absent
        /// parts load back as defaults. Returns an empty string if writing fails.
        /// </summary>
        public string SaveConfig()
        {
            string result = "";
            MemoryStream memStream = null;
            XmlWriter writer = null;
            try
            {
                memStream = new MemoryStream();
                writer = XmlWriter.Create(memStream, new XmlWriterSettings() { Encoding = System.Text.Encoding.UTF8 });

                // Writes the XML declaration explicitly as the first node of the document.
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");

                writer.WriteStartElement("FormFieldConfig");

                // Each language key becomes an attribute name, which is how LoadConfig reads it
                // back into the strings.
                writer.WriteStartElement("Caption");
                foreach (KeyValuePair<string, string> pair in _caption.Strings)
                {
                    writer.WriteAttributeString(pair.Key, pair.Value);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Text");
                foreach (KeyValuePair<string, string> pair in _text.Strings)
                {
                    writer.WriteAttributeString(pair.Key, pair.Value);
                }
                writer.WriteEndElement();


                // Enum values are written by member name, which Enum.TryParse in LoadConfig
                // accepts.
                writer.WriteElementString("ContainerType", _containerType.ToString());
                
                writer.WriteElementString("TextStyle", _textStyle.ToString());
                
                // Written as "1" or "0" because LoadConfig treats only "1" as true.
                writer.WriteElementString("Editable", _editable?"1":"0");

                writer.WriteElementString("Mandatory", _mandatory ? "1" : "0");

                writer.WriteElementString("SelectMode", _selectMode.ToString());

                // An empty or null path is left out, and LoadConfig then leaves _initValuePath
                // null.
                if (!string.IsNullOrEmpty(_initValuePath))
                    writer.WriteElementString("InitValuePath", _initValuePath);

                // The element appears only if at least one override is set, and each attribute
                // only for its own set override.
                if(ValueFormatOverride.HasValue || DataEntityTypeOverride.HasValue)
                {
                    writer.WriteStartElement("AttributeTypeOverride");

                    if(ValueFormatOverride.HasValue)
                    {
                        writer.WriteAttributeString("ValueFormat", ValueFormatOverride.Value.ToString());
                    }
                    if (DataEntityTypeOverride.HasValue)
                    {
                        writer.WriteAttributeString("DataEntityType", DataEntityTypeOverride.Value.ToString());
                    }

                    writer.WriteEndElement();
                }
                
                if (InputList != null && InputList.Count > 0)
                {
                    writer.WriteStartElement("InputList");
                    foreach (FormInputListItem listitem in InputList)
                    {
                        writer.WriteStartElement("Item");
                        // Index carries the item's Key, which the change handler keeps equal to
                        // the item's 1-based position, followed by the caption strings per
                        // language.
                        writer.WriteAttributeString("Index", listitem.Key);
                        foreach (KeyValuePair<string, string> pair in listitem.Caption.Strings)
                        {
                            writer.WriteAttributeString(pair.Key, pair.Value);
                        }

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                if(MinimumDate!=null || MaximumDate!=null)
                {
                    writer.WriteStartElement("DateLimit");


                    if (MinimumDate != null)
                    {
                        // A fixed date format, independent of the current culture, is used for
                        // both limits.
                        writer.WriteAttributeString("Minimum", MinimumDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    if (MaximumDate != null)
                    {
                        writer.WriteAttributeString("Maximum", MaximumDate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    writer.WriteEndElement();
                }

                // Example: MinimumInteger 5 and MaximumInteger null give an IntegerLimit element
                // with only Minimum="5".
                if (MinimumInteger != null || MaximumInteger != null)
                {
                    writer.WriteStartElement("IntegerLimit");


                    if (MinimumInteger != null)
                    {
                        writer.WriteAttributeString("Minimum", MinimumInteger.Value.ToString());
                    }
                    if (MaximumInteger != null)
                    {
                        writer.WriteAttributeString("Maximum", MaximumInteger.Value.ToString());
                    }
                    writer.WriteEndElement();
                }

                if (MinimumDouble != null || MaximumDouble != null)
                {
                    writer.WriteStartElement("DoubleLimit");


                    if (MinimumDouble != null)
                    {
                        // Invariant culture, so the decimal point is always a dot, as LoadConfig
                        // expects.
                        writer.WriteAttributeString("Minimum", MinimumDouble.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    if (MaximumDouble != null)
                    {
                        writer.WriteAttributeString("Maximum", MaximumDouble.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    writer.WriteEndElement();
                }

                // MaximumEntries and FixEntries share one ListLimit element, written when either
                // is set.
                if (MaximumListEntries != null || FixListEntries != null)
                {
                    writer.WriteStartElement("ListLimit");


                    if (MaximumListEntries != null)
                    {
                        writer.WriteAttributeString("MaximumEntries", MaximumListEntries.Value.ToString());
                    }

                    if (FixListEntries != null)
                    {
                        writer.WriteAttributeString("FixEntries", FixListEntries.Value.ToString());
                    }

                    writer.WriteEndElement();
                }

                // Each name is written as a Name element carrying its language strings as
                // attributes, mirroring LoadConfig.
                if (PossibleListNames != null && PossibleListNames.Count > 0)
                {
                    writer.WriteStartElement("PossibleListNames");
                    foreach (LocalizedString listitem in PossibleListNames)
                    {
                        writer.WriteStartElement("Name");
                        foreach (KeyValuePair<string, string> pair in listitem.Strings)
                        {
                            writer.WriteAttributeString(pair.Key, pair.Value);
                        }

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement(); //FormFieldConfig

                // Closes any open elements and ends the document before the flush.
                writer.WriteEndDocument();
                writer.Flush();

                // After Flush the stream holds the whole document; it is rewound and all its bytes
                // are decoded as UTF-8 into the result.
                memStream.Position = 0;
                byte[] bytes = new byte[memStream.Length];
                memStream.Read(bytes, 0, (int)memStream.Length);

                result = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            }
            catch (Exception)
            {
            }
            finally
            {
                // The writer is disposed before the stream; both are null-checked in case their
                // creation failed.
                if (writer != null) writer.Dispose();
                if (memStream != null) memStream.Dispose();
            }
            
            // Still the empty string if an exception occurred before the decoded text was
            // assigned.
            return result;
        }
    }
}
