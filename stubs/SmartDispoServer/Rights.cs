// Stand-in for the SmartDispo server: the rights a signed-in user holds through the user groups.
using ElneRel.SmartDispo.BusinessObjects;
using System.Linq;

namespace ElneRel.SmartDispo.StandInServer
{
    public partial class Server
    {
        /// <summary>
        /// The user as the session hands it to the client: with the rights of the user's groups
        /// (archived ones aside) merged into one row per resource (UserRights.Can reads only the
        /// first row of a resource), and admin when the user or one of the groups is.
        /// </summary>
        User SignedInUser(long userID)
        {
            var user = (User)_store.Get(EntityTypes.etUser, userID).Clone();
            var groups = user.UserGroups.Select(id => _store.Find(EntityTypes.etUserGroup, id) as UserGroup).Where(g => g != null && !g.IsArchived).ToList();
            user.IsAdmin |= groups.Any(g => g.IsAdmin);
            user.ResourceRights = user.ResourceRights.Concat(groups.SelectMany(g => g.ResourceRights)).GroupBy(r => r.Resource)
                .Select(r => new ResourceRights(r.Key, r.Aggregate(0u, (access, row) => access | row.Access))).ToList();
            return user;
        }
    }
}
