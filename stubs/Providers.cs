// Stand-ins for SqlMembershipProvider, SqlRoleProvider and SqlProfileProvider: the same aspnet_*
// tables, reached through the SQL Server stand-in. Members that the project does not call throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Profile;
using System.Web.Security;

namespace Stubs
{
    internal static class Store
    {
        /// <summary>
        /// Follows "FROM aspnet_Users u" to pick the user of the application by name.
        /// </summary>
        public const string OfApplication = " JOIN aspnet_Applications a ON a.ApplicationId = u.ApplicationId " +
            "WHERE a.LoweredApplicationName = LOWER(@ApplicationName) AND u.LoweredUserName = LOWER(@UserName)";

        public static string ConnectionString(NameValueCollection config)
        {
            return ConfigurationManager.ConnectionStrings[config["connectionStringName"]].ConnectionString;
        }

        /// <summary>
        /// Runs sql on a new connection, with the arguments given as name, value pairs.
        /// </summary>
        public static T Run<T>(string connectionString, Func<DbCommand, T> action, string sql, params object[] arguments)
        {
            using (var connection = new SqlServerConnection(connectionString))
            using (DbCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                for (int i = 0; i < arguments.Length; i += 2)
                    command.Parameters.Add(new SqlParameter((string)arguments[i], arguments[i + 1] ?? DBNull.Value));
                return action(command);
            }
        }

        public static int Execute(string connectionString, string sql, params object[] arguments)
        {
            return Run(connectionString, c => c.ExecuteNonQuery(), sql, arguments);
        }

        public static object Scalar(string connectionString, string sql, params object[] arguments)
        {
            return Run(connectionString, c => c.ExecuteScalar(), sql, arguments);
        }

        /// <summary>
        /// The id of the application, created when it is missing, as the real providers do.
        /// </summary>
        public static Guid ApplicationId(string connectionString, string applicationName)
        {
            object id = Scalar(connectionString,
                "SELECT ApplicationId FROM aspnet_Applications WHERE LoweredApplicationName = LOWER(@ApplicationName)", "@ApplicationName", applicationName);
            if (id != null)
                return (Guid)id;

            Guid newId = Guid.NewGuid();
            Execute(connectionString, "INSERT INTO aspnet_Applications (ApplicationId, ApplicationName, LoweredApplicationName) VALUES (@ApplicationId, @ApplicationName, LOWER(@ApplicationName))",
                "@ApplicationId", newId, "@ApplicationName", applicationName);
            return newId;
        }

        public static object UserId(string connectionString, string applicationName, string userName)
        {
            return Scalar(connectionString, "SELECT u.UserId FROM aspnet_Users u" + OfApplication,
                "@ApplicationName", applicationName, "@UserName", userName);
        }
    }

    public class SqlMembershipProvider : MembershipProvider
    {
        private string connectionString;

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            connectionString = Store.ConnectionString(config);
            // A config without applicationName leaves this null here, as in the other two
            // providers below; the real providers fall back to the application's virtual path.
            ApplicationName = config["applicationName"];
            base.Initialize(name, config);
        }

        /// <summary>
        /// This stub checks only for a duplicate user name and ignores passwordQuestion and
        /// passwordAnswer; the real provider also validates the password, question and answer and,
        /// by default, rejects a duplicate email.
        /// </summary>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            if (GetUser(username, false) != null)
            {
                status = MembershipCreateStatus.DuplicateUserName;
                return null;
            }
            Store.Execute(connectionString,
                "INSERT INTO aspnet_Users (ApplicationId, UserId, UserName, LoweredUserName, LastActivityDate) VALUES (@ApplicationId, @UserId, @UserName, LOWER(@UserName), CURRENT_TIMESTAMP);" +
                "INSERT INTO aspnet_Membership (ApplicationId, UserId, Password, Email, IsApproved, IsLockedOut, CreateDate) VALUES (@ApplicationId, @UserId, @Password, @Email, @IsApproved, 0, CURRENT_TIMESTAMP)",
                "@ApplicationId", Store.ApplicationId(connectionString, ApplicationName), "@UserId", providerUserKey ?? Guid.NewGuid(),
                "@UserName", username, "@Password", password, "@Email", email, "@IsApproved", isApproved);
            status = MembershipCreateStatus.Success;
            return GetUser(username, false);
        }

        /// <summary>
        /// userIsOnline is ignored here; the real provider updates LastActivityDate when it is
        /// true.
        /// </summary>
        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            return Store.Run(connectionString, c =>
            {
                using (DbDataReader r = c.ExecuteReader())
                    return r.Read()
                        ? new MembershipUser(Name, r.GetString(1), r.GetGuid(0), r.IsDBNull(2) ? null : r.GetString(2), null, null,
                            r.GetBoolean(3), r.GetBoolean(4), r.GetDateTime(5), r.GetDateTime(6), r.GetDateTime(6), r.GetDateTime(5), DateTime.MinValue)
                        : null;
            },
                "SELECT u.UserId, u.UserName, m.Email, m.IsApproved, m.IsLockedOut, m.CreateDate, u.LastActivityDate " +
                "FROM aspnet_Users u JOIN aspnet_Membership m ON m.UserId = u.UserId" + Store.OfApplication,
                "@ApplicationName", ApplicationName, "@UserName", username);
        }

        /// <summary>
        /// This stub compares the stored clear text and does not count failures; the real provider
        /// records failed attempts and locks the user out after too many.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            MembershipUser user = GetUser(username, false);
            if (user == null || !user.IsApproved || user.IsLockedOut)
                return false;
            object stored = Store.Scalar(connectionString, "SELECT Password FROM aspnet_Membership WHERE UserId = @UserId", "@UserId", user.ProviderUserKey);
            return password == (string)stored;
        }

        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            object userId = Store.UserId(connectionString, ApplicationName, username);
            if (userId == null)
                return false;
            Store.Execute(connectionString, "DELETE FROM aspnet_Membership WHERE UserId = @UserId" + (deleteAllRelatedData
                ? "; DELETE FROM aspnet_UsersInRoles WHERE UserId = @UserId; DELETE FROM aspnet_Profile WHERE UserId = @UserId; DELETE FROM aspnet_Users WHERE UserId = @UserId"
                : ""), "@UserId", userId);
            return true;
        }

        /// <summary>
        /// These are fixed in this stub, and passwords are stored as given; the real provider reads
        /// them from config and by default enables reset, requires question and answer, requires a
        /// unique email, and hashes passwords.
        /// </summary>
        public override bool EnablePasswordRetrieval => false;
        public override bool EnablePasswordReset => false;
        public override bool RequiresQuestionAndAnswer => false;
        public override bool RequiresUniqueEmail => false;
        public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Clear;
        public override int MaxInvalidPasswordAttempts => throw new NotSupportedException();
        public override int PasswordAttemptWindow => throw new NotSupportedException();
        public override int MinRequiredPasswordLength => throw new NotSupportedException();
        public override int MinRequiredNonAlphanumericCharacters => throw new NotSupportedException();
        public override string PasswordStrengthRegularExpression => throw new NotSupportedException();
        public override bool ChangePassword(string username, string oldPassword, string newPassword) => throw new NotSupportedException();
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override int GetNumberOfUsersOnline() => throw new NotSupportedException();
        public override string GetPassword(string username, string answer) => throw new NotSupportedException();
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => throw new NotSupportedException();
        public override string GetUserNameByEmail(string email) => throw new NotSupportedException();
        public override string ResetPassword(string username, string answer) => throw new NotSupportedException();
        public override bool UnlockUser(string userName) => throw new NotSupportedException();
        public override void UpdateUser(MembershipUser user) => throw new NotSupportedException();
    }

    public class SqlRoleProvider : RoleProvider
    {
        private string connectionString;

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            connectionString = Store.ConnectionString(config);
            ApplicationName = config["applicationName"];
            base.Initialize(name, config);
        }

        /// <summary>
        /// This stub makes no check of its own for an existing role name; the real provider throws
        /// ProviderException when the role already exists.
        /// </summary>
        public override void CreateRole(string roleName)
        {
            Store.Execute(connectionString, "INSERT INTO aspnet_Roles (ApplicationId, RoleId, RoleName, LoweredRoleName) VALUES (@ApplicationId, @RoleId, @RoleName, LOWER(@RoleName))",
                "@ApplicationId", Store.ApplicationId(connectionString, ApplicationName), "@RoleId", Guid.NewGuid(), "@RoleName", roleName);
        }

        /// <summary>
        /// An unknown role gives an empty array in this stub; the real provider throws
        /// ProviderException.
        /// </summary>
        public override string[] GetUsersInRole(string roleName)
        {
            return Store.Run(connectionString, c =>
            {
                var names = new List<string>();
                using (DbDataReader r = c.ExecuteReader())
                    while (r.Read())
                        names.Add(r.GetString(0));
                return names.ToArray();
            },
                "SELECT u.UserName FROM aspnet_UsersInRoles ur JOIN aspnet_Users u ON u.UserId = ur.UserId JOIN aspnet_Roles r ON r.RoleId = ur.RoleId " +
                "JOIN aspnet_Applications a ON a.ApplicationId = r.ApplicationId WHERE a.LoweredApplicationName = LOWER(@ApplicationName) " +
                "AND r.LoweredRoleName = LOWER(@RoleName) ORDER BY u.UserName",
                "@ApplicationName", ApplicationName, "@RoleName", roleName);
        }

        /// <summary>
        /// Runs the procedure aspnet_UsersInRoles_IsUserInRole, whose return value 1 means yes.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName)
        {
            return Store.Run(connectionString, c =>
            {
                c.CommandType = CommandType.StoredProcedure;
                var result = new SqlParameter("@ReturnValue", SqlDbType.Int) { Direction = ParameterDirection.ReturnValue };
                c.Parameters.Add(result);
                c.ExecuteNonQuery();
                return (int)result.Value == 1;
            },
                "aspnet_UsersInRoles_IsUserInRole", "@ApplicationName", ApplicationName, "@UserName", username, "@RoleName", roleName);
        }

        public override void AddUsersToRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) => throw new NotSupportedException();
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw new NotSupportedException();
        public override string[] GetAllRoles() => throw new NotSupportedException();
        public override string[] GetRolesForUser(string username) => throw new NotSupportedException();
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override bool RoleExists(string roleName) => throw new NotSupportedException();
    }

    public class SqlProfileProvider : ProfileProvider
    {
        private string connectionString;

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            connectionString = Store.ConnectionString(config);
            ApplicationName = config["applicationName"];
            base.Initialize(name, config);
        }

        public override int DeleteProfiles(string[] usernames)
        {
            return usernames.Sum(userName => Store.Execute(connectionString,
                "DELETE FROM aspnet_Profile WHERE UserId IN (SELECT u.UserId FROM aspnet_Users u" + Store.OfApplication + ")",
                "@ApplicationName", ApplicationName, "@UserName", userName));
        }

        public override int DeleteProfiles(ProfileInfoCollection profiles) => throw new NotSupportedException();
        public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate) => throw new NotSupportedException();
        public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate) => throw new NotSupportedException();
        public override ProfileInfoCollection GetAllProfiles(ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override ProfileInfoCollection GetAllInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override ProfileInfoCollection FindProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override ProfileInfoCollection FindInactiveProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection) => throw new NotSupportedException();
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection) => throw new NotSupportedException();
    }
}
