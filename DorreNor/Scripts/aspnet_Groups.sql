CREATE TABLE aspnet_Groups (
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    GroupId uniqueidentifier NOT NULL PRIMARY KEY,
    GroupName nvarchar(256) NOT NULL,
    ParentId uniqueidentifier NULL REFERENCES aspnet_Groups (GroupId)
)
