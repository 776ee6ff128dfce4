/*
 * Runs during setup to deploy a web application into IIS. It reads its settings from the installer
 * context, registers ASP.NET for the virtual directory, and stops setup if the membership tables
 * are missing. It then runs the bundled SQL scripts, sets IIS and web.config settings, and finally
 * opens the site in a browser. Install fixes the order of these steps: the membership check must
 * pass before any script runs. ConfigureSettings reads the site's display name from IIS to find
 * its web.config, and AppStart reuses the site path to look up the port.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web.Configuration;
using System.Configuration;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration.Install;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DorreNor
{
    /// <summary>
    /// RunInstaller(true) lets the setup custom-action host find and run this installer class.
    /// </summary>
    [RunInstaller(true)]
    public class AppCustomAction : Installer
    {
        /// <summary>
        /// Connection string name written to web.config; ConfigureSettings clears every other
        /// entry, so this becomes the only one.
        /// </summary>
        private const string DATABASE_CONNECTION_KEY = "Connection";

        /// <summary>
        /// Values come from the custom action's parameters; an InstallException thrown here stops
        /// the installation before any later step runs.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            string targetSite = Context.Parameters["targetsite"];
            string targetVDir = Context.Parameters["targetvdir"];
            string targetDirectory = Context.Parameters["targetdir"];
            string connectionString = Context.Parameters["db"];
            string domain = Context.Parameters["domain"];
            string applicationName = Context.Parameters["appName"];
            string anonymousUserName = Context.Parameters["anonymousUserName"];
            string anonymousUserPass = Context.Parameters["anonymousUserPass"];

            // Only a missing targetsite is rejected; an empty value passes on to the IIS paths
            // built below.
            if (targetSite == null)
            {
                throw new InstallException("IIS Site Name Not Specified!");
            }
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new InstallException("Connection String is empty");
            }
            // Optional values fall back to defaults, so "Domain" and the providers'
            // applicationName always receive a non-empty value.
            if (string.IsNullOrEmpty(domain))
            {
                domain = "Local";
            }
            if (string.IsNullOrEmpty(applicationName))
            {
                applicationName = "App";
            }
            // Parsing throws ArgumentException on a malformed string; a database name must be
            // given because the scripts and membership check target that catalog.
            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            if (string.IsNullOrEmpty(connectionStringBuilder.InitialCatalog))
            {
                throw new InstallException("Connection String is empty");
            }
            if (targetSite.StartsWith("/LM/"))
            {
                targetSite = targetSite.Substring(4);
            }

            // RegisterSqlMaps throws if membership tables are absent, so the scripts below only
            // run against a database that already has them.
            RegisterScriptMaps(targetSite, targetVDir);
            RegisterSqlMaps(targetSite, targetVDir, connectionString);
            ExecSqlFromFiles(connectionString, targetDirectory);

            ConfigureSettings(targetSite, targetVDir, targetDirectory, connectionString,
                domain, applicationName, anonymousUserName, anonymousUserPass);

            AppStart(targetSite, targetVDir);
        }

        /// <summary>
        /// Wraps a value in double quotes for a command line: a"b becomes "a\"b", and C:\dir\
        /// becomes "C:\dir\\" so the trailing backslash cannot escape the closing quote; null gives
        /// "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }
            string escaped = value.Replace("\"", "\\\"");
            if (escaped.EndsWith("\\"))
            {
                escaped += "\\";
            }
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Runs aspnet_regiis with -s on the application path, e.g. "W3SVC/1/ROOT/App", to map
        /// ASP.NET script extensions for that directory only.
        /// </summary>
        private void RegisterScriptMaps(string targetSite, string targetVDir)
        {
            string winDir = Environment.GetEnvironmentVariable("SystemRoot");
            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = Path.Combine(winDir, @"Microsoft.NET\Framework\v2.0.50727\aspnet_regiis.exe");
            processInfo.Arguments = string.Format("-s {0}", QuoteArgument(string.Format("{0}/ROOT/{1}", targetSite, targetVDir)));
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = false;
            Process.Start(processInfo);
        }
        /// <summary>
        /// Looks for a user table ('U') named aspnet_Membership; if none exists it opens the
        /// aspnet_regsql wizard for the operator and aborts setup.
        /// </summary>
        private void RegisterSqlMaps(string targetSite, string targetVDir, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(@"SELECT name FROM sysobjects WHERE name = N'aspnet_Membership' AND type = 'U'", conn))
            {
                conn.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                using (DataTable rows = new DataTable())
                {
                    rows.Load(reader);
                    // No row means the table is missing; the wizard is started before throwing so
                    // it stays open after setup stops.
                    if (rows.Rows.Count == 0)
                    {
                        string winDir = Environment.GetEnvironmentVariable("SystemRoot");
                        ProcessStartInfo processInfo = new ProcessStartInfo();
                        processInfo.FileName = Path.Combine(winDir, @"Microsoft.NET\Framework\v2.0.50727\aspnet_regsql.exe");
                        processInfo.CreateNoWindow = true;
                        processInfo.UseShellExecute = false;
                        Process.Start(processInfo);
                        throw new InstallException("Membership database is not installed.\r\nUse ASP.NET SQL Server Setup Wizard.");
                    }
                }
            }
        }
        /// <summary>
        /// ServerComment is the site's display name, which OpenWebConfiguration needs to locate the
        /// site; the metabase writes leave the directory readable only, with anonymous and NTLM
        /// logon enabled.
        /// </summary>
        private void ConfigureSettings(string targetSite, string targetVDir, string targetDirectory, string connectionString,
            string domain, string appName, string anonymousUserName, string anonymousUserPass)
        {
            string site;
            using (DirectoryEntry appPathEntry = new DirectoryEntry("IIS://LocalHost/" + targetSite))
            {
                site = appPathEntry.Properties["ServerComment"].Value.ToString();

                appPathEntry.Properties["EnableDirBrowsing"][0] = false;
                appPathEntry.Properties["AccessRead"][0] = true;
                appPathEntry.Properties["AccessWrite"][0] = false;
                appPathEntry.Properties["AccessExecute"][0] = false;
                appPathEntry.Properties["AuthAnonymous"][0] = true;
                appPathEntry.Properties["AuthBasic"][0] = false;
                appPathEntry.Properties["AuthNTLM"][0] = true;

                // Anonymous credentials are replaced only when a user name is given; the password
                // is written alongside it even if it is empty.
                if (!string.IsNullOrEmpty(anonymousUserName))
                {
                    appPathEntry.Properties["AnonymousUserName"][0] = anonymousUserName;
                    appPathEntry.Properties["AnonymousUserPass"][0] = anonymousUserPass;
                }
                // CommitChanges writes the metabase edits before web.config is opened.
                appPathEntry.CommitChanges();
            }

            Configuration config = WebConfigurationManager.OpenWebConfiguration("/" + targetVDir, site);

            ConnectionStringSettings connectionSetting = new ConnectionStringSettings();
            connectionSetting.Name = DATABASE_CONNECTION_KEY;
            connectionSetting.ConnectionString = connectionString;

            // Clearing first drops existing and inherited entries, so only the "Connection" entry
            // is saved.
            config.ConnectionStrings.ConnectionStrings.Clear();
            config.ConnectionStrings.ConnectionStrings.Add(connectionSetting);
            // The "Domain" key must already exist in appSettings; the indexer returns null for a
            // missing key.
            config.AppSettings.Settings["Domain"].Value = domain;

            // Only the first provider of membership, role manager and profile is changed, so all
            // three share one applicationName in the database.
            MembershipSection membershipSection = (MembershipSection)config.GetSection("system.web/membership");
            NameValueCollection memberParameters = membershipSection.Providers[0].Parameters;
            memberParameters["applicationName"] = appName;

            RoleManagerSection roleManagerSection = (RoleManagerSection)config.GetSection("system.web/roleManager");
            NameValueCollection roleParameters = roleManagerSection.Providers[0].Parameters;
            roleParameters["applicationName"] = appName;

            ProfileSection profileSection = (ProfileSection)config.GetSection("system.web/profile");
            NameValueCollection profileParameters = profileSection.Providers[0].Parameters;
            profileParameters["applicationName"] = appName;

            config.Save();

        }
        /// <summary>
        /// Builds an osql command line from the connection string; e.g. Data Source=.;Initial
        /// Catalog=Db;Integrated Security=true gives /S "." /d "Db" /E /i "file". SQL logins use /U
        /// and /P instead, and the call blocks until osql exits.
        /// </summary>
        private void ExecSql(string connectionString, string fileName)
        {
            SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "osql.exe";
                string args = string.Format("/S {0} /d {1}", QuoteArgument(connectionStringBuilder.DataSource), QuoteArgument(connectionStringBuilder.InitialCatalog));
                args = connectionStringBuilder.IntegratedSecurity
                    ? string.Format("{0} /E", args)
                    : string.Format("{0} /U {1} /P {2}", args, QuoteArgument(connectionStringBuilder.UserID), QuoteArgument(connectionStringBuilder.Password));
                process.StartInfo.Arguments = string.Format("{0} /i {1}", args, QuoteArgument(fileName));
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit();
            }
        }
        /// <summary>
        /// One open connection and one command are reused for every script. Scripts run in a fixed
        /// order: drop, alter, relation tables, then stored procedures, so later scripts can rely
        /// on objects created earlier. A failing script throws and skips the rest.
        /// </summary>
        private void ExecSqlFromFiles(string connectionString, string targetDirectory)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand())
            {
                command.Connection = connection;
                connection.Open();
                ExecSqlCommand(command, targetDirectory, "_Drop");
                ExecSqlCommand(command, targetDirectory, "_Alter");
                //Отношения
                ExecSqlCommand(command, targetDirectory, "aspnet_Rules");
                ExecSqlCommand(command, targetDirectory, "aspnet_UsersInRules");
                ExecSqlCommand(command, targetDirectory, "aspnet_UsersInRulesSecond");
                ExecSqlCommand(command, targetDirectory, "aspnet_Groups");
                ExecSqlCommand(command, targetDirectory, "aspnet_UsersInGroups");
                ExecSqlCommand(command, targetDirectory, "aspnet_RolesInGroups");
                ExecSqlCommand(command, targetDirectory, "aspnet_RulesInGroups");
                ExecSqlCommand(command, targetDirectory, "aspnet_RulesInGroupsSecond");
                //MS_Membership
                ExecSqlCommand(command, targetDirectory, "aspnet_Membership_ChangeUserName");
                ExecSqlCommand(command, targetDirectory, "aspnet_Membership_ChangeRoleName");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetProfileElement");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetProfileElementString");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetProfileElementBinary");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetUsers");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetUsersInGroups");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetUsersInRoles");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetUsersInRules");
                //Вспомагательные
                ExecSqlCommand(command, targetDirectory, "aspnet_GetGroupParents");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetInheritedUserGroups");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetInheritedRuleGroups");
                ExecSqlCommand(command, targetDirectory, "aspnet_GetInheritedRoleGroups");
                //MS_Role
                ExecSqlCommand(command, targetDirectory, "aspnet_UsersInRoles_IsUserInRole");
            }
        }
        /// <summary>
        /// targetDirectory must end with a separator: "C:\Site\" plus "aspnet_Groups" reads
        /// "C:\Site\Scripts\aspnet_Groups.sql". The file is decoded with the system ANSI code page
        /// and sent whole as one batch, so it cannot hold GO separators. The returned row count is
        /// unused by callers.
        /// </summary>
        private int ExecSqlCommand(SqlCommand command, string targetDirectory, string fileName)
        {
            command.CommandText = File.ReadAllText(string.Format(@"{0}Scripts\{1}.sql", targetDirectory, fileName), System.Text.Encoding.Default);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes a two-line .url internet shortcut on the current user's desktop, overwriting any
        /// file with the same name.
        /// </summary>
        private void UrlShortcutToDesktop(
            string linkName,
            string linkUrl)
        {
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            using (StreamWriter writer = new StreamWriter(desktopDir + @"\" + linkName + ".url", false, System.Text.Encoding.Default))
            {
                writer.WriteLine("[InternetShortcut]");
                writer.WriteLine("URL=" + linkUrl);
                writer.Flush();
            }
        }
        /// <summary>
        /// Reads the site's schema class to find which binding properties it supports, then parses
        /// a port from the "ip:port:host" string. For example, ":8080:" splits into "", "8080", ""
        /// and gives 8080. It returns the first port parsed, or -1 when no binding parses or any
        /// IIS call throws.
        /// </summary>
        private int GetPort(string targetSite)
        {
            int port;

            try
            {
                using (DirectoryEntry appPathEntry = new DirectoryEntry("IIS://LocalHost/" + targetSite))
                using (DirectoryEntry siteSchemaClass = new DirectoryEntry("IIS://LocalHost/schema/" + appPathEntry.SchemaClassName))
                {
                    string bindings = string.Empty;
                    foreach (string propName in siteSchemaClass.Properties["OptionalProperties"])
                    {
                        if (propName == "ServerBindings")
                        {
                            object value = appPathEntry.Properties["ServerBindings"].Value;
                            bindings += value != null ? value.ToString() : string.Empty;
                        }
                        if (propName == "SecureBindings")
                        {
                            object value = appPathEntry.Properties["SecureBindings"].Value;
                            bindings += value != null ? value.ToString() : string.Empty;
                        }
                        // The check runs on each pass because bindings accumulates across
                        // iterations; an empty first property just moves on to the next one.
                        if (!string.IsNullOrEmpty(bindings) &&
                            int.TryParse(bindings.Split(':')[1], out port))
                        {
                            return port;
                        }
                    }
                }

                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        /// <summary>
        /// Grants a rule to the well-known world SID, translated to its local account name. With no
        /// inheritance flags, the rule applies to the directory itself and not to its contents.
        /// </summary>
        public void AddDirectorySecurity(string targetDirectory, FileSystemRights rights, AccessControlType controlType)
        {
            var logonUserSecurityId = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var ntAccount = logonUserSecurityId.Translate(typeof(NTAccount)) as NTAccount;
            string logonUserName = ntAccount.Value;

            DirectoryInfo dInfo = new DirectoryInfo(targetDirectory);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(logonUserName, rights, controlType));
            dInfo.SetAccessControl(dSecurity);
        }
        /// <summary>
        /// Runs only when a port was found; any failure is ignored so a finished install is not
        /// undone by the shortcut or browser step.
        /// </summary>
        private void AppStart(string targetSite, string targetVDir)
        {
            int port = GetPort(targetSite);
            if (port != -1)
            {
                try
                {
                    string url = string.Format("http://localhost:{0}/{1}/Default.aspx", port, targetVDir);
                    //ярлык на Desktop
                    UrlShortcutToDesktop("MSAdmin", url);

                    //запуск обозревателя
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));
                    Process.Start("IExplore.exe", url);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
