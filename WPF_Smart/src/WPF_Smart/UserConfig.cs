using System;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;
using System.Collections.Specialized;
using ElneRel.SmartDispo.BusinessObjects.Config;

namespace WPF_Smart
{
    /// <summary>
    /// Holds the configuration specific for a user.
    /// 
    /// Provides the properties for configuration options, that store
    /// per client configuration values.
    /// Most per client configurations have a default value, that will
    /// be returned (and saved) if the configuration value doesn’t exist.
    /// </summary>
    public class UserConfig : PropertyNotifyBase
    {
        #region private class members
        DispoConfig _dispoConfig;
        #endregion

        #region construction
        /// <summary>
        /// setup the user configurations out of the database.
        /// 
        /// to inform about changed configurations, we register on the client.
        /// we also register on the application lifecycle to save the dispo config in the database when
        /// the application is closed.
        /// </summary>
        public UserConfig()
        {
            // Both handlers are attached for the lifetime of the shared data model and are never
            // detached, so each instance stays reachable as long as the model is.
            DataModel.Instance.UserConfigurations.CollectionChanged += UserConfigurations_CollectionChanged;
            DataModel.Instance.OnShutdown += Instance_OnShutdown;
        }

        /// <summary>
        /// The layout is only written back if it was loaded in this session; a never-read
        /// DispoConfig leaves the stored value untouched.
        /// </summary>
        private void Instance_OnShutdown()
        {
            if (_dispoConfig != null)
            {
                DataModel.Instance.SetUserConfiguration(Configuration.DISPO_CONFIG, _dispoConfig.SaveConfig());
            }
        }
        #endregion

        /// <summary>
        /// Updates the UI, when user configuration changes.
        /// </summary>
        /// <param name="sender">notifying client.</param>
        /// <param name="e">change set.</param>
        private void UserConfigurations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A reset carries no item list, so every property of this class is announced as
            // changed and the title and layout are refreshed too.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Any exception while refreshing is swallowed, so a failing title update or
                // handler leaves the remaining properties without a notification.
                try
                {
                    foreach (var x in this.GetType().GetProperties())
                    {
                        switch (x.Name)
                        {
                            case nameof(ShowServerInTitle):
                                Model.Instance.MainWindow.UpdateTitle();
                                break;
                            case nameof(DispoConfig):
                                // Clearing the cached layout makes the next read of DispoConfig
                                // load it again from the stored configuration.
                                DispoConfig = null; // to force reload from client!
                                break;
                        }
                        OnPropertyChanged(x.Name, false);
                    }
                }
                catch (Exception)
                {

                }
            }
            else if (e.NewItems != null)
            {
                // Only added items are looked at; removals and names not listed here raise no
                // notification.
                foreach (Configuration x in e.NewItems)
                {
                    if (x.Name == Configuration.SHOWMENUTEXT)
                    {
                        OnPropertyChanged(nameof(ShowMenuText), false);
                    }
                    else if (x.Name == Configuration.SHOWSERVER)
                    {
                        OnPropertyChanged(nameof(ShowServerInTitle), false);
                        Model.Instance.MainWindow.UpdateTitle();
                    }
                    else if (x.Name == Configuration.FONTSIZE)
                    {
                        OnPropertyChanged(nameof(FontSize), false); 
                    }
                    else if (x.Name == Configuration.TRACKERTIMEFRAMESIZE)
                    {
                        OnPropertyChanged(nameof(TrackerTimeFrameSize), false);
                    }
                    else if (x.Name == Configuration.TABLECONTROLSORTALL)
                    {
                        OnPropertyChanged(nameof(TableControlSortAll), false);
                    }
                    else if (x.Name == Configuration.ORDERASSETSBYNAME)
                    {
                        OnPropertyChanged(nameof(OrderAssetsByName), false);
                    }
                    else if (x.Name == Configuration.DAYSQRSCANYELLOW)
                    {
                        OnPropertyChanged(nameof(DaysQRnotScannedYellow), false);
                    }
                    else if (x.Name == Configuration.DAYSQRSCANRED)
                    {
                        OnPropertyChanged(nameof(DaysQRnotScannedRed), false);
                    }
                    else if (x.Name == Configuration.HOURSNOGNSSYELLOW)
                    {
                        OnPropertyChanged(nameof(HoursNoGNSSYellow), false);
                    }
                    else if (x.Name == Configuration.HOURSNOGNSSRED)
                    {
                        OnPropertyChanged(nameof(HoursNoGNSSRed), false);
                    }
                    else if (x.Name == Configuration.QRARRANGEMENT)
                    {
                        OnPropertyChanged(nameof(QRArrangement), false);
                    }
                    else if (x.Name == Configuration.EDITNEWASSET)
                    {
                        // Literal names must match the property names exactly, or bindings receive
                        // a notification for a property that does not exist.
                        OnPropertyChanged("EditNewAsset", false);
                    }
                    else if (x.Name == Configuration.HIDECOMPLETEDDNOTES)
                    {
                        OnPropertyChanged("HideCompletedDNotes", false);
                    }
                    else if (x.Name == Configuration.HIDECATTREEICON)
                    {
                        OnPropertyChanged("HideCatTreeIcon", false);
                    }
                    else if (x.Name == Configuration.HIDECATTREESTATE)
                    {
                        OnPropertyChanged("HideCatTreeState", false);
                    }
                    else if (x.Name == Configuration.HIDECATTREEERP)
                    {
                        OnPropertyChanged("HideCatTreeErp", false);
                    }
                    else if (x.Name == Configuration.HIDECATTREENAME)
                    {
                        OnPropertyChanged("HideCatTreeName", false);
                    }
                    else if (x.Name == Configuration.HIDECATTREETYPE)
                    {
                        OnPropertyChanged("HideCatTreeType", false);
                    }
                    else if (x.Name == Configuration.HIDECATTREESERIAL)
                    {
                        OnPropertyChanged("HideCatTreeSerial", false);
                    }
                    else if (x.Name == Configuration.DOCUMENTTHUMBNAILSIZE)
                    {
                        OnPropertyChanged("DocumentThumbnailSize", false);
                    }
                    else if (x.Name == Configuration.EDITPICTURE_PENWIDTH)
                    {
                        OnPropertyChanged("EditPicturePenWidth", false);
                    }
                    else if (x.Name == Configuration.EDITPICTURE_PENCOLOR)
                    {
                        OnPropertyChanged("EditPicturePenColor", false);
                    }
                    else if (x.Name == Configuration.SHOWSUBMENUICONS)
                    {
                        OnPropertyChanged("ShowSubMenuIcons", false);
                    }
                    else if (x.Name == Configuration.OPENMAX2MENUS)
                    {
                        OnPropertyChanged("OpenMax2Menus", false);
                    }
                    else if (x.Name == Configuration.SYNCDISPO)
                    {
                        OnPropertyChanged("SyncDispo", false);
                    }
                    else if (x.Name == Configuration.CLEARLOCATIONONNEW)
                    {
                        OnPropertyChanged("ClearLocationOnNew", false);
                    }
                    else if (x.Name == Configuration.DISPO_SNAPTOTYPE)
                    {
                        OnPropertyChanged("DispoSnapToType", false);
                    }
                    else if (x.Name == Configuration.DISPO_CONFIG)
                    {
                        // Setting null also raises a change for DispoConfig, so bindings read it
                        // again and trigger the reload.
                        DispoConfig = null; // to force reload from client!
                    }
                }
            }
        }
        /// <summary>
        /// select to show / hide menu item text.
        /// </summary>
        public bool ShowMenuText
        {
            get
            {
                // The getter always returns true regardless of the stored value; the setter still
                // stores and notifies.
                return true;
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.SHOWMENUTEXT, value))
                {
                    OnPropertyChanged(nameof(ShowMenuText), false);
                   
                }
            }
        }

        /// <summary>
        /// select to show / hide menu icons.
        /// </summary>
        public bool ShowSubMenuIcons
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.SHOWSUBMENUICONS, true);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.SHOWSUBMENUICONS, value))
                {
                    OnPropertyChanged(nameof(ShowSubMenuIcons), false);
                }
            }
        }

        /// <summary>
        /// decide if menu should open with double click (true) or single click (false).
        /// </summary>
        public bool OpenMax2Menus
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.OPENMAX2MENUS, true);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.OPENMAX2MENUS, value))
                {
                    OnPropertyChanged(nameof(OpenMax2Menus), false);
                }
            }
        }

        /// <summary>
        /// select to show / hide server name in title.
        /// </summary>
        public bool ShowServerInTitle
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.SHOWSERVER, true);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.SHOWSERVER, value))
                {
                    OnPropertyChanged(nameof(ShowServerInTitle), false);
                }
            }
        }

        /// <summary>
        /// get / set the font size in points.
        /// independent default font size.
        /// </summary>
        public double FontSize
        {
            get
            {
                // Defaults are passed to every read, so a missing entry yields the default; per
                // the class summary it may also be stored then.
                return DataModel.Instance.GetUserConfigurationAsDouble(Configuration.FONTSIZE, 14.0);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.FONTSIZE, value))
                {
                    OnPropertyChanged(nameof(FontSize), false); 
                }
            }
        }

        /// <summary>
        /// time span of the time tracker.
        /// </summary>
        public string TrackerTimeFrameSize 
        {            
            get
            {
                return DataModel.Instance.GetUserConfigurationAsString(Configuration.TRACKERTIMEFRAMESIZE, "CBI_A");
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.TRACKERTIMEFRAMESIZE, value))
                {
                    OnPropertyChanged(nameof(TrackerTimeFrameSize), false);
                }
            }
        }

        /// <summary>
        /// start time of the time tracker.
        /// </summary>
        public DateTime? TrackerTimeFrameStart
        {
            get
            {
                string usertime = DataModel.Instance.GetUserConfigurationAsString(Configuration.TRACKERTIMEFRAMESTART, "");
                // Both null and empty mean no start is set.
                if (usertime == null)
                    return null;
                if (usertime.Length == 0)
                    return null;
                else
                {
                    // DateTime.Parse uses the current culture, so the stored text must be readable
                    // in the culture that reads it.
                    return DateTime.Parse(usertime);
                }
            }
            set
            {
                // A null value is stored as an empty string by ToString, which the getter reads
                // back as null.
                if (DataModel.Instance.SetUserConfiguration(Configuration.TRACKERTIMEFRAMESTART, value.ToString()))
                {
                    OnPropertyChanged(nameof(TrackerTimeFrameStart), false);
                }
            }
        }

        /// <summary>
        /// end time time span of the time tracker.
        /// </summary>
        public DateTime? TrackerTimeFrameEnd
        {
            get
            {
                string usertime = DataModel.Instance.GetUserConfigurationAsString(Configuration.TRACKERTIMEFRAMEEND, "");
                if (usertime == null)
                    return null;
                if (usertime.Length == 0)
                    return null;
                else
                {
                    return DateTime.Parse(usertime);
                }
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.TRACKERTIMEFRAMEEND, value.ToString()))
                {
                    OnPropertyChanged(nameof(TrackerTimeFrameEnd), false);
                }
            }
        }

        /// <summary>
        /// switch controlling if all tables should have dynamic sort by columns.
        /// controls the "CanUserSortColumns" feature of your.
        /// this is a setting that is automatically addopted in App.xaml.cs ("AfterDataTableGeneratedStyle" event handling)
        /// </summary>
        public bool TableControlSortAll
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.TABLECONTROLSORTALL, false);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.TABLECONTROLSORTALL, value))
                {
                    OnPropertyChanged(nameof(TableControlSortAll), false);
                }
            }
        }


        /// <summary>
        /// order the category assets by name.
        /// </summary>
        public bool OrderAssetsByName
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.ORDERASSETSBYNAME, true);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.ORDERASSETSBYNAME, value))
                {
                    OnPropertyChanged(nameof(OrderAssetsByName), false);
                }
            }
        }

        /// <summary>
        /// days QR code not scanned - yellow warning.
        /// </summary>
        public int DaysQRnotScannedYellow
        {
            get
            {
                return (int)DataModel.Instance.GetUserConfigurationAsInteger(Configuration.DAYSQRSCANYELLOW, 15);
            }
            set
            {
                // Negative values are ignored without storing or notifying.
                if (value >= 0 && DataModel.Instance.SetUserConfiguration(Configuration.DAYSQRSCANYELLOW, (long)value))
                {
                    OnPropertyChanged(nameof(DaysQRnotScannedYellow), false);
                }
            }
        }
        /// <summary>
        /// days QR code not scanned - red warning.
        /// </summary>
        public int DaysQRnotScannedRed
        {
            get
            {
                return (int)DataModel.Instance.GetUserConfigurationAsInteger(Configuration.DAYSQRSCANRED, 32);
            }
            set
            {
                if (value >= 0 && DataModel.Instance.SetUserConfiguration(Configuration.DAYSQRSCANRED, (long)value))
                {
                    OnPropertyChanged(nameof(DaysQRnotScannedRed), false);
                }
            }
        }
        /// <summary>
        /// hours no GNSS position - yellow warning.
        /// </summary>
        public int HoursNoGNSSYellow
        {
            get
            {
                return (int)DataModel.Instance.GetUserConfigurationAsInteger(Configuration.HOURSNOGNSSYELLOW, 25);
            }
            set
            {
                if (value >= 0 && DataModel.Instance.SetUserConfiguration(Configuration.HOURSNOGNSSYELLOW, (long)value))
                {
                    OnPropertyChanged(nameof(HoursNoGNSSYellow), false);
                }
            }
        }
        /// <summary>
        /// hours no GNSS position - red warning.
        /// </summary>
        public int HoursNoGNSSRed
        {
            get
            {
                return (int)DataModel.Instance.GetUserConfigurationAsInteger(Configuration.HOURSNOGNSSRED, 50);
            }
            set
            {
                // Unlike the other warning thresholds, negative hours are accepted here.
                if (DataModel.Instance.SetUserConfiguration(Configuration.HOURSNOGNSSRED, (long)value))
                {
                    OnPropertyChanged(nameof(HoursNoGNSSRed), false);
                }
            }
        }

        /// <summary>
        /// Value 0..5 -> QR Codes are sorted by
        /// 0 - decreasing actuality,
        /// 1 - decreasing batterylevel,
        /// 2 - increasing actuality,
        /// 3 - increasing batterylevel,
        /// 4 - decreasing health,
        /// 5 - increasing health.
        /// </summary>
        public int QRArrangement
        {
            get
            {
                int result = (int)DataModel.Instance.GetUserConfigurationAsInteger(Configuration.QRARRANGEMENT, 0);
                // Values outside 0 to 5 read back as 0, so a bad stored value falls back to
                // decreasing actuality.
                if (result < 0 || result > 5)
                {
                    result = 0;
                }
                return result;
            }
            set
            {
                // The setter enforces the same 0 to 5 range; out-of-range values are dropped.
                if (value >= 0 && value < 6 && DataModel.Instance.SetUserConfiguration(Configuration.QRARRANGEMENT, (long)value))
                {
                    OnPropertyChanged(nameof(QRArrangement), false);
                }
            }
        }

        /// <summary>
        /// enable dialog to edit new assets.
        /// </summary>
        public bool EditNewAsset
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.EDITNEWASSET, true);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.EDITNEWASSET, value))
                {
                    OnPropertyChanged(nameof(EditNewAsset), false);
                }
            }
        }

        /// <summary>
        /// enable dialog to edit new asset types.
        /// </summary>
        public bool EditNewAssetType
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.EDITNEWASSETTYPE, true);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.EDITNEWASSETTYPE, value))
                {
                    OnPropertyChanged(nameof(EditNewAssetType), false);
                }
            }
        }

        /// <summary>
        /// switch to control if completed dispositions are visible.
        /// </summary>
        public bool HideCompletedDNotes
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.HIDECOMPLETEDDNOTES, false);
            }
            set
            {
                if (DataModel.Instance.SetUserConfiguration(Configuration.HIDECOMPLETEDDNOTES, value))
                {
                    OnPropertyChanged(nameof(HideCompletedDNotes), false);
                }
            }
        }

        /// <summary>
        /// Set the user configuration asynchroounously, then set the output to the notified user configuration property.
        /// </summary>
        /// <param name="name">Constant of the user configuration attribute name from <b> DataModel.Instance </b>.</param>
        /// <param name="value">The value for the user configuration.</param>
        /// <param name="propertyName">Name of the property notified about. Might differ from config name.</param>
        /// <returns>a task.</returns>
        private async System.Threading.Tasks.Task ChangeConfigAsync(string name, bool value, string propertyName)
        {
            // The notification is raised only after the asynchronous store reports success; the
            // callers do not await, so the property briefly reads the old value.
            if (await DataModel.Instance.SetUserConfigurationAsync(name, value))
            {
                OnPropertyChanged(propertyName, false);
            }
        }

        /// <summary>
        /// control the visibility of the icons in the category tree.
        /// </summary>
        public bool HideCatTreeIcon
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.HIDECATTREEICON, false);
            }
            set
            {
                // Fire and forget: exceptions from the store are not observed by the setter.
                ChangeConfigAsync(Configuration.HIDECATTREEICON, value, "HideCatTreeIcon");
            }
        }

        /// <summary>
        /// control the visibility of the state in the category tree.
        /// </summary>
        public bool HideCatTreeState
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.HIDECATTREESTATE, false);
            }
            set
            {
                ChangeConfigAsync(Configuration.HIDECATTREESTATE, value, "HideCatTreeState");
            }
        }

        /// <summary>
        /// control the visibility of the ERP in the category tree.
        /// </summary>
        public bool HideCatTreeErp
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.HIDECATTREEERP, false);
            }
            set
            {
                ChangeConfigAsync(Configuration.HIDECATTREEERP, value, "HideCatTreeErp");
            }
        }

        /// <summary>
        /// control the visibility of the name column in the category tree.
        /// </summary>
        public bool HideCatTreeName
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.HIDECATTREENAME, false);
            }
            set
            {
                ChangeConfigAsync(Configuration.HIDECATTREENAME, value, "HideCatTreeName");
            }
        }

        /// <summary>
        /// control the visibility of the Type column in the category tree.
        /// </summary>
        public bool HideCatTreeType
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.HIDECATTREETYPE, false);
            }
            set
            {
                ChangeConfigAsync(Configuration.HIDECATTREETYPE, value, "HideCatTreeType");
            }
        }

        /// <summary>
        /// control the visibility of the Serial column in the category tree.
        /// </summary>
        public bool HideCatTreeSerial
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.HIDECATTREESERIAL, false);
            }
            set
            {
                ChangeConfigAsync(Configuration.HIDECATTREESERIAL, value, "HideCatTreeSerial");
            }
        }        

        /// <summary>
        /// size of the document thumbnails.
        /// </summary>
        public ThumbnailSizes DocumentThumbnailSize
        {
            get
            {
                // Stored integers are cast straight to the enum, so an unknown number yields an
                // undefined ThumbnailSizes value.
                return (ThumbnailSizes)DataModel.Instance.GetUserConfigurationAsInteger(Configuration.DOCUMENTTHUMBNAILSIZE, (int)ThumbnailSizes.Medium);
            }
            set
            {
                // No change notification is raised here; bindings learn of the change only through
                // the collection handler.
                DataModel.Instance.SetUserConfiguration(Configuration.DOCUMENTTHUMBNAILSIZE, (long)value);
            }
        }

        /// <summary>
        /// get / store the pen color of the editpicture sized.
        /// </summary>
        public System.Windows.Media.Color EditPicturePenColor
        {
            get
            {
                // ConvertFromString throws on text it cannot parse as a color.
                return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DataModel.Instance.GetUserConfigurationAsString(Configuration.EDITPICTURE_PENCOLOR, "#FF0000"));
            }
            set
            {
                DataModel.Instance.SetUserConfiguration(Configuration.EDITPICTURE_PENCOLOR, value.ToRGBHex());
            }
        }

        /// <summary>
        /// editpicture pen width.
        /// </summary>
        public double EditPicturePenWidth
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsDouble(Configuration.EDITPICTURE_PENWIDTH, 5.0);
            }
            set
            {
                DataModel.Instance.SetUserConfiguration(Configuration.EDITPICTURE_PENWIDTH, value);
            }
        }

        /// <summary>
        /// enable dispospace synchronization.
        /// </summary>
        public bool SyncDispo
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.SYNCDISPO, false);
            }
            set
            {
                // The notification is raised even when storing reports no change.
                DataModel.Instance.SetUserConfiguration(Configuration.SYNCDISPO, value);
                OnPropertyChanged(nameof(SyncDispo), false);
            }
        }

        /// <summary>
        /// enable clearing the location when loading new assets.
        /// </summary>
        public bool ClearLocationOnNew
        {
            get
            {
                return DataModel.Instance.GetUserConfigurationAsBool(Configuration.CLEARLOCATIONONNEW, false);
            }
            set
            {
                DataModel.Instance.SetUserConfiguration(Configuration.CLEARLOCATIONONNEW, value);
                OnPropertyChanged(nameof(ClearLocationOnNew), false);
            }
        }

        /// <summary>
        /// defines how assets are snapped, after time adjustments.
        /// </summary>
        public int DispoSnapToType
        {
            get
            {
                // Default is half day snapping. The value is the integer of SnapTo.SnapToType, so
                // reordering that enum changes stored meanings.
                return (int)(DataModel.Instance.GetUserConfigurationAsInteger(Configuration.DISPO_SNAPTOTYPE, (int)SnapTo.SnapToType.STT_HALFDAY));
            }
            set
            {
                DataModel.Instance.SetUserConfiguration(Configuration.DISPO_SNAPTOTYPE, (long)value);
                OnPropertyChanged(nameof(DispoSnapToType), false);
            }
        }

        /// <summary>
        /// contains the dispo config for the smart dispo.
        /// </summary>
        public DispoConfig DispoConfig
        {
            get
            {
                // Loaded lazily and cached; the collection handler clears the cache to force a
                // reload.
                if (_dispoConfig == null)
                {
                    DispoConfig = DispoConfig.LoadConfig(DataModel.Instance.GetUserConfigurationAsString(Configuration.DISPO_CONFIG, null));
                }
                return _dispoConfig;
            }
            // Private so only loading and clearing replace the cached layout.
            private set
            {
                _dispoConfig = value;
                OnPropertyChanged(nameof(DispoConfig), false);
            }
        }
    }
}
