CREATE PROCEDURE aspnet_GetProfileElementString
    @UserId uniqueidentifier
AS
SELECT PropertyValuesString
FROM aspnet_Profile
WHERE UserId = @UserId
