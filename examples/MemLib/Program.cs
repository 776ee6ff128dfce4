/*
 * Drives MemLib end to end against a stub web site: WebSite.Start loads web.config, CreateDatabase
 * creates the database, and Run calls Site. Site first creates an application, a user, a role and
 * a rule and links them, then prints log-in checks, user lists and the result of running the
 * rule's code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MemLib.Classes;
using MemLib.Classes.Enums;
using MemLib.Classes.Views;
using MemLib.Utility;
using Stubs;

namespace MemLibExample
{
    /// <summary>
    /// Does the web site's part: a site with web.config and a new database, an application, a
    /// user, a role and a rule, then a handful of MemLib's jobs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            WebSite site = WebSite.Start("web.config");
            site.CreateDatabase();
            site.Run(Site);
        }

        private static void Site()
        {
            Console.WriteLine("Application: " + Apps.CreateApp("Security", "Users and rights", true));
            System.Web.Security.Membership.CreateUser("ann", "ann-pw", "ann@example.org");
            System.Web.Security.Roles.CreateRole("Admin");
            Rules.CreateRule("Audit", "Audits changes", "public class Audit { public bool Validate() { return true; } }");
            // GetRole can find Admin only because CreateRole ran above; only RoleId is set, so
            // ValidFrom and ValidTo stay null.
            Roles.AddUserToRoles("ann", new List<UserInRole> { new UserInRole { RoleId = Roles.GetRole("Admin").RoleId } });
            // Needs both the Audit rule and the user ann, so it must stay after CreateUser and
            // CreateRule.
            Rules.AddRuleToUsers("Audit", new[] { "ann" });

            string error;
            Console.WriteLine("Log-in of ann: " + Security.ValidateUser("ann", "ann-pw", false));
            Console.WriteLine("Directory log-in of tester: " + Security.ValidateUser("cn=tester,dc=security,dc=local", "Secret1", true));
            Console.WriteLine("Current application: " + MemApplication.Current.ApplicationName);
            Console.WriteLine("Users: " + string.Join(", ", MemApplication.Users().Select(u => u.UserName + " <" + u.Email + ">")));
            Console.WriteLine("Users in Admin: " + string.Join(", ", Roles.GetUsersInRole("Admin").Select(u => u.UserName)));
            Console.WriteLine("Users in rules: " + string.Join(", ", Rules.GetUsersInRules().Select(u => u.UserName + " in " + u.RuleName)));
            // error is an out argument and is printed right after Exec's result; Validate is
            // called with an empty argument array, matching Audit's parameterless Validate.
            Console.WriteLine("Audit's code: " + MemLibParser.Exec(Rules.GetRule("Audit").Code, DynamicMethod.Validate, new object[0], out error) + error);
        }
    }
}
