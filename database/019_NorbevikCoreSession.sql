-- Part 019 (Norbevik.Core.Session SessionMain): the session log, its details (service type and line per step),
-- and the procedures SessionMain calls. Users come from 018 (SecurityUser), service types from 000_common.sql,
-- portals from 002 (PortalGetItem). The RETURN_VALUE codes are the SPReturn members (019 src/SPReturn.cs):
-- -100 InvalidSession, -101 InvalidSecurityHash, -102 Session_ServiceNotFound, -105 Invalid_ServiceTypeID.

CREATE OR REPLACE TABLE SessionLog (
  SessionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UserID INT NOT NULL,
  UserHash VARCHAR(100) NOT NULL,
  SecurityHash VARCHAR(100) NOT NULL,
  PortalID INT NOT NULL,
  IPAddress VARCHAR(64) NULL,
  HostName VARCHAR(100) NULL,
  InsertDate DATETIME NOT NULL,
  DeleteDate DATETIME NULL,
  ActiveYN TINYINT(1) NOT NULL DEFAULT 1,
  KEY (SecurityHash)
);

CREATE OR REPLACE TABLE SessionDetail (
  SessionDetailID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SessionID INT NOT NULL,
  ServiceTypeID INT NOT NULL,
  IVRLine SMALLINT NOT NULL DEFAULT 0,
  Description VARCHAR(255) NULL,
  InsertDate DATETIME NOT NULL,
  KEY (SessionID)
);

DELIMITER $$

-- Starts a session for an active user, with its first detail; hands back the new sessionID.
CREATE OR REPLACE PROCEDURE SessionAddItem(IN userHash VARCHAR(100), IN securityHash VARCHAR(100), IN userID INT,
  IN portalID INT, IN ivrLine INT, IN IPAddress VARCHAR(64), IN serviceType VARCHAR(50), IN hostName VARCHAR(100),
  IN description VARCHAR(255), OUT sessionID INT, OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  DECLARE stID INT;
  SELECT st.ServiceTypeID INTO stID FROM ServiceType st WHERE st.Description = serviceType;
  SET RETURN_VALUE = 0, messageOut = '';
  IF NOT EXISTS (SELECT 1 FROM SecurityUser u WHERE u.UserID = userID AND u.ActiveYN = 1) THEN
    SET RETURN_VALUE = -100, messageOut = 'No active user for the session';
  ELSEIF stID IS NULL THEN
    SET RETURN_VALUE = -102, messageOut = CONCAT('Service type not found: ', IFNULL(serviceType, ''));
  ELSE
    INSERT INTO SessionLog (UserID, UserHash, SecurityHash, PortalID, IPAddress, HostName, InsertDate)
    VALUES (userID, userHash, securityHash, portalID, IPAddress, hostName, NOW());
    SET sessionID = LAST_INSERT_ID();
    INSERT INTO SessionDetail (SessionID, ServiceTypeID, IVRLine, Description, InsertDate)
    VALUES (sessionID, stID, ivrLine, IFNULL(description, ''), NOW());
  END IF;
END$$

-- Ends the active session with this security hash (serviceType is not needed to find it).
CREATE OR REPLACE PROCEDURE KillSession(IN securityHash VARCHAR(100), IN serviceType VARCHAR(50),
  OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  SET RETURN_VALUE = 0, messageOut = '';
  IF NOT EXISTS (SELECT 1 FROM SessionLog s WHERE s.SecurityHash = securityHash) THEN
    SET RETURN_VALUE = -101, messageOut = 'Unknown security hash';
  ELSEIF NOT EXISTS (SELECT 1 FROM SessionLog s WHERE s.SecurityHash = securityHash AND s.ActiveYN = 1) THEN
    SET RETURN_VALUE = -100, messageOut = 'Session already ended';
  ELSE
    UPDATE SessionLog s SET s.ActiveYN = 0, s.DeleteDate = NOW() WHERE s.SecurityHash = securityHash AND s.ActiveYN = 1;
  END IF;
END$$

-- Adds a step (service type, line, description) to the active session with this security hash.
CREATE OR REPLACE PROCEDURE SessionDetailAddItem(IN securityHash VARCHAR(100), IN serviceType VARCHAR(50),
  IN ivrLine INT, IN description VARCHAR(255), OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  DECLARE sID INT;
  DECLARE stID INT;
  SELECT MAX(s.SessionID) INTO sID FROM SessionLog s WHERE s.SecurityHash = securityHash AND s.ActiveYN = 1;
  SELECT st.ServiceTypeID INTO stID FROM ServiceType st WHERE st.Description = serviceType;
  SET RETURN_VALUE = 0, messageOut = '';
  IF NOT EXISTS (SELECT 1 FROM SessionLog s WHERE s.SecurityHash = securityHash) THEN
    SET RETURN_VALUE = -101, messageOut = 'Unknown security hash';
  ELSEIF sID IS NULL THEN
    SET RETURN_VALUE = -100, messageOut = 'Session already ended';
  ELSEIF stID IS NULL THEN
    SET RETURN_VALUE = -102, messageOut = CONCAT('Service type not found: ', IFNULL(serviceType, ''));
  ELSE
    INSERT INTO SessionDetail (SessionID, ServiceTypeID, IVRLine, Description, InsertDate)
    VALUES (sID, stID, ivrLine, IFNULL(description, ''), NOW());
  END IF;
END$$

-- The active session with this security hash (no row when unknown or ended).
CREATE OR REPLACE PROCEDURE ValidateSession(IN securityHash VARCHAR(100))
BEGIN
  SELECT s.SessionID, s.SecurityHash, s.UserID FROM SessionLog s
   WHERE s.SecurityHash = securityHash AND s.ActiveYN = 1;
END$$

-- One row per session with its latest step: active sessions, or all with historyYN 1.
CREATE OR REPLACE PROCEDURE ActiveSession(IN historyYN INT)
BEGIN
  SELECT s.SessionID, u.UserName, s.PortalID, st.Description AS ServiceType, d.IVRLine, s.IPAddress, s.HostName,
         s.InsertDate, s.DeleteDate, s.ActiveYN
    FROM SessionLog s
    JOIN SessionDetail d ON d.SessionDetailID = (SELECT MAX(d2.SessionDetailID) FROM SessionDetail d2 WHERE d2.SessionID = s.SessionID)
    JOIN ServiceType st ON st.ServiceTypeID = d.ServiceTypeID
    LEFT JOIN SecurityUser u ON u.UserID = s.UserID
   WHERE historyYN = 1 OR s.ActiveYN = 1
   ORDER BY s.SessionID;
END$$

-- As ActiveSession; displayLevel is taken and not used.
CREATE OR REPLACE PROCEDURE ActiveSessionDS(IN historyYN INT, IN displayLevel VARCHAR(50))
BEGIN
  CALL ActiveSession(historyYN);
END$$

-- The lowest line in [minLineNumber, maxLineNumber] that no active session holds in its latest step of the service type.
CREATE OR REPLACE PROCEDURE GetNextWebSessionLine(IN serviceType VARCHAR(50), IN minLineNumber INT, IN maxLineNumber INT,
  OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  DECLARE stID INT;
  DECLARE freeLine INT;
  SELECT st.ServiceTypeID INTO stID FROM ServiceType st WHERE st.Description = serviceType;
  SET RETURN_VALUE = 0, messageOut = '';
  IF stID IS NULL THEN
    SET RETURN_VALUE = -105, messageOut = CONCAT('Service type not found: ', IFNULL(serviceType, ''));
  ELSE
    WITH RECURSIVE seq(n) AS (SELECT minLineNumber UNION ALL SELECT n + 1 FROM seq WHERE n < maxLineNumber)
    SELECT MIN(seq.n) INTO freeLine FROM seq
     WHERE seq.n NOT IN (SELECT d.IVRLine FROM SessionLog s
                          JOIN SessionDetail d ON d.SessionDetailID = (SELECT MAX(d2.SessionDetailID) FROM SessionDetail d2 WHERE d2.SessionID = s.SessionID)
                          WHERE s.ActiveYN = 1 AND d.ServiceTypeID = stID);
    IF freeLine IS NULL THEN
      SET RETURN_VALUE = -1, messageOut = 'No free web line';
    ELSE
      SELECT freeLine AS WebLineNumber;
    END IF;
  END IF;
END$$

-- The session with its latest step and its user's name and password hash.
CREATE OR REPLACE PROCEDURE SessionGetDetails(IN sessionID INT, OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  SELECT s.SessionID, s.PortalID, s.UserID, d.SessionDetailID, d.ServiceTypeID, d.IVRLine, s.ActiveYN,
         s.InsertDate, s.DeleteDate, IFNULL(s.IPAddress, '') AS IPAddress, s.SecurityHash,
         IFNULL(s.HostName, '') AS HostName, s.UserHash, IFNULL(d.Description, '') AS Description,
         u.UserName, u.Password, st.Description AS ServiceType
    FROM SessionLog s
    JOIN SessionDetail d ON d.SessionDetailID = (SELECT MAX(d2.SessionDetailID) FROM SessionDetail d2 WHERE d2.SessionID = s.SessionID)
    JOIN ServiceType st ON st.ServiceTypeID = d.ServiceTypeID
    JOIN SecurityUser u ON u.UserID = s.UserID
   WHERE s.SessionID = sessionID;
END$$

-- Host names that have an active session.
CREATE OR REPLACE PROCEDURE SessionGetUniqueHostNames()
BEGIN
  SELECT DISTINCT s.HostName FROM SessionLog s WHERE s.ActiveYN = 1 AND s.HostName IS NOT NULL ORDER BY s.HostName;
END$$

DELIMITER ;
