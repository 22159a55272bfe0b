-- Part 003 (CTI): phone lines of the IVR and the calls recorded on them.
CREATE OR REPLACE TABLE CtLine (
  CtLineID INT AUTO_INCREMENT PRIMARY KEY,
  IVRLine INT NOT NULL,
  DN VARCHAR(50) NULL,
  Extension VARCHAR(50) NULL,
  RefID VARCHAR(50) NULL,
  InsertDate DATETIME NOT NULL,
  UpdateDate DATETIME NOT NULL
);
CREATE OR REPLACE TABLE CtCall (
  CtCallID INT AUTO_INCREMENT PRIMARY KEY,
  CtLineID INT NOT NULL,
  RefID VARCHAR(50) NOT NULL,
  ANI VARCHAR(50) NULL,
  DNIS VARCHAR(50) NULL,
  IVRStart DATETIME NULL,
  IVREnd DATETIME NULL,
  TransferNumber VARCHAR(50) NULL,
  AppServiceType VARCHAR(50) NULL,
  AgentStart DATETIME NULL,
  AgentEnd DATETIME NULL,
  AgentID VARCHAR(50) NULL,
  AgentMachine VARCHAR(100) NULL,
  Data1 VARCHAR(255) NULL, Data2 VARCHAR(255) NULL, Data3 VARCHAR(255) NULL, Data4 VARCHAR(255) NULL,
  Data5 VARCHAR(255) NULL, Data6 VARCHAR(255) NULL, Data7 VARCHAR(255) NULL, Data8 VARCHAR(255) NULL,
  InsertDate DATETIME NOT NULL,
  UpdateDate DATETIME NOT NULL
);

DELIMITER $$
-- -103: no IVR line number; -102: the line (IVRLine, DN, Extension) exists already.
CREATE OR REPLACE PROCEDURE CtLineAdd(IN IVRLine INT, IN DN VARCHAR(50), IN Extension VARCHAR(50),
  IN RefID VARCHAR(50), OUT RETURN_VALUE INT)
proc: BEGIN
  IF IVRLine <= 0 THEN SET RETURN_VALUE = -103; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM CtLine l WHERE l.IVRLine = IVRLine AND l.DN <=> DN AND l.Extension <=> Extension) THEN
    SET RETURN_VALUE = -102; LEAVE proc;
  END IF;
  SET RETURN_VALUE = 0;
  INSERT INTO CtLine (IVRLine, DN, Extension, RefID, InsertDate, UpdateDate)
  VALUES (IVRLine, DN, Extension, RefID, NOW(), NOW());
END$$

CREATE OR REPLACE PROCEDURE CtLineGet(IN IVRLine INT)
BEGIN
  SELECT l.CtLineID, l.IVRLine, l.DN, l.Extension, l.RefID, l.InsertDate, l.UpdateDate
  FROM CtLine l WHERE l.IVRLine = IVRLine ORDER BY l.CtLineID;
END$$

-- -101: no line ID. An ID that matches nothing is not an error.
CREATE OR REPLACE PROCEDURE CtLineDelete(IN CtLineID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  IF CtLineID <= 0 THEN SET RETURN_VALUE = -101; LEAVE proc; END IF;
  SET RETURN_VALUE = 0;
  DELETE FROM CtLine WHERE CtLine.CtLineID = CtLineID;
END$$

-- -101: no RefID; -103: no such line.
CREATE OR REPLACE PROCEDURE CtLineUpdateRefID(IN IVRLine INT, IN DN VARCHAR(50), IN Extension VARCHAR(50),
  IN RefID VARCHAR(50), OUT RETURN_VALUE INT)
proc: BEGIN
  IF IFNULL(RefID, '') = '' THEN SET RETURN_VALUE = -101; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM CtLine l WHERE l.IVRLine = IVRLine AND l.DN <=> DN AND l.Extension <=> Extension) THEN
    SET RETURN_VALUE = -103; LEAVE proc;
  END IF;
  SET RETURN_VALUE = 0;
  UPDATE CtLine l SET l.RefID = RefID, l.UpdateDate = NOW()
  WHERE l.IVRLine = IVRLine AND l.DN <=> DN AND l.Extension <=> Extension;
END$$

-- -103: no such line; -104: no RefID for the call.
CREATE OR REPLACE PROCEDURE CtCallsAdd(IN IVRLine INT, IN DN VARCHAR(50), IN Extension VARCHAR(50),
  IN RefID VARCHAR(50), IN ANI VARCHAR(50), IN DNIS VARCHAR(50), IN IVRStart DATETIME, IN IVREnd DATETIME,
  IN TransferNumber VARCHAR(50), IN AppServiceType VARCHAR(50), IN AgentStart DATETIME, IN AgentEnd DATETIME,
  IN AgentID VARCHAR(50), IN AgentMachine VARCHAR(100), IN Data1 VARCHAR(255), IN Data2 VARCHAR(255),
  IN Data3 VARCHAR(255), IN Data4 VARCHAR(255), IN Data5 VARCHAR(255), IN Data6 VARCHAR(255),
  IN Data7 VARCHAR(255), IN Data8 VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE lineID INT DEFAULT NULL;
  SELECT MAX(l.CtLineID) INTO lineID FROM CtLine l
  WHERE l.IVRLine = IVRLine AND l.DN <=> DN AND l.Extension <=> Extension;
  IF lineID IS NULL THEN SET RETURN_VALUE = -103; LEAVE proc; END IF;
  IF IFNULL(RefID, '') = '' THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  SET RETURN_VALUE = 0;
  INSERT INTO CtCall (CtLineID, RefID, ANI, DNIS, IVRStart, IVREnd, TransferNumber, AppServiceType, AgentStart,
    AgentEnd, AgentID, AgentMachine, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, InsertDate, UpdateDate)
  VALUES (lineID, RefID, ANI, DNIS, IVRStart, IVREnd, TransferNumber, AppServiceType, AgentStart,
    AgentEnd, AgentID, AgentMachine, Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8, NOW(), NOW());
END$$

-- -101: no new RefID; -103: no old RefID. No call with the old RefID affects no rows.
CREATE OR REPLACE PROCEDURE CtCallsUpdateRefID(IN RefID VARCHAR(50), IN OldRefID VARCHAR(50), OUT RETURN_VALUE INT)
proc: BEGIN
  IF IFNULL(RefID, '') = '' THEN SET RETURN_VALUE = -101; LEAVE proc; END IF;
  IF IFNULL(OldRefID, '') = '' THEN SET RETURN_VALUE = -103; LEAVE proc; END IF;
  SET RETURN_VALUE = 0;
  UPDATE CtCall c SET c.RefID = RefID, c.UpdateDate = NOW() WHERE c.RefID = OldRefID;
END$$

-- -103: no call has the RefID. An empty Extension means any extension; the newest call comes last.
CREATE OR REPLACE PROCEDURE CtCallsGet(IN IVRLine INT, IN RefID VARCHAR(50), IN Extension VARCHAR(50),
  OUT RETURN_VALUE INT)
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM CtCall c WHERE c.RefID = RefID) THEN SET RETURN_VALUE = -103; LEAVE proc; END IF;
  SET RETURN_VALUE = 0;
  SELECT c.CtLineID, l.IVRLine, c.RefID, c.ANI, c.DNIS, c.IVRStart, c.IVREnd, c.AgentStart, c.TransferNumber,
    c.AppServiceType, c.AgentEnd, c.AgentID, c.AgentMachine, c.Data1, c.Data2, c.Data3, c.Data4, c.Data5, c.Data6,
    c.Data7, c.Data8, c.InsertDate, c.UpdateDate
  FROM CtCall c JOIN CtLine l ON l.CtLineID = c.CtLineID
  WHERE l.IVRLine = IVRLine AND c.RefID = RefID AND (IFNULL(Extension, '') = '' OR l.Extension = Extension)
  ORDER BY c.CtCallID;
END$$
DELIMITER ;
