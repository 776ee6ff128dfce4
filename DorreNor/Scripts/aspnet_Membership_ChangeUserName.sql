CREATE PROCEDURE aspnet_Membership_ChangeUserName
    @ApplicationName nvarchar(256),
    @OldUserName nvarchar(256),
    @NewUserName nvarchar(256)
AS
UPDATE aspnet_Users
SET UserName = @NewUserName, LoweredUserName = LOWER(@NewUserName)
WHERE LoweredUserName = LOWER(@OldUserName)
    AND ApplicationId = (SELECT ApplicationId FROM aspnet_Applications WHERE LoweredApplicationName = LOWER(@ApplicationName))
