-- Part 006 (DataManager): debug log, activity log, confirmation counter, host-data exceptions.
CREATE OR REPLACE TABLE LogDebug (
  LogID INT AUTO_INCREMENT PRIMARY KEY,
  SessionID INT NOT NULL,
  LogType VARCHAR(20) NOT NULL,
  Source VARCHAR(255) NULL,
  ServiceType VARCHAR(50) NOT NULL,
  MachineName VARCHAR(100) NULL,
  LogDate DATETIME NOT NULL
);
CREATE OR REPLACE TABLE LogDebugDetail (
  LogDebugDetailID INT AUTO_INCREMENT PRIMARY KEY,
  LogID INT NOT NULL,
  DataName VARCHAR(255) NULL,
  DataValue TEXT NULL
);
CREATE OR REPLACE TABLE LogMain (
  LogID INT AUTO_INCREMENT PRIMARY KEY,
  SessionID INT NOT NULL,
  LogType VARCHAR(20) NOT NULL,
  ActivityDesc VARCHAR(255) NOT NULL,
  ServiceType VARCHAR(50) NOT NULL,
  ConfirmationNo VARCHAR(50) NULL,
  LogDate DATETIME NOT NULL
);
CREATE OR REPLACE TABLE LogMainDetail (
  LogMainDetailID INT AUTO_INCREMENT PRIMARY KEY,
  LogID INT NOT NULL,
  DataName VARCHAR(255) NULL,
  DataValue TEXT NULL
);
CREATE OR REPLACE TABLE Confirmation (
  ConfirmationID INT AUTO_INCREMENT PRIMARY KEY
) AUTO_INCREMENT = 1000;
CREATE OR REPLACE TABLE HostDataException (
  HostDataExceptionID INT AUTO_INCREMENT PRIMARY KEY,
  SessionID INT NOT NULL,
  ServiceType VARCHAR(50) NULL,
  ProcessName VARCHAR(255) NULL,
  Inspection VARCHAR(255) NULL,
  Permit VARCHAR(255) NULL,
  InspectorPin VARCHAR(50) NULL,
  InspectionDate VARCHAR(50) NULL,
  ExceptionDesc TEXT NULL,
  ParamValuesIn TEXT NULL,
  ParamValuesOut TEXT NULL,
  MarkAsViewedYN BOOLEAN NOT NULL DEFAULT 0,
  InspecTrackKey BIGINT NULL,
  ExceptionDate DATETIME NOT NULL
);

DELIMITER $$
CREATE OR REPLACE PROCEDURE LogDebugAddItem(IN sessionID INT, IN logType VARCHAR(20), IN source VARCHAR(255),
  IN dataName VARCHAR(255), IN dataValue TEXT, IN serviceType VARCHAR(50), INOUT logID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  IF logType NOT IN ('Debug', 'Error', 'Information') THEN SET RETURN_VALUE = -101; LEAVE proc; END IF;
  IF logID IS NULL OR logID < 0 THEN SET logID = 0, RETURN_VALUE = -103; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM ServiceType s WHERE s.Description = serviceType) THEN
    SET RETURN_VALUE = -106; LEAVE proc;
  END IF;
  IF logID = 0 THEN
    INSERT INTO LogDebug (SessionID, LogType, Source, ServiceType, MachineName, LogDate)
      VALUES (sessionID, logType, source, serviceType, HOST_NAME(), NOW());
    SET logID = LAST_INSERT_ID();
  ELSEIF NOT EXISTS (SELECT 1 FROM LogDebug d WHERE d.LogID = logID) THEN
    SET RETURN_VALUE = -104; LEAVE proc;
  END IF;
  SET RETURN_VALUE = 0;
  INSERT INTO LogDebugDetail (LogID, DataName, DataValue) VALUES (logID, dataName, dataValue);
END$$

CREATE OR REPLACE PROCEDURE LogDebugDetailAddItem(IN dataName VARCHAR(255), IN dataValue TEXT, IN logID INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM LogDebug d WHERE d.LogID = logID) THEN
    SET RETURN_VALUE = -101;
  ELSE
    SET RETURN_VALUE = 0;
    INSERT INTO LogDebugDetail (LogID, DataName, DataValue) VALUES (logID, dataName, dataValue);
  END IF;
END$$

CREATE OR REPLACE PROCEDURE LogAddItem(IN sessionID INT, IN logType VARCHAR(20), IN activityDesc VARCHAR(255),
  IN dataName VARCHAR(255), IN dataValue TEXT, IN serviceType VARCHAR(50), IN confirmationNo VARCHAR(50),
  INOUT logID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  IF sessionID IS NULL OR sessionID = 0 THEN SET RETURN_VALUE = -101; LEAVE proc; END IF;
  IF logID IS NULL OR logID < 0 THEN SET logID = 0, RETURN_VALUE = -103; LEAVE proc; END IF;
  IF IFNULL(activityDesc, '') = '' THEN SET RETURN_VALUE = -105; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM ServiceType s WHERE s.Description = serviceType) THEN
    SET RETURN_VALUE = -106; LEAVE proc;
  END IF;
  IF logID = 0 THEN
    INSERT INTO LogMain (SessionID, LogType, ActivityDesc, ServiceType, ConfirmationNo, LogDate)
      VALUES (sessionID, logType, activityDesc, serviceType, confirmationNo, NOW());
    SET logID = LAST_INSERT_ID();
  ELSEIF NOT EXISTS (SELECT 1 FROM LogMain m WHERE m.LogID = logID) THEN
    SET RETURN_VALUE = -104; LEAVE proc;
  END IF;
  SET RETURN_VALUE = 0;
  INSERT INTO LogMainDetail (LogID, DataName, DataValue) VALUES (logID, dataName, dataValue);
END$$

CREATE OR REPLACE PROCEDURE LogMainDetailAddItem(IN dataName VARCHAR(255), IN dataValue TEXT, IN logID INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM LogMain m WHERE m.LogID = logID) THEN
    SET RETURN_VALUE = -101;
  ELSE
    SET RETURN_VALUE = 0;
    INSERT INTO LogMainDetail (LogID, DataName, DataValue) VALUES (logID, dataName, dataValue);
  END IF;
END$$

CREATE OR REPLACE PROCEDURE ConfirmationGetItem(OUT ConfirmationOut VARCHAR(20), OUT RETURN_VALUE INT)
BEGIN
  INSERT INTO Confirmation () VALUES ();
  SET ConfirmationOut = LPAD(LAST_INSERT_ID(), 6, '0'), RETURN_VALUE = 0;
END$$

CREATE OR REPLACE PROCEDURE HostDataExceptionAddItem(IN sessionID INT, IN serviceType VARCHAR(50),
  IN processName VARCHAR(255), IN inspection VARCHAR(255), IN permit VARCHAR(255), IN inspectorPin VARCHAR(50),
  IN inspectionDate VARCHAR(50), IN exceptionDesc TEXT, IN paramValuesIn TEXT, IN paramValuesOut TEXT,
  IN markAsViewedYN BOOLEAN, IN inspecTrackKey BIGINT, IN hostDataExceptionID INT, OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  INSERT INTO HostDataException (SessionID, ServiceType, ProcessName, Inspection, Permit, InspectorPin,
    InspectionDate, ExceptionDesc, ParamValuesIn, ParamValuesOut, MarkAsViewedYN, InspecTrackKey, ExceptionDate)
  VALUES (sessionID, serviceType, processName, inspection, permit, inspectorPin, inspectionDate, exceptionDesc,
    paramValuesIn, paramValuesOut, IFNULL(markAsViewedYN, 0), inspecTrackKey, NOW());
END$$

CREATE OR REPLACE PROCEDURE GetLogDataByConfNum(IN confirmationNo VARCHAR(50), IN dataName VARCHAR(255),
  OUT RETURN_VALUE INT)
BEGIN
  SELECT m.LogID, m.SessionID, m.LogType, m.ActivityDesc, m.ServiceType, m.ConfirmationNo, m.LogDate,
         d.DataName, d.DataValue
  FROM LogMain m JOIN LogMainDetail d ON d.LogID = m.LogID
  WHERE m.ConfirmationNo = confirmationNo AND (dataName IS NULL OR d.DataName = dataName)
  ORDER BY d.LogMainDetailID;
  SET RETURN_VALUE = 0;
END$$

CREATE OR REPLACE PROCEDURE LogDebugGetItem(IN machineName VARCHAR(100), IN serviceType VARCHAR(50), IN `offset` INT,
  OUT RETURN_VALUE INT)
BEGIN
  SELECT l.LogID, l.SessionID, l.LogType, l.Source, l.ServiceType, l.MachineName, l.LogDate, d.DataName, d.DataValue
  FROM LogDebug l LEFT JOIN LogDebugDetail d ON d.LogID = l.LogID
  WHERE (IFNULL(machineName, '') = '' OR l.MachineName = machineName)
    AND (IFNULL(serviceType, '') = '' OR l.ServiceType = serviceType)
  ORDER BY l.LogID DESC, d.LogDebugDetailID
  LIMIT 100 OFFSET `offset`;
  SET RETURN_VALUE = 0;
END$$

CREATE OR REPLACE PROCEDURE HostDataExceptionGetList(OUT RETURN_VALUE INT)
BEGIN
  SELECT * FROM HostDataException ORDER BY HostDataExceptionID;
  SET RETURN_VALUE = 0;
END$$

CREATE OR REPLACE PROCEDURE HostDataExceptionMarkAsViewed(IN hostDataExceptionID INT, OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  UPDATE HostDataException h SET h.MarkAsViewedYN = 1 WHERE h.HostDataExceptionID = hostDataExceptionID;
END$$
DELIMITER ;
