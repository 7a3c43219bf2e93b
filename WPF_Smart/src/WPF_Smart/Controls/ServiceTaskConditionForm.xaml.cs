/*
 * Edits one service task condition in a WPF form and keeps derived display properties in step with
 * it. Assigning CurrentCondition, or an edit that fires the text or date handlers, runs
 * ConditionChangedIntern. That method clears and re-derives TargetDate and TargetValue from the
 * condition's base values plus its service type interval, sets ShowDateTime, and selects the
 * matching entry of AttributeTypesList. The list is filled in the constructor with the asset
 * attribute types from Model.Instance. Choosing an entry writes its ID back into the condition
 * through SourceChanged and UpdateSource, and UpdateValue then shows that attribute's current
 * value on the condition's asset as CurrentValue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für ServiceTaskConditionForm.xaml
    /// </summary>
    public partial class ServiceTaskConditionForm : UserControl
    {
        /// <summary>
        /// Builds the selectable attribute list once per control; nothing shown here rebuilds it
        /// when the model's attribute types change later.
        /// </summary>
        public ServiceTaskConditionForm()
        {
            this.InitializeComponent();

            this.UpdateList();
        }

        /// <summary>
        /// Bindable condition being edited; a new value that differs from the old one triggers
        /// ConditionChanged, which recomputes every derived property.
        /// </summary>
        public ServiceTask_Condition CurrentCondition
        {
            get { return (ServiceTask_Condition)this.GetValue(CurrentConditionProperty); }
            set { this.SetValue(CurrentConditionProperty, value); }
        }

        private static void ConditionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTaskConditionForm) d).ConditionChangedIntern();
        }

        /// <summary>
        /// Registered with a null default and ConditionChanged as its change callback, so the
        /// control starts with no condition and nothing derived.
        /// </summary>
        public static readonly DependencyProperty CurrentConditionProperty =
            DependencyProperty.Register("CurrentCondition", typeof(ServiceTask_Condition), typeof(ServiceTaskConditionForm), new PropertyMetadata(null, ConditionChanged));

        /// <summary>
        /// Due date derived from the condition's BaseDate plus the interval; it is held only on the
        /// control and never written into the condition here.
        /// </summary>
        public DateTime? TargetDate
        {
            get { return (DateTime?)GetValue(TargetDateProperty); }
            set { SetValue(TargetDateProperty, value); }
        }

        /// <summary>
        /// Base value plus interval, for example BaseValue 1000 with Intervall 500 gives 1500; like
        /// TargetDate, it stays on the control.
        /// </summary>
        public double? TargetValue
        {
            get { return (double?)GetValue(TargetValueProperty); }
            set { SetValue(TargetValueProperty, value); }
        }

        /// <summary>
        /// Display text for the asset's current value of the selected attribute, or "-" when any
        /// link in the chain is missing.
        /// </summary>
        public string CurrentValue
        {
            get { return (string)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }    

        /// <summary>
        /// Runs on every condition change and edit, and is the only place where TargetDate,
        /// TargetValue and ShowDateTime are set.
        /// </summary>
        private void ConditionChangedIntern()
        {
            // Cleared first so that a condition without base data does not keep targets left over
            // from the previous one.
            TargetDate = null;
            TargetValue = null;
            this.ShowDateTime = false;

            if (this.CurrentCondition == null)
            {
                this.SelectedSourceAttribute = null;
                return;
            }

            if (
                (this.CurrentCondition != null)
                &&
                (this.CurrentCondition.ConditionType == ConditionTypes.ctTime)
                )
            {
                this.ShowDateTime = true;
            }
            else
            {
                this.ShowDateTime = false;
            }

            // Targets are derived only when the condition has a service type, because the interval
            // and its unit come from there.
            if(
                (CurrentCondition.ServiceType_Condition != null)
                )
            {
                // Any base date turns the date part on, even for conditions that are not ctTime.
                if (CurrentCondition.BaseDate != null)
                {
                    ShowDateTime = true;

                    DateTime Target = CurrentCondition.BaseDate.Value;

                    // Without an interval the target date equals BaseDate; a unit not listed in
                    // the switch also leaves it unchanged.
                    if (this.CurrentCondition.ServiceType_Condition.Intervall != null)
                    {
                        // Fractions are cut off per unit: 2.7 years adds 2 years, while 1.5 weeks
                        // becomes 10.5 days and then 10 whole days, so only weeks keep part of a
                        // fraction.
                        double addiv = this.CurrentCondition.ServiceType_Condition.Intervall.Value;

                        switch(CurrentCondition.ServiceType_Condition.IntervallUnit)
                        {
                            case IntervallUnits.iuYears:
                                Target = Target.AddYears((int)addiv);
                                break;

                            case IntervallUnits.iuMonths:
                                Target = Target.AddMonths((int)addiv);
                                break;

                            case IntervallUnits.iuWeeks:
                                Target = Target.AddDays(((int)(addiv * 7.0)));
                                break;

                            case IntervallUnits.iuDays:
                                Target = Target.AddDays((int)addiv);
                                break;

                            case IntervallUnits.iuHours:
                                Target = Target.AddHours((int)addiv);
                                break;

                        }

                    }

                    this.TargetDate = Target;
                }

                // TargetDate and TargetValue are computed independently, so a condition with both
                // base values gets both targets.
                if (CurrentCondition.BaseValue != null)
                {
                    this.TargetValue = CurrentCondition.BaseValue.Value;

                    if (this.CurrentCondition.ServiceType_Condition.Intervall != null)
                    {
                        double addiv = this.CurrentCondition.ServiceType_Condition.Intervall.Value;
                       
                        if (this.TargetValue != null)
                        {
                            this.TargetValue = this.TargetValue.Value + addiv;
                        }
                    }
                }
            }

            // With no stored attribute ID the selection is cleared; that runs SourceChanged only
            // when something was selected before.
            if(CurrentCondition.CurrentAttributeTypeID == null)
            {
                this.SelectedSourceAttribute = null;
                return;
            }

            // The first list entry with the stored ID wins. Setting it may run SourceChanged,
            // which writes the same ID back; the explicit UpdateValue covers the case where the
            // selection was unchanged and no callback ran.
            foreach(AttributeType att in this.AttributeTypesList)
            {
                if(att.AttributeTypeID == CurrentCondition.CurrentAttributeTypeID.Value)
                {
                    this.SelectedSourceAttribute = att;
                    this.UpdateValue();
                    return;
                }
            }

            // An ID not among the asset attribute types clears the selection, and if one was
            // selected before, SourceChanged then sets the condition's CurrentAttributeTypeID to
            // null.
            this.SelectedSourceAttribute = null;
        }

        /// <summary>
        /// Tells the XAML whether to show the date part: true for ctTime conditions or whenever a
        /// target date is computed.
        /// </summary>
        public bool ShowDateTime
        {
            get { return (bool)GetValue(ShowDateTimeProperty); }
            set { SetValue(ShowDateTimeProperty, value); }
        }    
        
        

        /// <summary>
        /// Attribute chosen in the list; changes to it flow back into the condition through
        /// SourceChanged.
        /// </summary>
        public AttributeType SelectedSourceAttribute
        {
            get { return (AttributeType)GetValue(SelectedSourceAttributeProperty); }
            set { SetValue(SelectedSourceAttributeProperty, value); }
        }

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ServiceTaskConditionForm)d).UpdateSource();
        }

        /// <summary>
        /// Mirrors the selection into CurrentAttributeTypeID; with no condition there is nothing to
        /// write, and CurrentValue is left as it is.
        /// </summary>
        private void UpdateSource()
        {
            if (this.CurrentCondition == null)
            {
                return;
            }

            if (this.SelectedSourceAttribute != null)
            {
                this.CurrentCondition.CurrentAttributeTypeID = this.SelectedSourceAttribute.AttributeTypeID;
            }
            else
            {
                this.CurrentCondition.CurrentAttributeTypeID = null;
            }

            // Runs after the ID above is written, so it reads the newly selected attribute.
            UpdateValue();
           
        }

        #region List

        /// <summary>
        /// Selectable attribute types, limited to those of entity type etAsset.
        /// </summary>
        public List<AttributeType> AttributeTypesList
        {
            get { return (List<AttributeType>)GetValue(AttributeTypesListProperty); }
            set { SetValue(AttributeTypesListProperty, value); }
        }

        public static readonly DependencyProperty SelectedSourceAttributeProperty =
            DependencyProperty.Register("SelectedSourceAttribute", typeof(AttributeType), typeof(ServiceTaskConditionForm), new PropertyMetadata(null, SourceChanged));
          

        public static readonly DependencyProperty AttributeTypesListProperty =
            DependencyProperty.Register("AttributeTypesList", typeof(List<AttributeType>), typeof(ServiceTaskConditionForm), new PropertyMetadata(new List<AttributeType>()));

        public static readonly DependencyProperty TargetDateProperty =
            DependencyProperty.Register("TargetDate", typeof(DateTime?), typeof(ServiceTaskConditionForm), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetValueProperty =
            DependencyProperty.Register("TargetValue", typeof(double?), typeof(ServiceTaskConditionForm), new PropertyMetadata(null));
        
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(string), typeof(ServiceTaskConditionForm), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowDateTimeProperty =
            DependencyProperty.Register("ShowDateTime", typeof(bool), typeof(ServiceTaskConditionForm), new PropertyMetadata(false));

        /// <summary>
        /// Assigns a fresh list before adding, so the instance filled here belongs to this control
        /// alone.
        /// </summary>
        private void UpdateList()
        {
            AttributeTypesList = new List<AttributeType>();

            foreach(AttributeType AT in Model.Instance.AttributeTypes)
            {
                if(AT.EntityType == EntityTypes.etAsset)
                {
                    AttributeTypesList.Add(AT);
                }
            }

            this.UpdateValue();
        }

        private void UpdateValue()
        {
            // Set first so that every early return below leaves the placeholder shown.
            CurrentValue = "-";

            if (this.CurrentCondition == null)
            {
                return;
            }

            if (this.CurrentCondition.ServiceTask  == null)
            {
                return;
            }

            var myAsset = this.CurrentCondition.ServiceTask.Asset;

            if(myAsset == null)
            {
                return;
            }

            // An ID of 0 counts as no attribute, the same as null.
            if (this.CurrentCondition.CurrentAttributeTypeID == null ||
                this.CurrentCondition.CurrentAttributeTypeID == 0)
            {
                return;
            }

            var myAttribute = myAsset.GetAttribute(this.CurrentCondition.CurrentAttributeTypeID.Value);

            if (myAttribute == null || !myAttribute.HasValue)
            {
                return;
            }     
            
            // Date attributes are shown as day.month.year hours:minutes; all other types go
            // through ValueAsDouble, formatted with the current culture.
            if(myAttribute.AttributeType.DataType == AttributeDataTypes.adtDateTime)
            {
                if(myAttribute.DateTimeAttribute != null)
                {
                    CurrentValue = string.Format("{0:dd.MM.yyyy HH:mm}", myAttribute.DateTimeAttribute);
                }                
            }
            else
            {
                if (myAttribute.ValueAsDouble != null)
                {
                    CurrentValue = myAttribute.ValueAsDouble.ToString();
                }
            }
        }

        #endregion

        /// <summary>
        /// Each text change re-runs ConditionChangedIntern, which also resets and re-derives the
        /// targets and re-selects the attribute.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ConditionChangedIntern();
        }

        /// <summary>
        /// Runs the same recomputation for changes coming from the date control.
        /// </summary>
        private void DateTimeControl_ValueChanged(object sender, RoutedEventArgs e)
        {
            this.ConditionChangedIntern();
        }

        /// <summary>
        /// Shows the condition's raw fields; a null nullable field appears as empty text after its
        /// label.
        /// </summary>
        private void DebugInfo_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("ConditionType : "+this.CurrentCondition.ConditionType.ToString()+Environment.NewLine+
                "BaseDate : "+ this.CurrentCondition.BaseDate.ToString() + Environment.NewLine +
                "BaseValue : " + this.CurrentCondition.BaseValue.ToString() + Environment.NewLine +
                "CurrentAttributeTypeID : " + this.CurrentCondition.CurrentAttributeTypeID.ToString() + Environment.NewLine +
                "TargetDate : " + this.CurrentCondition.TargetDate.ToString() + Environment.NewLine +
                "TargetValue : " + this.CurrentCondition.TargetValue.ToString() + Environment.NewLine +
                "ThresholdDate : " + this.CurrentCondition.ThresholdDate.ToString() + Environment.NewLine +
                "ThresholdValue : " + this.CurrentCondition.ThresholdValue.ToString()
                
                
                );
        }

        /// <summary>
        /// Copies the current value of the service type's base attribute from the asset into
        /// BaseValue; without a base attribute type nothing happens.
        /// </summary>
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            if(
                this.CurrentCondition.ServiceType_Condition.BaseAttributeType == null
                )
            {
                return;
            }

            foreach (var myAtt in this.CurrentCondition.ServiceTask.Asset.Attributes )
            {
                if(this.CurrentCondition.ServiceType_Condition.BaseAttributeTypeID == myAtt.AttributeTypeID)
                {
                    // Asks only before replacing a real base value: a null or 0 BaseValue, or one
                    // already equal to the asset value, is overwritten without a prompt. Example:
                    // BaseValue 1000 with asset value 1200 asks first; BaseValue 0 with 1200 just
                    // sets 1200.
                    if(
                        this.CurrentCondition.BaseValue != myAtt.ValueAsDouble &&
                        this.CurrentCondition.BaseValue != null &&
                        this.CurrentCondition.BaseValue != 0
                      )
                    {
                        var MSG = MessageBox.Show(
                                      (string)this.FindResource("Sicher"), (string)TryFindResource("Rueckfrage"),
                                      MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        // Only Yes overwrites; No and Cancel both keep the old base value.
                        if (MSG == MessageBoxResult.Yes)
                        {
                            this.CurrentCondition.BaseValue = myAtt.ValueAsDouble;
                        }
                    }
                    else
                    {
                        this.CurrentCondition.BaseValue = myAtt.ValueAsDouble;
                    }
                }
            }
        }
    }
}
