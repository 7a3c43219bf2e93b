using ElneRel.SmartDispo.BusinessObjects;

namespace WPF_Smart
{
    /// <summary>
    /// Users and user groups.
    /// </summary>
    public partial class AppController
    {
        /// <summary>
        /// Stores Model.EditUserGroup, a new group (ID -1) as a new one, ends its editing and
        /// shows the stored group as the selected one; false when the server refused it (the copy
        /// then stays in edit).
        /// </summary>
        public bool DoSaveEditUserGroup()
        {
            UserGroup group = Model.Instance.EditUserGroup;
            if (group == null)
                return false;
            UserGroup saved = group.UserGroupID < 0 ? Model.Instance.Client.CreateUserGroup(group) : Model.Instance.Client.UpdateUserGroup(group);
            if (saved == null)
                return false;
            Model.Instance.EditUserGroup = null;
            Model.Instance.SelectedUserGroup = saved;
            return true;
        }
    }
}
