CREATE PROCEDURE aspnet_GetUsersInGroups
    @ApplicationId uniqueidentifier
AS
SELECT u.UserId, u.UserName, g.GroupId, g.GroupName
FROM aspnet_UsersInGroups ug
    JOIN aspnet_Users u ON u.UserId = ug.UserId
    JOIN aspnet_Groups g ON g.GroupId = ug.GroupId
WHERE g.ApplicationId = @ApplicationId
ORDER BY u.UserName, g.GroupName
