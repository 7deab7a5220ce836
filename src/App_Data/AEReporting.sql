-- Schema of the application-control event database, for the tables and columns that
-- AEReportingDatabaseHandler reads.
CREATE TABLE tbl_Workstations (
    WorkstationId int NOT NULL PRIMARY KEY,
    WorkstationName nvarchar(256) NULL
);

CREATE TABLE tbl_AEE_User (
    UserId int NOT NULL PRIMARY KEY,
    UserName nvarchar(256) NULL,
    ComputerName nvarchar(256) NULL
);

CREATE TABLE tbl_AEE_Event (
    EventId int NOT NULL PRIMARY KEY,
    EventType tinyint NOT NULL,
    WorkstationId int NULL,
    UserId int NULL,
    TimeStamp datetime NOT NULL
);

CREATE TABLE tbl_AEE_EventData (
    EventId int NOT NULL PRIMARY KEY,
    FilePath nvarchar(260) NULL,
    FileHash nvarchar(64) NULL,
    FileId int NULL,
    AEAction tinyint NULL
);

CREATE TABLE tbl_AEE_Publisher (
    PublisherId int NOT NULL PRIMARY KEY,
    Name nvarchar(256) NULL,
    SerialNumber nvarchar(128) NULL,
    DateDiscovered datetime NOT NULL,
    UserId int NULL
);

CREATE TABLE tbl_AEE_Product (
    ProductId int NOT NULL PRIMARY KEY
);

CREATE TABLE tbl_AEE_File (
    FileId int NOT NULL PRIMARY KEY,
    OriginalName nvarchar(260) NULL,
    Hash nvarchar(64) NULL,
    EntryAddedTime datetime NOT NULL,
    PublisherId int NULL,
    ProductId int NULL,
    UserId int NULL
);

CREATE TABLE tbl_CoreServers (
    ServerName nvarchar(256) NOT NULL
);
