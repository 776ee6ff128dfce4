CREATE PROCEDURE aspnet_UsersInRoles_IsUserInRole
    @ApplicationName nvarchar(256),
    @UserName nvarchar(256),
    @RoleName nvarchar(256)
AS
RETURN (SELECT COUNT(*)
    FROM aspnet_UsersInRoles ur
        JOIN aspnet_Users u ON u.UserId = ur.UserId
        JOIN aspnet_Roles r ON r.RoleId = ur.RoleId
        JOIN aspnet_Applications a ON a.ApplicationId = r.ApplicationId
    WHERE a.LoweredApplicationName = LOWER(@ApplicationName)
        AND u.LoweredUserName = LOWER(@UserName)
        AND r.LoweredRoleName = LOWER(@RoleName)
        AND (ur.ValidFrom IS NULL OR ur.ValidFrom <= CURRENT_TIMESTAMP)
        AND (ur.ValidTo IS NULL OR ur.ValidTo >= CURRENT_TIMESTAMP))
