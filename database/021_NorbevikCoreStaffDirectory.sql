-- Part 021 (StaffDirectory): staff directory (prompt numbers from part 015's Prompt), inspector staff, and the
-- subsets in the second database norbevik_ihh that DataManagerConfigIHH.xml names.
CREATE OR REPLACE TABLE Staff (
  StaffID INT AUTO_INCREMENT PRIMARY KEY,
  FirstName VARCHAR(50) NULL,
  LastName VARCHAR(50) NOT NULL,
  Extension VARCHAR(20) NULL,
  KeyPadMapping VARCHAR(50) NULL,
  MapLastNameFirstYN CHAR(1) NOT NULL DEFAULT '0',
  Pin INT NOT NULL DEFAULT 0,
  OutOfOfficeYN BOOLEAN NOT NULL DEFAULT 0,
  OutOfOfficePromptID INT NOT NULL DEFAULT 0,
  NamePromptID INT NOT NULL DEFAULT 0,
  OptionalGreetingPromptID INT NOT NULL DEFAULT 0,
  OutOfOfficePhone VARCHAR(20) NULL,
  EmployeeType VARCHAR(20) NOT NULL,
  ProductXRefIdentifier VARCHAR(50) NULL
);
CREATE OR REPLACE TABLE InspectorStaff (
  StaffID INT AUTO_INCREMENT PRIMARY KEY,
  FirstName VARCHAR(50) NULL,
  LastName VARCHAR(50) NOT NULL,
  Initials VARCHAR(10) NULL,
  Pin VARCHAR(20) NULL,
  UserID VARCHAR(50) NULL,
  Subset INT NOT NULL DEFAULT 0
);
CREATE DATABASE IF NOT EXISTS norbevik_ihh;
CREATE OR REPLACE TABLE norbevik_ihh.hh_subset (
  subset_id INT AUTO_INCREMENT PRIMARY KEY,
  Subset_name VARCHAR(100) NOT NULL
);

DELIMITER $$
CREATE OR REPLACE PROCEDURE StaffGetItem(IN employeeType VARCHAR(20))
BEGIN
  SELECT s.*, np.PromptNumber AS NamePromptNumber, gp.PromptNumber AS OptionalGreetingPromptNumber
  FROM Staff s
  LEFT JOIN Prompt np ON np.PromptID = s.NamePromptID
  LEFT JOIN Prompt gp ON gp.PromptID = s.OptionalGreetingPromptID
  WHERE s.EmployeeType = employeeType ORDER BY s.StaffID;
END$$

-- staffID 0 adds, otherwise updates; then returns the staff list. -101: no such staffID; -103: extension taken;
-- -104: product cross-reference taken; -105: no last name.
CREATE OR REPLACE PROCEDURE StaffAddItem(IN firstName VARCHAR(50), IN lastName VARCHAR(50), IN extension VARCHAR(20),
  IN keyPadMapping VARCHAR(50), IN MapLastNameFirstYN CHAR(1), IN pin INT, IN outOfOfficeYN BOOLEAN,
  IN outOfOfficePromptID INT, IN namePromptID INT, IN optionalGreetingPromptID INT, IN outOfOfficePhone VARCHAR(20),
  IN employeeType VARCHAR(20), IN productXRefIdentifier VARCHAR(50), IN staffID INT,
  OUT messageOut VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  SET messageOut = '', RETURN_VALUE = 0;
  IF staffID > 0 AND NOT EXISTS (SELECT 1 FROM Staff s WHERE s.StaffID = staffID) THEN
    SET RETURN_VALUE = -101, messageOut = 'No such staff member'; LEAVE proc;
  END IF;
  IF IFNULL(extension, '') <> '' AND EXISTS (SELECT 1 FROM Staff s WHERE s.Extension = extension AND s.StaffID <> staffID) THEN
    SET RETURN_VALUE = -103, messageOut = 'Extension in use'; LEAVE proc;
  END IF;
  IF IFNULL(productXRefIdentifier, '') <> '' AND EXISTS (SELECT 1 FROM Staff s
    WHERE s.ProductXRefIdentifier = productXRefIdentifier AND s.StaffID <> staffID) THEN
    SET RETURN_VALUE = -104, messageOut = 'Product cross-reference in use'; LEAVE proc;
  END IF;
  IF IFNULL(lastName, '') = '' THEN SET RETURN_VALUE = -105, messageOut = 'Last name required'; LEAVE proc; END IF;
  IF staffID > 0 THEN
    UPDATE Staff s SET s.FirstName = firstName, s.LastName = lastName, s.Extension = extension,
      s.KeyPadMapping = keyPadMapping, s.MapLastNameFirstYN = MapLastNameFirstYN, s.Pin = pin,
      s.OutOfOfficeYN = outOfOfficeYN, s.OutOfOfficePromptID = outOfOfficePromptID, s.NamePromptID = namePromptID,
      s.OptionalGreetingPromptID = optionalGreetingPromptID, s.OutOfOfficePhone = outOfOfficePhone,
      s.EmployeeType = employeeType, s.ProductXRefIdentifier = productXRefIdentifier
    WHERE s.StaffID = staffID;
  ELSE
    INSERT INTO Staff (FirstName, LastName, Extension, KeyPadMapping, MapLastNameFirstYN, Pin, OutOfOfficeYN,
      OutOfOfficePromptID, NamePromptID, OptionalGreetingPromptID, OutOfOfficePhone, EmployeeType, ProductXRefIdentifier)
    VALUES (firstName, lastName, extension, keyPadMapping, MapLastNameFirstYN, pin, outOfOfficeYN,
      outOfOfficePromptID, namePromptID, optionalGreetingPromptID, outOfOfficePhone, employeeType, productXRefIdentifier);
  END IF;
  CALL StaffGetItem('Staff');
END$$

-- Deletes, then returns the staff list. -101: no such staff member.
CREATE OR REPLACE PROCEDURE StaffDeleteItem(IN staffID INT, OUT messageOut VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  SET messageOut = '', RETURN_VALUE = 0;
  IF NOT EXISTS (SELECT 1 FROM Staff s WHERE s.StaffID = staffID) THEN
    SET RETURN_VALUE = -101, messageOut = 'No such staff member'; LEAVE proc;
  END IF;
  DELETE FROM Staff WHERE Staff.StaffID = staffID;
  CALL StaffGetItem('Staff');
END$$

CREATE OR REPLACE PROCEDURE InspectorStaffGetItem()
BEGIN
  SELECT i.StaffID, i.FirstName, i.LastName, i.Initials, i.Pin, i.UserID, i.Subset
  FROM InspectorStaff i ORDER BY i.StaffID;
END$$

-- staffID 0 adds, otherwise updates; then returns the inspector list. -101: no such staffID; -103: PIN taken;
-- -104: user ID taken; -105: no last name.
CREATE OR REPLACE PROCEDURE InspectorStaffAddItem(IN firstName VARCHAR(50), IN lastName VARCHAR(50),
  IN initials VARCHAR(10), IN pin VARCHAR(20), IN userID VARCHAR(50), IN subset INT, IN staffID INT,
  OUT messageOut VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  SET messageOut = '', RETURN_VALUE = 0;
  IF staffID > 0 AND NOT EXISTS (SELECT 1 FROM InspectorStaff i WHERE i.StaffID = staffID) THEN
    SET RETURN_VALUE = -101, messageOut = 'No such inspector'; LEAVE proc;
  END IF;
  IF IFNULL(pin, '') <> '' AND EXISTS (SELECT 1 FROM InspectorStaff i WHERE i.Pin = pin AND i.StaffID <> staffID) THEN
    SET RETURN_VALUE = -103, messageOut = 'PIN in use'; LEAVE proc;
  END IF;
  IF IFNULL(userID, '') <> '' AND EXISTS (SELECT 1 FROM InspectorStaff i WHERE i.UserID = userID AND i.StaffID <> staffID) THEN
    SET RETURN_VALUE = -104, messageOut = 'User ID in use'; LEAVE proc;
  END IF;
  IF IFNULL(lastName, '') = '' THEN SET RETURN_VALUE = -105, messageOut = 'Last name required'; LEAVE proc; END IF;
  IF staffID > 0 THEN
    UPDATE InspectorStaff i SET i.FirstName = firstName, i.LastName = lastName, i.Initials = initials, i.Pin = pin,
      i.UserID = userID, i.Subset = subset
    WHERE i.StaffID = staffID;
  ELSE
    INSERT INTO InspectorStaff (FirstName, LastName, Initials, Pin, UserID, Subset)
    VALUES (firstName, lastName, initials, pin, userID, subset);
  END IF;
  CALL InspectorStaffGetItem();
END$$

-- -101: no such inspector.
CREATE OR REPLACE PROCEDURE InspectorStaffDeleteItem(IN staffID INT, OUT messageOut VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  SET messageOut = '', RETURN_VALUE = 0;
  IF NOT EXISTS (SELECT 1 FROM InspectorStaff i WHERE i.StaffID = staffID) THEN
    SET RETURN_VALUE = -101, messageOut = 'No such inspector'; LEAVE proc;
  END IF;
  DELETE FROM InspectorStaff WHERE InspectorStaff.StaffID = staffID;
END$$
DELIMITER ;
