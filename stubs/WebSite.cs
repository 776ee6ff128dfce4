// Stand-in for the web server (IIS) that hosts the administration site, and for aspnet_regsql with
// the installer's SQL step: Start makes an ASP.NET application domain over a site folder
// (web.config, bin/, Scripts/, App_Data/) and Run runs code in it; CreateDatabase makes a new
// stand-in database there from the base tables and the project's Scripts.
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Xml.Linq;

namespace Stubs
{
    public class WebSite : MarshalByRefObject
    {
        /// <summary>
        /// The address of the directory stand-in, written by stubs/slapd/start.sh.
        /// </summary>
        private const string DomainFile = "slapd/run/domain";

        /// <summary>
        /// Makes a site folder from the given web.config and the assemblies and Scripts beside this
        /// one, and an ASP.NET application domain over it. The Domain setting names the directory
        /// stand-in when it runs.
        /// </summary>
        public static WebSite Start(string webConfig)
        {
            string source = AppDomain.CurrentDomain.BaseDirectory;
            string site = Path.Combine(Path.GetTempPath(), "Security." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            Directory.CreateDirectory(Path.Combine(site, "App_Data"));
            Directory.CreateDirectory(Path.Combine(site, "Scripts"));
            foreach (string file in Directory.GetFiles(source, "*.dll").Concat(Directory.GetFiles(source, "*.exe")))
                File.Copy(file, Path.Combine(site, "bin", Path.GetFileName(file)));
            foreach (string file in Directory.GetFiles(Path.Combine(source, "Scripts")))
                File.Copy(file, Path.Combine(site, "Scripts", Path.GetFileName(file)));

            XDocument config = XDocument.Load(Path.Combine(source, webConfig));
            string domainFile = FindUp(source, Path.Combine("stubs", DomainFile));
            if (domainFile != null)
                config.Descendants("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "Domain")
                    .SetAttributeValue("value", File.ReadAllText(domainFile).Trim());
            config.Save(Path.Combine(site, "web.config"));

            return (WebSite)ApplicationHost.CreateApplicationHost(typeof(WebSite), "/", site);
        }

        private static string FindUp(string directory, string path)
        {
            for (DirectoryInfo d = new DirectoryInfo(directory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, path)))
                    return Path.Combine(d.FullName, path);
            return null;
        }

        public void Run(Action job)
        {
            job();
        }

        /// <summary>
        /// A new database for the connection string "Connection": the base aspnet_* tables, then
        /// every script in Scripts/.
        /// </summary>
        public void CreateDatabase()
        {
            string connectionString = WebConfigurationManager.ConnectionStrings["Connection"].ConnectionString;
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            File.Delete(((string)builder["Data Source"]).Replace("|DataDirectory|", Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data") + "/"));

            using (var connection = new SqlServerConnection(connectionString))
            using (DbCommand command = connection.CreateCommand())
            using (var schema = new StreamReader(typeof(WebSite).Assembly.GetManifestResourceStream("aspnet_regsql.sql")))
            {
                connection.Open();
                command.CommandText = schema.ReadToEnd();
                command.ExecuteNonQuery();
                foreach (string script in Directory.GetFiles(Path.Combine(HttpRuntime.AppDomainAppPath, "Scripts"), "*.sql").OrderBy(s => s, StringComparer.Ordinal))
                {
                    command.CommandText = File.ReadAllText(script);
                    command.ExecuteNonQuery();
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
