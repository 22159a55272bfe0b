-- Part 002 (Config): machines, app scopes, portals, config headers and their name/value details.
-- Return codes: -101 unknown service type, -102 unknown app scope, -103 app scope exists or is empty,
-- -104 config or name not found. A machine named in a write is added when missing.
CREATE OR REPLACE TABLE Machine (
  MachineID INT AUTO_INCREMENT PRIMARY KEY,
  MachineName VARCHAR(100) NOT NULL UNIQUE
);
INSERT INTO Machine (MachineName) VALUES ('*Global');

CREATE OR REPLACE TABLE AppScope (
  AppScopeID INT AUTO_INCREMENT PRIMARY KEY,
  Description VARCHAR(100) NOT NULL UNIQUE
);
-- The scopes the code reads itself (002) and through ConfigMain (001, 008, 013, 015, 025).
INSERT INTO AppScope (Description) VALUES ('StartConfig'), ('PhoneEntryOptions'), ('Codes'), ('DocManager'),
  ('Prompt'), ('Words'), ('Messaging');

-- Shared with 017 and 019, which read PortalID/Description.
CREATE OR REPLACE TABLE PortalType (
  PortalID INT AUTO_INCREMENT PRIMARY KEY,
  Description VARCHAR(100) NOT NULL,
  SystemYN BOOLEAN NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE Config (
  ConfigID INT AUTO_INCREMENT PRIMARY KEY,
  MachineID INT NOT NULL,
  ServiceTypeID INT NOT NULL,
  AppScopeID INT NOT NULL,
  Version VARCHAR(50) NOT NULL DEFAULT '',
  ObjectType VARCHAR(255) NOT NULL DEFAULT '',
  Content LONGTEXT NOT NULL,
  UNIQUE (MachineID, ServiceTypeID, AppScopeID)
);

CREATE OR REPLACE TABLE ConfigDetails (
  ConfigID INT NOT NULL,
  DataName VARCHAR(255) NOT NULL,
  DataValue LONGTEXT NOT NULL,
  PRIMARY KEY (ConfigID, DataName)
);

DELIMITER $$
-- The config header of a (machine, service type, app scope) triple, or 0 rows.
CREATE OR REPLACE PROCEDURE ConfigGetItem(IN serviceType VARCHAR(50), IN appScope VARCHAR(100),
  IN machineName VARCHAR(100))
BEGIN
  SELECT c.ConfigID, c.Version, c.ObjectType, c.Content
  FROM Config c
  JOIN Machine m ON m.MachineID = c.MachineID
  JOIN ServiceType s ON s.ServiceTypeID = c.ServiceTypeID
  JOIN AppScope a ON a.AppScopeID = c.AppScopeID
  WHERE m.MachineName = machineName AND s.Description = serviceType AND a.Description = appScope;
END$$

CREATE OR REPLACE PROCEDURE ConfigGetItemDetails(IN configID INT)
BEGIN
  SELECT d.DataName, d.DataValue FROM ConfigDetails d WHERE d.ConfigID = configID ORDER BY d.DataName;
END$$

-- Finds the header of a triple (NULL when there is none); with addMissing, adds the machine and the header.
CREATE OR REPLACE PROCEDURE ConfigFindHeader(IN serviceType VARCHAR(50), IN appScope VARCHAR(100),
  IN machineName VARCHAR(100), IN addMissing BOOLEAN, OUT cfgID INT, OUT code INT)
proc: BEGIN
  DECLARE sID, aID, mID INT DEFAULT NULL;
  SET cfgID = NULL, code = 0;
  SELECT s.ServiceTypeID INTO sID FROM ServiceType s WHERE s.Description = serviceType;
  IF sID IS NULL THEN SET code = -101; LEAVE proc; END IF;
  SELECT a.AppScopeID INTO aID FROM AppScope a WHERE a.Description = appScope;
  IF aID IS NULL THEN SET code = -102; LEAVE proc; END IF;
  IF addMissing THEN
    INSERT IGNORE INTO Machine (MachineName) VALUES (machineName);
  END IF;
  SELECT m.MachineID INTO mID FROM Machine m WHERE m.MachineName = machineName;
  SELECT c.ConfigID INTO cfgID FROM Config c
  WHERE c.MachineID = mID AND c.ServiceTypeID = sID AND c.AppScopeID = aID;
  IF cfgID IS NULL AND addMissing THEN
    INSERT INTO Config (MachineID, ServiceTypeID, AppScopeID, ObjectType, Content)
    VALUES (mID, sID, aID, '[name/value in ConfigDetails]', '');
    SET cfgID = LAST_INSERT_ID();
  END IF;
END$$

CREATE OR REPLACE PROCEDURE ConfigGetSingleItem(IN serviceType VARCHAR(50), IN appScope VARCHAR(100),
  IN machineName VARCHAR(100), IN dataName VARCHAR(255), OUT dataValue LONGTEXT, OUT RETURN_VALUE INT)
BEGIN
  DECLARE cfgID, code INT;
  CALL ConfigFindHeader(serviceType, appScope, machineName, FALSE, cfgID, code);
  SELECT d.DataValue INTO dataValue FROM ConfigDetails d WHERE d.ConfigID = cfgID AND d.DataName = dataName;
  SET RETURN_VALUE = IF(code < 0, code, IF(dataValue IS NULL, -104, 0));
END$$

CREATE OR REPLACE PROCEDURE ConfigUpdateSingleItem(IN serviceType VARCHAR(50), IN appScope VARCHAR(100),
  IN machineName VARCHAR(100), IN dataName VARCHAR(255), IN dataValue LONGTEXT, OUT RETURN_VALUE INT)
BEGIN
  DECLARE cfgID INT;
  CALL ConfigFindHeader(serviceType, appScope, machineName, TRUE, cfgID, RETURN_VALUE);
  IF cfgID IS NOT NULL THEN
    CALL ConfigAddItemDetails(cfgID, dataName, dataValue);
  END IF;
END$$

-- Adds or updates the header of a triple; ConfigID comes back either way.
CREATE OR REPLACE PROCEDURE ConfigAddItem(IN serviceType VARCHAR(50), IN appScope VARCHAR(100),
  IN version VARCHAR(50), IN machineName VARCHAR(100), IN objectType VARCHAR(255), IN content LONGTEXT,
  OUT ConfigID INT, OUT RETURN_VALUE INT)
BEGIN
  CALL ConfigFindHeader(serviceType, appScope, machineName, TRUE, ConfigID, RETURN_VALUE);
  UPDATE Config c SET c.Version = IFNULL(version, ''), c.ObjectType = IFNULL(objectType, ''),
    c.Content = IFNULL(content, '')
  WHERE c.ConfigID = ConfigID;
END$$

CREATE OR REPLACE PROCEDURE ConfigAddItemDetails(IN configID INT, IN dataName VARCHAR(255), IN dataValue LONGTEXT)
BEGIN
  INSERT INTO ConfigDetails (ConfigID, DataName, DataValue) VALUES (configID, dataName, IFNULL(dataValue, ''))
  ON DUPLICATE KEY UPDATE ConfigDetails.DataValue = IFNULL(dataValue, '');
END$$

CREATE OR REPLACE PROCEDURE ConfigDeleteItemDetails(IN configID INT, IN dataName VARCHAR(255))
BEGIN
  DELETE FROM ConfigDetails WHERE ConfigDetails.ConfigID = configID AND ConfigDetails.DataName = dataName;
END$$

CREATE OR REPLACE PROCEDURE ConfigDeleteItem(IN serviceType VARCHAR(50), IN appScope VARCHAR(100),
  IN machineName VARCHAR(100))
BEGIN
  DECLARE cfgID, code INT;
  CALL ConfigFindHeader(serviceType, appScope, machineName, FALSE, cfgID, code);
  DELETE FROM ConfigDetails WHERE ConfigDetails.ConfigID = cfgID;
  DELETE FROM Config WHERE Config.ConfigID = cfgID;
END$$

CREATE OR REPLACE PROCEDURE MachineGetItem(IN machineID INT, IN machineName VARCHAR(100))
BEGIN
  SELECT m.MachineID, m.MachineName FROM Machine m
  WHERE (machineID = 0 OR m.MachineID = machineID)
    AND (IFNULL(machineName, '') = '' OR m.MachineName = machineName)
  ORDER BY m.MachineName;
END$$

CREATE OR REPLACE PROCEDURE AppScopeGetItem(IN appScopeID INT)
BEGIN
  SELECT a.AppScopeID, a.Description FROM AppScope a
  WHERE appScopeID = 0 OR a.AppScopeID = appScopeID
  ORDER BY a.Description;
END$$

CREATE OR REPLACE PROCEDURE AppScopeAddItem(IN description VARCHAR(100), OUT RETURN_VALUE INT)
BEGIN
  IF IFNULL(description, '') = '' OR EXISTS (SELECT 1 FROM AppScope a WHERE a.Description = description) THEN
    SET RETURN_VALUE = -103;
  ELSE
    INSERT INTO AppScope (Description) VALUES (description);
    SET RETURN_VALUE = LAST_INSERT_ID();
  END IF;
END$$

CREATE OR REPLACE PROCEDURE PortalGetItem(IN portalID INT, IN description VARCHAR(100),
  IN excludeSystemPortalsYN INT, OUT RETURN_VALUE INT)
BEGIN
  SELECT p.PortalID, p.Description, p.SystemYN FROM PortalType p
  WHERE (portalID = 0 OR p.PortalID = portalID)
    AND (IFNULL(description, '') = '' OR p.Description = description)
    AND (IFNULL(excludeSystemPortalsYN, 0) = 0 OR p.SystemYN = 0)
  ORDER BY p.Description;
  SET RETURN_VALUE = 0;
END$$
DELIMITER ;
