CREATE TABLE aspnet_RulesInGroupsSecond (
    RuleId uniqueidentifier NOT NULL REFERENCES aspnet_Rules (RuleId),
    GroupId uniqueidentifier NOT NULL REFERENCES aspnet_Groups (GroupId),
    PRIMARY KEY (RuleId, GroupId)
)
