CREATE PROCEDURE aspnet_GetUsersInRoles
    @ApplicationId uniqueidentifier
AS
SELECT u.UserId, u.UserName, r.RoleId, r.RoleName, ur.ValidFrom, ur.ValidTo
FROM aspnet_UsersInRoles ur
    JOIN aspnet_Users u ON u.UserId = ur.UserId
    JOIN aspnet_Roles r ON r.RoleId = ur.RoleId
WHERE r.ApplicationId = @ApplicationId
ORDER BY u.UserName, r.RoleName
