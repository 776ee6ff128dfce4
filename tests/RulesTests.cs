/*
 * Checks rule creation, lookup and update, links of rules to users and groups, inheritance through
 * nested groups, and deletion. No rules are expected at the start of a test, since GetAllRules
 * holds only the one a test creates, while the users ann and bob and the groups Parent and Child
 * are expected as in the role tests. Rule links live in two user tables, the second filled by
 * AddRuleToUsersSecond, and in two group tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MemLib.Classes;
using MemLib.Classes.Views;
using MemLib.DAL;
using Xunit;

namespace Tests
{
    public class RulesTests : SiteTests
    {
        public RulesTests(SiteFixture fixture) : base(fixture) { }

        [Fact]
        public void RulesAreCreatedFoundAndUpdated()
        {
            Run(() =>
            {
                // CreateRule takes a name, a description and code, and returns the new rule's id.
                Guid audit = Rules.CreateRule("Audit", "Audits", "return 1;");

                Assert.Equal("Audit", Rules.GetRule(audit).RuleName);
                Assert.Equal(audit, Rules.GetRule("Audit").RuleId);
                Assert.True(Rules.RuleExists("Audit"));
                Assert.False(Rules.RuleExists("Unknown"));
                Assert.Single(Rules.GetAllRules());

                // UpdateRule finds the rule by its old name and returns false for an unknown one.
                // ChangeRuleCode then finds the rule by its new name.
                Assert.True(Rules.UpdateRule("Audit", "Review", "Reviews", "return 2;"));
                Assert.False(Rules.UpdateRule("Unknown", "Other", "None", null));
                Rules.ChangeRuleCode("Review", "return 3;");
                var review = Rules.GetRule(audit);
                Assert.Equal("Review", review.RuleName);
                Assert.Equal("Reviews", review.Description);
                Assert.Equal("return 3;", review.Code);
            });
        }

        [Fact]
        public void RulesAreAddedToUsersAndGroupsSkippingUnknownNames()
        {
            Run(() =>
            {
                Rules.CreateRule("Audit", null, null);
                Guid review = Rules.CreateRule("Review", null, null);
                DateTime from = DateTime.Today.AddDays(1);

                // Each call skips unknown user or rule names, and AddRuleToUsers with an unknown
                // rule adds nothing.
                Rules.AddRuleToUsers("Audit", new[] { "nobody", "ann" });
                Rules.AddRuleToUsersSecond("Audit", new[] { "bob", "nobody" });
                Rules.AddUserToRules("bob", new[] { "Unknown", "Review" });
                // This link gives ann Review from tomorrow, while links made by name carry no
                // ValidFrom, which prints as empty.
                Rules.AddUserToRules("ann", new List<UserInRule> { new UserInRule { RuleId = review, ValidFrom = from } });
                Rules.AddGroupToRules("Parent", new[] { "Audit", "Unknown" });
                Rules.AddRuleToUsers("Unknown", new[] { "ann" });

                // GetUsersInRules lists links whatever their window, so ann's Review that starts
                // tomorrow is among them. It reads only the first user table, here in order by
                // user and then by rule.
                Assert.Equal(new[] { "ann:Audit:", "ann:Review:" + from, "bob:Review:" },
                    Rules.GetUsersInRules().Select(u => u.UserName + ":" + u.RuleName + ":" + u.ValidFrom));
                using (var db = new CurrentContext())
                {
                    // Nobody is skipped, so the second user table holds only bob, and the group
                    // table holds only Audit.
                    Assert.Equal(MemApplication.GetUser("bob").UserId, db.aspnet_UsersInRulesSeconds.Single().UserId);
                    Assert.Equal(Rules.GetRule("Audit").RuleId, db.aspnet_RulesInGroups.Single().RuleId);
                }
            });
        }

        [Fact]
        public void InheritedRulesAndUsersPassThroughNestedGroups()
        {
            Run(() =>
            {
                Guid audit = Rules.CreateRule("Audit", null, null);
                Rules.AddGroupToRules("Parent", new[] { "Audit" });

                // Bob gets Audit through Child inside Parent, reported with Parent. Ann is in no
                // group, so her list is empty, and an unknown user gives null.
                Assert.Equal(new[] { "Audit@Parent" }, Rules.GetAllInheritedRulesForUser("bob").Select(r => r.RuleName + "@" + r.GroupName));
                Assert.Empty(Rules.GetAllInheritedRulesForUser(MemApplication.GetUser("ann").UserId));
                Assert.Null(Rules.GetAllInheritedRulesForUser("nobody"));

                // Users who reach a rule through a group are listed with the group they are
                // directly in.
                Assert.Equal(new[] { "bob@Child" }, Rules.GetAllInheritedUsersForRule("Audit").Select(u => u.UserName + "@" + u.GroupName));
                Assert.Equal(new[] { "bob@Child" }, Rules.GetAllInheritedUsersForRule(audit).Select(u => u.UserName + "@" + u.GroupName));
                Assert.Null(Rules.GetAllInheritedUsersForRule("Unknown"));
            });
        }

        [Fact]
        public void DeleteUserRulesRemovesOnlyThatUsersAssignments()
        {
            Run(() =>
            {
                Rules.CreateRule("Audit", null, null);
                Rules.AddRuleToUsers("Audit", new[] { "ann", "bob" });
                Rules.AddRuleToUsersSecond("Audit", new[] { "ann", "bob" });

                // Removes bob's links from both user tables; for an unknown user nothing happens.
                Rules.DeleteUserRules("bob");
                Rules.DeleteUserRules("nobody");

                Assert.Equal(new[] { "ann" }, Rules.GetUsersInRules().Select(u => u.UserName));
                using (var db = new CurrentContext())
                    Assert.Equal(MemApplication.GetUser("ann").UserId, db.aspnet_UsersInRulesSeconds.Single().UserId);
            });
        }

        [Fact]
        public void DeleteRuleRemovesAllItsLinks()
        {
            Run(() =>
            {
                Guid audit = Rules.CreateRule("Audit", null, null);
                Rules.CreateRule("Review", null, null);
                foreach (string rule in new[] { "Audit", "Review" })
                {
                    Rules.AddRuleToUsers(rule, new[] { "ann" });
                    Rules.AddRuleToUsersSecond(rule, new[] { "ann" });
                    Rules.AddGroupToRules("Parent", new[] { rule });
                }
                using (var db = new CurrentContext())
                {
                    // Adds an Audit link in the second group table directly, so that DeleteRule is
                    // shown to clear that table as well.
                    db.aspnet_RulesInGroupsSeconds.InsertOnSubmit(new aspnet_RulesInGroupsSecond { RuleId = audit, GroupId = Groups.GetGroup("Child").GroupId });
                    db.SubmitChanges();
                }

                Rules.DeleteRule("Review");
                // An unknown name deletes nothing and does not throw.
                Rules.DeleteRule("Unknown");
                Assert.Equal(new[] { "Audit" }, Rules.GetAllRules().Select(r => r.RuleName));
                // The last rule is deleted by id, so the five tables checked below should all be
                // empty.
                Rules.DeleteRule(audit);

                using (var db = new CurrentContext())
                {
                    Assert.Empty(db.aspnet_Rules);
                    Assert.Empty(db.aspnet_UsersInRules);
                    Assert.Empty(db.aspnet_UsersInRulesSeconds);
                    Assert.Empty(db.aspnet_RulesInGroups);
                    Assert.Empty(db.aspnet_RulesInGroupsSeconds);
                }
            });
        }
    }
}
