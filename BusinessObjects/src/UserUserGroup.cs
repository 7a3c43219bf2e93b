/*
 * Represents one link between a user and a user group, with static table metadata and equality
 * based on the link's ID.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract]
    public class UserUserGroup : NotifyBase
    {
        public static string TableName = "userusergroup";
        /// <summary>
        /// The entries match the property names below. They are public, mutable static fields
        /// shared by every caller.
        /// </summary>
        public static List<string> Columns = new List<string> { "UserUserGroupID", "UserID", "UserGroupID" };
        public static string PrimaryKey = "UserUserGroupID";

        private long _userUserGroupID;
        private long _userID;
        private long _userGroupID;

        public UserUserGroup() { }

        /// <summary>
        /// The hash follows the ID, so changing UserUserGroupID while the object is in a hash set
        /// or used as a dictionary key puts it out of reach. Unsaved links with ID 0 all hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _userUserGroupID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is UserUserGroup))
                return false;
            return Equals((UserUserGroup)obj);
        }

        /// <summary>
        /// A positive ID compares by ID alone. At zero or below, it falls back to the == operator
        /// on the two objects.
        /// </summary>
        public bool Equals(UserUserGroup other)
        {
            if (this._userUserGroupID > 0)
                return _userUserGroupID == other._userUserGroupID;
            else
                return this == other;
        }

        [DataMember]
        public long UserUserGroupID
        {
            get { return _userUserGroupID; }
            set { _userUserGroupID = value; OnPropertyChanged("UserUserGroupID"); }
        }
        [DataMember]
        public long UserID
        {
            get { return _userID; }
            set { _userID = value; OnPropertyChanged("UserID"); }
        }
        [DataMember]
        public long UserGroupID
        {
            get { return _userGroupID; }
            set { _userGroupID = value; OnPropertyChanged("UserGroupID"); }
        }
    }
}
