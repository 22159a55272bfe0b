-- Part 001 (Norbevik.Core.Codes): inspection codes, their prerequisite and combination links.
CREATE OR REPLACE TABLE Codes (
  CodeID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ServiceTypeID INT NOT NULL,
  RecordType VARCHAR(50) NOT NULL DEFAULT '',
  PermitType VARCHAR(50) NOT NULL DEFAULT '',
  Code VARCHAR(50) NOT NULL DEFAULT '',
  Type VARCHAR(50) NOT NULL DEFAULT '',
  IVRCode VARCHAR(50) NOT NULL DEFAULT '',
  Description VARCHAR(255) NOT NULL DEFAULT '',
  Phonetic VARCHAR(255) NOT NULL DEFAULT '',
  FilePath TEXT NOT NULL DEFAULT '',
  PassFlag SMALLINT NOT NULL DEFAULT 0,
  DefaultFlag SMALLINT NOT NULL DEFAULT 0,
  Final TINYINT NOT NULL DEFAULT 0,
  CodeBody TEXT NULL,
  DeleteDate DATETIME NULL
);

CREATE OR REPLACE TABLE CodePreReq (
  CodesID INT NOT NULL,
  PreReqID INT NOT NULL,
  RequiredResults VARCHAR(255) NOT NULL DEFAULT '',
  OrderID INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE CodeCombo (
  CodesID INT NOT NULL,
  ComboID INT NOT NULL,
  OrderID INT NOT NULL DEFAULT 0
);

DELIMITER $$

-- The three result sets of a code lookup: the live codes given, their prerequisites, their combinations.
CREATE OR REPLACE PROCEDURE CodeItemSets()
BEGIN
  SELECT c.Code, c.PermitType, c.Description, c.Phonetic, c.IVRCode, c.Type, c.FilePath,
         c.PassFlag AS passFlag, c.DefaultFlag AS defaultFlag
    FROM Codes c JOIN tmpCodeIDs t ON t.CodeID = c.CodeID ORDER BY c.CodeID;
  SELECT p.PermitType, p.Code, p.Type, p.IVRCode, p.Description, p.Phonetic, p.FilePath,
         p.PassFlag AS Pass_Flag, p.DefaultFlag AS Default_Flag, l.RequiredResults
    FROM CodePreReq l JOIN Codes p ON p.CodeID = l.PreReqID AND p.DeleteDate IS NULL
   WHERE l.CodesID IN (SELECT CodeID FROM tmpCodeIDs) ORDER BY l.OrderID;
  SELECT k.PermitType, k.Code, k.Type, k.IVRCode, k.Description, k.Phonetic, k.FilePath,
         k.PassFlag AS Pass_Flag, k.DefaultFlag AS Default_Flag
    FROM CodeCombo l JOIN Codes k ON k.CodeID = l.ComboID AND k.DeleteDate IS NULL
   WHERE l.CodesID IN (SELECT CodeID FROM tmpCodeIDs) ORDER BY l.OrderID;
  DROP TEMPORARY TABLE tmpCodeIDs;
END$$

CREATE OR REPLACE PROCEDURE CodeGetItemByCode(IN serviceType VARCHAR(50), IN recordType VARCHAR(50),
  IN permitType VARCHAR(50), IN code VARCHAR(50), IN type VARCHAR(50))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE tmpCodeIDs AS
    SELECT c.CodeID FROM Codes c JOIN ServiceType s ON s.ServiceTypeID = c.ServiceTypeID
     WHERE s.Description = serviceType AND c.RecordType = recordType AND c.PermitType = permitType
       AND c.Code = code AND c.Type = type AND c.DeleteDate IS NULL;
  CALL CodeItemSets();
END$$

CREATE OR REPLACE PROCEDURE CodeGetItemByIVRCode(IN serviceType VARCHAR(50), IN recordType VARCHAR(50),
  IN IVRCode VARCHAR(50))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE tmpCodeIDs AS
    SELECT c.CodeID FROM Codes c JOIN ServiceType s ON s.ServiceTypeID = c.ServiceTypeID
     WHERE s.Description = serviceType AND c.RecordType = recordType AND c.IVRCode = IVRCode
       AND c.DeleteDate IS NULL;
  CALL CodeItemSets();
END$$

CREATE OR REPLACE PROCEDURE CodeGetItemByIVRCodePType(IN serviceType VARCHAR(50), IN recordType VARCHAR(50),
  IN permitType VARCHAR(50), IN IVRCode VARCHAR(50))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE tmpCodeIDs AS
    SELECT c.CodeID FROM Codes c JOIN ServiceType s ON s.ServiceTypeID = c.ServiceTypeID
     WHERE s.Description = serviceType AND c.RecordType = recordType AND c.PermitType = permitType
       AND c.IVRCode = IVRCode AND c.DeleteDate IS NULL;
  CALL CodeItemSets();
END$$

CREATE OR REPLACE PROCEDURE CodeGetList(IN RecordType VARCHAR(50), IN PermitType VARCHAR(50))
BEGIN
  SELECT c.Code, c.Type, c.Description, c.IVRCode, c.PermitType, c.FilePath,
         c.PassFlag AS passFlag, c.DefaultFlag AS defaultFlag
    FROM Codes c WHERE c.RecordType = RecordType AND c.PermitType = PermitType AND c.DeleteDate IS NULL
   ORDER BY c.Code;
END$$

-- codeID 0 (not sent) = every live code of the service type.
CREATE OR REPLACE PROCEDURE CodeGetItem(IN serviceType VARCHAR(50), IN codeID INT)
BEGIN
  SELECT c.CodeID, c.RecordType, c.PermitType, c.Code, c.Type, c.IVRCode, c.Description, c.Phonetic,
         c.FilePath, c.PassFlag, c.DefaultFlag, c.Final, c.CodeBody
    FROM Codes c JOIN ServiceType s ON s.ServiceTypeID = c.ServiceTypeID
   WHERE s.Description = serviceType AND c.DeleteDate IS NULL AND (IFNULL(codeID, 0) = 0 OR c.CodeID = codeID)
   ORDER BY c.CodeID;
END$$

CREATE OR REPLACE PROCEDURE CodeGetPanelList(IN serviceType VARCHAR(50))
BEGIN
  SELECT c.CodeID, c.RecordType, c.PermitType, c.Code, c.Type, c.IVRCode, c.Description
    FROM Codes c JOIN ServiceType s ON s.ServiceTypeID = c.ServiceTypeID
   WHERE s.Description = serviceType AND c.DeleteDate IS NULL
   ORDER BY c.RecordType, c.PermitType, c.Code;
END$$

-- codeID 0 = insert (the new ID goes back in codeID); else update that code. Unknown service type: -1.
CREATE OR REPLACE PROCEDURE CodeAddItem(IN serviceType VARCHAR(50), IN recordType VARCHAR(50),
  IN permitType VARCHAR(50), IN code VARCHAR(50), IN type VARCHAR(50), IN ivrCode VARCHAR(50),
  IN description VARCHAR(255), IN phonetic VARCHAR(255), IN filePath TEXT, IN final INT,
  IN passFlag INT, IN defaultFlag INT, IN code_body TEXT, INOUT codeID INT, OUT RETURN_VALUE INT)
BEGIN
  DECLARE stID INT DEFAULT NULL;
  SELECT s.ServiceTypeID INTO stID FROM ServiceType s WHERE s.Description = serviceType;
  IF stID IS NULL THEN
    SET RETURN_VALUE = -1;
  ELSEIF IFNULL(codeID, 0) = 0 THEN
    INSERT INTO Codes (ServiceTypeID, RecordType, PermitType, Code, Type, IVRCode, Description, Phonetic,
                       FilePath, PassFlag, DefaultFlag, Final, CodeBody)
    VALUES (stID, recordType, permitType, code, type, ivrCode, description, phonetic, filePath,
            IFNULL(passFlag, 0), IFNULL(defaultFlag, 0), IFNULL(final, 0), code_body);
    SET codeID = LAST_INSERT_ID(), RETURN_VALUE = 0;
  ELSE
    UPDATE Codes c SET c.ServiceTypeID = stID, c.RecordType = recordType, c.PermitType = permitType,
           c.Code = code, c.Type = type, c.IVRCode = ivrCode, c.Description = description,
           c.Phonetic = phonetic, c.FilePath = filePath, c.PassFlag = IFNULL(passFlag, 0),
           c.DefaultFlag = IFNULL(defaultFlag, 0), c.Final = IFNULL(final, 0), c.CodeBody = code_body
     WHERE c.CodeID = codeID;
    SET RETURN_VALUE = IF(ROW_COUNT() > 0, 0, -1);
  END IF;
END$$

-- Deletes report -1 when nothing matched.
CREATE OR REPLACE PROCEDURE CodeDeleteItem(IN codeID INT, OUT RETURN_VALUE INT)
BEGIN
  UPDATE Codes c SET c.DeleteDate = GetDate() WHERE c.CodeID = codeID AND c.DeleteDate IS NULL;
  SET RETURN_VALUE = IF(ROW_COUNT() > 0, 0, -1);
END$$

CREATE OR REPLACE PROCEDURE CodePreReqDeleteItem(IN preReqID INT, OUT RETURN_VALUE INT)
BEGIN
  DELETE FROM CodePreReq WHERE CodePreReq.PreReqID = preReqID;
  SET RETURN_VALUE = IF(ROW_COUNT() > 0, 0, -1);
END$$

CREATE OR REPLACE PROCEDURE CodeComboDeleteItem(IN comboID INT, OUT RETURN_VALUE INT)
BEGIN
  DELETE FROM CodeCombo WHERE CodeCombo.ComboID = comboID;
  SET RETURN_VALUE = IF(ROW_COUNT() > 0, 0, -1);
END$$

-- insertCodeID <> 0: the new link takes the place of that code's link, the later links move down one.
CREATE OR REPLACE PROCEDURE CodePreReqAddItem(IN codesID INT, IN preReqID INT, IN requiredResults VARCHAR(255),
  IN orderID INT, IN insertCodeID INT)
BEGIN
  DECLARE pos INT DEFAULT NULL;
  IF insertCodeID <> 0 THEN
    SELECT l.OrderID INTO pos FROM CodePreReq l WHERE l.CodesID = codesID AND l.PreReqID = insertCodeID LIMIT 1;
    UPDATE CodePreReq l SET l.OrderID = l.OrderID + 1 WHERE pos IS NOT NULL AND l.CodesID = codesID AND l.OrderID >= pos;
  END IF;
  INSERT INTO CodePreReq (CodesID, PreReqID, RequiredResults, OrderID)
  VALUES (codesID, preReqID, IFNULL(requiredResults, ''), IFNULL(pos, orderID));
END$$

CREATE OR REPLACE PROCEDURE CodeComboAddItem(IN codesID INT, IN comboID INT, IN orderID INT, IN insertCodeID INT)
BEGIN
  DECLARE pos INT DEFAULT NULL;
  IF insertCodeID <> 0 THEN
    SELECT l.OrderID INTO pos FROM CodeCombo l WHERE l.CodesID = codesID AND l.ComboID = insertCodeID LIMIT 1;
    UPDATE CodeCombo l SET l.OrderID = l.OrderID + 1 WHERE pos IS NOT NULL AND l.CodesID = codesID AND l.OrderID >= pos;
  END IF;
  INSERT INTO CodeCombo (CodesID, ComboID, OrderID) VALUES (codesID, comboID, IFNULL(pos, orderID));
END$$

DELIMITER ;
