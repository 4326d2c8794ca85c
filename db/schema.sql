-- The player's database, as the page uses it through the database web service (MariaDB).
-- A player is one row of Players; its ConnectionID is the device's connection ID.

CREATE TABLE IF NOT EXISTS Players (
    PlayerID INT AUTO_INCREMENT PRIMARY KEY,
    CustomerID INT NOT NULL,
    ConnectionID VARCHAR(64) NOT NULL UNIQUE,
    FTPServer VARCHAR(255) NOT NULL,
    FTPUsername VARCHAR(64) NOT NULL,
    FTPPassword VARCHAR(64) NOT NULL,
    FTPPath VARCHAR(255) NOT NULL DEFAULT '',
    PlayerPath VARCHAR(255) NOT NULL DEFAULT '',
    BackGround VARCHAR(32) NOT NULL DEFAULT '#000000',
    IntervalKeepAlive INT NOT NULL DEFAULT 60,
    IntervalThumbnailUpload INT NOT NULL DEFAULT 60,
    IntervalLicenseCheck INT NOT NULL DEFAULT 3600,
    IsDebug INT NOT NULL DEFAULT 0,
    ShowClock VARCHAR(8) NOT NULL DEFAULT '0',
    ClockFormat VARCHAR(8) NOT NULL DEFAULT '1',
    ClockFont VARCHAR(64) NOT NULL DEFAULT '',
    ClockFontSize VARCHAR(8) NOT NULL DEFAULT '24',
    ClockColor VARCHAR(16) NOT NULL DEFAULT '#FFFFFF',
    ClockBackColor VARCHAR(16) NULL,
    ClockPadding VARCHAR(32) NOT NULL DEFAULT '0,0,0,0',
    ClockMargin VARCHAR(32) NOT NULL DEFAULT '0,0,0,0',
    ClockPosition VARCHAR(8) NOT NULL DEFAULT '1',
    ShowTicker VARCHAR(8) NOT NULL DEFAULT '0',
    TickerFont VARCHAR(64) NOT NULL DEFAULT '',
    TickerFontSize VARCHAR(8) NOT NULL DEFAULT '24',
    TickerColor VARCHAR(16) NOT NULL DEFAULT '#FFFFFF',
    TickerBackColor VARCHAR(16) NULL,
    TickerPadding VARCHAR(32) NOT NULL DEFAULT '0,0,0,0',
    TickerMargin VARCHAR(32) NOT NULL DEFAULT '0,0,0,0',
    TickerPosition VARCHAR(8) NOT NULL DEFAULT '2',
    TickerDirection VARCHAR(8) NOT NULL DEFAULT '2',
    TickerSpeed VARCHAR(8) NOT NULL DEFAULT '20',
    TickerText VARCHAR(1000) NOT NULL DEFAULT '',
    SoftwareVersion VARCHAR(64) NULL,
    Platform INT NULL,
    ScreenWidth INT NULL,
    ScreenHeight INT NULL,
    LastLogOn DATETIME NULL,
    LastLogOff DATETIME NULL,
    LastSeen DATETIME NULL,
    SyncStarted DATETIME NULL,
    SyncStopped DATETIME NULL
);

CREATE TABLE IF NOT EXISTS Events (
    EventID INT AUTO_INCREMENT PRIMARY KEY,
    ConnectionID VARCHAR(64) NULL,
    EventType INT NOT NULL,
    Message TEXT NOT NULL,
    Created DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE OR REPLACE VIEW vw_GetPlayers AS SELECT * FROM Players;

DELIMITER //

CREATE OR REPLACE PROCEDURE PlayerLogOn(IN pConnectionID VARCHAR(64), IN pSoftwareVersion VARCHAR(64),
    IN pPlatform INT, IN pWidth INT, IN pHeight INT, OUT pBackGround VARCHAR(32), OUT pKeepAlive INT,
    OUT pThumbnailUpload INT, OUT pLicenseCheck INT, OUT pIsDebug INT)
BEGIN
    UPDATE Players SET SoftwareVersion = pSoftwareVersion, Platform = pPlatform, ScreenWidth = pWidth,
        ScreenHeight = pHeight, LastLogOn = NOW(), LastSeen = NOW()
    WHERE ConnectionID = pConnectionID;
    SELECT BackGround, IntervalKeepAlive, IntervalThumbnailUpload, IntervalLicenseCheck, IsDebug
    INTO pBackGround, pKeepAlive, pThumbnailUpload, pLicenseCheck, pIsDebug
    FROM Players WHERE ConnectionID = pConnectionID;
END //

CREATE OR REPLACE PROCEDURE PlayerLogOff(IN pConnectionID VARCHAR(64))
BEGIN
    UPDATE Players SET LastLogOff = NOW() WHERE ConnectionID = pConnectionID;
END //

CREATE OR REPLACE PROCEDURE PlayerKeepAlive(IN pConnectionID VARCHAR(64))
BEGIN
    UPDATE Players SET LastSeen = NOW() WHERE ConnectionID = pConnectionID;
END //

CREATE OR REPLACE PROCEDURE PlayerStartSync(IN pConnectionID VARCHAR(64))
BEGIN
    UPDATE Players SET SyncStarted = NOW() WHERE ConnectionID = pConnectionID;
END //

CREATE OR REPLACE PROCEDURE PlayerStopSync(IN pConnectionID VARCHAR(64))
BEGIN
    UPDATE Players SET SyncStopped = NOW() WHERE ConnectionID = pConnectionID;
END //

CREATE OR REPLACE PROCEDURE LogEvent(IN pType INT, IN pMessage TEXT)
BEGIN
    INSERT INTO Events (EventType, Message) VALUES (pType, pMessage);
END //

CREATE OR REPLACE PROCEDURE PlayerLogEvent(IN pConnectionID VARCHAR(64), IN pType INT, IN pMessage TEXT)
BEGIN
    INSERT INTO Events (ConnectionID, EventType, Message) VALUES (pConnectionID, pType, pMessage);
END //

DELIMITER ;
