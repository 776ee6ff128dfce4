namespace MemLib.Classes
{
    public partial class Roles
    {
        /// <summary>
        /// Asks the configured role provider whether a user is in a role.
        /// </summary>
        public static bool IsUserInRole(string userName, string roleName)
        {
            return System.Web.Security.Roles.IsUserInRole(userName, roleName);
        }
    }
}
