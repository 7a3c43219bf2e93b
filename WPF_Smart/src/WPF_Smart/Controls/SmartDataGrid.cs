using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using ElneRel.SmartDispo.DBLogic;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Reporting;
using Microsoft.Win32;
using WWS.Common;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// The data grid of the screens: a XamDataGrid that keeps the layout the user made (column
    /// order, widths, sorting) per screen in the user configuration, gives the displayed text of
    /// its rows for the searches, copies rows to the clipboard and saves or prints what it shows.
    /// </summary>
    public class SmartDataGrid : XamDataGrid, ISmartDataGrid
    {
        /// <summary>
        /// The selected item; set from code it selects that item (null clears the selection).
        /// </summary>
        public static readonly DependencyProperty SelectedDataItemProperty = DependencyProperty.Register(
            nameof(SelectedDataItem), typeof(object), typeof(SmartDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (o, e) => o.SetCurrentValue(ActiveDataItemProperty, e.NewValue)));

        private bool _configLoaded;
        private string _configKey;
        private string _storedConfig;

        public SmartDataGrid()
        {
            SelectedItemsChanged += (s, e) => SetCurrentValue(SelectedDataItemProperty, ActiveDataItem);
            Loaded += SmartDataGrid_Loaded;
            Unloaded += SmartDataGrid_Unloaded;
            CopyAllCommand = new RelayCommand(p => CopyAll());
            CopySelectedCommand = new RelayCommand(p => CopySelected());
            SaveCommand = new RelayCommand(p => Save());
            PrintCommand = new RelayCommand(p => Print());
        }

        /// <summary>
        /// Raised once, after the grid has taken the layout saved for it (or found none), so a
        /// screen can set what must stay as it is.
        /// </summary>
        public event EventHandler OnConfigLoaded;

        #region selection
        public object SelectedDataItem
        {
            get { return GetValue(SelectedDataItemProperty); }
            // SetCurrentValue keeps a binding of the screen on the property.
            set { SetCurrentValue(SelectedDataItemProperty, value); }
        }

        /// <summary>
        /// Clears the selection, which the bound selected items follow.
        /// </summary>
        public void ClearSelection()
        {
            SetCurrentValue(SelectedDataItemsProperty, null);
            SetCurrentValue(ActiveDataItemProperty, null);
        }
        #endregion

        #region displayed values
        /// <summary>
        /// The shown fields, in the order of their columns.
        /// </summary>
        private List<Field> VisibleFields
        {
            get
            {
                FieldLayout layout = FieldLayouts.FirstOrDefault();
                if (layout == null)
                    return new List<Field>();
                return layout.Fields.Where(f => f.Visibility == Visibility.Visible).OrderBy(f => f.ActualPosition.Column).ToList();
            }
        }

        /// <summary>
        /// The text the field shows for the data item: its binding (AlternateBinding, else the
        /// property of the field's name) read on the item, with the field's format.
        /// </summary>
        public string GetCellValue(object dataItem, Field field)
        {
            var binding = field.AlternateBinding as Binding;
            PropertyPath path = binding != null ? binding.Path : (field.Name == null ? null : new PropertyPath(field.Name));
            if (dataItem == null || path == null)
                return "";
            var reader = new ValueReader();
            BindingOperations.SetBinding(reader, ValueReader.ValueProperty, new Binding
            {
                Path = path,
                Source = dataItem,
                Converter = binding?.Converter,
                ConverterParameter = binding?.ConverterParameter,
                Mode = BindingMode.OneTime
            });
            object value = reader.GetValue(ValueReader.ValueProperty);
            BindingOperations.ClearBinding(reader, ValueReader.ValueProperty);
            if (value is IFormattable formattable && !string.IsNullOrEmpty(field.Format))
                return formattable.ToString(field.Format, null);
            return Convert.ToString(value) ?? "";
        }

        /// <summary>
        /// The displayed values of the row that shows the data item, one per shown field.
        /// </summary>
        public IEnumerable<string> GetRowValues(object dataItem)
        {
            return VisibleFields.Select(f => GetCellValue(dataItem, f)).ToList();
        }

        private sealed class ValueReader : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty =
                DependencyProperty.Register("Value", typeof(object), typeof(ValueReader));
        }
        #endregion

        #region copy, save and print
        public ICommand CopyAllCommand { get; private set; }
        public ICommand CopySelectedCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand PrintCommand { get; private set; }

        /// <summary>
        /// Puts the shown rows (those the filters let through) on the clipboard, as lines of
        /// tab-separated values after a line of the column titles.
        /// </summary>
        public void CopyAll()
        {
            Copy(RecordManager.GetFilteredInDataRecords().Select(r => r.DataItem));
        }

        /// <summary>
        /// The same for the selected rows.
        /// </summary>
        public void CopySelected()
        {
            Copy(SelectedItems.Cast<object>().ToList());
        }

        private void Copy(IEnumerable<object> items)
        {
            List<Field> fields = VisibleFields;
            var text = new StringBuilder();
            text.AppendLine(string.Join("\t", fields.Select(f => Convert.ToString(f.Label ?? f.Name))));
            foreach (object item in items)
                text.AppendLine(string.Join("\t", fields.Select(f => GetCellValue(item, f))));
            Clipboard.SetText(text.ToString());
        }

        /// <summary>
        /// Writes the shown rows with the shown columns to a file the user picks (Excel or CSV,
        /// after its extension).
        /// </summary>
        private void Save()
        {
            var dialog = new SaveFileDialog
            {
                Title = Model.GetSR("fileDialogTitle"),
                Filter = Model.GetSR("fileDialogFilter"),
                DefaultExt = Model.GetSR("fileDialogExt"),
                OverwritePrompt = true
            };
            if (dialog.ShowDialog() != true)
                return;

            List<Field> fields = VisibleFields;
            if (fields.Count == 0)
                return;
            var export = new ExportTable(fields.Count, Name);
            for (int i = 0; i < fields.Count; i++)
                export.SetHeader(i, Convert.ToString(fields[i].Label ?? fields[i].Name));
            foreach (DataRecord record in RecordManager.GetFilteredInDataRecords())
            {
                for (int i = 0; i < fields.Count; i++)
                    export.SetColumn(i, GetCellValue(record.DataItem, fields[i]));
                export.NextRow();
            }
            try
            {
                export.Write(dialog.FileName, ExportTable.TableExportFormats.TEF_Auto);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Print()
        {
            var report = new Report();
            report.ReportSettings.PageOrientation = PageOrientation.Landscape;
            report.ReportSettings.HorizontalPaginationMode = HorizontalPaginationMode.Mosaic;
            report.Sections.Add(new EmbeddedVisualReportSection(this));
            report.Print();
        }
        #endregion

        #region layout of the user
        /// <summary>
        /// The layout with the filters, e.g. for a saved filter set.
        /// </summary>
        public string GetConfigString()
        {
            return SaveCustomizations(true);
        }

        /// <summary>
        /// Takes a layout made by GetConfigString; false, with the reason in message, when it
        /// cannot be read.
        /// </summary>
        public bool SetConfigString(string config, out string message)
        {
            message = null;
            try
            {
                LoadCustomizations(config);
                return true;
            }
            catch (XmlException ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The key of the user configuration entry of this grid: the screen it stands on and its
        /// name; null for a grid without a name.
        /// </summary>
        private string ConfigKey()
        {
            if (string.IsNullOrEmpty(Name))
                return null;
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is System.Windows.Controls.UserControl) && !(parent is System.Windows.Controls.Page) && !(parent is Window))
                parent = VisualTreeHelper.GetParent(parent);
            return "GRIDLAYOUT_" + (parent == null ? "" : parent.GetType().Name + "_") + Name;
        }

        private void SmartDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            DataModel.Instance.OnBeforeShutdown += StoreConfig;
            if (_configLoaded)
                return;
            _configLoaded = true;
            _configKey = ConfigKey();
            if (_configKey != null && DataModel.Instance.DataLoaded)
            {
                _storedConfig = DataModel.Instance.GetUserConfiguration(_configKey);
                SetConfigString(_storedConfig, out string message);
            }
            OnConfigLoaded?.Invoke(this, EventArgs.Empty);
        }

        private void SmartDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            DataModel.Instance.OnBeforeShutdown -= StoreConfig;
            StoreConfig();
        }

        /// <summary>
        /// Writes the layout to the user configuration when it differs from the one stored.
        /// </summary>
        private void StoreConfig()
        {
            if (_configKey == null || !DataModel.Instance.DataLoaded)
                return;
            string config = SaveCustomizations(false);
            if (config == _storedConfig)
                return;
            if (DataModel.Instance.SetUserConfiguration(_configKey, config))
                _storedConfig = config;
        }
        #endregion
    }
}
