/*
 * Code-behind for a WPF settings screen that mostly copies user input into the shared
 * Model.Instance.Config and UserConfig objects. Three number-scheme editors and the ERP mask
 * editor keep their Save buttons enabled only while the text differs from the stored value. When
 * data loads, a country/territory check tree is built and kept in two-way sync with
 * Config.CountryListForGeofenceCheck, using the internChecked flag to stop feedback loops. Loading
 * the control also puts the global map model into geofence-editing mode, and unloading saves
 * geofences.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using OBMENO.SMART.Map;

namespace WPF_Smart.Controls
{
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Backing store for CountryTree. It stays null until Instance_OnDataLoaded builds the
        /// tree, and it is null again whenever country data is missing.
        /// </summary>
        public static readonly DependencyProperty CountryTreeProperty = DependencyProperty.Register("CountryTree", typeof(List<CountryItem>), typeof(SettingsControl), new PropertyMetadata(null));

        /// <summary>
        /// True only while Config_PropertyChanged pushes the stored list into the tree.
        /// Item_PropertyChanged checks it so that checkbox changes caused by that push are not
        /// written back to the config.
        /// </summary>
        private bool internChecked;

        /// <summary>
        /// Subscribes to global singletons. The cast in this constructor requires
        /// Model.Instance.Configurations to be an ObservableCollection&lt;Configuration&gt; at
        /// runtime; any other type throws InvalidCastException during construction.
        /// </summary>
        public SettingsControl()
        {
            InitializeComponent();
            DataModel.Instance.OnDataLoaded += new DataModel.DataLoadedHandler(Instance_OnDataLoaded);
            Model.Instance.Config.PropertyChanged += Config_PropertyChanged;
            ((ObservableCollection<Configuration>)Model.Instance.Configurations).CollectionChanged += Configurations_CollectionChanged;
            this.Loaded += SettingsControl_Loaded;
            this.Unloaded += SettingsControl_Unloaded;
        }

        public List<CountryItem> CountryTree
        {
            get { return (List<CountryItem>)GetValue(CountryTreeProperty); }
            set { SetValue(CountryTreeProperty, value); }
        }

        /// <summary>
        /// Only the first added item is inspected, and only when NewItems.SyncRoot is an object
        /// array; otherwise nothing happens. The prefix test is ordinal and case-sensitive, so
        /// "WEEKDAY_1" triggers a holiday reload but "weekday_1" does not.
        /// </summary>
        private void Configurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.NewItems != null && e.NewItems.Count > 0 && e.NewItems.SyncRoot is object[])
            {
                Configuration configuration = ((object[])e.NewItems.SyncRoot)[0] as Configuration;
                if (configuration != null && configuration.EntityName != null && configuration.EntityName.StartsWith("WEEKDAY", StringComparison.Ordinal))
                {
                    Workdays.@global.ReadHolidays();
                }
            }
        }

        /// <summary>
        /// Geofences are saved only if this control's map is still the current one.
        /// </summary>
        private void SettingsControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (geofenceMap.IsCurrent)
            {
                MapModel.GlobalMapModel.SaveGeofences();
            }
        }

        /// <summary>
        /// GlobalMapModel is shared, so these assignments overwrite whatever another view
        /// configured. MakeCurrent runs first so the settings apply while this map is the active
        /// one, with geofences shown and editable and asset/location editing off.
        /// </summary>
        private void SettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            geofenceMap.MakeCurrent();
            MapModel.GlobalMapModel.CanZoomLastPosition = false;
            MapModel.GlobalMapModel.CanShowInTreeMenu = false;
            MapModel.GlobalMapModel.CanSetAssetLocation = false;
            MapModel.GlobalMapModel.CanShowAllLocations = true;
            MapModel.GlobalMapModel.CanShowAllAssets = true;
            MapModel.GlobalMapModel.SelectedLocation = null;
            MapModel.GlobalMapModel.SelectedAsset = null;
            MapModel.GlobalMapModel.CanSelectAsset = false;
            MapModel.GlobalMapModel.CanEditMode = false;
            MapModel.GlobalMapModel.CanLoadTimestamps = false;
            MapModel.GlobalMapModel.EditGeofence = true;
            MapModel.GlobalMapModel.ShowGeofences = true;
            MapModel.GlobalMapModel.CanShowGeofences = false;
            MapModel.GlobalMapModel.MarkNone(false);
        }

        private void ButtonHelpForMask_Click(object sender, RoutedEventArgs e)
        {
            ERPHelpPopup.IsOpen = true;
        }

        /// <summary>
        /// Stores both boxes at once. The two TextChanged handlers below re-enable the button as
        /// soon as either box differs from the stored value again.
        /// </summary>
        private void buttonSaveMask_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.Config.ERPMask = BoxERPMask.Text;
            Model.Instance.Config.ERPHelp = BoxERPHelp.Text;
            buttonSaveMask.IsEnabled = false;
        }

        private void BoxERPMask_TextChanged(object sender, TextChangedEventArgs e)
        {
            buttonSaveMask.IsEnabled = BoxERPMask.Text != Model.Instance.Config.ERPMask || BoxERPHelp.Text != Model.Instance.Config.ERPHelp;
        }

        private void BoxERPHelp_TextChanged(object sender, TextChangedEventArgs e)
        {
            buttonSaveMask.IsEnabled = BoxERPMask.Text != Model.Instance.Config.ERPMask || BoxERPHelp.Text != Model.Instance.Config.ERPHelp;
        }

        private void SnapToCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo's item order must match the SnapToType enum order. With no selection,
            // SelectedIndex is -1 and that value is cast as it is.
            SnapTo.Instance.Type = (SnapTo.SnapToType)SnapToCombo.SelectedIndex;
        }

        private void ButtonClearDefault_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.Config.DefaultLocationID = null;
        }

        private void ButtonClearPickup_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.Config.DefaultPickupLocationID = null;
        }

        private void ButtonONHelpForMask_Click(object sender, RoutedEventArgs e)
        {
            ONHelpPopup.IsOpen = true;
        }

        private void ButtonDNHelpForMask_Click(object sender, RoutedEventArgs e)
        {
            DNHelpPopup.IsOpen = true;
        }

        private void ButtonSTHelpForMask_Click(object sender, RoutedEventArgs e)
        {
            STHelpPopup.IsOpen = true;
        }

        private void ButtonSaveONScheme_Click(object sender, RoutedEventArgs e)
        {
            buttonSaveONScheme.IsEnabled = false;
            Model.Instance.Config.OrderNumberScheme = BoxON.Text;
        }

        private void ButtonSaveDNScheme_Click(object sender, RoutedEventArgs e)
        {
            buttonSaveDNScheme.IsEnabled = false;
            Model.Instance.Config.DNoteNumberScheme = BoxDN.Text;
        }

        private void ButtonSaveSTScheme_Click(object sender, RoutedEventArgs e)
        {
            buttonSaveSTScheme.IsEnabled = false;
            Model.Instance.Config.ServiceTicketScheme = BoxST.Text;
        }

        /// <summary>
        /// The button is enabled only when the text is non-trivial, differs from the stored scheme
        /// and passes the generator's check. With a null stored scheme, an empty box stays
        /// disabled. A non-empty box compares as unequal (CompareTo(null) is positive), so IsOK
        /// decides. CompareTo is culture-sensitive, not ordinal.
        /// </summary>
        private void BoxON_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Model.Instance.Config.OrderNumberScheme == null && BoxON.Text.Length < 1)
            {
                buttonSaveONScheme.IsEnabled = false;
                return;
            }
            if (BoxON.Text.CompareTo(Model.Instance.Config.OrderNumberScheme) == 0)
            {
                buttonSaveONScheme.IsEnabled = false;
                return;
            }
            if (!OrderNumberGenerator.Instance.IsOK(BoxON.Text))
            {
                buttonSaveONScheme.IsEnabled = false;
                return;
            }
            buttonSaveONScheme.IsEnabled = true;
        }

        /// <summary>
        /// Same three-step rule as BoxON_TextChanged, applied to the delivery-note scheme and its
        /// generator.
        /// </summary>
        private void BoxDN_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Model.Instance.Config.DNoteNumberScheme == null && BoxDN.Text.Length < 1)
            {
                buttonSaveDNScheme.IsEnabled = false;
                return;
            }
            if (BoxDN.Text.CompareTo(Model.Instance.Config.DNoteNumberScheme) == 0)
            {
                buttonSaveDNScheme.IsEnabled = false;
                return;
            }
            if (!DNoteNumberGenerator.Instance.IsOK(BoxDN.Text))
            {
                buttonSaveDNScheme.IsEnabled = false;
                return;
            }
            buttonSaveDNScheme.IsEnabled = true;
        }

        /// <summary>
        /// Same three-step rule as BoxON_TextChanged, applied to the service-ticket scheme and its
        /// generator.
        /// </summary>
        private void BoxST_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Model.Instance.Config.ServiceTicketScheme == null && BoxST.Text.Length < 1)
            {
                buttonSaveSTScheme.IsEnabled = false;
                return;
            }
            if (BoxST.Text.CompareTo(Model.Instance.Config.ServiceTicketScheme) == 0)
            {
                buttonSaveSTScheme.IsEnabled = false;
                return;
            }
            if (!ServiceTicketNumberGenerator.Instance.IsOK(BoxST.Text))
            {
                buttonSaveSTScheme.IsEnabled = false;
                return;
            }
            buttonSaveSTScheme.IsEnabled = true;
        }

        /// <summary>
        /// The seven font-size radios map to 17 down to 11 in steps of 1, with Normal at 14.
        /// </summary>
        private void RadioVeryBig_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UserConfig.FontSize = 17d;
        }

        private void RadioBigger_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UserConfig.FontSize = 16d;
        }

        private void RadioBig_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UserConfig.FontSize = 15d;
        }

        private void RadioNormal_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UserConfig.FontSize = 14d;
        }

        private void RadioSmall_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UserConfig.FontSize = 13d;
        }

        private void RadioSmaller_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UserConfig.FontSize = 12d;
        }

        private void RadioVerySmall_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.UserConfig.FontSize = 11d;
        }

        private void BoxLocationRadius_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void SameDNoteCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the tree in three passes. First, one item per country is created, and its
        /// territory chain is walked upward so each territory gets exactly one item keyed by ID.
        /// Next, territories are attached to their parent or to the root. Last, countries are
        /// attached the same way. Example: a country in territory 5, whose parent is 2, which has
        /// no parent, yields root → 2 → 5 → country. Because territories are attached first,
        /// sub-territories precede countries among siblings. ParentID 0 means root.
        /// </summary>
        private void Instance_OnDataLoaded()
        {
            // The tree is cleared first, so a null CountryInfos leaves CountryTree null rather
            // than stale.
            CountryTree = null;
            if (DataModel.Instance.CountryInfos != null)
            {
                List<CountryItem> rootItems = new List<CountryItem>();
                List<CountryItem> countryItems = new List<CountryItem>();
                Dictionary<int, CountryItem> territoryItems = new Dictionary<int, CountryItem>();
                List<string> checkedCountries;
                foreach (CountryInfo country in DataModel.Instance.CountryInfos)
                {
                    CountryItem countryItem = new CountryItem
                    {
                        ParentID = country.Territory != null ? (int)country.Territory.ID : 0,
                        ISO3 = country.ISO,
                        IsCountry = true,
                        IsTerritory = false,
                        ShortName = country.ShortDE,
                        SubItems = null
                    };
                    countryItems.Add(countryItem);
                    // A territory reached through several countries is created only once. Its
                    // ParentID is taken from the first visit.
                    for (TerritoryInfo territory = country.Territory; territory != null; territory = territory.ParentTerritory)
                    {
                        if (!territoryItems.ContainsKey((int)territory.ID))
                        {
                            CountryItem territoryItem = new CountryItem
                            {
                                ParentID = territory.ParentTerritory != null ? (int)territory.ParentTerritory.ID : 0,
                                ISO3 = "",
                                IsTerritory = true,
                                ShortName = territory.NameDE,
                                SubItems = new List<CountryItem>()
                            };
                            territoryItems[(int)territory.ID] = territoryItem;
                        }
                    }
                }
                foreach (KeyValuePair<int, CountryItem> pair in territoryItems)
                {
                    CountryItem territoryItem = pair.Value;
                    if (territoryItem.ParentID == 0)
                    {
                        rootItems.Add(territoryItem);
                    }
                    else
                    {
                        // The parent is always in the dictionary, because the upward walk added
                        // every ancestor.
                        territoryItems[territoryItem.ParentID].AddItem(territoryItem);
                    }
                }
                // The stored list must be non-null here, because Contains is called on it for
                // every country.
                checkedCountries = Model.Instance.Config.CountryListForGeofenceCheck;
                foreach (CountryItem countryItem in countryItems)
                {
                    if (countryItem.ParentID == 0)
                    {
                        rootItems.Add(countryItem);
                    }
                    else
                    {
                        territoryItems[countryItem.ParentID].AddItem(countryItem);
                    }
                    if (checkedCountries.Contains(countryItem.ISO3))
                    {
                        countryItem.IsChecked = true;
                    }
                    // Subscribing after IsChecked is restored means the initial state does not
                    // trigger a write-back to the config.
                    countryItem.PropertyChanged += Item_PropertyChanged;
                }
                // Assigned only after the tree is complete, so anything bound to CountryTree sees
                // the finished hierarchy.
                CountryTree = rootItems;
            }
        }

        /// <summary>
        /// Any user change rebuilds the whole list from every root through GetConfig and replaces
        /// the config value. If the config raises PropertyChanged for that property,
        /// Config_PropertyChanged reloads the tree with internChecked set, so the reload does not
        /// write back again.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked" && !internChecked)
            {
                List<string> checkedCountries = new List<string>();
                foreach (CountryItem item in CountryTree)
                {
                    item.GetConfig(ref checkedCountries);
                }
                Model.Instance.Config.CountryListForGeofenceCheck = checkedCountries;
            }
        }

        /// <summary>
        /// Does nothing before the tree exists. After that, it pushes the stored country list into
        /// every root item while internChecked suppresses the write-back.
        /// </summary>
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CountryListForGeofenceCheck" && CountryTree != null)
            {
                internChecked = true;
                List<string> checkedCountries = Model.Instance.Config.CountryListForGeofenceCheck;
                foreach (CountryItem item in CountryTree)
                {
                    item.LoadConfig(checkedCountries);
                }
                internChecked = false;
            }
        }

        /// <summary>
        /// Order matters here. Setting the placeholder text raises PasswordChanged, which sets
        /// SMTPChanged to true while loaded, so SMTPChanged is cleared after that assignment. The
        /// real password is passed to SaveSMTPConfig before the box is overwritten.
        /// </summary>
        private void BtSaveSMTP_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.Config.SaveSMTPConfig(pbSMTP.Password);
            pbSMTP.Password = "DIES IST KEIN PASSWORT!";
            Model.Instance.Config.SMTPChanged = false;
        }

        /// <summary>
        /// The IsLoaded guard keeps a password set before the control is loaded from marking the
        /// SMTP settings as changed.
        /// </summary>
        private void PbSMTP_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
            {
                Model.Instance.Config.SMTPChanged = true;
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Cp_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            // The picker shows the colour of the span type its binding ends at.
            SpanType type = BindingOperations.GetBindingExpression((DependencyObject)sender, Xceed.Wpf.Toolkit.ColorPicker.SelectedColorProperty)?.ResolvedSource as SpanType;
            // No colour is stored when the picker's binding has not resolved to a SpanType or when
            // the picker was cleared (NewValue is null).
            if (type != null && e.NewValue.HasValue)
                Model.Instance.SetSpanColor(type, e.NewValue.Value);
        }

        /// <summary>
        /// Shows, in a message box, the integer that DataModel returns for that user-configuration
        /// key, called with -1 as the second argument.
        /// </summary>
        private void DebugInfo_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(DataModel.Instance.GetUserConfigurationAsInteger("DAYSQRSCANRED", -1L).ToString());
        }

        private void ResetColorsButton_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.ResetColors();
        }

        private void BtDeleteReportLogo_Click(object sender, RoutedEventArgs e)
        {
            Model.Instance.Config.CustomerReportLogo = null;
        }

        private void BtSelectReportLogo_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            // Each filter entry is a description|pattern pair joined by '|'. The first entry
            // combines all image types, and the last entry has no trailing separator, which the
            // dialog's filter format needs.
            string filter = "Bild Datei (*.jpg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp|";
            filter += "JPEG File Interchange Format (*.jpg)|*.jpg;*.jpeg|";
            filter += "Portable Network Graphics (*.png)|*.png|";
            filter += "Graphics Interchange Format (*.gif)|*.gif|";
            filter += "Windows Bitmap (*.bmp)|*.bmp";
            dialog.Filter = filter;
            // ShowDialog returns a nullable bool; only true proceeds, while false or null leaves
            // the current logo unchanged.
            if (dialog.ShowDialog() == true)
            {
                string fileName = dialog.FileName;
                // The file is uploaded through the client first, and only the returned reference
                // is stored in the config, not the local path.
                FileReference logo = Model.Instance.Client.UploadFile(fileName, null, null);
                Model.Instance.Config.CustomerReportLogo = logo;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
