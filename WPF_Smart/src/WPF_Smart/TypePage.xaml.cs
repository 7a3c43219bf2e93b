/*
 * Manages asset types in a WPF control whose bindings read from the shared Model singleton. When
 * the type selector's selection changes, it counts the active and archived assets of the chosen
 * types and switches between a single-type and a multi-type view. Edit mode disables the main
 * window and the other controls here until save or cancel, with the type being edited held in
 * Model.Instance.EditAssetType. Deleting asks for confirmation when assets still reference the
 * types, clears the type on those assets and saves them, and then deletes each type through the
 * client.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace WPF_Smart {
    /// <summary>
    /// Interaction logic for TypePage.xaml
    /// </summary>
    public partial class TypePage : UserControl {
        /// <summary>
        /// Both counts default to 0 until the first selection change assigns them.
        /// </summary>
        public static readonly DependencyProperty NumAssetsProperty = DependencyProperty.Register("NumAssets", typeof(int), typeof(TypePage), new PropertyMetadata(0));
        public static readonly DependencyProperty NumAssetsArchiveProperty = DependencyProperty.Register("NumAssetsArchive", typeof(int), typeof(TypePage), new PropertyMetadata(0));

        public TypePage() {
            // This is set before InitializeComponent, so bindings created while the XAML loads
            // already find the Model instance as their source.
            DataContext = Model.Instance;
			InitializeComponent();
            // The handler is attached after InitializeComponent because StammTypeSelect exists
            // only from then on.
            StammTypeSelect.SelectedTypeChanged += StammTypeSelect_SelectedTypeChanged;
        }

        private void StammTypeSelect_SelectedTypeChanged(object sender, EventArgs e) {
            // When SelectedTypes is null, isMulti stays false, the single-type grid is shown and
            // both counts keep their old values.
            bool isMulti = false;

            if (StammTypeSelect.SelectedTypes != null) {
                isMulti = StammTypeSelect.SelectedTypes.Count > 1;

                multiTypeFormControl.CurrentTypes = StammTypeSelect.SelectedTypes;
                NumAssets = 0;
				int count = 0,
					archCount = 0;

                // Each selected type is matched against every asset. Example: two selected types
                // with three active assets and one archived asset between them give NumAssets 3
                // and NumAssetsArchive 1.
                foreach (AssetType currentType in StammTypeSelect.SelectedTypes) {
                    foreach (Asset asset in Model.Instance.AssetList) {
						if (asset.AssetTypeID == currentType.AssetTypeID) {
							if (!asset.IsArchived) {
								count++;
							} else {
								archCount++;
							}
						}
					}
                }

				NumAssets = count;
				NumAssetsArchive = archCount;
            }

            SingleTypeGrid.Visibility = isMulti ? Visibility.Collapsed : Visibility.Visible;
            MultiTypeGrid.Visibility = isMulti ? Visibility.Visible : Visibility.Collapsed;
        }

        private void buttonAddType_Click(object sender, RoutedEventArgs e) {
            // A null ID means no type was created, and the page stays unchanged.
            long? newTypeID = Model.Instance.Controller.CreateAssetType();
            if (newTypeID.HasValue) {
                // The filter is cleared so the new type is present in the list before it is
                // selected and scrolled into view.
                StammTypeSelect.ClearFilter();
                StammTypeSelect.SelectedType = Model.Instance.Client.GetAssetType(newTypeID.Value);
                StammTypeSelect.ShowSelected();
                if (Model.Instance.UserConfig.EditNewAssetType) {
                    // The user setting decides whether a new type opens straight into the edit
                    // form.
                    Model.Instance.EditAssetType = Model.Instance.Client.GetAssetType(newTypeID.Value);
                    EditType(true);
                }

            }
        }

        /// <summary>
        /// With true, the edit form is shown, the main UI, selector, edit button and create area
        /// are disabled, and save and cancel are enabled. With false, all of this is reversed and
        /// EditAssetType is cleared.
        /// </summary>
        private void EditType(bool edit) {
            typeFormView.Visibility = edit ? Visibility.Collapsed : Visibility.Visible;
            typeFormEdit.Visibility = edit ? Visibility.Visible : Visibility.Collapsed;
            Model.Instance.MainWindow.DisableMainUI(edit);
            StammTypeSelect.IsEnabled = !edit;
            btEditAssetType.IsEnabled = !edit;
            btSaveAssetType.IsEnabled = edit;
            TypeCreateDock.IsEnabled = !edit;
            btCancel.IsEnabled = edit;
            // The multi-type form becomes writable only in edit mode, and only when several types
            // are selected.
            if (!SingleType) {
                multiTypeFormControl.IsReadOnly = !edit;
            }
            if (!edit)
                Model.Instance.EditAssetType = null;
        }


        public void StartEdit() {
            // Without write rights, or with no selected type, the call returns silently and the
            // page stays in view mode.
            if (!ElneRel.SmartDispo.DBLogic.DataModel.Instance.CurrentUserRights.CanWriteAssetType) return;
            if (Model.Instance.SelectedAssetType == null) return;
            // The type is loaded again from the client by the selected ID and wrapped in a new
            // AssetType, which becomes the edit target.
            Model.Instance.EditAssetType = new AssetType(Model.Instance.Client.GetAssetType(Model.Instance.SelectedAssetType.AssetTypeID));
            EditType(true);
        }
       

        public int NumAssets {
            get { return (int)GetValue(NumAssetsProperty); }
			set { SetValue(NumAssetsProperty, value); }
        }

		public int NumAssetsArchive {
			get { return (int)GetValue(NumAssetsArchiveProperty); }
			set { SetValue(NumAssetsArchiveProperty, value); }
		}

		/// <summary>
		/// A null, empty or one-element selection counts as single.
		/// </summary>
		private bool SingleType {
            get {
                if (StammTypeSelect.SelectedTypes != null && StammTypeSelect.SelectedTypes.Count > 1)
                    return false;
                return true;
            }
        }

        private void btSaveAssetType_Click(object sender, RoutedEventArgs e) {
            // A single type is saved through the controller and the selector list is refreshed.
            // Several types are saved by the multi-type control itself.
            if (SingleType) {
                Model.Instance.Controller.SaveAssetType(Model.Instance.EditAssetType);
                Model.Instance.EditAssetType = null;
                StammTypeSelect.RefreshList();
            } else {
                multiTypeFormControl.save();
            }
            EditType(false);
        }

        private void btEditAssetType_Click(object sender, RoutedEventArgs e) {
            StartEdit();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e) {
            Model.Instance.EditAssetType = null;
            // Assigning null first makes the next line a real change, so the control receives the
            // selected types again.
            multiTypeFormControl.CurrentTypes = null;
            multiTypeFormControl.CurrentTypes = StammTypeSelect.SelectedTypes;
            EditType(false);
        }

        private void StammTypeSelect_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (Model.Instance.SelectedAssetType != null) {
                StartEdit();
            } else {
                Model.Instance.EditAssetType = null;
            }
        }

        private void ButtonDelType_Click(object sender, RoutedEventArgs e) {
            List<long> delIDs = new List<long>();
            if (StammTypeSelect.SelectedTypes != null) {
                foreach(AssetType delType in StammTypeSelect.SelectedTypes) {
                    delIDs.Add(delType.AssetTypeID);
			    }
            }
            // When nothing is multi-selected, the model's single selected type is used instead.
            if (delIDs.Count == 0 && Model.Instance.SelectedAssetType != null) {
                delIDs.Add(Model.Instance.SelectedAssetType.AssetTypeID);
            }
            if (delIDs.Count > 0) {
                DelTypeIntern(delIDs);
			}
        }

        private void DelTypeIntern(List<long> ids) {
            AssetType stype = Model.Instance.SelectedAssetType; // memo for undo
            // The selection is cleared during deletion. It is restored from stype if the user does
            // not confirm.
            Model.Instance.SelectedAssetType = null;
            StammTypeSelect.UpdateRefreshSelection();
            // Assets prüfen
            int assetCount = 0;
            Asset oneAsset = null;
            foreach (Asset asset in Model.Instance.AssetList) {
                if (asset != null && asset.AssetTypeID != null && ids.Contains((long)asset.AssetTypeID)) {
                    assetCount++;
                    oneAsset = asset;
                }
            }
            if (assetCount > 0) {
                // One matching asset is named by its ErpID and name. With several, the count is
                // shown together with the last matching asset. Any answer other than Yes aborts
                // and restores the selection.
                if (MessageBox.Show((assetCount == 1 ? string.Format((string)FindResource("Einer"), oneAsset.ErpID, oneAsset.Name) : string.Format((string)FindResource("Mehrere"), assetCount, oneAsset.ErpID, oneAsset.Name)) + " " + ((string)FindResource("Frage")),
                    (string)FindResource("RueckfrageStr"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) != MessageBoxResult.Yes) {
                    Model.Instance.SelectedAssetType = stype;
                    StammTypeSelect.UpdateRefreshSelection();
                    return;
                }
            }
            // Each referencing asset loses its type and is saved before the types themselves are
            // deleted.
            foreach (Asset asset in Model.Instance.AssetList) {
                if (asset != null && asset.AssetTypeID != null && ids.Contains((long)asset.AssetTypeID)) {
                    asset.AssetTypeID = null;
                    Model.Instance.Controller.DoSaveAsset(asset, false);
                }
            }

            // Matching types go into a separate list, so the delete calls do not run while
            // Model.Instance.AssetTypes is being enumerated.
            List<AssetType> types = new List<AssetType>();
            foreach (AssetType delType in Model.Instance.AssetTypes) {
                if (ids.Contains(delType.AssetTypeID)) {
                    types.Add(delType);
                }
			}

            // Every type is attempted even after a failure, and at most one error message is
            // shown.
            bool ok = true;
            foreach (AssetType type in types) {
                if (!Model.Instance.Client.DeleteAssetType(type)) {
                    ok = false;
                }
            }
            if (!ok) {
                if (SingleType)
                    MessageBox.Show((string)FindResource("CantDelete"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    MessageBox.Show((string)FindResource("CantDelete2"), (string)FindResource("Fehler"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void StammTypeSelect_DeleteType(object sender, RoutedEventArgs e) {
            List<long> delIDs = new List<long>();
            // The routed event args are expected to be DeleteTypeEventArgs. Any other type makes
            // this cast throw.
            foreach (AssetType delType in ((DeleteTypeEventArgs)e).deletedTypes) {
                delIDs.Add(delType.AssetTypeID);
            }
            DelTypeIntern(delIDs);
        }

        private void TypeFormView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (Model.Instance.SelectedAssetType == null) return;
            StartEdit();
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e) {
            var dialog = new Microsoft.Win32.OpenFileDialog() {
                Title = (string)this.FindResource("fileDialogTitle"),
                Filter = (string)this.FindResource("fileDialogFilter")
            };

            // ShowDialog returns a nullable bool, so only an explicit true continues.
            if (dialog.ShowDialog() == true) {
                ImportTypeDialog importDialog = new ImportTypeDialog() {
                    Owner = Model.Instance.MainWindow
                };

                // The file name is placed on the shared import model before FileNameChanged runs.
                // If FileNameChanged returns false, the import dialog is never shown.
                Controls.ImportControlModel.StaticInstance.ImportFileName = dialog.FileName;

                if (!importDialog.FileNameChanged()) {
                    return;
                }

                importDialog.ShowDialog();
            }
        }
    }
}
