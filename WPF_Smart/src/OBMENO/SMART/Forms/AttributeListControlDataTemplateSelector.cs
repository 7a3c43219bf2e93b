/*
 * Picks a DataTemplate for a list-valued form field by combining the attribute's data type with
 * its value format, then looking the template up by key from the container element's resources.
 * Anonym attributes take their format from the field's config override, and all others take it
 * from the attribute type. Null is returned for a non-FrameworkElement container, for an item that
 * is not a FormField, for a non-list data type, or when the keyed resource is missing or is not a
 * DataTemplate.
 */
using System;
using ElneRel.SmartDispo.BusinessObjects;
using System.Windows;
using System.Windows.Controls;


namespace OBMENO.SMART.Forms
{
    public class AttributeListControlDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            if (element != null && item != null)
            {
                FormField m_FormField = item as FormField;

                if (m_FormField != null)
                {
                    // it's a simple attribute
                    AttributeType attributeType = m_FormField.AttributeType;


                    AttributeDataTypes dataType = AttributeDataTypes.adtText;
                    AttributeValueFormats valueFormat = AttributeValueFormats.avfNotSet;

                    

                    if (attributeType.IsAnonym)
                    {
                        dataType = attributeType.DataType;

                        // A null override maps to avfNotSet, so an anonym adtIntegerList field
                        // without an override gets "IntegerListAttributeTemplate" rather than the
                        // _Bool variant.
                        valueFormat = m_FormField.ConfigObject.ValueFormatOverride == null ? AttributeValueFormats.avfNotSet : (AttributeValueFormats)m_FormField.ConfigObject.ValueFormatOverride;
                    }
                    else
                    {
                        dataType = attributeType.DataType;

                        valueFormat = attributeType.ValueFormat;
                    }

                    // Only the five list types have cases. Any other type, such as adtText, leaves
                    // the switch and ends at the final return null.
                    switch (dataType)
                    {
                        case AttributeDataTypes.adtDateTimeList:
                            // Only avfDate selects the _Date variant; every other format,
                            // including avfNotSet, gets the generic list template.
                            if (valueFormat == AttributeValueFormats.avfDate)
                            {
                                // TryFindResource walks the element and its ancestors up to
                                // application resources and returns null for a missing key. The
                                // as-cast also yields null when the found resource is not a
                                // DataTemplate.
                                return element.TryFindResource("DateTimeListAttributeTemplate_Date") as DataTemplate;
                            }
                            else
                            {
                                return element.TryFindResource("DateTimeListAttributeTemplate") as DataTemplate;
                            }
                        case AttributeDataTypes.adtDoubleList:
                            return element.TryFindResource("DoubleListAttributeTemplate") as DataTemplate;
                        case AttributeDataTypes.adtEntityList:
                            return element.TryFindResource("EntityListAttributeTemplate") as DataTemplate;
                        case AttributeDataTypes.adtIntegerList:

                            if (valueFormat == AttributeValueFormats.avfBoolean)
                            {
                                return element.TryFindResource("IntegerListAttributeTemplate_Bool") as DataTemplate;
                            }
                            else
                            {
                                return element.TryFindResource("IntegerListAttributeTemplate") as DataTemplate;
                            }
                        case AttributeDataTypes.adtTextList:
                            return element.TryFindResource("StringListAttributeTemplate") as DataTemplate;
                    }
                }
            }

            return null;
        }
    }
}
