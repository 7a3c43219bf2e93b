/*
 * Chooses the content template for a field's selection control solely from its configured select
 * mode, mapping each of four modes to its own resource key. Any other mode, and any item that is
 * not a FormField, gets null.
 */
using ElneRel.SmartDispo.BusinessObjects;
using WWS.Common;

namespace OBMENO.SMART.Forms
{
    public class FormFieldSelectContentTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            System.Windows.FrameworkElement element = container as System.Windows.FrameworkElement;
            if ((element != null) && item != null)
            {
                if (item is FormField)
                {
                    FormField field = item as FormField;

                    // These are direct casts: a resource found under one of these keys that is not
                    // a DataTemplate throws, whereas a missing key gives null.
                    switch (field.ConfigObject.SelectMode)
                    {
                        case FormFieldConfigSelectMode.smSelect:
                            return (System.Windows.DataTemplate)element.TryFindResource("FormField_SelectField");

                        case FormFieldConfigSelectMode.smRadio:
                            return (System.Windows.DataTemplate)element.TryFindResource("FormField_RadioFields");

                        case FormFieldConfigSelectMode.smMultiSelect:
                            return (System.Windows.DataTemplate)element.TryFindResource("FormField_MultiSelect");

                        case FormFieldConfigSelectMode.smTristate:
                            return (System.Windows.DataTemplate)element.TryFindResource("FormField_TristateFields");
                    }

                }
            }

            // Reached for select modes without a case here, such as smEdit, and for null or
            // non-FormField items.
            return null;
        }
    }
}
