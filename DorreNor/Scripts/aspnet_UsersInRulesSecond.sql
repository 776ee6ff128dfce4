CREATE TABLE aspnet_UsersInRulesSecond (
    UserId uniqueidentifier NOT NULL REFERENCES aspnet_Users (UserId),
    RuleId uniqueidentifier NOT NULL REFERENCES aspnet_Rules (RuleId),
    PRIMARY KEY (UserId, RuleId)
)
