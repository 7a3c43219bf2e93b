/*
 * Lets the user pick an import file, the column holding an ERP identifier, a source column and a
 * local asset field, then passes these choices to ColumnUpdateMessageBox.Update. The window closes
 * itself when that object raises UpdateFinished. Its data context is the shared
 * ImportControlModel.StaticInstance, which also holds the file name and file data the handlers
 * read. The constructor builds Properties, a list of field descriptors that pair a display name
 * with a getter and a converting setter. CheckAllOK recomputes AllOK and the warning borders after
 * every combo change. In the ERP and source combos, index 0 counts as no choice, so their indices
 * are reduced by one before use as column indices.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;
using WPF_Smart.Controls;


namespace WPF_Smart
{
    /// <summary>
    /// Interaktionslogik für ColumnUpdateWindow.xaml
    /// </summary>
    public partial class ColumnUpdateWindow : Window
    {
        #region Attributes

		/// <summary>
		/// Created once in the constructor and reused for every import click; its UpdateFinished
		/// event is what closes this window.
		/// </summary>
		ColumnUpdateMessageBox umb;

        #endregion

        #region Konstruktoren

        /// <summary>
        /// 'defaultkonstruktur'
        /// </summary>
        public ColumnUpdateWindow()
        {
            // Assigned before InitializeComponent, so the XAML bindings attach to the shared model
            // as soon as they are created.
            this.DataContext = ImportControlModel.StaticInstance;
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Starts with an empty collection, discarding any column names the shared model still
            // held.
            ImportControlModel.StaticInstance.ImportColumnNames = new ObservableCollection<string>();
            // Needed per instance because the dependency property's default is one collection
            // created when PropertiesProperty is registered and shared by every window; without
            // this line, InitProperties would keep adding to that same list.
            this.Properties = new ObservableCollection<LocalProperties>();
            this.InitProperties();
			umb = new ColumnUpdateMessageBox();
			umb.UpdateFinished += Umb_UpdateFinished;
        }

		/// <summary>
		/// Runs only when the window is garbage collected; it unsubscribes the handler and drops
		/// the reference to the message box.
		/// </summary>
		~ColumnUpdateWindow ()
		{
			if (umb != null)
			{
				umb.UpdateFinished -= Umb_UpdateFinished;
				umb = null;
			}
		}

		#endregion

		#region Delegate-Methoden

		private void Umb_UpdateFinished (object sender, RoutedEventArgs e)
		{
			Close ();
		}

		#endregion

		#region lokale Methoden

		/// <summary>
		/// Each LocalProperties entry gets a resource-looked-up caption, a getter lambda and a
		/// setter lambda that converts the raw cell value o and returns an empty string on success
		/// or an error text on failure. The fixed asset fields come first, followed by one entry
		/// per asset attribute type.
		/// </summary>
		private void InitProperties()
        {
            #region Asset
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("Name"),
                a => a.Name,
                (a, o) => { a.Name = (o == null) ? null : o.ToString(); return ""; }));
            this.Properties.Add(new LocalProperties(
                (String)this.FindResource("Seriennummer"),
                a => ((Asset)a).Identifier,
                (a, o) => { a.Identifier = (o == null) ? null : o.ToString(); return ""; }));
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("Kostenstelle"),
                a => a.CostCenter,
                (a, o) => { a.CostCenter = (o == null) ? null : o.ToString(); return ""; }));
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("Mietgeraet"),
                a => a.RentalEquipment,
                (a, o) => { a.RentalEquipment = (ImportControl.GetBoolFromObject((o == null) ? null : o.ToString())==true); return ""; }));
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("StartMietzeitraum"),
                a => a.RentalPeriodStartLocal,
                (a, o) =>
                {
                    DateTime tmpDate;
                    // DateTime.TryParse fails on null, so an empty cell returns the CantParseDate
                    // message and leaves the asset's date unchanged.
                    if (!DateTime.TryParse((o == null) ? null : o.ToString(), out tmpDate))
                    {
                        return string.Format((string)Application.Current.FindResource("CantParseDate"), (o == null) ? null : o.ToString());
                    }
                    else
                    {
                        a.RentalPeriodStartLocal = tmpDate;
                    }
                    return "";
                }));
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("EndeMietzeitraum"),
                a => a.RentalPeriodEndLocal,
                (a, o) =>
                {
                    DateTime tmpDate;
                    if (!DateTime.TryParse((o == null) ? null : o.ToString(), out tmpDate))
                    {
                        return string.Format((string)Application.Current.FindResource("CantParseDate"), (o == null) ? null : o.ToString());
                    }
                    else
                    {
                        a.RentalPeriodEndLocal = tmpDate;
                    }
                    return "";
                }));
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("DefaultStorage"),
                a => a.DefaultLocation == null ? null : a.DefaultLocation.Name,
                (a, o) =>
                {
                    // Only a non-empty string can match; a cell of any other type goes straight to
                    // the error text below.
                    if (o != null && o is string && !string.IsNullOrEmpty(o as string))
                    {
                        // The comparison ignores case and surrounding spaces on both sides, so "
                        // Lager " matches a location named "lager"; the first match in
                        // LocationList wins.
                        string newEinsatzortName = (o as string).ToLower().Trim();
                        foreach (Location l in Model.Instance.LocationList)
                        {
                            if (l.Name != null)
                            {
                                if (l.Name.ToLower().Trim().Equals(newEinsatzortName))
                                {
                                    a.DefaultLocationID = l.LocationID;
                                    return "";
                                }
                            }
                        }
                    }

                    // Returned for null, empty, non-string or unmatched values; DefaultLocationID
                    // is then left as it was.
                    return "Einsatzort '" + ((o == null) ? null : o.ToString()) + "' nicht gefunden.";
                }));
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("Anzahl"),
                a => a.Amount,
                (a, o) =>
                {
					// tmpAmount starts at 0 and parsing is skipped for null, so an empty cell sets
					// Amount to 0, while "abc" returns CantParseAmount and leaves Amount
					// unchanged.
					string s = (o == null) ? null : o.ToString();
					int tmpAmount = 0;

                    if (s != null && !int.TryParse(s, out tmpAmount))
                    {
                        return string.Format((string)App.Current.FindResource("CantParseAmount"), o.ToString());
                    }
                    else
                    {
                        a.Amount = tmpAmount;
                    }
                    return "";
                }));
            this.Properties.Add(new LocalProperties(
                (string)this.FindResource("NDisponieren"),
                a => a.NotPlanable,
                (a, o) =>
                {
                    // The text is lowercased before conversion; a null cell passes null to
                    // GetBoolFromObject.
                    string tmp = (o == null) ? null : o.ToString().ToLower();
                    a.NotPlanable = ImportControl.GetBoolFromObject(tmp);
                    return "";
                }));
            #endregion

            #region AttributeTypes
            // Only attribute types with status svNormal get an entry. Each lambda captures the
            // foreach variable type, which is a fresh variable per iteration in C# 5 and later, so
            // every entry works on its own attribute type.
            foreach (AttributeType type in Model.Instance.GetAttributeTypes(EntityTypes.etAsset))
            {
                if (type.StatusEnum == StatusValues.svNormal)
                {
                    this.Properties.Add(new LocalProperties(
                        type.Name,
                        a => a.GetAttribute(type.AttributeTypeID),
                        (a, o) =>
                        {
                            // A data type that matches none of the cases stores nothing and still
                            // reports success.
                            switch (type.DataType)
                            {
                                case AttributeDataTypes.adtText:
                                    a.SetAttributeValue(type.AttributeTypeID, (o == null) ? null : o.ToString());
                                    break;
                                case AttributeDataTypes.adtInteger:
                                    if (type.ValueFormat == AttributeValueFormats.avfBoolean)
                                    {
                                        // A boolean-formatted integer attribute is stored as 1 or
                                        // 0; if the value is not recognised as a boolean (null),
                                        // the attribute is left unchanged and no error is
                                        // returned.
                                        bool? b = ImportControl.GetBoolFromObject(o);
                                        if (b != null) { a.SetAttributeValue(type.AttributeTypeID, (bool)b ? 1 : 0); }
                                    }
                                    else
                                    {
                                        int tmpI;
                                        if (int.TryParse((o == null) ? null : o.ToString(), out tmpI))
                                        {
                                            a.SetAttributeValue(type.AttributeTypeID, tmpI);
                                        }
                                        else
                                        {
                                            return string.Format((string)App.Current.FindResource("CantParseInt"), (o == null) ? null : o.ToString());
                                        }
                                    } 
                                    break;
                                case AttributeDataTypes.adtDouble:
                                    // A value that already arrives as a double is stored as is;
                                    // anything else goes through double.TryParse on its text.
                                    if (o is double)
                                    {
                                        a.SetAttributeValue(type.AttributeTypeID, (double)o);
                                    }
                                    else
                                    {
                                        double tmpD;
                                        if (double.TryParse((o == null) ? null : o.ToString(), out tmpD))
                                        {
                                            a.SetAttributeValue(type.AttributeTypeID, tmpD);
                                        }
                                        else
                                        {
                                            return string.Format((string)Application.Current.FindResource("CantParseFloat"), (o == null) ? null : o.ToString());
                                        }
                                    }
                                    break;
                                case AttributeDataTypes.adtDateTime:
                                    // A value that is already a DateTime is stored directly;
                                    // otherwise its text is parsed, and a failure returns
                                    // CantParseDate without touching the attribute.
                                    if (o is DateTime)
                                    {
                                        a.SetAttributeValue(type.AttributeTypeID, (DateTime)o);
                                    }
                                    else
                                    {
                                        DateTime tmpDate;
                                        if (!System.DateTime.TryParse((o == null) ? null : o.ToString(), out tmpDate))
                                        {
                                            return string.Format((string)Application.Current.FindResource("CantParseDate"), (o == null) ? null : o.ToString());
                                        }
                                        a.SetAttributeValue(type.AttributeTypeID, tmpDate);
                                    }
                                    break;
                            }
                            return "";
                        }));
                }
            }
            #endregion
        }

        /// <summary>
        /// Returns false when no file name is set, the file does not exist or the chosen reader
        /// reports failure. Any other extension, including the empty string left when FileInfo
        /// throws, matches no case and returns true without reading anything.
        /// </summary>
        public bool FileNameChanged()
        {
            if (ImportControlModel.StaticInstance.ImportFileName == null)
            {
                return false;
            }
            string fileExt = "";
            // Stays "auto" unless the selected encoding item carries a Tag string, which is then
            // passed to the CSV reader.
            string encodingString = "auto";

            if (EncodingCombo.SelectedItem != null)
            {
                ComboBoxItem item = (ComboBoxItem)EncodingCombo.SelectedItem;
                if (item.Tag != null)
                {
                    encodingString = (string)item.Tag;
                }
            }

            try
            {
                FileInfo fileInfo = new FileInfo(ImportControlModel.StaticInstance.ImportFileName);
                if (!fileInfo.Exists)  
                { 
                    return false; 
                }
                fileExt = fileInfo.Extension.ToLower();
            }
            catch { }

            switch (fileExt)
            {
                case ".csv":
                    // Encoding controls are enabled only for CSV, because ReadXLS takes no
                    // encoding argument.
                    EncodingLabel.IsEnabled = true;
                    EncodingCombo.IsEnabled = true;
                    if (!this.importcontrol.importCSV(ImportControlModel.StaticInstance.ImportFileName, encodingString))
                    {
                        return false;
                    }
                    break;

                case ".xls":
                case ".xlsx":
                    EncodingLabel.IsEnabled = false;
                    EncodingCombo.IsEnabled = false;
                    if (!this.importcontrol.ReadXLS(ImportControlModel.StaticInstance.ImportFileName))
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }


        /// <summary>
        /// The early returns cover the period when named controls are still null, for example if a
        /// SelectionChanged handler fires while InitializeComponent is still building the window.
        /// </summary>
        private void CheckAllOK()
        {
            if (ErpIDCombo == null) { return; }
            if (LocalDataCombo == null) { return; }
            if (SourceDataCombo == null) { return; }
            if (ErpBorder == null) { return; }
            if (LocalDataBorder == null) { return; }
            if (SourceDataBorder == null) { return; }

            // A visible border marks a missing choice. Index 0 counts as missing for the ERP and
            // source combos but not for the local data combo, whose first item is a real property.
            ErpBorder.Visibility = (ErpIDCombo.SelectedItem == null || ErpIDCombo.SelectedIndex == 0) ? Visibility.Visible : Visibility.Collapsed;
            LocalDataBorder.Visibility = (LocalDataCombo.SelectedItem == null) ? Visibility.Visible : Visibility.Collapsed;
            SourceDataBorder.Visibility = (SourceDataCombo.SelectedItem == null || SourceDataCombo.SelectedIndex == 0) ? Visibility.Visible : Visibility.Collapsed;

            // AllOK is reset first and set to true only after every check passes, so any early
            // return leaves the import disabled.
            AllOK = false;
            if (ErpIDCombo.SelectedItem == null) { return; }
            if (ErpIDCombo.SelectedIndex == 0) { return; }
            if (LocalDataCombo.SelectedItem == null) { return; }
            if (SourceDataCombo.SelectedItem == null) { return; }
            if (SourceDataCombo.SelectedIndex == 0) { return; }
            AllOK = true;
        }


        /// <summary>
        /// Dependency property so the XAML can bind the local data combo to the list built in
        /// InitProperties.
        /// </summary>
        public ObservableCollection<LocalProperties> Properties
        {
            get { return (ObservableCollection<LocalProperties>)GetValue(PropertiesProperty); }
            set { SetValue(PropertiesProperty, value); }
        }

        /// <summary>
        /// Dependency property for binding; it is recomputed by CheckAllOK and never set elsewhere
        /// in this window.
        /// </summary>
        public bool AllOK
        {
            get { return (bool)GetValue(AllOKProperty); }
            set { SetValue(AllOKProperty, value); }
        }

		#endregion

		#region Eventhandling

		private void ErpIDCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ErpIDCombo == null) { return; }
            // Only a real column is validated; SelectedIndex - 1 turns the combo position into a
            // column index in ImportFileData.
            if (ErpIDCombo.SelectedIndex > 0)
            {
                Int32 numberOfParts, numberOfValidParts, numberOfRows, erpIndex, numberOfDuplicates;

                // The checks run in order and only the first matching message is shown. For
                // example, 10 rows with 8 valid parts and no duplicates reach the last branch,
                // which formats the 8 with numberOfParts. None of the messages block the
                // selection; CheckAllOK still runs afterwards.
                if (!ImportControl.CheckERPColumn(ImportControlModel.StaticInstance.ImportFileData, ErpIDCombo.SelectedIndex - 1, out numberOfParts, out numberOfValidParts, out numberOfRows, out erpIndex, out numberOfDuplicates))
                {
                    MessageBox.Show((string)this.FindResource("ErrorNull"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (numberOfParts == 0 || numberOfRows == 0)
                {
                    MessageBox.Show((string)this.FindResource("ErrorEmpty"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (numberOfValidParts == 0)
                {
                    MessageBox.Show((string)this.FindResource("ErrorNoFit"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (numberOfDuplicates > 0)
                {
                    MessageBox.Show((string)this.FindResource("ErrorDuplicates"), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (numberOfValidParts < numberOfRows)
                {
                    MessageBox.Show(string.Format((string)this.FindResource("WarningOnlyParts"), numberOfValidParts, numberOfParts), (string)this.FindResource("Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            CheckAllOK();
        }

        private void LocalDataCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckAllOK();
        }

        private void SourceDataCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckAllOK();
        }

        private void OverwriteCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void DeleteCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
			// Both column indices are shifted down by one to skip the placeholder entry. The two
			// flags are true when the delete and overwrite combos are at index 0.
			umb.Update (this, LocalDataCombo.SelectedItem as LocalProperties, ErpIDCombo.SelectedIndex - 1, SourceDataCombo.SelectedIndex - 1, DeleteCombo.SelectedIndex == 0, OverwriteCombo.SelectedIndex == 0);
		}

        private void EncodingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-reads the current file with the newly chosen encoding; the success result is
            // ignored here.
            FileNameChanged();

        }

        private void Columnupdatewindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the placeholder entries and then evaluates the form, so the warning borders
            // show and AllOK is false when the window opens.
            ErpIDCombo.SelectedIndex = 0;
            SourceDataCombo.SelectedIndex = 0;
            CheckAllOK();
        }

        /// <summary>
        /// The default collection instance in this metadata is created once and shared by every
        /// ColumnUpdateWindow, which is why the constructor assigns a new one.
        /// </summary>
        public static readonly DependencyProperty PropertiesProperty = DependencyProperty.Register("Properties", typeof(ObservableCollection<LocalProperties>), typeof(ColumnUpdateWindow),
            new PropertyMetadata(new ObservableCollection<LocalProperties>()));

        public static readonly DependencyProperty AllOKProperty = DependencyProperty.Register("AllOK", typeof(bool), typeof(ColumnUpdateWindow),
            new PropertyMetadata(false));

		#endregion
	}
}
