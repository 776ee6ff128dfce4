CREATE TABLE aspnet_Rules (
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    RuleId uniqueidentifier NOT NULL PRIMARY KEY,
    RuleName nvarchar(256) NOT NULL,
    Description nvarchar(256) NULL,
    Code ntext NULL
)
