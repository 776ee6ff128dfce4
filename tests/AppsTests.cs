/*
 * Checks the membership log-on and MemLib's application, user and deletion calls, each test body
 * run through Run. The assertions expect an application named Security that holds the users ann
 * and bob, with ann's password ann-pw, and each test expects that state at its start:
 * AppsAreCreatedFoundUpdatedAndDeleted sees only its own two applications beside Security.
 */
using System;
using System.Linq;
using MemLib.Classes;
using MemLib.Classes.Views;
using MemLib.DAL;
using Xunit;

namespace Tests
{
    public class AppsTests : SiteTests
    {
        public AppsTests(SiteFixture fixture) : base(fixture) { }

        [Fact]
        public void MembershipLogOnChecksThePassword()
        {
            Run(() =>
            {
                // False is passed here with membership user names, while the directory tests pass
                // true with a distinguished name.
                Assert.True(Security.ValidateUser("ann", "ann-pw", false));
                Assert.False(Security.ValidateUser("ann", "bob-pw", false));
                // An unknown user name gives false, as a wrong password does, rather than
                // throwing.
                Assert.False(Security.ValidateUser("nobody", "ann-pw", false));
            });
        }

        [Fact]
        public void AppsAreCreatedFoundUpdatedAndDeleted()
        {
            Run(() =>
            {
                Guid first = Apps.CreateApp("First", "One", false);
                Guid second = Apps.CreateApp("Second", "Two", false);

                // Security is the site's own application, so three names are expected, and they
                // are sorted so the order GetAllApps returns is not relied on.
                Assert.Equal(new[] { "First", "Second", "Security" }, Apps.GetAllApps().Select(a => a.ApplicationName).OrderBy(n => n));
                Assert.Equal("One", Apps.GetApp(first).Description);
                Assert.Equal(second, Apps.GetApp("Second").ApplicationId);
                Assert.True(Apps.AppExists(first) && Apps.AppExists("Second"));
                Assert.False(Apps.AppExists(Guid.NewGuid()) || Apps.AppExists("Unknown"));

                // UpdateApp finds the application by its old name and returns false, without
                // throwing, when no application has that name.
                Assert.True(Apps.UpdateApp("First", "Renamed", "New", true));
                Assert.False(Apps.UpdateApp("Unknown", "Other", "None", true));
                var renamed = Apps.GetApp(first);
                Assert.Equal("renamed", renamed.LoweredApplicationName);
                Assert.Equal("New", renamed.Description);
                Assert.True(renamed.CanExecCode);

                // DeleteApp returns how many applications it removed, by name or by id, and 0 for
                // an unknown name.
                Assert.Equal(1, Apps.DeleteApp("Renamed"));
                Assert.Equal(1, Apps.DeleteApp(second));
                Assert.Equal(0, Apps.DeleteApp("Unknown"));
                Assert.Null(Apps.GetApp(first));
            });
        }

        [Fact]
        public void TheCurrentApplicationHasItsUsers()
        {
            Run(() =>
            {
                // A second application makes GetAll return two, while Current stays Security.
                Apps.CreateApp("Other", null, false);

                Assert.Equal("Security", MemApplication.Current.ApplicationName);
                Assert.Equal(2, MemApplication.GetAll().Count);
                // Users is not sorted here, so it is expected in order by name.
                Assert.Equal(new[] { "ann", "bob" }, MemApplication.Users().Select(u => u.UserName));
                var ann = MemApplication.GetUser("ann");
                Assert.Equal("ann", MemApplication.GetUser(ann.UserId).UserName);
                Assert.Null(MemApplication.GetUser("nobody"));
                Assert.Null(MemApplication.GetUser(Guid.NewGuid()));
            });
        }

        [Fact]
        public void DeleteUserRemovesGroupsRulesAccountAndProfile()
        {
            Run(() =>
            {
                // Gives bob a link in each rule user table and a profile row, so the assertions
                // after DeleteUser show each of them removed.
                Rules.CreateRule("Audit", null, null);
                Rules.AddRuleToUsers("Audit", new[] { "ann", "bob" });
                Rules.AddRuleToUsersSecond("Audit", new[] { "bob" });
                // ExecuteCommand turns the {0}, {1} and {2} placeholders into parameters, and the
                // empty byte array fills the binary column.
                using (var db = new CurrentContext())
                    db.ExecuteCommand("INSERT INTO aspnet_Profile (UserId, PropertyNames, PropertyValuesString, PropertyValuesBinary, LastUpdatedDate) VALUES ({0}, '', '', {1}, {2})",
                        MemApplication.GetUser("bob").UserId, new byte[0], DateTime.Now);

                MemApplication.DeleteUser("bob");

                Assert.Null(System.Web.Security.Membership.GetUser("bob"));
                Assert.Equal(new[] { "ann" }, MemApplication.Users().Select(u => u.UserName));
                using (var db = new CurrentContext())
                {
                    // The group table is expected empty, so bob is taken to be the only group
                    // member. Ann's link in the first rule table stays as its single row.
                    Assert.Empty(db.aspnet_UsersInGroups);
                    Assert.Single(db.aspnet_UsersInRules);
                    Assert.Empty(db.aspnet_UsersInRulesSeconds);
                    Assert.Equal(0, db.ExecuteQuery<int>("SELECT COUNT(*) FROM aspnet_Profile").Single());
                }
            });
        }
    }
}
