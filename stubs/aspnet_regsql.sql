-- Stand-in for aspnet_regsql: the base aspnet_* tables, with the columns that the project and the
-- stand-in providers use.
CREATE TABLE aspnet_Applications (
    ApplicationId uniqueidentifier NOT NULL PRIMARY KEY,
    ApplicationName nvarchar(256) NOT NULL UNIQUE,
    LoweredApplicationName nvarchar(256) NOT NULL UNIQUE,
    Description nvarchar(256) NULL
);
CREATE TABLE aspnet_Users (
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    UserId uniqueidentifier NOT NULL PRIMARY KEY,
    UserName nvarchar(256) NOT NULL,
    LoweredUserName nvarchar(256) NOT NULL,
    IsAnonymous bit NOT NULL DEFAULT 0,
    LastActivityDate datetime NOT NULL
);
CREATE TABLE aspnet_Membership (
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    UserId uniqueidentifier NOT NULL PRIMARY KEY REFERENCES aspnet_Users (UserId),
    Password nvarchar(128) NOT NULL,
    Email nvarchar(256) NULL,
    IsApproved bit NOT NULL,
    IsLockedOut bit NOT NULL,
    CreateDate datetime NOT NULL
);
CREATE TABLE aspnet_Roles (
    ApplicationId uniqueidentifier NOT NULL REFERENCES aspnet_Applications (ApplicationId),
    RoleId uniqueidentifier NOT NULL PRIMARY KEY,
    RoleName nvarchar(256) NOT NULL,
    LoweredRoleName nvarchar(256) NOT NULL,
    Description nvarchar(256) NULL
);
CREATE TABLE aspnet_UsersInRoles (
    UserId uniqueidentifier NOT NULL REFERENCES aspnet_Users (UserId),
    RoleId uniqueidentifier NOT NULL REFERENCES aspnet_Roles (RoleId),
    PRIMARY KEY (UserId, RoleId)
);
CREATE TABLE aspnet_Profile (
    UserId uniqueidentifier NOT NULL PRIMARY KEY REFERENCES aspnet_Users (UserId),
    PropertyNames ntext NOT NULL,
    PropertyValuesString ntext NOT NULL,
    PropertyValuesBinary image NOT NULL,
    LastUpdatedDate datetime NOT NULL
);
