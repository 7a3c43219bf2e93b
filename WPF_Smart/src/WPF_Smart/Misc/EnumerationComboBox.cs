/*
 * A templated control that lists the entries of one enumeration category, chosen by EnumTypeKey,
 * and exposes the chosen entry's integer KeyValue as SelectedValue, which binds two-way by
 * default. In edit mode it shows a drop-down; otherwise it shows a read-only text box coloured
 * from the entry. On Loaded it subscribes to the shared data model's enumeration list and rebuilds
 * its own sorted collection whenever that list changes; Unloaded removes the subscription. Changes
 * to SelectedValue flow into SetSelection, while picks in the drop-down flow back into
 * SelectedValue only when EditMode is true. Until OnApplyTemplate has found the parts,
 * SetSelection and UpdateVisibility do nothing because _comboBox is still null.
 */
using Infragistics.Collections;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WWS.Common;

namespace WPF_Smart.Misc
{
    [TemplatePart(Name = "PART_ClearButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NewButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_ReadOnlyTextBox", Type = typeof(TextBox))]
    public class EnumerationComboBox : Control
    {
        /// <summary>
        /// These names must match the x:Name values in the control's template, because
        /// GetTemplateChild returns null for a name it cannot find; only the clear and new buttons
        /// are null-checked when wired.
        /// </summary>
        private const string ElementComboBox = "PART_ComboBox";
        private const string ElementClearButton = "PART_ClearButton";
        private const string ElementNewButton = "PART_NewButton";
        private const string ElementReadOnlyTextBox = "PART_ReadOnlyTextBox";

        private Button _clearButton;
        private Button _newButton;
        private ComboBox _comboBox;
        private TextBox _readOnlyTextBox;

        /// <summary>
        /// The combo box's ItemsSource is this instance, so LoadEnumerations only clears and
        /// refills it and never replaces it.
        /// </summary>
        private ObservableCollectionEx<Enumerations> _enumerations = new ObservableCollectionEx<Enumerations>();

        /// <summary>
        /// There is no change callback, so setting EnumTypeKey after loading takes effect at the
        /// next Loaded event or the next change to the shared enumeration list.
        /// </summary>
        public static readonly DependencyProperty EnumTypeKeyProperty =
            DependencyProperty.Register(
                "EnumTypeKey",
                typeof(string),
                typeof(EnumerationComboBox),
                new PropertyMetadata(null));
        public string EnumTypeKey
        {
            get => (string)this.GetValue(EnumTypeKeyProperty);
            set => SetValue(EnumTypeKeyProperty, value);
        }

        /// <summary>
        /// A value of 0 means no entry. Every change runs SetSelection; for example, setting 3
        /// selects the first entry whose KeyValue is 3, and a value with no match clears the
        /// selection and blanks the text box.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register(
                "SelectedValue",
                typeof(int),
                typeof(EnumerationComboBox),
                new FrameworkPropertyMetadata(
                    0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, e) => { (o as EnumerationComboBox).SetSelection((int)e.NewValue); }));
        public int SelectedValue
        {
            get => (int)this.GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        /// <summary>
        /// Each change reruns UpdateVisibility, which swaps between the drop-down and the read-only
        /// text box.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register(
                "EditMode",
                typeof(bool),
                typeof(EnumerationComboBox),
                new PropertyMetadata(
                    false,
                    new PropertyChangedCallback((o, e) => { (o as EnumerationComboBox).UpdateVisibility(); })));
        public bool EditMode
        {
            get => (bool)this.GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }

        /// <summary>
        /// The callback only applies visibility once the template has supplied the button.
        /// UpdateVisibility later sets the button's visibility from EditMode alone.
        /// </summary>
        public static readonly DependencyProperty ClearButtonProperty =
            DependencyProperty.Register(
                "ClearButton",
                typeof(bool),
                typeof(EnumerationComboBox),
                new PropertyMetadata(
                    true,
                    new PropertyChangedCallback((o, e) =>
                    {
                        if ((o as EnumerationComboBox)._clearButton != null)
                        {
                            (o as EnumerationComboBox)._clearButton.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
                        }
                    })
                    ));
        public bool ClearButton
        {
            get => (bool)this.GetValue(ClearButtonProperty);
            set => SetValue(ClearButtonProperty, value);
        }

        static EnumerationComboBox()
        {
            // Points the control at its default style, which is where the template with the PART_
            // elements comes from.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EnumerationComboBox),
                new FrameworkPropertyMetadata(
                    typeof(EnumerationComboBox)));
        }

        public EnumerationComboBox()
        {
            // The shared list is subscribed on Loaded rather than here, so the subscription lasts
            // only while the control is in the visual tree.
            Loaded += EnumerationComboBox_Loaded;
            Unloaded += EnumerationComboBox_Unloaded;
        }

        private void EnumerationComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            DataModel.Instance.EnumerationsList.CollectionChanged -= EnumerationsList_CollectionChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _clearButton = (Button)GetTemplateChild(ElementClearButton);
            if (_clearButton != null)
            {
                _clearButton.Click += _clearButton_Click;
                _clearButton.Visibility = ClearButton ? Visibility.Visible : Visibility.Collapsed;
            }
            _newButton = (Button)GetTemplateChild(ElementNewButton);
            if (_newButton != null)
            {
                _newButton.Click += _newButton_Click;
                _newButton.Visibility = Visibility.Collapsed;
            }
            _comboBox = (ComboBox)GetTemplateChild(ElementComboBox);
            // Attaching here means programmatic changes to SelectedItem made in SetSelection also
            // reach _comboBox_SelectionChanged.
            _comboBox.SelectionChanged += _comboBox_SelectionChanged;
            _comboBox.ItemsSource = _enumerations;

            _readOnlyTextBox = (TextBox)GetTemplateChild(ElementReadOnlyTextBox);
        }

        private void _comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In read-only mode selection changes never write SelectedValue. In edit mode,
            // SetSelection's own assignment comes back here and writes the same KeyValue, so the
            // dependency property sees no change and the callback stops; an unmatched value is
            // written back as 0.
            if (!EditMode)
                return;

            if (_comboBox.SelectedItem == null)
            {
                SelectedValue = 0;
            }
            else
            {
                if (_comboBox.SelectedItem is Enumerations a)
                {
                    SelectedValue = a.KeyValue;
                }
            }
        }

        private void _newButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
        }

        private void _clearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Writing 0 goes through the SelectedValue callback, which clears the combo box
            // selection and the text box.
            SelectedValue = 0;
        }

        private void EnumerationComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription when Loaded fires
            // more than once.
            DataModel.Instance.EnumerationsList.CollectionChanged -= EnumerationsList_CollectionChanged;
            DataModel.Instance.EnumerationsList.CollectionChanged += EnumerationsList_CollectionChanged;
            LoadEnumerations();
        }

        private void EnumerationsList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadEnumerations();
        }

        private void LoadEnumerations()
        {
            // Clearing also raises SelectionChanged with no item; in edit mode that briefly writes
            // 0, and the SetSelection call below reapplies the value saved beforehand.
            var currentValue = SelectedValue;
            _enumerations.Clear();
            // With a null key the list stays empty and SetSelection is not called, so the text box
            // keeps whatever it showed before.
            if (EnumTypeKey != null)
            {
                _enumerations.AddRangeFast(DataModel.Instance.GetEnumerations(EnumTypeKey));
                // Entries are ordered by Caption using string.CompareTo, which is a
                // culture-sensitive comparison.
                _enumerations.Sort((a, b) => a.Caption.CompareTo(b.Caption));

                SetSelection(currentValue);
            }
            UpdateVisibility();
        }

        private void SetSelection(int keyValue)
        {
            if (_comboBox != null)
            {
                // Takes the first entry with a matching KeyValue. The text box gets that entry's
                // Caption, with ForegroundColor and Color converted to brushes; with no match it
                // gets empty text in black on a transparent background.
                var selected = _enumerations.Where(a => a.KeyValue == keyValue).FirstOrDefault();
                _comboBox.SelectedItem = selected;

                _readOnlyTextBox.Text = selected != null ? selected.Caption : "";
                _readOnlyTextBox.Foreground = selected != null ? new SolidColorBrush(Helper.UInt32ToColor(selected.ForegroundColor)) : Brushes.Black;
                _readOnlyTextBox.Background = selected != null ? new SolidColorBrush(Helper.UInt32ToColor(selected.Color)) : Brushes.Transparent;
            }
        }

        private void UpdateVisibility()
        {
            if (_comboBox != null)
            {
                _readOnlyTextBox.Visibility = EditMode ? Visibility.Collapsed : Visibility.Visible;
                _comboBox.Visibility = EditMode ? Visibility.Visible : Visibility.Collapsed;
                // The new button stays collapsed in both modes, while the clear button follows
                // EditMode regardless of the ClearButton property.
                _newButton.Visibility = Visibility.Collapsed;
                _clearButton.Visibility = EditMode ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
