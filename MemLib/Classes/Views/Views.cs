/*
 * Plain data carriers for membership views. UserInRole and UserInRule hold an id with an optional
 * ValidFrom/ValidTo window and are filled through settable properties; the example program, for
 * instance, sets only RoleId before passing a list to Roles.AddUserToRoles. InheritedRole,
 * InheritedRule and InheritedUser each pair an item's id and name with a group's id and name, all
 * set through the constructor behind private setters, so they cannot be changed once made.
 */
using System;

namespace MemLib.Classes.Views
{
    public class UserInRole
    {
        public Guid RoleId { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
    }

    public class UserInRule
    {
        public Guid RuleId { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
    }

    public class InheritedRole
    {
        /// <summary>
        /// Takes the item pair first and the group pair second; both ids are Guid and both names
        /// string, so a call that swaps them still compiles and silently mislabels the result.
        /// </summary>
        public InheritedRole(Guid roleId, string roleName, Guid groupId, string groupName)
        {
            RoleId = roleId;
            RoleName = roleName;
            GroupId = groupId;
            GroupName = groupName;
        }

        public Guid RoleId { get; private set; }
        public string RoleName { get; private set; }
        public Guid GroupId { get; private set; }
        public string GroupName { get; private set; }
    }

    public class InheritedRule
    {
        public InheritedRule(Guid ruleId, string ruleName, Guid groupId, string groupName)
        {
            RuleId = ruleId;
            RuleName = ruleName;
            GroupId = groupId;
            GroupName = groupName;
        }

        public Guid RuleId { get; private set; }
        public string RuleName { get; private set; }
        public Guid GroupId { get; private set; }
        public string GroupName { get; private set; }
    }

    public class InheritedUser
    {
        public InheritedUser(Guid userId, string userName, Guid groupId, string groupName)
        {
            UserId = userId;
            UserName = userName;
            GroupId = groupId;
            GroupName = groupName;
        }

        public Guid UserId { get; private set; }
        public string UserName { get; private set; }
        public Guid GroupId { get; private set; }
        public string GroupName { get; private set; }
    }
}
