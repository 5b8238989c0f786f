-- PrivacyCore database (<data root>/<AppFolder>/Data/MyTestSQLCompactDB.sdf), SQLite form for the
-- SQL Server Compact stand-in. The installer helper (EnsureDBEntriesHelper) then adds the columns
-- it creates with CreateFieldIfNotExists and seeds the Config keys.

-- Key/value settings (ConfigHelper).
CREATE TABLE Config (
    [Key] NVARCHAR(256) NOT NULL PRIMARY KEY,
    [Value] NTEXT NULL
);

-- Tracker entries and fingerprint-change records (TrackingHelper); dates are epoch seconds.
CREATE TABLE EllaLioEntries (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EllaLioEntryDate BIGINT NOT NULL,
    Source NVARCHAR(2048) NULL,
    Script NVARCHAR(2048) NULL
);

-- One user-agent/plugin fingerprint row per browser (InterceptHelper).
CREATE TABLE UA_Intercept (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    UAToken NVARCHAR(64) NULL,
    PluginIds NVARCHAR(64) NULL,
    RestoreDefault BIT NOT NULL DEFAULT 0,
    Flag2 BIT NOT NULL DEFAULT 0,
    Flag3 BIT NOT NULL DEFAULT 0
);


-- Settings read before anything writes them (the privacy score, scheduled fingerprint changes):
-- fingerprint changes for Chrome, Firefox and Internet Explorer and the network filter start off.
INSERT INTO Config ([Key], [Value]) VALUES
    ('GlobalFGChangesCH', 'false'),
    ('GlobalFGChangesFF', 'false'),
    ('GlobalFGChangesIE', 'false'),
    ('GlobalFGChangesNetFilter', 'false');
