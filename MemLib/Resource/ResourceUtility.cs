/*
 * Builds a list of assembly file paths. Each listed type leads to its assembly, Location gives
 * that assembly's path on disk, and Distinct drops repeats where two types share an assembly.
 */
using System;
using System.Linq;

namespace MemLib.Resource
{
    public static class ResourceUtility
    {
        /// <summary>
        /// The assemblies that code compiled by MemLibParser may use.
        /// </summary>
        public static string[] GetAppReferences()
        {
            return new[]
            {
                typeof(Uri), typeof(Enumerable), typeof(System.Data.DataTable), typeof(System.Data.Linq.DataContext),
                typeof(System.Configuration.ConfigurationManager), typeof(System.Web.HttpContext),
                typeof(System.Web.Security.MembershipUser), typeof(ResourceUtility)
            }.Select(t => t.Assembly.Location).Distinct().ToArray();
        }
    }
}
