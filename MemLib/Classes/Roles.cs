using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using MemLib.Classes.Views;
using MemLib.DAL;

namespace MemLib.Classes
{
    public partial class Roles
    {
        #region Methods

        /// <summary>
        /// Gets all the users in a specified role.
        /// <br/><br/>
        /// Retrieves all the users that belong (or inherit) to a specified role.
        /// </summary>
        /// <param name="roleName">The name of the role whose users are retrieved.</param>
        /// <returns>An <see cref="aspnet_GetUsersResult"/> list containing all the users that belong (or inherit) to <paramref name="roleName"/>.</returns>
        public static List<aspnet_GetUsersResult> GetUsersInRole(string roleName)
        {
            // Never null: a role with no users, or whose users all fail the check below, gives an
            // empty list.
            var users = new List<aspnet_GetUsersResult>();

            // Names come from the configured role provider, and each is kept only if IsUserInRole
            // also returns true for it. Each kept name costs one more MemApplication.GetUser
            // lookup.
            foreach (string u in System.Web.Security.Roles.GetUsersInRole(roleName))
                if (IsUserInRole(u, roleName))
                    users.Add(MemApplication.GetUser(u));

            return users;
        }

        /// <summary>
        /// Gets all the roles in the database under the current application.
        /// </summary>
        /// <returns>A <see cref="List{aspnet_Role}"/> of all the roles in the database under the current application.</returns>
        public static List<aspnet_Role> GetAllRoles()
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;

                // ToList runs the query before the context is disposed at the end of the using
                // block. A deferred query returned from here could not be enumerated afterwards.
                return (db.aspnet_Roles.Where(d => d.ApplicationId == applicationId)).ToList();
            }
        }

        /// <summary>
        /// Gets a <see cref="aspnet_Role"/> object from the database, based on an ID.
        /// </summary>
        /// <param name="roleId">The ID of the <see cref="aspnet_Role"/> being looked up in the database.</param>
        /// <returns>A <see cref="aspnet_Role"/> object if it exists; otherwise, <c>null</c>.</returns>
        public static aspnet_Role GetRole(Guid roleId)
        {
            // Matches on the id alone, so unlike the name overload this is not limited to the
            // current application.
            using (var db = new CurrentContext())
                return db.aspnet_Roles.SingleOrDefault(d => d.RoleId == roleId);
        }

        /// <summary>
        /// Gets a <see cref="aspnet_Role"/> object from the database, based on a name.
        /// </summary>
        /// <param name="roleName">The name of the <see cref="aspnet_Role"/> being looked up in the database.</param>
        /// <returns>A <see cref="aspnet_Role"/> object if it exists; otherwise, <c>null</c>.</returns>
        public static aspnet_Role GetRole(string roleName)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;

                // SingleOrDefault throws if more than one role in the application has this name.
                return db.aspnet_Roles.SingleOrDefault(d => d.ApplicationId == applicationId && d.RoleName == roleName);
            }
        }

        /// <summary>
        /// Deletes a <see cref="aspnet_Role"/> object from the database, based on an ID.
        /// </summary>
        /// <param name="roleId">The ID of the <see cref="aspnet_Role"/> that is to be deleted from the database.</param>
        public static void DeleteRole(Guid roleId)
        {
            using (var db = new CurrentContext())
            {
                // Group links and user links that point at the role are removed before the role
                // row itself, so no link row is left naming a role that no longer exists.
                db.Delete<aspnet_RolesInGroup>(db.aspnet_RolesInGroups.Where(d => d.RoleId == roleId));
                db.Delete<aspnet_UsersInRole>(db.aspnet_UsersInRoles.Where(d => d.RoleId == roleId));
                db.Delete<aspnet_Role>(db.aspnet_Roles.Where(d => d.RoleId == roleId));
            }
        }

        /// <summary>
        /// Deletes a <see cref="aspnet_Role"/> object from the database, based on a role name.
        /// </summary>
        /// <param name="roleName">The name of the <see cref="aspnet_Role"/> object to delete from the data base.</param>
        public static void DeleteRole(string roleName)
        {
            using (new CurrentContext())
            {
                // GetRole opens its own context. An unknown name leaves the database unchanged.
                var role = GetRole(roleName);

                if (role != null)
                    DeleteRole(role.RoleId);
            }
        }

        /// <summary>
        /// Sets the name of a role to a new value.
        /// </summary>
        /// <param name="oldRoleName">The current name of the role.</param>
        /// <param name="newRoleName">The new name to assign to the role.</param>
        /// <param name="description">The description to assign to the role.</param>
        public static void ChangeRoleName(string oldRoleName, string newRoleName, string description)
        {
            using (var db = new CurrentContext())
                db.aspnet_Membership_ChangeRoleName(Membership.ApplicationName, oldRoleName, newRoleName, description);
        }

        /// <summary>
        /// Sets the code of a role to a new value.
        /// </summary>
        /// <param name="roleName">The name of the role that is to be modified.</param>
        /// <param name="code">The new rolecode to assign to the role.</param>
        public static void ChangeRoleCode(string roleName, string code)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;

                var role = db.aspnet_Roles.SingleOrDefault(d => d.ApplicationId == applicationId && d.RoleName == roleName);

                // An unknown role name is ignored without error.
                if (role != null)
                {
                    role.Code = code;

                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Adds roles to an existing group.
        /// </summary>
        /// <param name="groupName">The name of the group that is to be added to roles.</param>
        /// <param name="roleNames">An <see cref="array"/> containing all the names of roles to which <paramref name="groupName"/> is to be added.</param>
        public static void AddGroupToRoles(string groupName, string[] roleNames)
        {
            using (var db = new CurrentContext())
            {
                var group = Groups.GetGroup(groupName);

                // An unknown group inserts nothing. A null roleNames array throws in the foreach
                // below.
                if (group != null)
                {
                    foreach (string s in roleNames)
                    {
                        // GetRole uses its own context; only the ids are copied onto the new row,
                        // so no entity from that context is attached to this one.
                        var role = GetRole(s);

                        // Unknown role names are skipped, and the rest are still linked.
                        if (role != null)
                        {
                            var rg = new aspnet_RolesInGroup();

                            rg.GroupId = group.GroupId;
                            rg.RoleId = role.RoleId;

                            db.aspnet_RolesInGroups.InsertOnSubmit(rg);
                        }
                    }

                    // All the links are submitted together in one call.
                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Associates a user with a role.
        /// </summary>
        /// <param name="userName">The user that is to be added to a role.</param>
        /// <param name="roleViews">A <see cref="UserInRole"/> list describing the roles, with their validity periods, to which <paramref name="userName"/> is to be added.</param>
        public static void AddUserToRoles(string userName, List<UserInRole> roleViews)
        {
            using (var db = new CurrentContext())
            {
                var user = Membership.GetUser(userName);

                // An unknown user inserts nothing. The role ids and dates are stored as given,
                // with no check here.
                if (user != null)
                {
                    foreach (var d in roleViews)
                    {
                        var ur = new aspnet_UsersInRole();

                        // Goes through ToString, so it works for any provider key whose text is a
                        // Guid.
                        ur.UserId = new Guid(user.ProviderUserKey.ToString());
                        ur.RoleId = d.RoleId;
                        ur.ValidFrom = d.ValidFrom;
                        ur.ValidTo = d.ValidTo;

                        db.aspnet_UsersInRoles.InsertOnSubmit(ur);
                    }

                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Gets all inherited roles of a user
        /// </summary>
        /// <param name="userId">The id of the user to get the roles from</param>
        /// <returns>A <see cref="InheritedRole"/> list containing all the inherited roles of a <paramref name="userId"/>.</returns>
        public static List<InheritedRole> GetAllInheritedRolesForUser(Guid userId)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;

                // The procedure result is copied to a list first, so the joins below are LINQ to
                // Objects, and each joined table is read whole. A role reached through two groups
                // appears once for each group. The final ToList runs all of this before the
                // context is disposed.
                return (db
                    .aspnet_GetInheritedUserGroups(userId)
                    .ToList()
                    .Join(
                    db.aspnet_RolesInGroups,
                    i => i.GroupId,
                    rg => rg.GroupId,
                    (i, rg) => new { i, rg }
                    )
                    .Join(
                    db.aspnet_Roles,
                    d => d.rg.RoleId,
                    r => r.RoleId,
                    (d, r) => new { d, r }
                    )
                    .Where(d => d.r.ApplicationId == applicationId)
                    .Select(d => new InheritedRole(d.r.RoleId, d.r.RoleName, d.d.i.GroupId, d.d.i.GroupName))
                        ).ToList();
            }
        }

        /// <summary>
        /// Gets all inherited roles of a user
        /// </summary>
        /// <param name="userName">The name of the user to get the roles from</param>
        /// <returns>A <see cref="InheritedRole"/> list containing all the inherited roles of a <paramref name="userName"/>.</returns>
        public static List<InheritedRole> GetAllInheritedRolesForUser(string userName)
        {
            var user = MemApplication.GetUser(userName);

            // Returns null, not an empty list, for an unknown user name.
            return user != null ? Roles.GetAllInheritedRolesForUser(user.UserId) : null;
        }

        /// <summary>
        /// Gets all inherited users of a role.
        /// </summary>
        /// <param name="roleId">The id of the role to get the users from.</param>
        /// <returns>A <see cref="InheritedUser"/> list containing all the inherited users of a <paramref name="roleId"/>.</returns>
        public static List<InheritedUser> GetAllInheritedUsersForRole(Guid roleId)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;

                // Same shape as the role query above. A user reached through two groups appears
                // once for each group, and only users of the current application are kept.
                return (db
                    .aspnet_GetInheritedRoleGroups(roleId)
                    .ToList()
                            .Join(
                    db.aspnet_UsersInGroups,
                    i => i.GroupId,
                    ug => ug.GroupId,
                    (i, ug) => new { i, ug }
                        )
                    .Join(
                    db.aspnet_Users,
                    d => d.ug.UserId,
                    u => u.UserId,
                    (d, u) => new { d, u }
                    )
                    .Where(d => d.u.ApplicationId == applicationId)
                    .Select(d => new InheritedUser(d.u.UserId, d.u.UserName, d.d.i.GroupId, d.d.i.GroupName))
                        ).ToList();
            }
        }

        /// <summary>
        /// Gets all inherited users of a role.
        /// </summary>
        /// <param name="roleName">The name of the role to get the users from.</param>
        /// <returns>A <see cref="InheritedUser"/> list containing all the inherited users of a <paramref name="roleName"/>.</returns>
        public static List<InheritedUser> GetAllInheritedUsersForRole(string roleName)
        {
            var role = GetRole(roleName);

            // Returns null, not an empty list, for an unknown role name.
            return role != null ? Roles.GetAllInheritedUsersForRole(role.RoleId) : null;
        }

        public static List<aspnet_GetUsersInRolesResult> GetUsersInRoles()
        {
            using (var db = new CurrentContext())
            {
                // Uses MemApplication.Current rather than a lookup through this context. ToList
                // runs the procedure before the context is disposed.
                return (db.aspnet_GetUsersInRoles(MemApplication.Current.ApplicationId)).ToList();
            }
        }

        #endregion Methods
    }
}
