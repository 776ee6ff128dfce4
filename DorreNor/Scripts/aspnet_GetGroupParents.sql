CREATE PROCEDURE aspnet_GetGroupParents
    @GroupId uniqueidentifier
AS
WITH Parents (GroupId, ParentId) AS (
    SELECT GroupId, ParentId FROM aspnet_Groups WHERE GroupId = @GroupId
    UNION ALL
    SELECT g.GroupId, g.ParentId FROM aspnet_Groups g JOIN Parents p ON g.GroupId = p.ParentId
)
SELECT g.GroupId, g.GroupName
FROM aspnet_Groups g
WHERE g.GroupId IN (SELECT GroupId FROM Parents)
