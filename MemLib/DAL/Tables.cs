/*
 * Maps rows of the aspnet_* tables and of stored-procedure results to classes through LINQ to SQL
 * attributes. Classes marked Table are the entity types that CurrentContext hands out as Table<T>;
 * their Column properties match columns by property name, and IsPrimaryKey marks the identity LINQ
 * to SQL tracks and uses in its UPDATE and DELETE statements. No key is database-generated, so
 * code that inserts rows must set the Guids itself. The four classes without Table are only result
 * shapes that CurrentContext's procedure wrappers fill by column name.
 */
using System;
using System.Data.Linq.Mapping;

namespace MemLib.DAL
{
    /// <summary>
    /// The Name here, not the class name, gives the SQL table: the class names are singular while
    /// the tables are plural.
    /// </summary>
    [Table(Name = "aspnet_Applications")]
    public class aspnet_Application
    {
        [Column(IsPrimaryKey = true)] public Guid ApplicationId { get; set; }
        [Column] public string ApplicationName { get; set; }
        [Column] public string LoweredApplicationName { get; set; }
        [Column] public string Description { get; set; }
        [Column] public bool CanExecCode { get; set; }
    }

    [Table(Name = "aspnet_Users")]
    public class aspnet_User
    {
        /// <summary>
        /// Not part of the key; a user row belongs to its application through this column alone.
        /// </summary>
        [Column] public Guid ApplicationId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid UserId { get; set; }
        [Column] public string UserName { get; set; }
        [Column] public string LoweredUserName { get; set; }
        [Column] public bool IsAnonymous { get; set; }
        /// <summary>
        /// DateTime is not nullable, so a NULL in this column makes loading the row throw, whereas
        /// the validity columns below use DateTime? and accept NULL.
        /// </summary>
        [Column] public DateTime LastActivityDate { get; set; }
    }

    [Table(Name = "aspnet_Roles")]
    public class aspnet_Role
    {
        [Column] public Guid ApplicationId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid RoleId { get; set; }
        [Column] public string RoleName { get; set; }
        [Column] public string LoweredRoleName { get; set; }
        [Column] public string Description { get; set; }
        [Column] public string Code { get; set; }
    }

    [Table(Name = "aspnet_UsersInRoles")]
    public class aspnet_UsersInRole
    {
        /// <summary>
        /// The two columns together form the key, so LINQ to SQL identifies a row by its user and
        /// role pair; one user can have many roles and one role many users.
        /// </summary>
        [Column(IsPrimaryKey = true)] public Guid UserId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid RoleId { get; set; }
        [Column] public DateTime? ValidFrom { get; set; }
        [Column] public DateTime? ValidTo { get; set; }
    }

    [Table(Name = "aspnet_Rules")]
    public class aspnet_Rule
    {
        [Column] public Guid ApplicationId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid RuleId { get; set; }
        [Column] public string RuleName { get; set; }
        [Column] public string Description { get; set; }
        [Column] public string Code { get; set; }
    }

    [Table(Name = "aspnet_UsersInRules")]
    public class aspnet_UsersInRule
    {
        [Column(IsPrimaryKey = true)] public Guid UserId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid RuleId { get; set; }
        [Column] public DateTime? ValidFrom { get; set; }
        [Column] public DateTime? ValidTo { get; set; }
    }

    /// <summary>
    /// Same key pair as aspnet_UsersInRule, but with no validity columns.
    /// </summary>
    [Table(Name = "aspnet_UsersInRulesSecond")]
    public class aspnet_UsersInRulesSecond
    {
        [Column(IsPrimaryKey = true)] public Guid UserId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid RuleId { get; set; }
    }

    [Table(Name = "aspnet_Groups")]
    public class aspnet_Group
    {
        [Column] public Guid ApplicationId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid GroupId { get; set; }
        [Column] public string GroupName { get; set; }
        [Column] public Guid? ParentId { get; set; }
    }

    [Table(Name = "aspnet_UsersInGroups")]
    public class aspnet_UsersInGroup
    {
        [Column(IsPrimaryKey = true)] public Guid UserId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid GroupId { get; set; }
    }

    [Table(Name = "aspnet_RolesInGroups")]
    public class aspnet_RolesInGroup
    {
        [Column(IsPrimaryKey = true)] public Guid RoleId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid GroupId { get; set; }
    }

    [Table(Name = "aspnet_RulesInGroups")]
    public class aspnet_RulesInGroup
    {
        [Column(IsPrimaryKey = true)] public Guid RuleId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid GroupId { get; set; }
    }

    [Table(Name = "aspnet_RulesInGroupsSecond")]
    public class aspnet_RulesInGroupsSecond
    {
        [Column(IsPrimaryKey = true)] public Guid RuleId { get; set; }
        [Column(IsPrimaryKey = true)] public Guid GroupId { get; set; }
    }

    /// <summary>
    /// No Table attribute: this shape is filled only by aspnet_GetUsers, matching result columns to
    /// properties by name, and it cannot be queried as a table.
    /// </summary>
    public class aspnet_GetUsersResult
    {
        [Column] public Guid UserId { get; set; }
        [Column] public string UserName { get; set; }
        [Column] public string Email { get; set; }
        [Column] public bool IsApproved { get; set; }
    }

    public class aspnet_GetUsersInRolesResult
    {
        [Column] public Guid UserId { get; set; }
        [Column] public string UserName { get; set; }
        [Column] public Guid RoleId { get; set; }
        [Column] public string RoleName { get; set; }
        [Column] public DateTime? ValidFrom { get; set; }
        [Column] public DateTime? ValidTo { get; set; }
    }

    public class aspnet_GetUsersInRulesResult
    {
        [Column] public Guid UserId { get; set; }
        [Column] public string UserName { get; set; }
        [Column] public Guid RuleId { get; set; }
        [Column] public string RuleName { get; set; }
        [Column] public DateTime? ValidFrom { get; set; }
        [Column] public DateTime? ValidTo { get; set; }
    }

    /// <summary>
    /// One shape serves all three procedures that return inherited groups for a user, a role or a
    /// rule.
    /// </summary>
    public class aspnet_GetInheritedGroupsResult
    {
        [Column] public Guid GroupId { get; set; }
        [Column] public string GroupName { get; set; }
    }
}
