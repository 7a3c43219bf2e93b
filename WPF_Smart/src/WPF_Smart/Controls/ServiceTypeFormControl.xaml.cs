/*
 * A WPF user control for editing one ServiceType: its name, the forms assigned to it in a grid and
 * its list of trigger conditions. Whenever CurrentType is replaced, and also on load and on each
 * name edit, CheckName colours the name box pink if the name is empty or is already used by
 * another service type. Before a form row is edited, SelectableForms is rebuilt from the model's
 * form list, leaving out forms the type already uses. The add and delete buttons change
 * CurrentType.Conditions directly and then refresh the list view.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaction logic for ServicetypeFormControl.xaml
    /// </summary>
    public partial class ServiceTypeFormControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of <see cref="ServiceTypeFormControl"/>.
        /// </summary>
        public ServiceTypeFormControl()
        {    
            InitializeComponent();
        }

        /// <summary>
        /// Its change callback runs TypeChanged, so switching to another service type re-checks the
        /// name and refreshes both bound lists.
        /// </summary>
        public static readonly DependencyProperty CurrentTypeProperty = DependencyProperty.Register(
            "CurrentType", typeof(ServiceType), typeof(ServiceTypeFormControl),
            new PropertyMetadata(null, TypeChanged));

        public ServiceType CurrentType
        {
            get { return (ServiceType)GetValue(CurrentTypeProperty); }
            set { SetValue(CurrentTypeProperty, value); }
        }

        public static readonly DependencyProperty SelectableFormsProperty = DependencyProperty.Register(
            "SelectableForms", typeof(List<Form>), typeof(ServiceTypeFormControl),
            new PropertyMetadata(null));

        public List<Form> SelectableForms
        {
            get { return (List<Form>)GetValue(SelectableFormsProperty); }
            set { SetValue(SelectableFormsProperty, value); }
        }

        /// <param name="d">Type: System.Windows.DependencyObject</param>
        /// <param name="e">Type: System.Windows.DependencyPropertyChangedEventArgs</param>
        private static void TypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this control type, so this cast holds.
            ServiceTypeFormControl tfc = (ServiceTypeFormControl)d;
            tfc.CheckName();
            tfc.ConditionListview.Items.Refresh();
            tfc.ServiceKindCombo.Items.Refresh();
        }

        private void DataGrid_BeginningEdit(object sender, System.Windows.Controls.DataGridBeginningEditEventArgs e)
        {
            // Row items that are not ServiceType_Forms leave the selectable list as it was.
            ServiceType_Forms stf = e.Row.Item as ServiceType_Forms;
            if (stf != null)
            {
                // Passing the row's own form keeps it selectable while that row is being edited.
                this.UpdateSelectableForms(stf.Form);
            }
        }

        private void UpdateSelectableForms(Form currentValue)
        {
            // ToList gives a fresh list, so removals below do not touch the model's collection.
            List<Form> availableForms = Model.Instance.ServiceFormList.ToList();

            if (this.CurrentType != null && this.CurrentType.Forms != null)
            {
                foreach (ServiceType_Forms sForm in this.CurrentType.Forms)
                {
                    foreach (Form form in availableForms)
                    {
                        // For each assigned form, the first matching available form is removed,
                        // unless it is the form of the row being edited. Example: available A, B,
                        // C; the type uses A and B; editing the row holding B leaves B and C.
                        if (currentValue == null || form.FormID != currentValue.FormID)
                        {
                            if (form.FormID == sForm.FormID)
                            {
                                availableForms.Remove(form);
                                // The break is needed because the list was just changed inside its
                                // own foreach, and continuing would throw.
                                break;
                            }
                        }
                    }
                }
            }

            // Sorted by name, so the choices appear alphabetically.
            availableForms.Sort((a, b) => a.Name.CompareTo(b.Name));
            this.SelectableForms = availableForms;
        }

        #region EditMode Property

        public bool EditMode
        {
            get { return (bool)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }



        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register(nameof(EditMode), typeof(bool), typeof(ServiceTypeFormControl),
            new PropertyMetadata(false));
        #endregion


        private void AddConditionButton_Click(object sender, RoutedEventArgs e)
        {
            // CurrentType and its Conditions are not null-checked here, unlike the delete handler;
            // a new trigger defaults to a date with interval, counted from the creation date, with
            // a threshold value of 30.
            this.CurrentType.Conditions.Add(new ServiceType_Condition()
            {
                Mode = ServiceTypeConditionModes.DateWithIntervall,
                SourceType = ConditionSourceType.csCreatedAt,
                ConditionType = ConditionTypes.ctTime,
                ThresholdType = ThresholdTypes.ttValue,
                ThresholdValue = 30,
            });
            // Refresh re-reads the items so the added condition appears in the list.
            ConditionListview.Items.Refresh();
        }

        private void CheckName()
        {
            if (this.CurrentType == null)
            {
                return;
            }
            // A null name leaves the background unchanged, while an empty name marks it as
            // invalid.
            if (this.CurrentType.Name == null)
            {
                return;
            }

            bool nameOk = this.CurrentType.Name.Length > 0;
            foreach (ServiceType st in Model.Instance.ServiceTypeList)
            {
                if (st.ServiceTypeID != this.CurrentType.ServiceTypeID)
                {
                    // The comparison ignores case: "Oil" clashes with "oil" on another type. The
                    // same type is skipped by matching its ID, so it does not clash with itself.
                    if (st.Name.ToLower().CompareTo(this.CurrentType.Name.ToLower()) == 0)
                    {
                        nameOk = false;
                    }
                }
            }

            this.NameTextbox.Background = new System.Windows.Media.SolidColorBrush(nameOk ? System.Windows.Media.Colors.White : System.Windows.Media.Colors.LightPink);
        }
        private void NameTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.CheckName();
        }

        private void Servicetypeformcontrol_Loaded(object sender, RoutedEventArgs e)
        {
            this.CheckName();
        }

        /// <summary>
        /// The selected trigger is shown in the condition form below the list.
        /// </summary>
        private void ConditionListview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast gives null when nothing is selected, which clears the condition form.
            ConditionForm.CurrentCondition = ConditionListview.SelectedItem as ServiceType_Condition;
        }

        private void DelConditionButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentType == null)
            {
                return;
            }
            if (this.CurrentType.Conditions == null)
            {
                return;
            }

            Button button = sender as Button;
            if (button != null)
            {
                // Each delete button's Tag carries the condition of its own row.
                ServiceType_Condition remove = button.Tag as ServiceType_Condition;
                if (remove != null)
                {
                    this.CurrentType.Conditions.Remove(remove);
                    ConditionListview.Items.Refresh();
                }
            }
        }
    }
}
