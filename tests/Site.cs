using System;
using System.Linq;
using MemLib.Classes;
using MemLib.Classes.Views;
using MemLib.DAL;
using Stubs;
using Xunit;

namespace Tests
{
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>
    /// One ASP.NET application domain over a site folder with the tests' web.config.
    /// </summary>
    public class SiteFixture
    {
        public readonly WebSite Site = WebSite.Start("web.config");
    }

    /// <summary>
    /// Gives each test a new stand-in database holding the application "Security", the users ann
    /// and bob, the roles Admin and Editor, and the group Child below the group Parent, with bob
    /// in Child.
    /// </summary>
    [Collection("Site")]
    public abstract class SiteTests
    {
        private readonly WebSite site;

        protected SiteTests(SiteFixture fixture)
        {
            site = fixture.Site;
            site.CreateDatabase();
            site.Run(Seed);
        }

        /// <summary>
        /// Runs a job in the site's application domain; the job may capture nothing.
        /// </summary>
        protected void Run(Action job)
        {
            site.Run(new Job { Action = job }.Invoke);
        }

        /// <summary>
        /// Hands a failure back as text, since xunit's exceptions cannot leave the domain.
        /// </summary>
        [Serializable]
        private class Job
        {
            public Action Action;

            public void Invoke()
            {
                try
                {
                    Action();
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        private static void Seed()
        {
            Apps.CreateApp("Security", "Users and rights", true);
            System.Web.Security.Membership.CreateUser("ann", "ann-pw");
            System.Web.Security.Membership.CreateUser("bob", "bob-pw");
            System.Web.Security.Roles.CreateRole("Admin");
            System.Web.Security.Roles.CreateRole("Editor");
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;
                var parent = new aspnet_Group { ApplicationId = applicationId, GroupId = Guid.NewGuid(), GroupName = "Parent" };
                var child = new aspnet_Group { ApplicationId = applicationId, GroupId = Guid.NewGuid(), GroupName = "Child", ParentId = parent.GroupId };
                db.aspnet_Groups.InsertOnSubmit(parent);
                db.aspnet_Groups.InsertOnSubmit(child);
                db.aspnet_UsersInGroups.InsertOnSubmit(new aspnet_UsersInGroup { UserId = MemApplication.GetUser("bob").UserId, GroupId = child.GroupId });
                db.SubmitChanges();
            }
        }
    }
}
