/*
 * Edits a list of asset types together. Setting CurrentTypes loads the manufacturer and attribute
 * group shared by all of them into bindable properties, and save writes back only the values the
 * user changed. The shared values are kept in two fields as the baseline that save compares
 * against; they are rebuilt on every change of CurrentTypes and again after saving. IsReadOnly
 * drives IsEditable, its inverse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Edits several asset types at once: the values they share (manufacturer, attribute group)
    /// are shown, a value that differs among them is empty; save writes the values that were
    /// given to every type.
    /// </summary>
    public partial class MultiTypeFormControl : UserControl
    {
        /// <summary>
        /// Only assigning a new list reloads the common values; changing the contents of the same
        /// list instance does not.
        /// </summary>
        public static readonly DependencyProperty CurrentTypesProperty =
            DependencyProperty.Register("CurrentTypes", typeof(List<AssetType>), typeof(MultiTypeFormControl),
                new PropertyMetadata(null, (o, e) => ((MultiTypeFormControl)o).LoadCommonValues()));

        /// <summary>
        /// The callback keeps IsEditable the inverse of IsReadOnly; the defaults of true and false
        /// already agree before any callback runs.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MultiTypeFormControl),
                new PropertyMetadata(true, (o, e) => ((MultiTypeFormControl)o).SetValue(IsEditableProperty, !(bool)e.NewValue)));

        /// <summary>
        /// The property has no public setter and changes only through IsReadOnly's callback.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(MultiTypeFormControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ManufacturerProperty =
            DependencyProperty.Register("Manufacturer", typeof(string), typeof(MultiTypeFormControl), new PropertyMetadata(""));

        public static readonly DependencyProperty AttributeGroupProperty =
            DependencyProperty.Register("AttributeGroup", typeof(AttributeGroup), typeof(MultiTypeFormControl), new PropertyMetadata(null));

        /// <summary>
        /// Baseline for save: an empty manufacturer when the types differ, and a null group ID when
        /// they differ or all have none.
        /// </summary>
        private string commonManufacturer;
        private long? commonGroupID;

        public MultiTypeFormControl()
        {
            InitializeComponent();
        }

        public List<AssetType> CurrentTypes
        {
            get { return (List<AssetType>)GetValue(CurrentTypesProperty); }
            set { SetValue(CurrentTypesProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
        }

        public string Manufacturer
        {
            get { return (string)GetValue(ManufacturerProperty); }
            set { SetValue(ManufacturerProperty, value); }
        }

        public AttributeGroup AttributeGroup
        {
            get { return (AttributeGroup)GetValue(AttributeGroupProperty); }
            set { SetValue(AttributeGroupProperty, value); }
        }

        private void LoadCommonValues()
        {
            var types = CurrentTypes ?? new List<AssetType>();
            // Null counts as empty, so "" and null match. Examples: "A","A" gives "A"; "A","B"
            // gives ""; an empty list has no distinct values, gives "" and never reads types[0].
            commonManufacturer = types.Select(t => t.Manufacturer ?? "").Distinct().Count() == 1 ? types[0].Manufacturer ?? "" : "";
            // Null is a value of its own here, so group IDs null and 5 are two distinct values and
            // give null.
            commonGroupID = types.Select(t => t.AttributeGroupID).Distinct().Count() == 1 ? types[0].AttributeGroupID : null;
            Manufacturer = commonManufacturer;
            AttributeGroup = commonGroupID == null ? null : Model.Instance.AttributeGroups.Get(commonGroupID.Value);
        }

        /// <summary>
        /// Writes the changed values to every type; a type the server refuses keeps its values.
        /// </summary>
        public void save()
        {
            if (CurrentTypes == null)
                return;
            // A null field counts as empty, so leaving the field empty while the types differ is
            // no change.
            bool manufacturerChanged = (Manufacturer ?? "") != commonManufacturer;
            // Choosing no group when all the types share one counts as a change and writes null to
            // every type.
            bool groupChanged = AttributeGroup?.AttributeGroupID != commonGroupID;
            if (!manufacturerChanged && !groupChanged)
                return;
            foreach (AssetType type in CurrentTypes)
            {
                // The type is read again from the client by its ID, and that object is changed and
                // saved; a type for which the client returns null is skipped.
                AssetType edit = Model.Instance.Client.GetAssetType(type.AssetTypeID);
                if (edit == null)
                    continue;
                if (manufacturerChanged)
                    edit.Manufacturer = Manufacturer;
                if (groupChanged)
                    edit.AttributeGroupID = AttributeGroup?.AttributeGroupID;
                Model.Instance.Controller.SaveAssetType(edit);
            }
            // The baseline and the shown values are rebuilt from CurrentTypes.
            LoadCommonValues();
        }
    }
}
