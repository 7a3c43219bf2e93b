/*
 * Dialog for entering one attribute value. The window holds an Attribute and an AttributeType as
 * dependency properties, and assigning AttributeType drives the layout. Its change callback shows
 * the editor that fits the type's data type and value format and hides the others. For
 * entity-valued types it also fills the entity picker from the matching model list. Set Attribute
 * before AttributeType, because the entity fallback reads Attribute inside that callback. OK and
 * Cancel only set DialogResult and neither reads nor checks the editors.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using System.Linq;

namespace WPF_Smart.Controls
{
	/// <summary>
	/// Interaction logic for AddAttributeValueWindow.xaml
	/// </summary>
	public partial class AddAttributeValueWindow
	{
		public AddAttributeValueWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Defaults to null. Nothing in this class reacts when it changes, but the AttributeType
		/// callback reads its EntityAttribute when no model list matches the entity type.
		/// </summary>
		public static readonly DependencyProperty AttributeProperty = 
			DependencyProperty.Register("Attribute", typeof(ElneRel.SmartDispo.BusinessObjects.Attribute), typeof(AddAttributeValueWindow), new PropertyMetadata(null));
		public ElneRel.SmartDispo.BusinessObjects.Attribute Attribute
		{
			get { return (ElneRel.SmartDispo.BusinessObjects.Attribute)GetValue(AttributeProperty); }
			set { SetValue(AttributeProperty, value); }
		}

		public static readonly DependencyProperty AttributeTypeProperty =
			DependencyProperty.Register("AttributeType", typeof(ElneRel.SmartDispo.BusinessObjects.AttributeType), typeof(AddAttributeValueWindow), new PropertyMetadata(null, (o, e) =>
			{
				AddAttributeValueWindow aavw = o as AddAttributeValueWindow;
				// A null type leaves every editor's visibility as it was.
				if (e.NewValue != null)
				{
					ElneRel.SmartDispo.BusinessObjects.AttributeType at = e.NewValue as ElneRel.SmartDispo.BusinessObjects.AttributeType;
                    // Date and date-time editors share the DateTime data types and are told apart
                    // by ValueFormat: adtDateTime with avfDate shows only dpDate, and with
                    // avfDateTime only dtDateTime. Single and List variants of each data type are
                    // treated alike throughout.
                    aavw.dpDate.Visibility = ((at.DataType == AttributeDataTypes.adtDateTime || at.DataType == AttributeDataTypes.adtDateTimeList) && at.ValueFormat == AttributeValueFormats.avfDate) ? Visibility.Visible : Visibility.Collapsed;
                    aavw.dtDateTime.Visibility = ((at.DataType == AttributeDataTypes.adtDateTime || at.DataType == AttributeDataTypes.adtDateTimeList) && at.ValueFormat == AttributeValueFormats.avfDateTime) ? Visibility.Visible : Visibility.Collapsed;
                    aavw.tbDouble.Visibility = (at.DataType == AttributeDataTypes.adtDouble || at.DataType == AttributeDataTypes.adtDoubleList) ? Visibility.Visible : Visibility.Collapsed;
                    aavw.tbText.Visibility = (at.DataType == AttributeDataTypes.adtText || at.DataType == AttributeDataTypes.adtTextList) ? Visibility.Visible : Visibility.Collapsed;
                    // Integer types split the same way: avfBoolean shows the check box and
                    // avfInteger shows the numeric box. An integer type with any other format
                    // leaves both hidden, so no editor appears.
                    aavw.cbBool.Visibility = ((at.DataType == AttributeDataTypes.adtInteger || at.DataType == AttributeDataTypes.adtIntegerList) && at.ValueFormat == AttributeValueFormats.avfBoolean) ? Visibility.Visible : Visibility.Collapsed;
                    aavw.tbInt.Visibility = ((at.DataType == AttributeDataTypes.adtInteger || at.DataType == AttributeDataTypes.adtIntegerList) && at.ValueFormat == AttributeValueFormats.avfInteger) ? Visibility.Visible : Visibility.Collapsed;
                    aavw.cbEntity.Visibility = (at.DataType == AttributeDataTypes.adtEntity || at.DataType == AttributeDataTypes.adtEntityList) ? Visibility.Visible : Visibility.Collapsed;

                    if (at.DataType == AttributeDataTypes.adtEntity || at.DataType == AttributeDataTypes.adtEntityList)
                    {
                        List<EntityBase> rootList = null;

                        // Picks the candidate list from the model collection for the entity type.
                        // Each branch builds a new List<EntityBase> through Cast and ToList, so
                        // later changes to the model collection do not reach the picker.
                        switch (at.DataEntityType)
                        {
                            case EntityTypes.etAsset:
                                rootList = Model.Instance.AssetList.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etAssetType:
                                rootList = Model.Instance.AssetTypes.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etAttributeGroup:
                                rootList = Model.Instance.AttributeGroups.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etAttributeType:
                                rootList = Model.Instance.AttributeTypes.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etConfiguration:
                                rootList = Model.Instance.Configurations.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etDelivery:
                                rootList = Model.Instance.DeliveryList.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etLocation:
                                rootList = Model.Instance.LocationList.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etOrder:
                                rootList = Model.Instance.OrderList.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etTracker:
                                rootList = Model.Instance.TrackerList.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etTrackerType:
                                rootList = Model.Instance.TrackerTypes.Cast<EntityBase>().ToList();
                                break;
                            case EntityTypes.etUser:
                                // Users come from DataModel rather than Model, and this is the
                                // only list that is filtered: archived and read-only users are
                                // left out.
                                rootList = DataModel.Instance.UserList.Cast<EntityBase>().Where(a => !a.IsArchived && !a.IsReadonly).ToList();
                                break;
                            case EntityTypes.etUserGroup:
                                rootList = DataModel.Instance.UserGroupList.Cast<EntityBase>().ToList();
                                break;
                        }
                        // Entity types without a case above leave rootList null. The picker then
                        // offers only the attribute's current EntityAttribute, or nothing if it
                        // has none. This path reads Attribute, so Attribute must already be set.
                        if (rootList == null)
                        {
                            rootList = new List<EntityBase>();
                            if (aavw.Attribute.EntityAttribute != null)
                                rootList.Add(aavw.Attribute.EntityAttribute);
                        }

                        aavw.cbEntity.Items = rootList;
                    }
				}

            }));
		public ElneRel.SmartDispo.BusinessObjects.AttributeType AttributeType
		{
			get { return (ElneRel.SmartDispo.BusinessObjects.AttributeType)GetValue(AttributeTypeProperty); }
			set { SetValue(AttributeTypeProperty, value); }
		}

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it and makes ShowDialog
        /// return false.
        /// </summary>
        void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        
        /// <summary>
        /// Closes a window opened with ShowDialog and makes ShowDialog return true. No editor value
        /// is checked first.
        /// </summary>
        void BtOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

    }
}
