/*
 * Checks role lookup, renaming, links of roles to groups and users, inheritance through nested
 * groups, and deletion. The assertions expect the seeded roles Admin and Editor, the users ann and
 * bob, and the groups Parent and Child, with bob a member of Child and Child inside Parent. Links
 * are read back from the CurrentContext tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MemLib.Classes;
using MemLib.Classes.Views;
using MemLib.DAL;
using Xunit;

namespace Tests
{
    public class RolesTests : SiteTests
    {
        public RolesTests(SiteFixture fixture) : base(fixture) { }

        [Fact]
        public void RolesOfTheCurrentApplicationAreFound()
        {
            Run(() =>
            {
                // Sorted, so the order GetAllRoles returns is not relied on.
                Assert.Equal(new[] { "Admin", "Editor" }, Roles.GetAllRoles().Select(r => r.RoleName).OrderBy(n => n));
                var admin = Roles.GetRole("Admin");
                Assert.Equal("Admin", Roles.GetRole(admin.RoleId).RoleName);
                Assert.Null(Roles.GetRole("Unknown"));
            });
        }

        [Fact]
        public void RoleNameAndCodeChange()
        {
            Run(() =>
            {
                // ChangeRoleName takes the old name, the new name and a description.
                // ChangeRoleCode must then find the role by its new name.
                Roles.ChangeRoleName("Editor", "Writer", "Writes");
                Roles.ChangeRoleCode("Writer", "return true;");

                var writer = Roles.GetRole("Writer");
                // The lowered name is expected to follow the rename.
                Assert.Equal("writer", writer.LoweredRoleName);
                Assert.Equal("Writes", writer.Description);
                Assert.Equal("return true;", writer.Code);
                Assert.Null(Roles.GetRole("Editor"));
            });
        }

        [Fact]
        public void GroupsAndUsersAreAddedToRolesSkippingUnknownNames()
        {
            Run(() =>
            {
                Guid admin = Roles.GetRole("Admin").RoleId;
                DateTime until = DateTime.Today.AddDays(7);

                // Unknown role names in the list are skipped, and an unknown group adds nothing,
                // so a single group link for Admin is left.
                Roles.AddGroupToRoles("Parent", new[] { "Unknown", "Admin" });
                Roles.AddGroupToRoles("Unknown", new[] { "Editor" });
                // A UserInRole carries the role id and an optional window of validity; for an
                // unknown user no link is added.
                Roles.AddUserToRoles("ann", new List<UserInRole> { new UserInRole { RoleId = admin, ValidTo = until } });
                Roles.AddUserToRoles("nobody", new List<UserInRole> { new UserInRole { RoleId = admin } });

                using (var db = new CurrentContext())
                {
                    Assert.Equal(admin, db.aspnet_RolesInGroups.Single().RoleId);
                    var link = db.aspnet_UsersInRoles.Single();
                    Assert.Equal(MemApplication.GetUser("ann").UserId, link.UserId);
                    // A ValidFrom left unset is stored as null, while ValidTo keeps the date
                    // given.
                    Assert.Null(link.ValidFrom);
                    Assert.Equal(until, link.ValidTo);
                }
            });
        }

        [Fact]
        public void InheritedRolesAndUsersPassThroughNestedGroups()
        {
            Run(() =>
            {
                Roles.AddGroupToRoles("Parent", new[] { "Admin" });
                Roles.AddGroupToRoles("Child", new[] { "Editor" });

                // Bob reaches Admin through Parent and Editor through Child, each reported with
                // the group that gives it. Ann is in no group, so her list is empty, while an
                // unknown user gives null rather than an empty list.
                Assert.Equal(new[] { "Admin@Parent", "Editor@Child" },
                    Roles.GetAllInheritedRolesForUser("bob").Select(r => r.RoleName + "@" + r.GroupName).OrderBy(n => n));
                Assert.Empty(Roles.GetAllInheritedRolesForUser(MemApplication.GetUser("ann").UserId));
                Assert.Null(Roles.GetAllInheritedRolesForUser("nobody"));

                // Users of a role are reported with the group they are directly in, so Admin,
                // which is given to Parent, still shows bob@Child.
                Assert.Equal(new[] { "bob@Child" }, Roles.GetAllInheritedUsersForRole("Admin").Select(u => u.UserName + "@" + u.GroupName));
                Assert.Equal(new[] { "bob@Child" }, Roles.GetAllInheritedUsersForRole(Roles.GetRole("Editor").RoleId).Select(u => u.UserName + "@" + u.GroupName));
                Assert.Null(Roles.GetAllInheritedUsersForRole("Unknown"));
            });
        }

        [Fact]
        public void UsersInRoleAreOnlyThoseWhoseWindowHoldsNow()
        {
            Run(() =>
            {
                Guid admin = Roles.GetRole("Admin").RoleId;
                Roles.AddUserToRoles("ann", new List<UserInRole> { new UserInRole { RoleId = admin, ValidFrom = DateTime.Today.AddDays(-1), ValidTo = DateTime.Today.AddDays(1) } });
                Roles.AddUserToRoles("bob", new List<UserInRole> { new UserInRole { RoleId = admin, ValidTo = DateTime.Today.AddDays(-1) } });

                // Bob's window ended yesterday, so only ann holds Admin now; her window runs from
                // yesterday to tomorrow.
                Assert.Equal(new[] { "ann" }, Roles.GetUsersInRole("Admin").Select(u => u.UserName));
                // GetUsersInRoles lists every link, whatever its window, here in order by user.
                Assert.Equal(new[] { "ann:Admin", "bob:Admin" }, Roles.GetUsersInRoles().Select(u => u.UserName + ":" + u.RoleName));
            });
        }

        [Fact]
        public void DeleteRoleRemovesItsGroupAndUserLinks()
        {
            Run(() =>
            {
                Roles.AddGroupToRoles("Parent", new[] { "Admin", "Editor" });
                // Links ann to both roles, so deleting each role has a user link to remove.
                Roles.AddUserToRoles("ann", Roles.GetAllRoles().Select(r => new UserInRole { RoleId = r.RoleId }).ToList());

                Roles.DeleteRole("Admin");
                // Deleting an unknown name is expected to do nothing and not throw.
                Roles.DeleteRole("Unknown");
                Assert.Equal(new[] { "Editor" }, Roles.GetAllRoles().Select(r => r.RoleName));
                // The last role is deleted by id, so all three tables should end empty, with the
                // group and user links removed along with the roles.
                Roles.DeleteRole(Roles.GetRole("Editor").RoleId);

                using (var db = new CurrentContext())
                {
                    Assert.Empty(db.aspnet_Roles);
                    Assert.Empty(db.aspnet_RolesInGroups);
                    Assert.Empty(db.aspnet_UsersInRoles);
                }
            });
        }
    }
}
