CREATE PROCEDURE aspnet_GetInheritedUserGroups
    @UserId uniqueidentifier
AS
WITH Parents (GroupId, ParentId) AS (
    SELECT g.GroupId, g.ParentId FROM aspnet_Groups g JOIN aspnet_UsersInGroups ug ON ug.GroupId = g.GroupId WHERE ug.UserId = @UserId
    UNION ALL
    SELECT g.GroupId, g.ParentId FROM aspnet_Groups g JOIN Parents p ON g.GroupId = p.ParentId
)
SELECT g.GroupId, g.GroupName
FROM aspnet_Groups g
WHERE g.GroupId IN (SELECT GroupId FROM Parents)
