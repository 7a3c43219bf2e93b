/*
 * Hosts an editor for one ServiceType_Condition held in a dependency property, so a parent view
 * can supply the condition through data binding. Both click handlers act on that bound condition:
 * one clears its current attribute type, and the other shows a message box listing its fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;


using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für ServiceTypeConditionForm.xaml
    /// </summary>
    public partial class ServiceTypeConditionForm : UserControl
    {
        /// <summary>
        /// The property is registered with a null default, so the control holds no condition until
        /// one is set or bound.
        /// </summary>
        public static readonly DependencyProperty CurrentConditionProperty =
                        DependencyProperty.Register("CurrentCondition", typeof(ServiceType_Condition), typeof(ServiceTypeConditionForm), new PropertyMetadata(null));
        

        public ServiceTypeConditionForm()
        {
            // Loads the XAML-defined content; it must run before any element declared there is
            // used.
            InitializeComponent();
        }

        /// <summary>
        /// Reads and writes go through GetValue and SetValue, so bindings and code see the same
        /// value.
        /// </summary>
        public ServiceType_Condition CurrentCondition
        {
            get { return (ServiceType_Condition)GetValue(CurrentConditionProperty); }
            set { SetValue(CurrentConditionProperty, value); }
        }


        #region Events
        private void ButtonClearAttrib_Click(object sender, RoutedEventArgs e)
        {
            // Only the current attribute type id is cleared, while the base attribute id is kept;
            // CurrentCondition must already be set.
            CurrentCondition.CurrentAttributeTypeID = null;
        }

        private void DebugInfo_Click(object sender, RoutedEventArgs e)
        {
            // Builds one "name : value" line per condition field, joined with Environment.NewLine,
            // and shows them in a modal box; BaseConstValue and BaseConstDate appear under the
            // labels ConstValue and ConstDate.
            MessageBox.Show("SourceType : " + CurrentCondition.SourceType.ToString() + Environment.NewLine
                            + "ConditionType : " + CurrentCondition.ConditionType.ToString() + Environment.NewLine
                            + "BaseAttributeTypeID : " + CurrentCondition.BaseAttributeTypeID.ToString() + Environment.NewLine
                            + "CurrentAttributeTypeID : " + CurrentCondition.CurrentAttributeTypeID.ToString() + Environment.NewLine
                            + "ThresholdType : " + CurrentCondition.ThresholdType.ToString() + Environment.NewLine
                            + "ThresholdValue : " + CurrentCondition.ThresholdValue.ToString() + Environment.NewLine
                            + "Intervall : " + CurrentCondition.Intervall.ToString() + Environment.NewLine
                            + "IntervallUnit : " + CurrentCondition.IntervallUnit.ToString() + Environment.NewLine
                            + "ConstValue : " + CurrentCondition.BaseConstValue.ToString() + Environment.NewLine
                            + "ConstDate : " + CurrentCondition.BaseConstDate.ToString() + Environment.NewLine
                            + "ComparisonMethod : " + CurrentCondition.ComparisonMethod.ToString());
        }

        #endregion
    }
}
