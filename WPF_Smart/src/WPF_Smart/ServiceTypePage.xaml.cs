/*
 * Code-behind for a page that lists service types in a grid and edits one at a time in a form. The
 * grid shows a sorted, filtered view of Model.Instance.ServiceTypeList. CurrentType holds the item
 * shown in the form, and EditMode switches the buttons, the grid and the main window between
 * browsing and editing. Add, copy and edit put a new or freshly loaded ServiceType into
 * CurrentType and turn edit mode on; save or cancel turns it off again. Delete removes the type
 * together with its service tasks and its entries in asset type service plans, and search text
 * narrows the grid after a short delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;

namespace WPF_Smart
{
    /// <summary>
    /// Interaction logic for ServiceTypePage.xaml
    /// </summary>
    public partial class ServiceTypePage
    {


        public ServiceTypePage()
        {
            this.InitializeComponent();
            // EditMode still has its default of false here, so this puts the buttons, the form and
            // the grid into browse state before any user action.
            this.ChangedEdit();

            // Each data load clears the grid's own record filters; the search text filter on the
            // view is not touched.
            DataModel.Instance.OnDataLoaded += this.Instance_OnDataLoaded;

            // The view source follows Model.Instance.ServiceTypeList through a binding, so a
            // replaced list is picked up and the grid is given the new view.
            BindingOperations.SetBinding(this.cvs, CollectionViewSource.SourceProperty, new Binding("ServiceTypeList") { Source = Model.Instance });

            // Set the View property, which can be bound to the DataContext of a FrameworkElement.
            this.view = (CollectionView)this.cvs.View;

            // The grid shows the view rather than the raw list, so the sort and filter set below
            // apply to what it displays.
            this.ServiceTypeSelectionList.DataSource = this.view;

            this.view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            this.view.Filter = this.ServiceTypeFilter;

            // A new ServiceTypeList produces a new view object that has no sort or filter of its
            // own, so the grid is rewired and both are applied again; the view is null when the
            // source list is null.
            DependencyPropertyDescriptor.FromProperty(CollectionViewSource.ViewProperty, typeof(CollectionViewSource)).AddValueChanged(this.cvs, (s, e) =>
            {
                this.view = (CollectionView)this.cvs.View;
                this.ServiceTypeSelectionList.DataSource = this.view;
                if (this.view != null)
                {
                    this.view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    this.view.Filter = this.ServiceTypeFilter;
                }
            });
        }

        private void Instance_OnDataLoaded()
        {
            // Only the grid's record filter customizations are reset; other grid customizations
            // stay as they were.
            ServiceTypeSelectionList.ClearCustomizations(Infragistics.Windows.DataPresenter.CustomizationType.RecordFilters);
        }

        /// <summary>
        /// Exposes the current collection view as a dependency property so it can be bound from
        /// XAML.
        /// </summary>
        public static readonly DependencyProperty viewProperty =
            DependencyProperty.Register("view", typeof(CollectionView), typeof(ServiceTypePage),
            new PropertyMetadata(null));

        /// <summary>
        /// Created as a field initializer, so it already exists when the constructor binds its
        /// Source.
        /// </summary>
        private readonly CollectionViewSource cvs = new CollectionViewSource();

        public CollectionView view
        {
            get { return (CollectionView)this.GetValue(viewProperty); }
            set { this.SetValue(viewProperty, value); }
        }



        public ServiceType CurrentType
        {
            get { return (ServiceType)GetValue(CurrentTypeProperty); }
            set { SetValue(CurrentTypeProperty, value); }
        }

        public static readonly DependencyProperty CurrentTypeProperty =
            DependencyProperty.Register("CurrentType", typeof(ServiceType), typeof(ServiceTypePage),
            new UIPropertyMetadata(null));

        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register("EditMode", typeof(bool), typeof(ServiceTypePage),
            new UIPropertyMetadata(false, EditModeChanged));

        private static void EditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTypePage)d).ChangedEdit();
        }

        private void ChangedEdit()
        {
            // In edit mode cancel and save are the only enabled actions, and the grid is disabled
            // so the selection cannot move away from the item being edited.
            Model.Instance.MainWindow.DisableMainUI(this.EditMode);
            this.btCancel.IsEnabled = this.EditMode;
            this.btEditServiceType.IsEnabled = !this.EditMode;
            this.buttonAddType.IsEnabled = !this.EditMode;
            this.ButtonDelType.IsEnabled = !this.EditMode;
            this.btSaveServiceType.IsEnabled = this.EditMode;
            this.servicetypeform.EditMode = this.EditMode;
            this.ServiceTypeSelectionList.IsEnabled = !this.EditMode;
        }

        #region Button Events

        private void ButtonAddType_Click(object sender, RoutedEventArgs e)
        {
            // The selection is cleared before CurrentType is replaced by the new, unsaved item.
            DataModel.Instance.SelectedServiceType = null;
            this.CurrentType = new ServiceType();
            this.EditMode = true;
        }

        private void ButtonDelType_Click(object sender, RoutedEventArgs e)
        {
            this.DelService();
        }

        private void DelService()
        {
            // Without a current type there is nothing to delete.
            if (this.CurrentType == null) return;

            // Counts service plan entries rather than asset types: an asset type whose plan lists
            // this type twice adds 2.
            int iServiceTypes = 0;
            foreach (var item in Model.Instance.AssetTypes)
            {
                if (item.ServicePlan == null) continue;
                foreach (var l in item.ServicePlan)
                {
                    if (l.ServiceTypeID == this.CurrentType.ServiceTypeID)
                    {
                        iServiceTypes++;
                    }
                }
            }

            int iTasks = 0;
            int iActiveTasks = 0;
            // The task list is fetched once and reused below, so the deletions apply to the same
            // tasks that were counted.
            List<ServiceTask> tasks = Model.Instance.Client.GetServiceTasks();
            foreach (var item in tasks)
            {
                if (item.ServiceTypeID == this.CurrentType.ServiceTypeID)
                {
                    iTasks++;
                    if (item.IsActive)
                    {
                        iActiveTasks++;
                    }
                }
            }

            // The prompt only appears when something still refers to the type; StillUsed receives
            // the plan entry count, the task count and the active task count as its three format
            // arguments.
            if (iTasks != 0 || iServiceTypes != 0)
            {
                if (MessageBox.Show(
                    string.Format((string)this.FindResource("StillUsed"), iServiceTypes, iTasks, iActiveTasks),
                    (string)this.FindResource("Rueckfrage"),
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    // No, Cancel or closing the box all abort, so nothing is deleted unless the
                    // answer is Yes.
                    return;
                }
            }
            foreach (var item in tasks)
            {
                if (item.ServiceTypeID == this.CurrentType.ServiceTypeID)
                {
                    // Dependent tasks are deleted before the service type itself.
                    Model.Instance.Client.DeleteServiceTask(item);
                }
            }

            //Serviceplan vom Fahrzeugtyp entfernen
            foreach (var item in Model.Instance.AssetTypes)
            {
                if (item.ServicePlan == null) continue;

                bool bChanged = false;
                // Iterates backwards so RemoveAt does not shift the entries that are still to be
                // checked.
                for (int i = item.ServicePlan.Count - 1; i >= 0; i--)
                {
                    var l = item.ServicePlan[i];
                    if (l.ServiceTypeID == this.CurrentType.ServiceTypeID)
                    {
                        item.ServicePlan.RemoveAt(i);
                        bChanged = true;
                    }
                }
                // Only asset types whose plan actually lost an entry are sent back through
                // UpdateAssetType.
                if (bChanged)
                {
                    Model.Instance.Client.UpdateAssetType(item);
                }
            }

            Model.Instance.Client.DeleteServiceType(this.CurrentType);

            // Refreshing the view reruns the filter and sort over the list.
            this.UpdateList();
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves edit mode first and then shows the grid's selected item again, which drops
            // the edited object from the form.
            this.EditMode = false;
            this.CurrentType = (ServiceType)this.ServiceTypeSelectionList.SelectedDataItem;
        }

        private void BtSaveServiceType_Click(object sender, RoutedEventArgs e)
        {
            // A name counts as valid if it is non-empty and no other type, told apart by
            // ServiceTypeID, has the same name ignoring case; for example, saving "Oil" while a
            // different type is named "OIL" is rejected.
            bool bValid = this.CurrentType.Name.Length > 0;
            foreach (var serv in Model.Instance.ServiceTypeList)
            {
                if (serv.ServiceTypeID != this.CurrentType.ServiceTypeID &&
                    serv.Name.ToLower().CompareTo(this.CurrentType.Name.ToLower()) == 0)
                {
                    bValid = false;
                }
            }
            if (!bValid)
            {
                MessageBox.Show((string)this.FindResource("DoubleName"), (string)this.FindResource("Error"),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            Model.Instance.SelectedServiceType = null;
            ServiceType st = null;
            // A ServiceTypeID of 0 marks an unsaved type, as produced by copy, so it is created;
            // any other ID is updated.
            if (this.CurrentType.ServiceTypeID == 0)
            {
                st = Model.Instance.Client.CreateServiceType(this.CurrentType);
            }
            else
            {
                st = Model.Instance.Client.UpdateServiceType(this.CurrentType);
                // When the update returns a different ID, the cache entry for the old ID is
                // refreshed.
                if (st.ServiceTypeID != this.CurrentType.ServiceTypeID)
                {
                    DataModel.Instance.DataCache.UpdateSingleEntity(EntityTypes.etServiceType, this.CurrentType.ServiceTypeID);
                }
            }
            // The object returned by the client replaces the edited one in the form before edit
            // mode ends.
            this.CurrentType = st;
            this.EditMode = false;

            // Queued on the dispatcher so it runs after the current processing; the grid selection
            // is cleared and then set to the saved item, and the model's selection is updated to
            // match.
            Dispatcher.BeginInvoke(
                new Action(
                () =>
                {
                    this.ServiceTypeSelectionList.SelectedDataItem = null;
                    this.ServiceTypeSelectionList.SelectedDataItems = null;
                    this.ServiceTypeSelectionList.ActiveDataItem = null;
                    Model.Instance.SelectedServiceType = st;
                    this.ServiceTypeSelectionList.SelectedDataItem = st;
                }
                ));
        }

        private void UpdateList()
        {
            this.view.Refresh();
        }

        private void BtEditServiceType_Click(object sender, RoutedEventArgs e)
        {
            // Only a selected ServiceType can be edited; the form then gets the type loaded
            // through the client by its ID, not the grid's item.
            ServiceType st = this.ServiceTypeSelectionList.SelectedDataItem as ServiceType;
            if (st != null)
            {
                this.CurrentType = Model.Instance.Client.GetServiceType(st.ServiceTypeID, true);
                this.EditMode = true;
            }
        }

        private void ServiceTypeSelectionList_SelectionChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            // During editing the grid selection is ignored so the form keeps the object being
            // edited.
            if (!this.EditMode)
            {
                this.CurrentType = (ServiceType)this.ServiceTypeSelectionList.SelectedDataItem;
            }
        }
        #endregion

        private void ButtonCopyType_Click(object sender, RoutedEventArgs e)
        {
            this.CopyService();

        }

        private void CopyService()
        {
            // The copy gets ID 0 so saving creates a new type, and an empty name, which save
            // rejects until a name is entered.
            ServiceType nst = new ServiceType(this.CurrentType)
            {
                ServiceTypeID = 0,
                Name = "",
                Description = ""
            };

            DataModel.Instance.SelectedServiceType = null;
            this.CurrentType = nst;
            this.EditMode = true;
        }

        private void ServiceTypeSelectionList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when no row is selected.
            if (this.ServiceTypeSelectionList?.SelectedDataItem == null) return;

            ServiceType selected = (ServiceType)this.ServiceTypeSelectionList.SelectedDataItem;
            this.CurrentType = Model.Instance.Client.GetServiceType(selected.ServiceTypeID, true);
            // Edit mode is entered only if the client returned a type.
            if (this.CurrentType != null)
            {
                this.EditMode = true;
            }
        }

        private void MI_Copy_Click(object sender, RoutedEventArgs e)
        {
            this.CopyService();
        }

        private void MI_Delete_Click(object sender, RoutedEventArgs e)
        {
            this.DelService();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Copy and delete in the context menu act on the current type, so they are enabled
            // only while a row is selected.
            var selected = this.ServiceTypeSelectionList.SelectedDataItem != null;
            this.MI_Copy.IsEnabled = selected;
            this.MI_Delete.IsEnabled = selected;
        }
        #region Search
        public string SearchText
        {
            get { return (string)this.GetValue(SearchTextProperty); }
            set { this.SetValue(SearchTextProperty, value); }
        }
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(ServiceTypePage),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(SearchTextChangedStatic)));

        private static void SearchTextChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ServiceTypePage)d).SearchTextChanged();

        private string _SearchText = null;
        private DeferredAction deferredAction = null;

        private void SearchTextChanged()
        {
            // The filter reads this field, not the dependency property.
            this._SearchText = SearchText;
            // A single DeferredAction is created on first use and reused for every later change.
            if (this.deferredAction == null)
            {
                this.deferredAction = DeferredAction.Create(
                    () =>
                    {
                        this.view.Refresh();
                    });
            }
            // Each change schedules the view refresh 250 ms later instead of refreshing at once.
            this.deferredAction.Defer(TimeSpan.FromMilliseconds(250));
        }

        private bool ServiceTypeFilter(object item)
        {
            // Items that are not a ServiceType are hidden.
            ServiceType t = item as ServiceType;
            if (t != null)
            {
                return this.ServiceTypeCurrentlyShown(t);
            }
            return false;
        }

        public bool ServiceTypeCurrentlyShown(ServiceType type)
        {
            if (type == null)
                return false;
            string searchtext = this._SearchText;
            // A null, empty or whitespace-only search shows every type.
            if (string.IsNullOrWhiteSpace(searchtext))
                return true;
            // The grid's cell values for the row are joined with spaces, so values "Oil" and
            // "Change" give "Oil Change", and that text is matched against the search text.
            string sourcevalue = string.Join(" ", this.ServiceTypeSelectionList.GetRowValues(type));
            return Common.SearchCompare(searchtext, sourcevalue);
        }

        #endregion
        #region Copy Data
        private void MI_CopyAll_Click(object sender, RoutedEventArgs e)
        {
            // Both copy actions go through the grid; CopyAll takes every row and CopySelected only
            // the selected ones.
            this.ServiceTypeSelectionList.CopyAll();
        }

        private void MI_CopySelected_Click(object sender, RoutedEventArgs e)
        {
            this.ServiceTypeSelectionList.CopySelected();
        }
        #endregion
    }
}
