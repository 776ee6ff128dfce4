CREATE PROCEDURE aspnet_GetUsersInRules
    @ApplicationId uniqueidentifier
AS
SELECT u.UserId, u.UserName, r.RuleId, r.RuleName, ur.ValidFrom, ur.ValidTo
FROM aspnet_UsersInRules ur
    JOIN aspnet_Users u ON u.UserId = ur.UserId
    JOIN aspnet_Rules r ON r.RuleId = ur.RuleId
WHERE r.ApplicationId = @ApplicationId
ORDER BY u.UserName, r.RuleName
