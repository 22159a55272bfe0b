-- Part 007 (Department): departments with weekly hours and transfer numbers, their service types, users and holidays.
CREATE OR REPLACE TABLE Department (
  DepartmentID INT AUTO_INCREMENT PRIMARY KEY,
  DepartmentType VARCHAR(10) NOT NULL,
  Description VARCHAR(255) NULL,
  DisplayName VARCHAR(100) NOT NULL UNIQUE,
  CalendarOnlyYN BIT NOT NULL DEFAULT 0,
  MondayStartTime VARCHAR(10) NULL, MondayEndTime VARCHAR(10) NULL,
  TuesdayStartTime VARCHAR(10) NULL, TuesdayEndTime VARCHAR(10) NULL,
  WednesdayStartTime VARCHAR(10) NULL, WednesdayEndTime VARCHAR(10) NULL,
  ThursdayStartTime VARCHAR(10) NULL, ThursdayEndTime VARCHAR(10) NULL,
  FridayStartTime VARCHAR(10) NULL, FridayEndTime VARCHAR(10) NULL,
  SaturdayStartTime VARCHAR(10) NULL, SaturdayEndTime VARCHAR(10) NULL,
  SundayStartTime VARCHAR(10) NULL, SundayEndTime VARCHAR(10) NULL,
  TransferOperatorDay VARCHAR(50) NULL,
  TransferOperatorNight VARCHAR(50) NULL,
  TransferCancelDay VARCHAR(50) NULL,
  TransferCancelNight VARCHAR(50) NULL
);
CREATE OR REPLACE TABLE DepartmentServiceType (
  DepartmentID INT NOT NULL,
  ServiceTypeID INT NOT NULL,
  PRIMARY KEY (DepartmentID, ServiceTypeID)
);
CREATE OR REPLACE TABLE UserDepartment (
  UserID INT NOT NULL,
  DepartmentID INT NOT NULL,
  PRIMARY KEY (UserID, DepartmentID)
);
CREATE OR REPLACE TABLE DepartmentHoliday (
  DepartmentID INT NOT NULL,
  HolidayDate DATE NOT NULL,
  PRIMARY KEY (DepartmentID, HolidayDate)
);

DELIMITER $$
CREATE OR REPLACE PROCEDURE DepartmentGetItem(IN serviceType VARCHAR(50), IN displayName VARCHAR(100))
BEGIN
  SELECT d.* FROM Department d
  JOIN DepartmentServiceType ds ON ds.DepartmentID = d.DepartmentID
  JOIN ServiceType s ON s.ServiceTypeID = ds.ServiceTypeID
  WHERE s.Description = serviceType AND d.DisplayName = displayName;
END$$

-- An empty or missing departmentType or userName means all. A user is named through 018's SecurityUser.
CREATE OR REPLACE PROCEDURE DepartmentGetList(IN serviceType VARCHAR(50), IN departmentType VARCHAR(10),
  IN userName VARCHAR(50))
BEGIN
  CREATE OR REPLACE TEMPORARY TABLE DeptUser (DepartmentID INT PRIMARY KEY);
  IF IFNULL(userName, '') <> '' THEN
    INSERT INTO DeptUser SELECT ud.DepartmentID FROM UserDepartment ud
    JOIN SecurityUser u ON u.UserID = ud.UserID WHERE u.UserName = userName;
  END IF;
  SELECT d.DepartmentID, d.DepartmentType, d.Description, d.DisplayName FROM Department d
  JOIN DepartmentServiceType ds ON ds.DepartmentID = d.DepartmentID
  JOIN ServiceType s ON s.ServiceTypeID = ds.ServiceTypeID
  WHERE s.Description = serviceType AND (IFNULL(departmentType, '') = '' OR d.DepartmentType = departmentType)
    AND (IFNULL(userName, '') = '' OR d.DepartmentID IN (SELECT du.DepartmentID FROM DeptUser du))
  ORDER BY d.DisplayName;
  DROP TEMPORARY TABLE DeptUser;
END$$

CREATE OR REPLACE PROCEDURE DepartmentGetServiceTypes(IN department VARCHAR(100))
BEGIN
  SELECT s.Description FROM Department d
  JOIN DepartmentServiceType ds ON ds.DepartmentID = d.DepartmentID
  JOIN ServiceType s ON s.ServiceTypeID = ds.ServiceTypeID
  WHERE d.DisplayName = department ORDER BY s.Description;
END$$

CREATE OR REPLACE PROCEDURE UserGetDepartments(IN userID INT)
BEGIN
  SELECT ud.DepartmentID FROM UserDepartment ud WHERE ud.UserID = userID;
END$$

-- departmentID 0 adds, otherwise updates that department. -101: no such department; -104: display name taken.
CREATE OR REPLACE PROCEDURE DepartmentAddItem(IN departmentType VARCHAR(10), IN description VARCHAR(255),
  IN displayName VARCHAR(100), IN calendarOnlyYN BIT,
  IN mondayStartTime VARCHAR(10), IN mondayEndTime VARCHAR(10), IN tuesdayStartTime VARCHAR(10),
  IN tuesdayEndTime VARCHAR(10), IN wednesdayStartTime VARCHAR(10), IN wednesdayEndTime VARCHAR(10),
  IN thursdayStartTime VARCHAR(10), IN thursdayEndTime VARCHAR(10), IN fridayStartTime VARCHAR(10),
  IN fridayEndTime VARCHAR(10), IN saturdayStartTime VARCHAR(10), IN saturdayEndTime VARCHAR(10),
  IN sundayStartTime VARCHAR(10), IN sundayEndTime VARCHAR(10), IN transferOperatorDay VARCHAR(50),
  IN transferOperatorNight VARCHAR(50), IN transferCancelDay VARCHAR(50), IN transferCancelNight VARCHAR(50),
  IN departmentID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  IF departmentID > 0 AND NOT EXISTS (SELECT 1 FROM Department d WHERE d.DepartmentID = departmentID) THEN
    SET RETURN_VALUE = -101; LEAVE proc;
  END IF;
  IF EXISTS (SELECT 1 FROM Department d WHERE d.DisplayName = displayName AND d.DepartmentID <> departmentID) THEN
    SET RETURN_VALUE = -104; LEAVE proc;
  END IF;
  SET RETURN_VALUE = 0;
  IF departmentID > 0 THEN
    UPDATE Department d SET d.DepartmentType = departmentType, d.Description = description,
      d.DisplayName = displayName, d.CalendarOnlyYN = calendarOnlyYN,
      d.MondayStartTime = mondayStartTime, d.MondayEndTime = mondayEndTime,
      d.TuesdayStartTime = tuesdayStartTime, d.TuesdayEndTime = tuesdayEndTime,
      d.WednesdayStartTime = wednesdayStartTime, d.WednesdayEndTime = wednesdayEndTime,
      d.ThursdayStartTime = thursdayStartTime, d.ThursdayEndTime = thursdayEndTime,
      d.FridayStartTime = fridayStartTime, d.FridayEndTime = fridayEndTime,
      d.SaturdayStartTime = saturdayStartTime, d.SaturdayEndTime = saturdayEndTime,
      d.SundayStartTime = sundayStartTime, d.SundayEndTime = sundayEndTime,
      d.TransferOperatorDay = transferOperatorDay, d.TransferOperatorNight = transferOperatorNight,
      d.TransferCancelDay = transferCancelDay, d.TransferCancelNight = transferCancelNight
    WHERE d.DepartmentID = departmentID;
  ELSE
    INSERT INTO Department (DepartmentType, Description, DisplayName, CalendarOnlyYN,
      MondayStartTime, MondayEndTime, TuesdayStartTime, TuesdayEndTime, WednesdayStartTime, WednesdayEndTime,
      ThursdayStartTime, ThursdayEndTime, FridayStartTime, FridayEndTime, SaturdayStartTime, SaturdayEndTime,
      SundayStartTime, SundayEndTime, TransferOperatorDay, TransferOperatorNight, TransferCancelDay, TransferCancelNight)
    VALUES (departmentType, description, displayName, calendarOnlyYN,
      mondayStartTime, mondayEndTime, tuesdayStartTime, tuesdayEndTime, wednesdayStartTime, wednesdayEndTime,
      thursdayStartTime, thursdayEndTime, fridayStartTime, fridayEndTime, saturdayStartTime, saturdayEndTime,
      sundayStartTime, sundayEndTime, transferOperatorDay, transferOperatorNight, transferCancelDay, transferCancelNight);
  END IF;
END$$

CREATE OR REPLACE PROCEDURE DepartmentDeleteServiceTypes(IN displayName VARCHAR(100))
BEGIN
  DELETE ds FROM DepartmentServiceType ds JOIN Department d ON d.DepartmentID = ds.DepartmentID
  WHERE d.DisplayName = displayName;
END$$

-- -101: no such department or service type.
CREATE OR REPLACE PROCEDURE DepartmentUpdateServiceType(IN displayName VARCHAR(100), IN serviceType VARCHAR(50),
  OUT RETURN_VALUE INT)
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM Department d WHERE d.DisplayName = displayName)
    OR NOT EXISTS (SELECT 1 FROM ServiceType s WHERE s.Description = serviceType) THEN
    SET RETURN_VALUE = -101; LEAVE proc;
  END IF;
  SET RETURN_VALUE = 0;
  INSERT IGNORE INTO DepartmentServiceType (DepartmentID, ServiceTypeID)
  SELECT d.DepartmentID, s.ServiceTypeID FROM Department d, ServiceType s
  WHERE d.DisplayName = displayName AND s.Description = serviceType;
END$$

-- Removes the department with its links; an unknown ID affects no rows.
CREATE OR REPLACE PROCEDURE DepartmentDeleteItem(IN departmentID INT)
BEGIN
  DELETE FROM DepartmentServiceType WHERE DepartmentServiceType.DepartmentID = departmentID;
  DELETE FROM UserDepartment WHERE UserDepartment.DepartmentID = departmentID;
  DELETE FROM DepartmentHoliday WHERE DepartmentHoliday.DepartmentID = departmentID;
  DELETE FROM Department WHERE Department.DepartmentID = departmentID;
END$$

-- The department's hours on that weekday, and whether the date is one of its holidays.
CREATE OR REPLACE PROCEDURE GetHoursByDate(IN date DATE, IN displayName VARCHAR(100), IN serviceType VARCHAR(50))
BEGIN
  DECLARE holiday BOOLEAN DEFAULT FALSE;
  SET holiday = EXISTS (SELECT 1 FROM DepartmentHoliday h JOIN Department d ON d.DepartmentID = h.DepartmentID
    WHERE d.DisplayName = displayName AND h.HolidayDate = date);
  SELECT ELT(DAYOFWEEK(date), d.SundayStartTime, d.MondayStartTime, d.TuesdayStartTime, d.WednesdayStartTime,
      d.ThursdayStartTime, d.FridayStartTime, d.SaturdayStartTime) AS StartTime,
    ELT(DAYOFWEEK(date), d.SundayEndTime, d.MondayEndTime, d.TuesdayEndTime, d.WednesdayEndTime,
      d.ThursdayEndTime, d.FridayEndTime, d.SaturdayEndTime) AS EndTime,
    holiday AS HolidayYN
  FROM Department d
  JOIN DepartmentServiceType ds ON ds.DepartmentID = d.DepartmentID
  JOIN ServiceType s ON s.ServiceTypeID = ds.ServiceTypeID
  WHERE d.DisplayName = displayName AND s.Description = serviceType;
END$$

CREATE OR REPLACE PROCEDURE DepartmentDeleteUsers(IN userID INT)
BEGIN
  DELETE FROM UserDepartment WHERE UserDepartment.UserID = userID;
END$$

-- -101: no such department.
CREATE OR REPLACE PROCEDURE DepartmentUpdateUsers(IN departmentID INT, IN userID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  IF NOT EXISTS (SELECT 1 FROM Department d WHERE d.DepartmentID = departmentID) THEN
    SET RETURN_VALUE = -101; LEAVE proc;
  END IF;
  SET RETURN_VALUE = 0;
  INSERT IGNORE INTO UserDepartment (UserID, DepartmentID) VALUES (userID, departmentID);
END$$
DELIMITER ;
