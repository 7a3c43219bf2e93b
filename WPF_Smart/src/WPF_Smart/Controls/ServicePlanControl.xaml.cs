/*
 * Builds a list of plan elements from the service plans of the asset types bound to CurrentTypes,
 * merging services that share a ServiceTypeID and counting how many types use each one. Assigning
 * CurrentTypes triggers UpdatePlanElements through the property-changed callback, which replaces
 * the whole PlanElements collection. GetCurrentPlan, DelService and AddNewService then read or
 * change that collection in place. Selection in the list is mirrored into SelectedService and
 * AnythingSelected, and the combo box handler swaps an element's service type using the element
 * stored in the box's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.ComponentModel;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for ServicePlanControl.xaml
    /// </summary>
    public partial class ServicePlanControl : UserControl
    {
        /// <summary>
        /// Number of asset types counted by the last UpdatePlanElements; AddNewService uses it so a
        /// manually added service counts as used by every current type.
        /// </summary>
        private int numTypesTotal;

        public ServicePlanControl()
        {
            InitializeComponent();
        }

        public ObservableCollection<PlanElements> PlanElements
        {
            get { return (ObservableCollection<PlanElements>)GetValue(PlanElementsProperty); }
            set {  SetValue(PlanElementsProperty, value);
                }
        }
        /// <summary>
        /// Defaults to null, so GetCurrentPlan, DelService and AddNewService need it set first,
        /// either by UpdatePlanElements or by a binding.
        /// </summary>
        public static readonly DependencyProperty PlanElementsProperty = DependencyProperty.Register("PlanElements",
            typeof(ObservableCollection<PlanElements>), typeof(ServicePlanControl), new PropertyMetadata(null));

        public List<AssetType> CurrentTypes
        {
            get { return (List<AssetType>)GetValue(CurrentTypesProperty); }
            set {  SetValue(CurrentTypesProperty, value);
              }
        }
        /// <summary>
        /// The callback fires only when a different list is assigned; adding to or removing from
        /// the same list instance does not rebuild the plan.
        /// </summary>
        public static readonly DependencyProperty CurrentTypesProperty = DependencyProperty.Register("CurrentTypes", typeof(List<AssetType>),
           typeof(ServicePlanControl), new PropertyMetadata(new List<AssetType>(),
               new PropertyChangedCallback(CurrentTypesChanged)));

        private static void CurrentTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServicePlanControl)d).UpdatePlanElements();
        }

        /// <summary>
        /// Example: type A plans services 1 and 2 and type B plans service 2, which gives element 1
        /// with numtypes 1, element 2 with numtypes 2, and numTypesTotal 2.
        /// </summary>
        public void UpdatePlanElements()
        {
            ObservableCollection<PlanElements> newelements = new ObservableCollection<PlanElements>();
            numTypesTotal = CurrentTypes.Count();
                
                foreach (AssetType assettype in CurrentTypes)
                {
                    foreach (AssetType_Serviceplan service in assettype.ServicePlan)
                    {
                        bool found = false;
                        // Linear search over the elements built so far, so each service type ID
                        // appears at most once in the result.
                        foreach (PlanElements e in newelements)
                        {
                            if (e.plan.ServiceTypeID == service.ServiceTypeID)
                            {
                                found = true;
                                e.numtypes += 1;
                                break;
                            }
                        }
                        if (!found)
                        {
                            PlanElements ne = new PlanElements();
                            // The element holds the ServiceType looked up by ID, and numassets
                            // always starts at 0 here.
                            ne.plan = DataModel.Instance.ServiceTypeList.Get(service.ServiceTypeID);
                            ne.numtypes = 1;
                            ne.numassets = 0;
                            newelements.Add(ne);
                        }
                    }
                }

                // A new collection is assigned rather than the old one cleared, so the dependency
                // property reports a change to anything bound to it.
                PlanElements = newelements;
            
        }

        public List<ServiceType> GetCurrentPlan()
        {
            List<ServiceType> result = new List<ServiceType>();
            foreach (PlanElements e in PlanElements)
            {
                result.Add(e.plan);
            }
            return result;
        }
        public void DelService(ServiceType type)
        {
            foreach (PlanElements e in PlanElements)
            {
                if (e.plan.ServiceTypeID == type.ServiceTypeID)
                {
                    // The break is required because the loop would fail on its next step after the
                    // collection it enumerates has been changed; only the first matching element
                    // is removed.
                    PlanElements.Remove(e);
                    break;
                }
            }
        }
        public void AddNewService()
        {
            PlanElements ne = new PlanElements();
            // Starts with a default ServiceType, which the combo box handler can later replace
            // with a chosen one.
            ne.plan = new ServiceType();
            ne.numtypes = numTypesTotal;
            PlanElements.Add(ne);
        }

        public ServiceType SelectedService
        {
            get { return (ServiceType)GetValue(SelectedServiceProperty); }
            set { SetValue(SelectedServiceProperty, value); }
        }
        public static readonly DependencyProperty SelectedServiceProperty = DependencyProperty.Register("SelectedService",
          typeof(ServiceType), typeof(ServicePlanControl), new PropertyMetadata(null));

        public void Refresh()
        {
            // Regenerates the displayed items so that changes made directly to element fields,
            // such as the plan set by the combo box handler, are shown.
            ServiceList.Items.Refresh();
        }

        private void ComboBoxField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
        }
        private void ServiceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ServiceList.SelectedItem == null)
            {
                SelectedService = null;
            }
            else
            {
                // Assumes every list item is a PlanElements; an element whose plan is null clears
                // SelectedService.
                ServiceType e2 = ((PlanElements)ServiceList.SelectedItem).plan;
                if(e2 == null)
                {
                    SelectedService = null;
                }
                else
                {
                    SelectedService = e2;
                }
            }
            // Based on SelectedIndex, so it stays true even when the selected element has no plan.
            AnythingSelected = ServiceList.SelectedIndex >= 0;

        }

        public bool AnythingSelected
        {
            get { return (bool)GetValue(AnythingSelectedProperty); }
            set { SetValue(AnythingSelectedProperty, value); }
        }
        public static readonly DependencyProperty AnythingSelectedProperty = DependencyProperty.Register("AnythingSelected",
            typeof(bool), typeof(ServicePlanControl), new PropertyMetadata(false));

        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }
        public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register("EditMode",
            typeof(bool), typeof(ServicePlanControl), new PropertyMetadata(false));

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                ComboBox box = sender as ComboBox;
                if (box != null && 
                    box.SelectedItem != null  && 
                    box.SelectedItem is ServiceType &&
                    box.Tag != null)
                {
                    // The Tag must hold the row's PlanElements, and only ServiceType selections
                    // are applied; any other combination leaves the element unchanged.
                    PlanElements elem = box.Tag as PlanElements;
                    if (elem != null)
                    {
                        elem.plan = (ServiceType)box.SelectedItem;
                    }
                }
            }
        }

        
    }
}
