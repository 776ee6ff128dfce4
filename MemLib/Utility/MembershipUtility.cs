using System;
using System.Configuration;
using System.DirectoryServices;

namespace MemLib.Utility
{
    public static class MembershipUtility
    {
        /// <summary>
        /// Binds to the directory named by the Domain setting with the given credentials.
        /// </summary>
        /// <returns>True when the bind succeeds, false when it is refused</returns>
        public static bool LogonADUser(string userName, string password)
        {
            string domain = ConfigurationManager.AppSettings["Domain"];

            using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, userName, password))
            {
                try
                {
                    new DirectorySearcher(entry).FindOne();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
