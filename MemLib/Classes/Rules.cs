/*
 * Manages named rules scoped to the current membership application and the links that tie them to
 * users and groups, on top of a LINQ to SQL context. Most methods open their own CurrentContext,
 * resolve the application id through MemApplication, and then query or write the rules, user-rule,
 * group-rule and second link tables. Name-based overloads resolve the rule or user first and
 * delegate to the id-based version, returning null or doing nothing when the name is unknown.
 * Inheritance queries expand a user's or rule's groups through stored procedures and then join the
 * link tables to report which group each pairing comes from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using MemLib.Classes.Views;
using MemLib.DAL;

namespace MemLib.Classes
{
    public class Rules
    {
        /// <summary>
        /// Looks up the rule by name within the current application and replaces only its Code; an
        /// unknown name changes nothing and raises no error.
        /// </summary>
        public static void ChangeRuleCode(string ruleName, string code)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;
                var rule =
                    db.aspnet_Rules.SingleOrDefault(
                        d => d.ApplicationId == applicationId && d.RuleName == ruleName);
                if (rule != null)
                {
                    rule.Code = code;
                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Returns one InheritedRule per (group, rule) pairing, so a rule reached through two of
        /// the user's groups appears twice, once with each group's id and name.
        /// </summary>
        public static List<InheritedRule> GetAllInheritedRulesForUser(Guid userId)
        {
            using (var dc = new CurrentContext())
            {
                var applicationId = MemApplication.Get(dc).ApplicationId;
                // ToList materialises the stored procedure result, so both joins and the
                // application filter run in memory against the enumerated link and rule tables
                // rather than as one SQL statement.
                return
                    (from grg in
                         (from i in dc.aspnet_GetInheritedUserGroups(userId).ToList()
                          join rg in dc.aspnet_RulesInGroups on i.GroupId equals rg.GroupId
                          select new {i, rg})
                     join r in dc.aspnet_Rules on grg.rg.RuleId equals r.RuleId
                     where r.ApplicationId == applicationId
                     select new InheritedRule(r.RuleId, r.RuleName, grg.i.GroupId, grg.i.GroupName)).ToList();

            }
        }

        /// <summary>
        /// Yields null, not an empty list, when the user name is unknown, so callers must tell "no
        /// such user" apart from "no inherited rules".
        /// </summary>
        public static List<InheritedRule> GetAllInheritedRulesForUser(string userName)
        {
            var user = MemApplication.GetUser(userName);
            return user != null ? GetAllInheritedRulesForUser(user.UserId) : null;
        }

        /// <summary>
        /// Mirror of the user-side query: expands the rule's groups through the stored procedure,
        /// joins group members, and keeps only users of the current application, producing one
        /// InheritedUser per (group, user) pairing.
        /// </summary>
        public static List<InheritedUser> GetAllInheritedUsersForRule(Guid ruleId)
        {
            using (var dc = new CurrentContext())
            {
                var applicationId = MemApplication.Get(dc).ApplicationId;
                return
                    (from grg in
                         (from i in dc.aspnet_GetInheritedRuleGroups(ruleId).ToList()
                          join ug in dc.aspnet_UsersInGroups on i.GroupId equals ug.GroupId
                          select new {i, ug})
                     join u in dc.aspnet_Users on grg.ug.UserId equals u.UserId
                     where u.ApplicationId == applicationId
                     select new InheritedUser(u.UserId, u.UserName, grg.i.GroupId, grg.i.GroupName)).ToList();

            }
        }

        /// <summary>
        /// Yields null when no rule with that name exists in the current application.
        /// </summary>
        public static List<InheritedUser> GetAllInheritedUsersForRule(string ruleName)
        {
            var rule = GetRule(ruleName);
            return rule != null ? GetAllInheritedUsersForRule(rule.RuleId) : null;
        }

        /// <summary>
        /// Returns every rule of the current application; an application with no rules gives an
        /// empty list.
        /// </summary>
        public static List<aspnet_Rule> GetAllRules()
        {
            using (var dc = new CurrentContext())
            {
                var applicationId = MemApplication.Get(dc).ApplicationId;
                return
                    (from d in dc.aspnet_Rules where d.ApplicationId == applicationId select d).ToList();
            }
        }

        /// <summary>
        /// Matches on the id alone, without the application filter that the name-based overload
        /// applies; SingleOrDefault returns null when no row matches.
        /// </summary>
        public static aspnet_Rule GetRule(Guid ruleId)
        {
            using (var db = new CurrentContext())
            {
                return db.aspnet_Rules.SingleOrDefault(d => d.RuleId == ruleId);
            }
        }

        /// <summary>
        /// SingleOrDefault returns null for an unknown name and throws if two rules of the same
        /// application share the name.
        /// </summary>
        public static aspnet_Rule GetRule(string ruleName)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;
                return
                    db.aspnet_Rules.SingleOrDefault(
                        d => d.ApplicationId == applicationId && d.RuleName == ruleName);
            }
        }

        /// <summary>
        /// The Count comparison is translated into a single SQL count over rows matching both
        /// application and name.
        /// </summary>
        public static bool RuleExists(string ruleName)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;
                return
                    db.aspnet_Rules.Where(
                        d => d.ApplicationId == applicationId && d.RuleName == ruleName).Count() > 0;
            }
        }

        /// <summary>
        /// GetRule runs in its own context, so only the rule's id is taken from it; unknown user
        /// names are skipped and all links are written in one SubmitChanges at the end.
        /// </summary>
        public static void AddRuleToUsers(string ruleName, string[] userNames)
        {
            using (var db = new CurrentContext())
            {
                var rule = GetRule(ruleName);
                if (rule != null)
                {
                    foreach (string userName in userNames)
                    {
                        MembershipUser user = Membership.GetUser(userName);
                        if (user != null)
                        {
                            var usersInRule = new aspnet_UsersInRule();
                            usersInRule.RuleId = rule.RuleId;
                            // The provider key is formatted and parsed back as a Guid; the Guid
                            // constructor throws FormatException if the key's text is not a Guid.
                            usersInRule.UserId = new Guid(user.ProviderUserKey.ToString());

                            db.aspnet_UsersInRules.InsertOnSubmit(usersInRule);
                        }
                    }

                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Same flow as AddRuleToUsers, but the link rows go into the second user-rule table.
        /// </summary>
        public static void AddRuleToUsersSecond(string ruleName, string[] userNames)
        {
            using (var db = new CurrentContext())
            {
                var rule = GetRule(ruleName);
                if (rule != null)
                {
                    foreach (string userName in userNames)
                    {
                        MembershipUser user = Membership.GetUser(userName);
                        if (user != null)
                        {
                            var usersInRule = new aspnet_UsersInRulesSecond();
                            usersInRule.RuleId = rule.RuleId;
                            usersInRule.UserId = new Guid(user.ProviderUserKey.ToString());

                            db.aspnet_UsersInRulesSeconds.InsertOnSubmit(usersInRule);
                        }
                    }

                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Clears the user's links from both the first and second user-rule tables; an unknown user
        /// name returns before any delete is issued.
        /// </summary>
        public static void DeleteUserRules(string username)
        {
            using (var db = new CurrentContext())
            {
                var user = MemApplication.GetUser(username);
                if (user == null)
                {
                    return;
                }
                db.Delete(db.aspnet_UsersInRules.Where(d => d.UserId == user.UserId));
                db.Delete(db.aspnet_UsersInRulesSeconds.Where(d => d.UserId == user.UserId));
            }
        }

        /// <summary>
        /// Links one user to many rules by name; rule names not found in the current application
        /// are skipped, and an unknown user adds nothing.
        /// </summary>
        public static void AddUserToRules(string username, string[] ruleNames)
        {
            using (var db = new CurrentContext())
            {
                MembershipUser user = Membership.GetUser(username);
                if (user != null)
                {
                    foreach (string ruleName in ruleNames)
                    {
                        var rule = GetRule(ruleName);
                        if (rule != null)
                        {
                            var usersInRule = new aspnet_UsersInRule();
                            usersInRule.RuleId = rule.RuleId;
                            usersInRule.UserId = new Guid(user.ProviderUserKey.ToString());

                            db.aspnet_UsersInRules.InsertOnSubmit(usersInRule);
                        }
                    }

                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Each UserInRule view supplies its RuleId and validity window directly, so unlike the
        /// name-based overload no rule lookup happens and every view produces one inserted row.
        /// </summary>
        public static void AddUserToRules(string userName, List<UserInRule> ruleViews)
        {
            using (var db = new CurrentContext())
            {
                MembershipUser user = Membership.GetUser(userName);
                if (user != null)
                {
                    foreach (UserInRule view in ruleViews)
                    {
                        var uir = new aspnet_UsersInRule();
                        uir.UserId = new Guid(user.ProviderUserKey.ToString());
                        uir.RuleId = view.RuleId;
                        uir.ValidFrom = view.ValidFrom;
                        uir.ValidTo = view.ValidTo;
                        db.aspnet_UsersInRules.InsertOnSubmit(uir);
                    }

                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// The group and each rule are resolved by name through their own lookups; only their ids
        /// are copied into the new group-rule link rows, committed together at the end.
        /// </summary>
        public static void AddGroupToRules(string groupName, string[] ruleNames)
        {
            using (var db = new CurrentContext())
            {
                var group = Groups.GetGroup(groupName);
                if (group != null)
                {
                    foreach (string ruleName in ruleNames)
                    {
                        var rule = GetRule(ruleName);
                        if (rule != null)
                        {
                            var rig = new aspnet_RulesInGroup();
                            rig.RuleId = rule.RuleId;
                            rig.GroupId = group.GroupId;

                            db.aspnet_RulesInGroups.InsertOnSubmit(rig);
                        }
                    }

                    db.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Removes every row that references the rule id from the group and user link tables, both
        /// first and second, before the rule row itself, so no link is left pointing at a removed
        /// rule.
        /// </summary>
        public static void DeleteRule(Guid ruleId)
        {
            using (var db = new CurrentContext())
            {
                db.Delete(db.aspnet_RulesInGroups.Where(d => d.RuleId == ruleId));
                db.Delete(db.aspnet_RulesInGroupsSeconds.Where(d => d.RuleId == ruleId));
                db.Delete(db.aspnet_UsersInRules.Where(d => d.RuleId == ruleId));
                db.Delete(db.aspnet_UsersInRulesSeconds.Where(d => d.RuleId == ruleId));
                db.Delete(db.aspnet_Rules.Where(d => d.RuleId == ruleId));
            }
        }

        /// <summary>
        /// Resolves the name within the current application and delegates to the id-based delete;
        /// an unknown name deletes nothing.
        /// </summary>
        public static void DeleteRule(string ruleName)
        {
            using (var db = new CurrentContext())
            {
                var rule = GetRule(ruleName);
                if (rule != null)
                {
                    DeleteRule(rule.RuleId);
                }
            }
        }

        /// <summary>
        /// The id is generated here with Guid.NewGuid rather than by the database, which lets the
        /// method return it right after the insert is submitted.
        /// </summary>
        public static Guid CreateRule(string ruleName, string description, string code)
        {
            using (var db = new CurrentContext())
            {
                var rule = new aspnet_Rule();
                rule.ApplicationId = MemApplication.Get(db).ApplicationId;
                rule.RuleId = Guid.NewGuid();
                rule.RuleName = ruleName;
                rule.Description = description;
                rule.Code = code;
                db.aspnet_Rules.InsertOnSubmit(rule);
                db.SubmitChanges();

                return rule.RuleId;
            }
        }

        /// <summary>
        /// Renames the rule and overwrites its description and code in one commit; returns false
        /// without writing when no rule of that name exists in the current application.
        /// </summary>
        public static bool UpdateRule(string ruleName, string newRuleName, string newDescription, string code)
        {
            using (var db = new CurrentContext())
            {
                var applicationId = MemApplication.Get(db).ApplicationId;
                var rule =
                    db.aspnet_Rules.SingleOrDefault(
                        d => d.ApplicationId == applicationId && d.RuleName == ruleName);
                if (rule != null)
                {
                    rule.RuleName = newRuleName;
                    rule.Description = newDescription;
                    rule.Code = code;
                    db.SubmitChanges();

                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Takes the application id from MemApplication.Current instead of resolving it through
        /// this context as the other methods do, and returns the stored procedure rows as a list.
        /// </summary>
        public static List<aspnet_GetUsersInRulesResult> GetUsersInRules()
        {
            using (var db = new CurrentContext())
            {
                return db.aspnet_GetUsersInRules(MemApplication.Current.ApplicationId).ToList();
            }
        }
    }
}
