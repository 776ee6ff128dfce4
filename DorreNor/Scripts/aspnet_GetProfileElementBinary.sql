CREATE PROCEDURE aspnet_GetProfileElementBinary
    @UserId uniqueidentifier
AS
SELECT PropertyValuesBinary
FROM aspnet_Profile
WHERE UserId = @UserId
