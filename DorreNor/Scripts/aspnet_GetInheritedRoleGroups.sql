CREATE PROCEDURE aspnet_GetInheritedRoleGroups
    @RoleId uniqueidentifier
AS
WITH Children (GroupId) AS (
    SELECT GroupId FROM aspnet_RolesInGroups WHERE RoleId = @RoleId
    UNION ALL
    SELECT g.GroupId FROM aspnet_Groups g JOIN Children c ON g.ParentId = c.GroupId
)
SELECT g.GroupId, g.GroupName
FROM aspnet_Groups g
WHERE g.GroupId IN (SELECT GroupId FROM Children)
