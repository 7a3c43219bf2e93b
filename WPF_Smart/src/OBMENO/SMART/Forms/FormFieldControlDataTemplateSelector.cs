/*
 * Picks the WPF data template that renders one form field in the form viewer by looking up a
 * resource key from the container element. Container and static-text fields are decided first from
 * the field's config. After that, the attribute's data type chooses a family of templates, and the
 * select mode or value format picks one within it. Anonymous attribute types take their value
 * format and sub-entity type from the field config overrides rather than from the type itself.
 * Items that are not a FormField, and data types no branch matches, end on the invalid template.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using WWS.Common;

namespace OBMENO.SMART.Forms
{
    public class FormFieldControlDataTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // The container is the root of the resource lookup. TryFindResource searches from it
            // up the element tree and into application resources, and returns null rather than
            // throwing when a key is missing.
            System.Windows.FrameworkElement element = container as System.Windows.FrameworkElement;
            if ((element != null) && item != null)
            {
                if (item is FormField)
                {
                    FormField field = item as FormField;

                    // Order matters here: a container field gets the field-set template even if it
                    // also has an attribute type, and static text takes precedence over any data
                    // type.
                    if (field.IsContainer)
                    {
                        return element.TryFindResource(@"FormViewerFieldSet") as System.Windows.DataTemplate;
                    }
                    else if (field.ConfigObject.ContainerType == FormFieldConfigContainerType.ctStaticText)
                    {
                        return element.TryFindResource(@"FormViewerField_StaticText") as System.Windows.DataTemplate;
                    }
                    else if (field.AttributeType != null)
                    {
                        AttributeType attType = field.AttributeType;
                        // For an anonymous type, a missing override becomes avfNotSet, so the
                        // later date and boolean format checks fail. For example, an anonymous
                        // DateTime field with no override gets the date-and-time template, not the
                        // date-only one.
                        AttributeValueFormats valueFormat = attType.IsAnonym ? (field.ConfigObject.ValueFormatOverride ?? AttributeValueFormats.avfNotSet) : attType.ValueFormat;
                        // Anonymous types can leave this null, and a null sub-entity type sends
                        // entity fields to the plain entity template rather than the file
                        // templates.
                        EntityTypes? subEntityType = attType.IsAnonym ? field.ConfigObject.DataEntityTypeOverride : attType.DataEntityType;

                        if (attType.DataType == AttributeDataTypes.adtDateTime)
                        {
                            // Only avfDate selects the date-only template; every other format,
                            // including avfNotSet, gets the combined date-and-time template.
                            return element.TryFindResource(valueFormat == AttributeValueFormats.avfDate ? @"FormViewerField_DateTime_Date" : @"FormViewerField_DateTime_DateTime") as System.Windows.DataTemplate;
                        }
                        else if (attType.DataType == AttributeDataTypes.adtDouble)
                        {
                            // Double fields use the choice template only in smSelect mode; any
                            // other mode, such as smRadio, still shows the numeric editor.
                            if (field.ConfigObject.SelectMode == FormFieldConfigSelectMode.smSelect)
                            {
                                return element.TryFindResource(@"FormViewerField_SelectRadioMulti") as System.Windows.DataTemplate;
                            }
                            else
                            {
                                return element.TryFindResource(@"FormViewerField_Double") as System.Windows.DataTemplate;
                            }
                        }
                        else if (attType.DataType == AttributeDataTypes.adtEntity)
                        {
                            // File references are separated from other entities, and the signature
                            // mode is honoured only for file-reference entities.
                            if (subEntityType.HasValue && subEntityType.Value == EntityTypes.etFileReference)
                            {
                                if (field.ConfigObject.SelectMode == FormFieldConfigSelectMode.emSignature)
                                {
                                    return element.TryFindResource(@"FormViewerField_Signature") as System.Windows.DataTemplate;
                                }
                                else
                                {
                                    return element.TryFindResource(@"FormViewerField_File") as System.Windows.DataTemplate;
                                }
                            }
                            else
                            {
                                return element.TryFindResource(@"FormViewerField_Entity") as System.Windows.DataTemplate;
                            }
                        }
                        else if (attType.DataType == AttributeDataTypes.adtInteger)
                        {
                            // The boolean format is checked before the select mode, so a
                            // boolean-formatted integer gets the boolean template whatever its
                            // mode.
                            if (valueFormat == AttributeValueFormats.avfBoolean)
                            {
                                return element.TryFindResource(@"FormViewerField_Boolean") as System.Windows.DataTemplate;
                            }
                            else if (field.ConfigObject.SelectMode != FormFieldConfigSelectMode.smEdit)
                            {
                                return element.TryFindResource(@"FormViewerField_SelectRadioMulti") as System.Windows.DataTemplate;
                            }
                            else
                            {
                                return element.TryFindResource(@"FormViewerField_Integer") as System.Windows.DataTemplate;
                            }
                        }
                        else if (attType.DataType == AttributeDataTypes.adtText)
                        {
                            if (field.ConfigObject.SelectMode == FormFieldConfigSelectMode.smSelect)
                            {
                                return element.TryFindResource(@"FormViewerField_SelectRadioMulti") as System.Windows.DataTemplate;
                            }
                            else
                            {
                                return element.TryFindResource(@"FormViewerField_Text") as System.Windows.DataTemplate;
                            }
                        }
                        else if (attType.DataType == AttributeDataTypes.adtIntegerList)
                        {
                            // Integer lists use the choice template only in smMultiSelect mode;
                            // every other mode uses the generic list template.
                            if (field.ConfigObject.SelectMode == FormFieldConfigSelectMode.smMultiSelect)
                            {
                                return element.TryFindResource(@"FormViewerField_SelectRadioMulti") as System.Windows.DataTemplate;
                            }
                            else
                            {
                                return element.TryFindResource(@"FormViewerField_List") as System.Windows.DataTemplate;
                            }
                        }
                        else if (attType.DataType == AttributeDataTypes.adtBooleanList ||
                            attType.DataType == AttributeDataTypes.adtDateTimeList ||
                            attType.DataType == AttributeDataTypes.adtDoubleList)
                        {
                            return element.TryFindResource(@"FormViewerField_List") as System.Windows.DataTemplate;
                        }
                        else if (attType.DataType == AttributeDataTypes.adtEntityList)
                        {
                            if (subEntityType.HasValue && subEntityType.Value == EntityTypes.etFileReference)
                            {
                                // emEditPicture has effect only for file-reference entity lists;
                                // other entity lists use the generic list template whatever their
                                // mode.
                                if (field.ConfigObject.SelectMode == FormFieldConfigSelectMode.emEditPicture)
                                {
                                    return element.TryFindResource(@"FormViewerField_EditPicture") as System.Windows.DataTemplate;
                                }
                                else
                                {
                                    return element.TryFindResource(@"FormViewerField_FileList") as System.Windows.DataTemplate;
                                }
                            }
                            else
                            {
                                return element.TryFindResource(@"FormViewerField_List") as System.Windows.DataTemplate;
                            }
                        }
                    }
                    else
                    {
                        // A field with no attribute type that is neither a container nor static
                        // text gets the dedicated no-type template.
                        return element.TryFindResource(@"FormViewerField_NoType") as System.Windows.DataTemplate;
                    }
                }
            }

            // Reached for null items, items that are not a FormField, and attribute data types
            // that no branch above matches.
            return element.TryFindResource(@"FormViewerField_Invalid") as System.Windows.DataTemplate;
        }
    }
}
