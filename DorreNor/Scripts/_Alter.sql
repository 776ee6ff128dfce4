ALTER TABLE aspnet_Applications ADD CanExecCode bit NOT NULL DEFAULT 0;
ALTER TABLE aspnet_Roles ADD Code ntext NULL;
ALTER TABLE aspnet_UsersInRoles ADD ValidFrom datetime NULL;
ALTER TABLE aspnet_UsersInRoles ADD ValidTo datetime NULL;
