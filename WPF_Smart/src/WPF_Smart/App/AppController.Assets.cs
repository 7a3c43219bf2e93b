using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Assets and asset types.
    /// </summary>
    public partial class AppController
    {
        #region assets
        /// <summary>
        /// Stores the asset: creates it when it is new (ID 0), else updates it; intern goes past
        /// the data cache (bulk work while the cache is blocked). Answers the stored asset, or
        /// null after a message when the server refused it; the asset goes on with the stored
        /// version, so a form's edit copy saved here can still be saved by the form.
        /// </summary>
        public Asset DoSaveAsset(Asset asset, bool intern)
        {
            if (asset == null)
                return null;
            SmartDispoClientProxy client = intern ? Model.Instance.DataCache.InternalClient : Model.Instance.Client;
            Asset stored = asset.AssetID == 0 ? client.CreateAsset(asset) : client.UpdateAsset(asset);
            if (stored == null)
                MessageBox.Show(client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            else
                asset.Version = stored.Version;
            return stored;
        }

        /// <summary>
        /// Shows the asset on the asset page, selected in its category tree.
        /// </summary>
        public void GoToAsset(Asset asset)
        {
            if (asset == null || Model.Instance.MainWindow == null)
                return;
            if (Model.Instance.MainWindow.OpenTab("AssetTabitem"))
                Model.Instance.MainWindow.AssetTab.ViewModel.ShowAsset(asset);
        }
        #endregion

        #region asset types
        /// <summary>
        /// Asks for the name, manufacturer, symbol and attribute group of a new asset type and stores it.
        /// Answers its ID, or null when the user cancelled or the server refused.
        /// </summary>
        public long? CreateAssetType()
        {
            var window = new NewAssetTypeWindow { Owner = Model.Instance.MainWindow };
            if (window.ShowDialog() != true)
                return null;
            var type = new AssetType
            {
                Name = window.AssetTypeName,
                Manufacturer = window.AssetTypeManufacturer,
                MaintenanceIntervall = window.AssetTypeMaintenanceIntervall,
                Symbol = (window.SymbolCombo.SelectedItem as AssetIcon)?.Tag,
                AttributeGroupID = window.AssetTypeAttributeGroup?.AttributeGroupID
            };
            AssetType created = Model.Instance.Client.CreateAssetType(type);
            if (created == null)
            {
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            return created.AssetTypeID;
        }

        /// <summary>
        /// Stores the changes of the edited asset type; false (after a message) when the server
        /// refused them.
        /// </summary>
        public bool SaveAssetType(AssetType type)
        {
            if (type == null)
                return false;
            if (Model.Instance.Client.UpdateAssetType(type) == null)
            {
                MessageBox.Show(Model.Instance.Client.LastError_Message, Model.GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        #endregion
    }
}
