/*
 * A user control that takes a list of resource rights and a resource type, picks the right that
 * matches that type, loads the type's default access flags from the model and shows only the extra
 * toggles that apply to the picked right. A change to any of the three writable dependency
 * properties runs updateView. Setting ResourceRight inside updateView runs updateView once more;
 * that second pass picks the same right again, so setting the same value raises no further change
 * and the loop ends. The default flags are read-only dependency properties so that the XAML can
 * bind to them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// Interaktionslogik für RightControl.xaml
    /// </summary>
    public partial class RightControl : UserControl
    {

        /// <summary>
        /// Setting this from outside also runs updateView, which may replace it at once with the
        /// match found in ResourceRights.
        /// </summary>
        public static readonly DependencyProperty ResourceRightProperty = DependencyProperty.Register("ResourceRight", typeof(ResourceRights), typeof(RightControl), new PropertyMetadata(null,
            new PropertyChangedCallback((o, e) =>
            {
                (o as RightControl).updateView();
            })));

        /// <summary>
        /// The callback fires only when a new list is assigned; adding or removing items in the
        /// same list instance does not refresh the view.
        /// </summary>
        public static readonly DependencyProperty ResourceRightsProperty = DependencyProperty.Register("ResourceRights", typeof(List<ResourceRights>), typeof(RightControl), new PropertyMetadata(null,
        new PropertyChangedCallback((o, e) =>
        {
            (o as RightControl).updateView();
        })));

        /// <summary>
        /// Starts as rtNone, so until a type is set only a right of type rtNone can be picked
        /// from ResourceRights.
        /// </summary>
        public static readonly DependencyProperty ResourceTypeProperty = DependencyProperty.Register("ResourceType", typeof(ResourceTypes), typeof(RightControl), new PropertyMetadata(ResourceTypes.rtNone,
    new PropertyChangedCallback((o, e) =>
    {
        (o as RightControl).updateView();
    })));

        public ResourceRights ResourceRight
        {
            get { return (ResourceRights)GetValue(ResourceRightProperty); }
            set { SetValue(ResourceRightProperty, value); }
        }

        /// <summary>
        /// Runs on every change of ResourceRight, ResourceRights or ResourceType, and again when it
        /// sets ResourceRight itself.
        /// </summary>
        private void updateView()
        {
            if (ResourceRights != null) {
                // The first right whose type equals ResourceType wins. If no right matches, or the
                // list is null, ResourceRight keeps whatever value it had before.
                foreach (ResourceRights r in ResourceRights)
                {
                    if (r.ResourceType == ResourceType)
                    {
                        ResourceRight = r;
                        break;
                    }
                        
                }
            }

            // With no right the four defaults are not reset and keep their earlier values; once a
            // right exists, a missing type info sets all four to false.
            if (this.ResourceRight!= null)
            { 
            // The info is looked up by the control's ResourceType, not by the type of the picked
            // right.
            ResourceTypeInfo info = Model.Instance.getResourceTypeInfo(ResourceType);

                this.ReadRightDefault = info != null ? info.readaccess : false;
                this.WriteRightDefault = info != null ? info.writeaccess : false;
                this.CreateRightDefault = info != null ? info.createaccess : false;
                this.DeleteRightDefault = info != null ? info.deleteaccess : false;
            }

            // Each extra toggle belongs to one kind: attribute types, documents, assets (move and
            // lock), categories, service tasks, tracker timestamps. Delete shows for every kind
            // but users. With no right, all of these are collapsed.
            this.tbConfidentialAttributes.Visibility = this.ResourceRight != null && ResourceRight.ResourceType == ResourceTypes.rtAttributeType ? Visibility.Visible : Visibility.Collapsed;
            this.tbConfidentialDocuments.Visibility = this.ResourceRight != null && ResourceRight.ResourceType == ResourceTypes.rtFileReference ? Visibility.Visible : Visibility.Collapsed;
            this.tbMoveAsset.Visibility = this.ResourceRight != null && ResourceRight.ResourceType == ResourceTypes.rtAsset ? Visibility.Visible : Visibility.Collapsed;
            this.tbMoveCategory.Visibility = this.ResourceRight != null && ResourceRight.ResourceType == ResourceTypes.rtCategory ? Visibility.Visible : Visibility.Collapsed;
            this.tbCloseService.Visibility = this.ResourceRight != null && ResourceRight.ResourceType == ResourceTypes.rtServiceTask ? Visibility.Visible : Visibility.Collapsed;
            this.tbDelete.Visibility = this.ResourceRight != null && ResourceRight.ResourceType != ResourceTypes.rtUser ? Visibility.Visible : Visibility.Collapsed;
            this.tbLockAsset.Visibility = this.ResourceRight != null && ResourceRight.ResourceType == ResourceTypes.rtAsset ? Visibility.Visible : Visibility.Collapsed;
            this.tbManualAssignTimestamp.Visibility = this.ResourceRight != null && ResourceRight.ResourceType == ResourceTypes.rtTrackerTimestamp ? Visibility.Visible : Visibility.Collapsed;
        }

        public RightControl()
        {
            InitializeComponent();
        }

        public List<ResourceRights> ResourceRights
        {
            get { return (List<ResourceRights>)GetValue(ResourceRightsProperty); }
            set { SetValue(ResourceRightsProperty, value); }
        }

        public ResourceTypes ResourceType
        {
            get { return (ResourceTypes)GetValue(ResourceTypeProperty); }
            set { SetValue(ResourceTypeProperty, value); }
        }

        /// <summary>
        /// Taken from the type info's readaccess. It stays false until updateView has run with a
        /// non-null right. Only this class can set it, through the private setter and the key.
        /// </summary>
        public Boolean ReadRightDefault
        {
            get { return (Boolean)GetValue(ReadRightDefaultPropertyKey.DependencyProperty); }
            private set { SetValue(ReadRightDefaultPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey ReadRightDefaultPropertyKey = DependencyProperty.RegisterReadOnly("ReadRightDefault", typeof(Boolean), typeof(RightControl), new PropertyMetadata(false));

        /// <summary>
        /// Taken from the type info's writeaccess, under the same rules as ReadRightDefault.
        /// </summary>
        public Boolean WriteRightDefault
        {
            get { return (Boolean)GetValue(WriteRightDefaultPropertyKey.DependencyProperty); }
            private set { SetValue(WriteRightDefaultPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey WriteRightDefaultPropertyKey = DependencyProperty.RegisterReadOnly("WriteRightDefault", typeof(Boolean), typeof(RightControl), new PropertyMetadata(false));



        /// <summary>
        /// Taken from the type info's createaccess, under the same rules as ReadRightDefault.
        /// </summary>
        public Boolean CreateRightDefault
        {
            get { return (Boolean)GetValue(CreateRightDefaultPropertyKey.DependencyProperty); }
            private set { SetValue(CreateRightDefaultPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey CreateRightDefaultPropertyKey = DependencyProperty.RegisterReadOnly("CreateRightDefault", typeof(Boolean), typeof(RightControl), new PropertyMetadata(false));

        /// <summary>
        /// Taken from the type info's deleteaccess, under the same rules as ReadRightDefault.
        /// </summary>
        public Boolean DeleteRightDefault
        {
            get { return (Boolean)GetValue(DeleteRightDefaultPropertyKey.DependencyProperty); }
            private set { SetValue(DeleteRightDefaultPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey DeleteRightDefaultPropertyKey = DependencyProperty.RegisterReadOnly("DeleteRightDefault", typeof(Boolean), typeof(RightControl), new PropertyMetadata(false));

        /// <summary>
        /// Registered like the other defaults with the value false; updateView does not assign it.
        /// </summary>
        public Boolean SpecialRight1Default
        {
            get { return (Boolean)GetValue(SpecialRight1DefaultPropertyKey.DependencyProperty); }
            private set { SetValue(SpecialRight1DefaultPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey SpecialRight1DefaultPropertyKey = DependencyProperty.RegisterReadOnly("SpecialRight1Default", typeof(Boolean), typeof(RightControl), new PropertyMetadata(false));

        /// <summary>
        /// Same as SpecialRight1Default: registered with the value false and not assigned by
        /// updateView.
        /// </summary>
        public Boolean SpecialRight2Default
        {
            get { return (Boolean)GetValue(SpecialRight2DefaultPropertyKey.DependencyProperty); }
            private set { SetValue(SpecialRight2DefaultPropertyKey, value); }
        }
        public static readonly DependencyPropertyKey SpecialRight2DefaultPropertyKey = DependencyProperty.RegisterReadOnly("SpecialRight2Default", typeof(Boolean), typeof(RightControl), new PropertyMetadata(false));
    }
}
