CREATE PROCEDURE aspnet_GetUsers
    @ApplicationId uniqueidentifier
AS
SELECT u.UserId, u.UserName, m.Email, m.IsApproved
FROM aspnet_Users u
    JOIN aspnet_Membership m ON m.UserId = u.UserId
WHERE u.ApplicationId = @ApplicationId
ORDER BY u.UserName
