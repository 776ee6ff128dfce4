/*
 * Gives LINQ to SQL access to the aspnet_* tables and to a few stored procedures. Each new
 * instance builds its own connection from the "Connection" connection string, and callers such as
 * Groups create one per operation inside a using block so it is disposed afterwards. The table
 * properties and the Delete helper go through GetTable, so queries, tracked entities and
 * SubmitChanges all share one context. Each procedure wrapper lets ExecuteMethodCall read the
 * Function and Parameter attributes of the wrapper itself to build the call.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;

namespace MemLib.DAL
{
    public partial class CurrentContext : DataContext
    {
        /// <summary>
        /// Looked up in the connectionStrings section; if no entry has this name, the indexer gives
        /// null and setting.ProviderName throws NullReferenceException.
        /// </summary>
        private const string CONNECTION_KEY = "Connection";

        /// <summary>
        /// Shared by every instance, so the attribute model read from Table, Column and Function is
        /// built once and reused by each new context.
        /// </summary>
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        public CurrentContext()
            : base(CreateConnection(), mappingSource)
        {
        }

        /// <summary>
        /// The connection named "Connection", made by the factory its providerName names.
        /// </summary>
        private static IDbConnection CreateConnection()
        {
            ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[CONNECTION_KEY];
            // An empty or absent providerName falls back to SqlClient, so a plain SQL Server entry
            // needs no providerName attribute.
            string providerName = string.IsNullOrEmpty(setting.ProviderName) ? "System.Data.SqlClient" : setting.ProviderName;
            // GetFactory throws ArgumentException when the invariant name is not registered; the
            // connection is only created here, and DataContext opens it when a query or
            // SubmitChanges needs it.
            DbConnection connection = DbProviderFactories.GetFactory(providerName).CreateConnection();
            connection.ConnectionString = setting.ConnectionString;
            return connection;
        }

        /// <summary>
        /// GetTable returns the context's single Table&lt;T&gt; for each entity type, so reading
        /// these properties repeatedly gives the same tracked table.
        /// </summary>
        public Table<aspnet_Application> aspnet_Applications { get { return GetTable<aspnet_Application>(); } }
        public Table<aspnet_User> aspnet_Users { get { return GetTable<aspnet_User>(); } }
        public Table<aspnet_Role> aspnet_Roles { get { return GetTable<aspnet_Role>(); } }
        public Table<aspnet_UsersInRole> aspnet_UsersInRoles { get { return GetTable<aspnet_UsersInRole>(); } }
        public Table<aspnet_Rule> aspnet_Rules { get { return GetTable<aspnet_Rule>(); } }
        public Table<aspnet_UsersInRule> aspnet_UsersInRules { get { return GetTable<aspnet_UsersInRule>(); } }
        public Table<aspnet_UsersInRulesSecond> aspnet_UsersInRulesSeconds { get { return GetTable<aspnet_UsersInRulesSecond>(); } }
        public Table<aspnet_Group> aspnet_Groups { get { return GetTable<aspnet_Group>(); } }
        public Table<aspnet_UsersInGroup> aspnet_UsersInGroups { get { return GetTable<aspnet_UsersInGroup>(); } }
        public Table<aspnet_RolesInGroup> aspnet_RolesInGroups { get { return GetTable<aspnet_RolesInGroup>(); } }
        public Table<aspnet_RulesInGroup> aspnet_RulesInGroups { get { return GetTable<aspnet_RulesInGroup>(); } }
        public Table<aspnet_RulesInGroupsSecond> aspnet_RulesInGroupsSeconds { get { return GetTable<aspnet_RulesInGroupsSecond>(); } }

        /// <summary>
        /// Deletes the rows the query selects.
        /// </summary>
        /// <returns>The number of rows deleted</returns>
        public int Delete<T>(IQueryable<T> query) where T : class
        {
            // Loads the rows first because DeleteAllOnSubmit works on tracked entities, then
            // SubmitChanges sends one DELETE per row; a user in three groups, passed in by
            // Groups.DeleteUserGroups, gives three deletes and returns 3, while an empty query
            // submits nothing and returns 0.
            var rows = query.ToList();
            GetTable<T>().DeleteAllOnSubmit(rows);
            // Also sends any other insert, update or delete already pending on this context, not
            // just these rows.
            SubmitChanges();
            return rows.Count;
        }

        /// <summary>
        /// ExecuteMethodCall takes the procedure name, parameter names and database types from
        /// these attributes on the method found by GetCurrentMethod, so the C# parameters must keep
        /// the procedure's names and order.
        /// </summary>
        [Function(Name = "aspnet_GetUsers")]
        public ISingleResult<aspnet_GetUsersResult> aspnet_GetUsers([Parameter(Name = "ApplicationId", DbType = "UniqueIdentifier")] Guid? applicationId)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), applicationId);
            // The result can be enumerated only once and needs the context to be undisposed, so a
            // caller must read it inside its using block.
            return (ISingleResult<aspnet_GetUsersResult>)result.ReturnValue;
        }

        [Function(Name = "aspnet_GetUsersInRoles")]
        public ISingleResult<aspnet_GetUsersInRolesResult> aspnet_GetUsersInRoles([Parameter(Name = "ApplicationId", DbType = "UniqueIdentifier")] Guid? applicationId)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), applicationId);
            return (ISingleResult<aspnet_GetUsersInRolesResult>)result.ReturnValue;
        }

        [Function(Name = "aspnet_GetUsersInRules")]
        public ISingleResult<aspnet_GetUsersInRulesResult> aspnet_GetUsersInRules([Parameter(Name = "ApplicationId", DbType = "UniqueIdentifier")] Guid? applicationId)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), applicationId);
            return (ISingleResult<aspnet_GetUsersInRulesResult>)result.ReturnValue;
        }

        [Function(Name = "aspnet_GetInheritedUserGroups")]
        public ISingleResult<aspnet_GetInheritedGroupsResult> aspnet_GetInheritedUserGroups([Parameter(Name = "UserId", DbType = "UniqueIdentifier")] Guid? userId)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), userId);
            return (ISingleResult<aspnet_GetInheritedGroupsResult>)result.ReturnValue;
        }

        [Function(Name = "aspnet_GetInheritedRoleGroups")]
        public ISingleResult<aspnet_GetInheritedGroupsResult> aspnet_GetInheritedRoleGroups([Parameter(Name = "RoleId", DbType = "UniqueIdentifier")] Guid? roleId)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), roleId);
            return (ISingleResult<aspnet_GetInheritedGroupsResult>)result.ReturnValue;
        }

        [Function(Name = "aspnet_GetInheritedRuleGroups")]
        public ISingleResult<aspnet_GetInheritedGroupsResult> aspnet_GetInheritedRuleGroups([Parameter(Name = "RuleId", DbType = "UniqueIdentifier")] Guid? ruleId)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), ruleId);
            return (ISingleResult<aspnet_GetInheritedGroupsResult>)result.ReturnValue;
        }

        [Function(Name = "aspnet_Membership_ChangeRoleName")]
        public int aspnet_Membership_ChangeRoleName([Parameter(Name = "ApplicationName", DbType = "NVarChar(256)")] string applicationName, [Parameter(Name = "OldRoleName", DbType = "NVarChar(256)")] string oldRoleName, [Parameter(Name = "NewRoleName", DbType = "NVarChar(256)")] string newRoleName, [Parameter(Name = "Description", DbType = "NVarChar(256)")] string description)
        {
            IExecuteResult result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), applicationName, oldRoleName, newRoleName, description);
            // ReturnValue holds the procedure's integer RETURN value.
            return (int)result.ReturnValue;
        }
    }
}
