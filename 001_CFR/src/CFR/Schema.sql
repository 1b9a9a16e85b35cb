-- Audit-trail (CFR) database: groups, users and the audit table. The statements run one by one
-- when the database is opened, so each may run again.
CREATE TABLE IF NOT EXISTS GroupTable (
  GroupIndex INTEGER PRIMARY KEY,
  GroupName VARCHAR(50) NOT NULL UNIQUE
);
CREATE TABLE IF NOT EXISTS UsersTable (
  UserIndex INTEGER PRIMARY KEY,
  UserName VARCHAR(50) NOT NULL UNIQUE,
  Password VARCHAR(128) NOT NULL DEFAULT '',
  GroupIndex INTEGER NOT NULL REFERENCES GroupTable(GroupIndex),
  IsActive BIT NOT NULL DEFAULT 1
);
CREATE TABLE IF NOT EXISTS ActionsTable (
  ActionIndex INTEGER PRIMARY KEY,
  ActionTime TIMESTAMP NOT NULL,
  UserName VARCHAR(50) NOT NULL,
  ActionID INTEGER NOT NULL,
  ActionName VARCHAR(64) NOT NULL,
  Reason VARCHAR(255) NOT NULL,
  LoggerSerialNumber BIGINT NOT NULL,
  FileName VARCHAR(255) NOT NULL,
  Comment VARCHAR(255) NOT NULL
);
INSERT OR IGNORE INTO GroupTable (GroupIndex, GroupName) VALUES (1, 'Administrator');
