using System;
using System.Linq;
using MemLib.Classes.Views;
using MemLib.DAL;

namespace MemLib.Classes
{
    public class Groups
    {
        /// <summary>
        /// Gets a <see cref="aspnet_Group"/> of the current application, based on a name.
        /// </summary>
        /// <returns>A <see cref="aspnet_Group"/> object if it exists; otherwise, <c>null</c>.</returns>
        public static aspnet_Group GetGroup(string groupName)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;

                return db.aspnet_Groups.SingleOrDefault(d => d.ApplicationId == applicationId && d.GroupName == groupName);
            }
        }

        /// <summary>
        /// Removes a user from all of its groups.
        /// </summary>
        public static void DeleteUserGroups(string userName)
        {
            using (var db = new CurrentContext())
            {
                var user = MemApplication.GetUser(userName);
                if (user != null)
                    db.Delete(db.aspnet_UsersInGroups.Where(d => d.UserId == user.UserId));
            }
        }
    }
}
