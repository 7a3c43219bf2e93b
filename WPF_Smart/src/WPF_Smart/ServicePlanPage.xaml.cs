/*
 * Drives a page for viewing and editing the service plans of asset types. Picking a type in
 * TypeSelection sets CurrentAssetType, whose change callback recounts non-archived assets for all
 * selected types into NumAssets and pushes those types into serviceplancontrol. EditMode switches
 * which controls are enabled; entering it snapshots the current plan into savedplan. Saving gives
 * old and new plans to ServicePlanChangeWindow, which validates, applies directly or asks in a
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Infragistics.Windows.DataPresenter;

using ElneRel.SmartDispo.BusinessObjects;
using System.Diagnostics.CodeAnalysis;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    public partial class ServicePlanPage : UserControl
    {
        /// <summary>
        /// Its change callback reloads the plan view, but WPF only fires it when the value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty CurrentAssetTypeProperty =
            DependencyProperty.Register("CurrentAssetType", typeof(AssetType), typeof(ServicePlanPage), new PropertyMetadata(null, AssetTypeChanged));
        public static readonly DependencyProperty CurrentServiceTypeProperty =
            DependencyProperty.Register("CurrentServiceType", typeof(ServiceType), typeof(ServicePlanPage), new PropertyMetadata(null, ServiceTypeChanged));
        /// <summary>
        /// Has no callback and is reset to 0 each time the types are re-evaluated.
        /// </summary>
        public static readonly DependencyProperty NumAssetsProperty =
            DependencyProperty.Register("NumAssets", typeof(int), typeof(ServicePlanPage), new PropertyMetadata(0));
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode", typeof(bool), typeof(ServicePlanPage), new PropertyMetadata(false, EditModeChanged));

        /// <summary>
        /// Snapshot of the plan taken on entering edit mode, passed as OldList on save; null until
        /// the first edit.
        /// </summary>
        private List<ServiceType> savedplan = null;

        public ServicePlanPage()
        {
            InitializeComponent();
        }

        public AssetType CurrentAssetType
        {
            get { return (AssetType)GetValue(CurrentAssetTypeProperty); }
            set { SetValue(CurrentAssetTypeProperty, value); }
        }

        private static void AssetTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServicePlanPage)d).CheckAssetType();
        }

        /// <summary>
        /// Button states are synced first, then the control and count are cleared, so the early
        /// returns leave an empty plan view. The count spans all SelectedTypes, not only
        /// CurrentAssetType: types with 3 and 2 non-archived assets give NumAssets 5.
        /// </summary>
        private void CheckAssetType()
        {
            CheckEditMode();
            List<AssetType> current = new List<AssetType>();
            serviceplancontrol.CurrentTypes = current;
            NumAssets = 0;

            if (CurrentAssetType == null) return;
            if (TypeSelection.SelectedTypes == null) return;

            int count = 0;
            foreach (AssetType at in TypeSelection.SelectedTypes)
            {
                current.Add(at);
                foreach (Asset a in Model.Instance.AssetList)
                {
                    if (!a.IsArchived && a.AssetTypeID == at.AssetTypeID) count++;
                }

            }

            NumAssets = count;

            // Reassigned after filling, then UpdatePlanElements rebuilds the view from the new
            // list.
            serviceplancontrol.CurrentTypes = current;
            serviceplancontrol.UpdatePlanElements();
        }

        public ServiceType CurrentServiceType
        {
            get { return (ServiceType)GetValue(CurrentServiceTypeProperty); }
            set { SetValue(CurrentServiceTypeProperty, value); }
        }

        private static void ServiceTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServicePlanPage)d).CheckServiceType();
        }

        /// <summary>
        /// A service type change only refreshes the enabled state of the controls.
        /// </summary>
        private void CheckServiceType()
        {
            CheckEditMode();
        }

        public int NumAssets
        {
            get { return (int)GetValue(NumAssetsProperty); }
            set { SetValue(NumAssetsProperty, value); }
        }

        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        private static void EditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServicePlanPage)d).CheckEditMode();
        }

        /// <summary>
        /// In edit mode the selection panel and the edit button are disabled while cancel, save,
        /// add and delete are enabled; outside edit mode it is the reverse.
        /// </summary>
        private void CheckEditMode()
        {
            Model.Instance.MainWindow.DisableMainUI(EditMode);
            SelectionPanel.IsEnabled = !EditMode;
            btCancel.IsEnabled = EditMode;
            btEditServiceType.IsEnabled = !EditMode;
            btSaveServiceType.IsEnabled = EditMode;
            buttonAddPlan.IsEnabled = EditMode;
            ButtonDelPlan.IsEnabled = EditMode;
        }

        private void BtEditServiceType_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs a current type and at least one type loaded in the plan control.
            if (CurrentAssetType == null) return;
            if (serviceplancontrol.CurrentTypes == null) return;
            if (serviceplancontrol.CurrentTypes.Count() == 0) return;
            
            // Triggers CheckEditMode through the property callback before the snapshot is taken.
            EditMode = true;
            SaveStartPlan();
            if (CurrentAssetType.ServicePlan == null)
            {
                // Gives a type without a plan an empty list so the control has something to edit.
                CurrentAssetType.ServicePlan = new List<AssetType_Serviceplan>();
                serviceplancontrol.Refresh();
            }
        }

        private void ButtonAddPlan_Click(object sender, RoutedEventArgs e)
        {
            serviceplancontrol.AddNewService();
            serviceplancontrol.Refresh();
        }

        private void ButtonDelPlan_Click(object sender, RoutedEventArgs e)
        {
            // Delete does nothing unless a service row is selected.
            if (serviceplancontrol.SelectedService == null) return;
            serviceplancontrol.DelService(serviceplancontrol.SelectedService);
        }

        private void SaveStartPlan()
        {
            savedplan = serviceplancontrol.GetCurrentPlan();
        }

        private void BtSaveServiceType_Click(object sender, RoutedEventArgs e)
        {
            ServicePlanChangeWindow window = new ServicePlanChangeWindow()
            {
                Owner = Model.Instance.MainWindow,
                NewList = serviceplancontrol.GetCurrentPlan(),
                OldList = savedplan,
                CurrentTypes = this.TypeSelection.SelectedTypes
            };

            // If the lists are rejected, edit mode stays on so the user can correct them.
            if (!window.ListOK()) return;

            // With no resulting actions the changes are applied without showing the dialog.
            if (window.ActionList == null || window.ActionList.Count < 1)
            {
                window.ApplyChangesToType();
                EditMode = false;
                return;
            }

            
            bool? ok = window.ShowDialog();

            // A cancelled or closed dialog leaves the page in edit mode with its edits intact.
            if (ok == true)
            {
                EditMode = false;
            }
        }

        //Cancel

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            CurrentAssetType = TypeSelection.SelectedType;
            // Called explicitly because re-setting the same type would not fire the change
            // callback, so the plan view would not reload.
            CheckAssetType();
            EditMode = false;
        }

        private void TypeSelection_SelectedTypeChanged(object sender, EventArgs e)
        {
            CurrentAssetType = TypeSelection.SelectedType;
            // Explicit reload for the same reason as in cancel, in case the type is unchanged.
            CheckAssetType();
            CheckEditMode();
        }
        private void TypeSelection_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentAssetType = TypeSelection.SelectedType;
            CheckAssetType();
            // Double-click enters edit mode directly, snapshotting the plan only after the view
            // has been reloaded for the clicked type.
            EditMode = true;
            SaveStartPlan();
            if (CurrentAssetType != null && CurrentAssetType.ServicePlan == null)
            {
                CurrentAssetType.ServicePlan = new List<AssetType_Serviceplan>();
                serviceplancontrol.Refresh();
            }
        }

    }
}
