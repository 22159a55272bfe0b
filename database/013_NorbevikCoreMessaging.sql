-- Part 013 (Norbevik.Core.Messaging): recorded messages and their name/value details.
-- A message is found by confirmation number through the log entry it was stored with (006 LogMain.LogID).
-- Unique file names come from part 008's GetUniqueFileName.
CREATE OR REPLACE TABLE MessageType (
  MessageTypeID INT AUTO_INCREMENT PRIMARY KEY,
  Description VARCHAR(50) NOT NULL UNIQUE
);
INSERT INTO MessageType (Description) VALUES ('Voice');

CREATE OR REPLACE TABLE Message (
  MessageID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceType VARCHAR(50) NOT NULL,
  MessageType VARCHAR(50) NOT NULL,
  LogID INT NOT NULL,
  DisplayName VARCHAR(100) NOT NULL,
  FileName VARCHAR(255) NOT NULL,
  FileExt VARCHAR(10) NOT NULL,
  TargetDeleteDate DATETIME NULL
);

CREATE OR REPLACE TABLE MessageDetail (
  MessageID INT NOT NULL,
  DataName VARCHAR(100) NOT NULL,
  DataValue VARCHAR(255) NULL,
  PrimaryDataValueYN INT NOT NULL DEFAULT 0,
  PRIMARY KEY (MessageID, DataName)
);

DELIMITER $$

-- By confirmation number, or else the messages of a service and message type whose primary detail
-- (DataName = message type) has the given value; an empty display name matches any. MessageID first.
CREATE OR REPLACE PROCEDURE MessageGetItem(IN confirmationNo VARCHAR(50), IN serviceType VARCHAR(50),
  IN messageType VARCHAR(50), IN displayName VARCHAR(100), IN dataName VARCHAR(100), IN dataValue VARCHAR(255),
  OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  IF IFNULL(confirmationNo, '') <> '' THEN
    SELECT m.MessageID, m.ServiceType, m.MessageType, m.LogID, m.DisplayName, m.FileName, m.FileExt,
           m.TargetDeleteDate
      FROM Message m JOIN LogMain l ON l.LogID = m.LogID
     WHERE l.ConfirmationNo = confirmationNo ORDER BY m.MessageID;
  ELSE
    SELECT m.MessageID, m.ServiceType, m.MessageType, m.LogID, m.DisplayName, m.FileName, m.FileExt,
           m.TargetDeleteDate
      FROM Message m JOIN MessageDetail d ON d.MessageID = m.MessageID AND d.PrimaryDataValueYN = 1
     WHERE m.ServiceType = serviceType AND m.MessageType = messageType
       AND (IFNULL(displayName, '') = '' OR m.DisplayName = displayName)
       AND d.DataName = dataName AND d.DataValue = dataValue
     ORDER BY m.MessageID;
  END IF;
END$$

-- xmlText: <Root><Message MessageID='7'/>...</Root>; the details of those messages, MessageID first.
CREATE OR REPLACE PROCEDURE MessageGetDetailsByIDs(IN xmlText TEXT, OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  SELECT d.MessageID, d.DataName, d.DataValue FROM MessageDetail d
   WHERE FIND_IN_SET(d.MessageID, REPLACE(ExtractValue(xmlText, '//Message/@MessageID'), ' ', ',')) > 0
   ORDER BY d.MessageID, d.DataName;
END$$

-- -101: no such message.
CREATE OR REPLACE PROCEDURE MessageUpdateTargetDelete(IN messageID INT, IN targetDeleteDate DATETIME,
  OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = IF(EXISTS (SELECT 1 FROM Message m WHERE m.MessageID = messageID), 0, -101);
  UPDATE Message m SET m.TargetDeleteDate = targetDeleteDate WHERE m.MessageID = messageID;
END$$

-- -101: no such message; -110: the message already has a detail of that name (not created).
CREATE OR REPLACE PROCEDURE MessageDetailAddItem(IN messageID INT, IN dataName VARCHAR(100),
  IN dataValue VARCHAR(255), OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  IF NOT EXISTS (SELECT 1 FROM Message m WHERE m.MessageID = messageID) THEN
    SET RETURN_VALUE = -101;
  ELSEIF EXISTS (SELECT 1 FROM MessageDetail d WHERE d.MessageID = messageID AND d.DataName = dataName) THEN
    SET RETURN_VALUE = -110;
  ELSE
    INSERT INTO MessageDetail (MessageID, DataName, DataValue) VALUES (messageID, dataName, dataValue);
  END IF;
END$$

-- A new message (messageID 0) with its primary detail, or an update of message messageID.
-- -101 unknown service type, -105 unknown message type, -103 no file name, -104 a message of that file
-- already exists, -110 the insert failed, -111 no message to update. The last statement is the write.
CREATE OR REPLACE PROCEDURE MessageAddItem(IN messageType VARCHAR(50), IN fileName VARCHAR(255),
  IN fileExt VARCHAR(10), IN displayName VARCHAR(100), IN serviceType VARCHAR(50), IN logID INT,
  IN dataName VARCHAR(100), IN dataValue VARCHAR(255), IN primaryDataValueYN INT, IN targetDeleteDate DATETIME,
  INOUT messageID INT, OUT fullPathOut VARCHAR(500), OUT RETURN_VALUE INT)
BEGIN
  DECLARE EXIT HANDLER FOR SQLEXCEPTION SET RETURN_VALUE = -110;
  SET RETURN_VALUE = 0, fullPathOut = CONCAT(serviceType, '\\', messageType, '\\', fileName, '.', fileExt);
  IF NOT EXISTS (SELECT 1 FROM ServiceType s WHERE s.Description = serviceType) THEN
    SET RETURN_VALUE = -101;
  ELSEIF NOT EXISTS (SELECT 1 FROM MessageType t WHERE t.Description = messageType) THEN
    SET RETURN_VALUE = -105;
  ELSEIF IFNULL(fileName, '') = '' THEN
    SET RETURN_VALUE = -103;
  ELSEIF IFNULL(messageID, 0) > 0 THEN
    IF NOT EXISTS (SELECT 1 FROM Message m WHERE m.MessageID = messageID) THEN
      SET RETURN_VALUE = -111;
    ELSE
      UPDATE Message m SET m.DisplayName = displayName, m.FileName = fileName, m.TargetDeleteDate = targetDeleteDate
       WHERE m.MessageID = messageID;
    END IF;
  ELSEIF EXISTS (SELECT 1 FROM Message m WHERE m.FileName = fileName AND m.FileExt = fileExt) THEN
    SET RETURN_VALUE = -104;
  ELSE
    INSERT INTO Message (ServiceType, MessageType, LogID, DisplayName, FileName, FileExt, TargetDeleteDate)
      VALUES (serviceType, messageType, logID, displayName, fileName, fileExt, targetDeleteDate);
    SET messageID = LAST_INSERT_ID();
    INSERT INTO MessageDetail (MessageID, DataName, DataValue, PrimaryDataValueYN)
      VALUES (messageID, dataName, dataValue, primaryDataValueYN);
  END IF;
END$$

DELIMITER ;
