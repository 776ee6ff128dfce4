CREATE TABLE aspnet_RolesInGroups (
    RoleId uniqueidentifier NOT NULL REFERENCES aspnet_Roles (RoleId),
    GroupId uniqueidentifier NOT NULL REFERENCES aspnet_Groups (GroupId),
    PRIMARY KEY (RoleId, GroupId)
)
