CREATE TABLE aspnet_UsersInRules (
    UserId uniqueidentifier NOT NULL REFERENCES aspnet_Users (UserId),
    RuleId uniqueidentifier NOT NULL REFERENCES aspnet_Rules (RuleId),
    ValidFrom datetime NULL,
    ValidTo datetime NULL,
    PRIMARY KEY (UserId, RuleId)
)
