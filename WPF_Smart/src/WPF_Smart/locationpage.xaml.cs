/*
 * Location management page with a location list, a read-only view form, an edit form and a map
 * that works through the shared MapModel.GlobalMapModel. Selecting a location in the list updates
 * the view form. When this page's map is the current one, the selection also goes to the global
 * map model. Editing loads a fresh copy of the location into Model.Instance.EditLocation, switches
 * forms through setEdit and locks the main UI until the user saves or cancels; saving goes through
 * the controller. Import and export use file dialogs, and export writes the locations the list
 * currently shows into a 17-column table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using OBMENO.SMART.Map;

using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;


namespace WPF_Smart
{
    public partial class LocationPage : UserControl
    {
        public LocationPage()
        {
            // DataContext is set before InitializeComponent, so bindings created while the markup
            // loads see the shared model from the start.
            this.DataContext = Model.Instance;
            InitializeComponent();

            // The page starts in view mode: view form visible, edit form collapsed, main UI
            // enabled.
            setEdit(false);
            this.Loaded += LocationPage_Loaded;

            DataModel.Instance.OnShutdown += Instance_OnShutdown;
        }

        private void Instance_OnShutdown()
        {
            locationViewForm.CurrentLocation = null;
        }

        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree, so this flag
        /// attaches OnEditLocation only once; without it one map event would run Edit several
        /// times.
        /// </summary>
        private bool firstRun = true;
        private void LocationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The global map model is shared, so it is set up for location work only while this
            // tab is selected: assets cannot be selected, edit mode and timestamps are allowed,
            // and geofences are hidden and not editable.
            if (Model.Instance.MainWindow.IsTabSelected("LocationTabTab"))
            {
                locationMap.MakeCurrent();

                MapModel.GlobalMapModel.CanZoomLastPosition = false;
                MapModel.GlobalMapModel.CanShowInTreeMenu = false;
                MapModel.GlobalMapModel.CanSetAssetLocation = false;
                MapModel.GlobalMapModel.CanShowAllLocations = true;
                MapModel.GlobalMapModel.CanShowAllAssets = true;
                MapModel.GlobalMapModel.CanShowGeofences = true;

                MapModel.GlobalMapModel.SelectedLocation = LocationListBox.SelectedLocation;
                MapModel.GlobalMapModel.SelectedAsset = null;

                MapModel.GlobalMapModel.CanSelectAsset = false;
                MapModel.GlobalMapModel.CanEditMode = true;
                MapModel.GlobalMapModel.CanLoadTimestamps = true;

                MapModel.GlobalMapModel.ShowGeofences = false;
                MapModel.GlobalMapModel.EditGeofence = false;

                MapModel.GlobalMapModel.MarkNone(false);

                if (firstRun)
                {
                    MapModel.GlobalMapModel.OnEditLocation += GlobalMapModel_OnEditLocation;
                }
                firstRun = false;
            }
        }

        #region UserButtons

        private void NewLocationButton_Click(object sender, RoutedEventArgs e)
        {
            NewLocationWindow lw = new NewLocationWindow();
            // A location is selected only when the dialog was confirmed and actually produced one.
            if (lw.ShowDialog().Value)
            {
                if (lw.Location != null)
                {
                    LocationListBox.SelectedLocation = lw.Location;
                }
            }
        }

        #endregion

        /// <summary>
        /// Switches between view mode and edit mode. While editing, the main UI, the new button and
        /// the location group are disabled, and only cancel and save are enabled. The map's
        /// EditMode is touched only when this page's map is current, because the global model may
        /// be serving another map.
        /// </summary>
        private void setEdit(bool edit)
        {
            locationViewForm.Visibility = (edit ? Visibility.Collapsed : Visibility.Visible);
            locationEditForm.Visibility = (edit ? Visibility.Visible : Visibility.Collapsed);

            Model.Instance.MainWindow.DisableMainUI(edit);

            NewLocationButton.IsEnabled = !edit;
            LocationGroup.IsEnabled = !edit;

            btCancel.IsEnabled = edit;
            btSaveLocation.IsEnabled = edit;

            if (locationMap.IsCurrent)
            {
                MapModel.GlobalMapModel.EditMode = edit;
            }
        }

        private void btSaveLocation_Click(object sender, RoutedEventArgs e)
        {
            // SaveFinal runs before DoSaveEditLocation, so whatever the map commits is done before
            // the controller saves.
            if (locationMap.IsCurrent)
            {
                MapModel.GlobalMapModel.SaveFinal();
            }

            var location = Model.Instance.Controller.DoSaveEditLocation();
            if (location != null)
            {
                // On a null result the page stays in edit mode after the error box, so the user
                // can retry or cancel.
                setEdit(false);
                locationViewForm.CurrentLocation = location;
            }
            else
                MessageBox.Show((String)FindResource("ErrorMessage"), (String)FindResource("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void btEditLocation_Click(object sender, RoutedEventArgs e)
        {
            Edit();
        }

        /// <summary>
        /// With no argument the list selection is edited. The location is reloaded through
        /// Client.GetLocation rather than edited in the list object. Nothing happens if nothing is
        /// selected or the load returns null, and edit mode is entered only after EditLocation is
        /// set.
        /// </summary>
        private void Edit(Location loc = null)
        {
            if (loc == null)
                loc = LocationListBox.SelectedLocation;

            if (loc != null)
            {
                Model.Instance.EditLocation = Model.Instance.Client.GetLocation(loc.LocationID, true);
                if (Model.Instance.EditLocation != null)
                {
                    if (locationMap.IsCurrent)
                    {
                        MapModel.GlobalMapModel.SelectedLocation = Model.Instance.EditLocation;
                    }
                    setEdit(true);
                }
            }
        }

        /// <summary>
        /// Discards the edit copy and points the map back at the list selection, because Edit had
        /// pointed it at the copy.
        /// </summary>
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            setEdit(false);
            Model.Instance.EditLocation = null;

            if (locationMap.IsCurrent)
            {
                MapModel.GlobalMapModel.SelectedLocation = LocationListBox.SelectedLocation;
            }
        }

        private void LocationListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (locationMap.IsCurrent)
            {
                MapModel.GlobalMapModel.SelectedLocation = LocationListBox.SelectedLocation;
            }
            locationViewForm.CurrentLocation = LocationListBox.SelectedLocation;
        }

        private void LocationListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-click editing needs the location write right; the view form's double-click
            // makes the same check.
            if (!DataModel.Instance.CurrentUserRights.CanWriteLocations)
                return;

            Edit();
        }

        private void DelLocationButton_Click(object sender, RoutedEventArgs e)
        {
            LocationListBox.DelLocationIntern();
        }

        private void LocationViewForm_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!DataModel.Instance.CurrentUserRights.CanWriteLocations)
                return;

            Edit();
        }

        /// <summary>
        /// Handles an edit request raised by the map: the location is selected in the list first
        /// and then passed to Edit explicitly.
        /// </summary>
        private void GlobalMapModel_OnEditLocation(Location location)
        {
            LocationListBox.SelectedLocation = location;
            Edit(location);
        }


        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = (String)FindResource("fileDialogTitle");
            openFileDialog1.Filter = (String)FindResource("fileDialogFilter");

            if (openFileDialog1.ShowDialog() == true)
            {
                ImportLocationDialog inputForm = new ImportLocationDialog();
                inputForm.Owner = Model.Instance.MainWindow;
                // The chosen file name is placed in the shared import model before FileNameChanged
                // is called. When FileNameChanged returns false, the import dialog is never shown.
                ImportControlModel.StaticInstance.ImportFileName = openFileDialog1.FileName;

                if (!inputForm.FileNameChanged())
                    return;

                inputForm.ShowDialog();
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = (String)FindResource("fileExportTitle");
            dialog.CheckFileExists = false;
            dialog.Filter = (String)FindResource("fileExportFilter");
            dialog.CheckPathExists = true;
            dialog.DefaultExt = (String)FindResource("fileDialogExt");
            dialog.ValidateNames = true;
            dialog.OverwritePrompt = true;

            if (dialog.ShowDialog() != true)
                return;

            string fn = dialog.FileName;
            // The format is picked from the extension, ignoring case: ".xls" is checked on the
            // last 4 characters and ".xlsx" on the last 5. For example, "a.XLSX" fails the first
            // test ("xlsx") and passes the second, so XLSX is used. Any other name is written as
            // CSV.
            if (fn.Substring(fn.Length - 4).ToLower().Equals(".xls"))
                Save(fn, ExportTable.TableExportFormats.TEF_XLS);
            else if (fn.Substring(fn.Length - 5).ToLower().Equals(".xlsx"))
                Save(fn, ExportTable.TableExportFormats.TEF_XLSX);
            else
                Save(fn, ExportTable.TableExportFormats.TEF_CSV);
        }

        private void Save(string filename, ExportTable.TableExportFormats format)
        {
            ExportTable et = new ExportTable(17, "Einsatzorte");
            // The TableHeader resource must hold at least 17 names, one per column.
            List<string> l = ((string[])FindResource("TableHeader")).ToList();
            for (int i = 0; i < 17; i++)
            {
                et.SetHeader(i, l[i]);
            }

            int line = 0;
            for (int i = 0; i < Model.Instance.LocationList.Count; i++)
            {
                Location s = null;
                // An entry is skipped if it can't be read by index, is null, or
                // LocationCurrentlyShown returns false for it, so the export matches what the list
                // shows.
                try
                {
                    s = Model.Instance.LocationList[i];
                }
                catch
                {
                    continue;
                }
                if (s == null)
                    continue;

                if (!LocationListBox.LocationCurrentlyShown(s))
                    continue;

                line++;

                et.SetColumn(0, s.Name);
                et.SetColumn(1, s.Description);

                // A location with no address gets an empty Address, so columns 2 to 6 get that
                // object's defaults.
                Address f = s.AddressObject;
                if (f == null)
                    f = new Address();
                et.SetColumn(2, f.Street);
                et.SetColumn(3, f.Zip);
                et.SetColumn(4, f.City);
                et.SetColumn(5, f.Country);
                et.SetColumn(6, f.Comment);

                // Dates are exported in local time, and a missing date leaves its column unset.
                if (s.StartDate.HasValue)
                    et.SetColumn(7, s.StartDate.Value.ToLocalTime());
                if (s.EndDate.HasValue)
                    et.SetColumn(8, s.EndDate.Value.ToLocalTime());

                // LocationType is used as an index into LocationTypeList. With 3 types, type 2
                // exports the third name, while type 3 or a negative value leaves column 9 empty.
                if (s.LocationType >= 0 && s.LocationType < Model.Instance.LocationTypeList.Count)
                    et.SetColumn(9, Model.Instance.LocationTypeList[s.LocationType]);

                et.SetColumn(10, s.ContactPerson);
                et.SetColumn(11, s.CostCenter);

                et.SetColumn(12, s.Longitude);
                et.SetColumn(13, s.Latitude);

                string contactRespons = "";
                string contactOperating = "";
                string other = "";

                // Contacts without a user are skipped. The names are joined with "; " into three
                // columns: main responsible, deputy, and every other function. For example, two
                // main responsible users A and B give "A; B".
                foreach (Location_Contact a in s.ContactPersons)
                {
                    if (a.UserObject == null)
                        continue;

                    switch (a.UserFunctionEnum)
                    {
                        case LocationContactFunctions.MainResponsible:
                            if (contactRespons.Length > 0)
                                contactRespons += "; ";
                            contactRespons += a.UserObject.LegalNameWithUsername;
                            break;
                        case LocationContactFunctions.Deputy:
                            if (contactOperating.Length > 0)
                                contactOperating += "; ";
                            contactOperating += a.UserObject.LegalNameWithUsername;
                            break;
                        default:
                            if (other.Length > 0)
                                other += "; ";
                            other += a.UserObject.LegalNameWithUsername;
                            break;
                    }
                }

                et.SetColumn(14, contactRespons);
                et.SetColumn(15, contactOperating);
                et.SetColumn(16, other);

                et.NextRow();
            }

            // On a successful write the user is asked yes/no whether to open the file. The file is
            // opened through shell execute, so the application registered for its extension
            // handles it.
            if (et.Write(filename, format))
            {
                if (System.Windows.MessageBox.Show("Soll die Datei geöffnet werden?", "Export", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    var startInfo = new System.Diagnostics.ProcessStartInfo { FileName = filename, UseShellExecute = true };
                    System.Diagnostics.Process.Start(startInfo);
                }
            }
            else
                System.Windows.MessageBox.Show((String)FindResource("NotExported"), (String)FindResource("ExportFehler"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
