-- Contacts sync database, in the SQLite form the local database uses (see stubs/Microsoft.Data.SqlClient).
-- SQLite has no stored procedures: DataClassesDataContext.GetUserResourceContactList sends the query
-- of GetUserResourceContactList itself.

-- One row per resource whose contact is synced into mailboxes.
CREATE TABLE CalenderSyncResourceContactList (
    ResourceId INTEGER NOT NULL PRIMARY KEY,
    ResourceTypeId INTEGER NOT NULL,
    ResourceName NVARCHAR(200) NOT NULL,
    PostTitle NVARCHAR(200) NULL,
    CompanyName NVARCHAR(200) NULL,
    Email NVARCHAR(200) NULL,
    Telephone1 NVARCHAR(50) NULL,
    Telephone2 NVARCHAR(50) NULL,
    MobilePhone NVARCHAR(50) NULL,
    CompanyTelephone NVARCHAR(50) NULL,
    CompanyAddressLine1 NVARCHAR(200) NULL,
    CompanyPostCode NVARCHAR(20) NULL,
    CompanyCountry NVARCHAR(100) NULL,
    WebAddress NVARCHAR(200) NULL,
    ResourceLastUpdated DATETIME NULL
);

-- The resources a user has enabled in the contact list of resource RessID's mailbox.
CREATE TABLE CalenderSyncUserResourceContact (
    RessID INTEGER NOT NULL,
    UserID INTEGER NOT NULL,
    ResourceId INTEGER NOT NULL REFERENCES CalenderSyncResourceContactList (ResourceId),
    Enabled BIT NOT NULL DEFAULT 1,
    PRIMARY KEY (RessID, UserID, ResourceId)
);
