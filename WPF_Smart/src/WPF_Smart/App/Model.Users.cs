using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Users: the user groups, the group selected in the group list and the copy being edited,
    /// and the rights each resource type offers.
    /// </summary>
    public partial class Model
    {
        public EntityCollection<UserGroup> UserGroupList { get { return DataModel.Instance.UserGroupList; } }

        public UserGroup SelectedUserGroup
        {
            get { return DataModel.Instance.SelectedUserGroup; }
            set
            {
                DataModel.Instance.SelectedUserGroup = value;
                OnPropertyChanged(nameof(SelectedUserGroup));
            }
        }

        /// <summary>
        /// The copy of a group in the group form; null while none is edited. A new group has the
        /// ID -1.
        /// </summary>
        public UserGroup EditUserGroup
        {
            get { return DataModel.Instance.EditUserGroup; }
            set
            {
                DataModel.Instance.EditUserGroup = value;
                OnPropertyChanged(nameof(EditUserGroup));
            }
        }

        /// <summary>
        /// The user fetched anew from the server, which puts the stored user, with the rights
        /// stored there, into the user list; null when the server gives none.
        /// </summary>
        public User getUser(long userID)
        {
            return Client.GetUser(userID);
        }

        /// <summary>
        /// The rights a resource type offers, named as the library names the type: reading,
        /// writing and creating for every type, deleting for every type but users, and assigning
        /// by hand for tracker timestamps. Null for no resource.
        /// </summary>
        public ResourceTypeInfo getResourceTypeInfo(ResourceTypes type)
        {
            if (type == ResourceTypes.rtNone)
                return null;
            return new ResourceTypeInfo
            {
                type = type,
                name = (int)type < ElneRel.SmartDispo.BusinessObjects.Common.ResourceTypeStrings.Count ? ElneRel.SmartDispo.BusinessObjects.Common.ResourceTypeStrings[(int)type] : type.ToString(),
                readaccess = true,
                writeaccess = true,
                createaccess = true,
                deleteaccess = type != ResourceTypes.rtUser,
                manualassignment = type == ResourceTypes.rtTrackerTimestamp
            };
        }
    }
}
