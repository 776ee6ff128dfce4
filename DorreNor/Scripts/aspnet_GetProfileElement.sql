CREATE PROCEDURE aspnet_GetProfileElement
    @UserId uniqueidentifier
AS
SELECT PropertyNames, PropertyValuesString, PropertyValuesBinary
FROM aspnet_Profile
WHERE UserId = @UserId
