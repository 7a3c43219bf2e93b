/*
 * Lists the attribute types that are not anonymous, filtered by a search over name and key and
 * sorted by name, and drives the form beside the list. A selected type is shown read-only; Edit or
 * NewCommand puts a separate object into EditAttributeType, which the form then shows, and calls
 * DisableMainUI(true) on the main window. Save creates the type when its ID is 0 and updates it
 * otherwise, then ends editing and reselects the stored type; Cancel only ends editing. Each
 * command checks the editing state and, where it changes data, the current user's rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;
using WPF_Smart.Controls;
using WWS.Common;

namespace WPF_Smart
{
    /// <summary>
    /// View model of the attribute type list (AttributeTypeControl): the attribute types that
    /// are not anonymous (form fields), filtered by the search text, and the form of the selected
    /// one, which Edit opens for editing on a copy.
    /// </summary>
    public class AttributeTypeModel : ViewModelBase
    {
        private AttributeType _selectedAttributeType;
        private AttributeType _editAttributeType;
        private string _searchText;

        public AttributeTypeModel()
        {
            // The list is a filtered view of AppModel.AttributeTypes: Filter decides membership
            // and names are compared culture-aware and ignoring case.
            AttributeTypes = new AsyncFilterCollection<AttributeType>(AppModel.AttributeTypes, Filter, (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
        }

        public ISmartDataGrid AttributeTypeDataGrid { get; set; }

        public AsyncFilterCollection<AttributeType> AttributeTypes { get; private set; }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
                // Refresh runs Filter again, so the shown list follows each change of the search
                // text.
                AttributeTypes.Refresh();
            }
        }

        private bool Filter(AttributeType type)
        {
            if (type.IsAnonym)
                return false;
            // Anonymous types are dropped whatever the search; a blank search keeps all others.
            // Name and key are joined with a space so the search can match either.
            return string.IsNullOrWhiteSpace(_searchText) || Common.SearchCompare(_searchText, type.Name + " " + type.Key);
        }

        public AttributeType SelectedAttributeType
        {
            get { return _selectedAttributeType; }
            set
            {
                _selectedAttributeType = value;
                OnPropertyChanged("SelectedAttributeType");
                // FormAttributeType falls back to the selection when nothing is edited, so it is
                // announced with it.
                OnPropertyChanged("FormAttributeType");
            }
        }

        /// <summary>
        /// The copy being edited; null while none is edited.
        /// </summary>
        public AttributeType EditAttributeType
        {
            get { return _editAttributeType; }
            private set
            {
                _editAttributeType = value;
                OnPropertyChanged("EditAttributeType");
                // IsEditing, IsReadOnly and FormAttributeType all derive from this field, so each
                // change is announced for all of them.
                OnPropertyChanged("FormAttributeType");
                OnPropertyChanged("IsEditing");
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// What the form shows: the edited copy, else the selected type.
        /// </summary>
        public AttributeType FormAttributeType
        {
            // While something is edited, changing the selection in the list does not change what
            // the form shows.
            get { return _editAttributeType ?? _selectedAttributeType; }
        }

        public bool IsEditing
        {
            get { return _editAttributeType != null; }
        }

        public bool IsReadOnly
        {
            get { return _editAttributeType == null; }
        }

        public Array DataTypes { get { return Enum.GetValues(typeof(AttributeDataTypes)); } }

        public Array ValueFormats { get { return Enum.GetValues(typeof(AttributeValueFormats)); } }

        /// <summary>
        /// The kinds of objects an attribute type can belong to.
        /// </summary>
        public List<EntityTypes> EntityTypeList
        {
            get { return new List<EntityTypes> { EntityTypes.etAsset, EntityTypes.etAssetType, EntityTypes.etLocation, EntityTypes.etTracker, EntityTypes.etUser, EntityTypes.etServiceTask }; }
        }

        private bool CanWrite
        {
            get { return AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanWriteAttributeType; }
        }

        /// <summary>
        /// Opens the selected attribute type for editing.
        /// </summary>
        public void Edit()
        {
            if (SelectedAttributeType == null || IsEditing || !CanWrite)
                return;
            // The form edits an object built from the selected one, not the selected entry itself;
            // Cancel just drops it.
            EditAttributeType = new AttributeType(SelectedAttributeType);
            AppModel.MainWindow?.DisableMainUI(true);
        }

        public ICommand NewCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // A new type starts as one for assets; Save treats its ID of 0 as not yet
                    // stored.
                    EditAttributeType = new AttributeType { EntityType = EntityTypes.etAsset };
                    AppModel.MainWindow?.DisableMainUI(true);
                }, param => !IsEditing && AppModel.CurrentUserRights != null && AppModel.CurrentUserRights.CanCreateAttributeType);
            }
        }

        public ICommand EditCommand
        {
            get { return new RelayCommand(param => Edit(), param => SelectedAttributeType != null && !IsEditing && CanWrite); }
        }

        public ICommand SaveCommand
        {
            // Save is offered only while editing and once the name is not blank.
            get { return new RelayCommand(param => Save(), param => IsEditing && !string.IsNullOrWhiteSpace(EditAttributeType.Name)); }
        }

        public ICommand CancelCommand
        {
            get { return new RelayCommand(param => EndEdit(), param => IsEditing); }
        }

        /// <summary>
        /// Creates or updates the edited type; on a refusal the form stays open.
        /// </summary>
        private void Save()
        {
            // An ID of 0 means the type is new, so it is created; any other ID updates the stored
            // one.
            AttributeType stored = EditAttributeType.AttributeTypeID == 0
                ? Client.CreateAttributeType(EditAttributeType)
                : Client.UpdateAttributeType(EditAttributeType);
            // On a refusal the edited object stays in place, so the user can correct it and save
            // again.
            if (stored == null)
            {
                MessageBox.Show(Client.LastError_Message, GetSR("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            EndEdit();
            // The entry from the cached list is preferred; the returned object is used when the
            // list does not hold it yet.
            SelectedAttributeType = AppModel.AttributeTypes.Get(stored.AttributeTypeID) ?? stored;
        }

        private void EndEdit()
        {
            EditAttributeType = null;
            // Undoes the DisableMainUI(true) of Edit and NewCommand; both Save and Cancel end
            // here.
            AppModel.MainWindow?.DisableMainUI(false);
        }
    }
}
