CREATE PROCEDURE aspnet_Membership_ChangeRoleName
    @ApplicationName nvarchar(256),
    @OldRoleName nvarchar(256),
    @NewRoleName nvarchar(256),
    @Description nvarchar(256)
AS
UPDATE aspnet_Roles
SET RoleName = @NewRoleName, LoweredRoleName = LOWER(@NewRoleName), Description = @Description
WHERE LoweredRoleName = LOWER(@OldRoleName)
    AND ApplicationId = (SELECT ApplicationId FROM aspnet_Applications WHERE LoweredApplicationName = LOWER(@ApplicationName))
