CREATE TABLE aspnet_UsersInGroups (
    UserId uniqueidentifier NOT NULL REFERENCES aspnet_Users (UserId),
    GroupId uniqueidentifier NOT NULL REFERENCES aspnet_Groups (GroupId),
    PRIMARY KEY (UserId, GroupId)
)
