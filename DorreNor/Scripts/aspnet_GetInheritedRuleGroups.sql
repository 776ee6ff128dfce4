CREATE PROCEDURE aspnet_GetInheritedRuleGroups
    @RuleId uniqueidentifier
AS
WITH Children (GroupId) AS (
    SELECT GroupId FROM aspnet_RulesInGroups WHERE RuleId = @RuleId
    UNION ALL
    SELECT g.GroupId FROM aspnet_Groups g JOIN Children c ON g.ParentId = c.GroupId
)
SELECT g.GroupId, g.GroupName
FROM aspnet_Groups g
WHERE g.GroupId IN (SELECT GroupId FROM Children)
