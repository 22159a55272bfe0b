-- Part 017 (ReportDelivery): report catalogue, delivery schedules, delivery log, and the tables its raw SQL reads.
CREATE OR REPLACE TABLE Report (
  ReportID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(100) NOT NULL,
  ServiceType VARCHAR(50) NOT NULL,
  Description VARCHAR(255) NULL,
  SelectedServiceTypes TEXT NULL
);

CREATE OR REPLACE TABLE ReportDeliverySchedule (
  ReportDeliveryScheduleID INT AUTO_INCREMENT PRIMARY KEY,
  UserName VARCHAR(100) NOT NULL,
  ReportID INT NOT NULL,
  EmailAddress VARCHAR(255) NULL,
  MonthlyYN BIT NOT NULL DEFAULT 0,
  WeeklyYN BIT NOT NULL DEFAULT 0,
  ActiveYN BIT NOT NULL DEFAULT 1,
  DaysOfWeek VARCHAR(50) NULL,
  MiscParameters1 TEXT NULL,
  MiscParameters2 TEXT NULL,
  MiscParameters3 TEXT NULL
);

CREATE OR REPLACE TABLE ReportDelivered (
  ReportDeliveredID INT AUTO_INCREMENT PRIMARY KEY,
  ReportDeliveryScheduleID INT NOT NULL,
  EmailAddressList TEXT NULL,
  DeliveredDate DATETIME NOT NULL DEFAULT NOW()
);

-- PortalType comes from 002's file.
CREATE OR REPLACE TABLE SelectedServiceTypes (
  SelectedServiceTypes TEXT NULL
);

DELIMITER $$
-- Add (scheduleID names no row) or update (it does). -101 no user name, -110 unknown report,
-- -112 the user already has this report scheduled, -104 the schedule belongs to another user.
CREATE OR REPLACE PROCEDURE ReportDeliveryScheduleAddItem(IN userName VARCHAR(100), IN monthlyYN BIT, IN weeklyYN BIT,
  IN daysOfWeek VARCHAR(50), IN scheduleID INT, IN activeYN BIT, IN emailAddress VARCHAR(255), IN reportID INT,
  IN miscParameters1 TEXT, IN miscParameters2 TEXT, IN miscParameters3 TEXT, OUT RETURN_VALUE INT)
proc: BEGIN
  SET RETURN_VALUE = 0;
  IF NOT EXISTS (SELECT 1 FROM SecurityUser u WHERE u.UserName = userName) THEN SET RETURN_VALUE = -101; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM ReportDeliverySchedule s WHERE s.ReportDeliveryScheduleID = scheduleID) THEN
    IF NOT EXISTS (SELECT 1 FROM ReportDeliverySchedule s WHERE s.ReportDeliveryScheduleID = scheduleID
                   AND s.UserName = userName) THEN
      SET RETURN_VALUE = -104; LEAVE proc;
    END IF;
    UPDATE ReportDeliverySchedule s SET s.MonthlyYN = monthlyYN, s.WeeklyYN = weeklyYN, s.DaysOfWeek = daysOfWeek,
      s.ActiveYN = activeYN, s.EmailAddress = emailAddress, s.ReportID = reportID,
      s.MiscParameters1 = IFNULL(miscParameters1, s.MiscParameters1),
      s.MiscParameters2 = IFNULL(miscParameters2, s.MiscParameters2),
      s.MiscParameters3 = IFNULL(miscParameters3, s.MiscParameters3)
    WHERE s.ReportDeliveryScheduleID = scheduleID;
    LEAVE proc;
  END IF;
  IF NOT EXISTS (SELECT 1 FROM Report r WHERE r.ReportID = reportID) THEN SET RETURN_VALUE = -110; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM ReportDeliverySchedule s WHERE s.UserName = userName AND s.ReportID = reportID) THEN
    SET RETURN_VALUE = -112; LEAVE proc;
  END IF;
  INSERT INTO ReportDeliverySchedule (UserName, ReportID, EmailAddress, MonthlyYN, WeeklyYN, ActiveYN, DaysOfWeek,
    MiscParameters1, MiscParameters2, MiscParameters3)
  VALUES (userName, reportID, emailAddress, IFNULL(monthlyYN, 0), IFNULL(weeklyYN, 0), IFNULL(activeYN, 1), daysOfWeek,
    miscParameters1, miscParameters2, miscParameters3);
END$$

-- userID holds the user name. -110 no user name, -111 no such schedule for that user.
CREATE OR REPLACE PROCEDURE ReportDeliveryScheduleDisableItem(IN scheduleID INT, IN userID VARCHAR(100),
  OUT RETURN_VALUE INT)
proc: BEGIN
  SET RETURN_VALUE = 0;
  IF IFNULL(userID, '') = '' THEN SET RETURN_VALUE = -110; LEAVE proc; END IF;
  UPDATE ReportDeliverySchedule s SET s.ActiveYN = 0
  WHERE s.ReportDeliveryScheduleID = scheduleID AND s.UserName = userID;
  IF ROW_COUNT() = 0 THEN SET RETURN_VALUE = -111; END IF;
END$$

-- userID (the user name) is NULL when deleting by ID alone. -111 no such schedule.
CREATE OR REPLACE PROCEDURE ReportDeliveryScheduleDeleteItem(IN scheduleID INT, IN userID VARCHAR(100),
  OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  DELETE FROM ReportDeliverySchedule
  WHERE ReportDeliveryScheduleID = scheduleID AND (userID IS NULL OR UserName = userID);
  IF ROW_COUNT() = 0 THEN SET RETURN_VALUE = -111; END IF;
END$$

-- An empty or NULL reportName lists every report of the service type.
CREATE OR REPLACE PROCEDURE ReportGetItemByServiceType(IN serviceType VARCHAR(50), IN reportName VARCHAR(100))
BEGIN
  SELECT r.ReportID, r.Name, r.ServiceType, r.Description FROM Report r
  WHERE r.ServiceType = serviceType AND (IFNULL(reportName, '') = '' OR r.Name = reportName)
  ORDER BY r.Name;
END$$

-- userName NULL: all schedules; reportID 0: every report.
CREATE OR REPLACE PROCEDURE ReportDeliveryScheduleGetItem(IN userName VARCHAR(100), IN reportID INT)
BEGIN
  SELECT s.ReportDeliveryScheduleID, s.ReportID, s.UserName, s.EmailAddress, s.MonthlyYN, s.WeeklyYN, s.ActiveYN,
    s.DaysOfWeek, r.Name, r.ServiceType, r.Description, r.SelectedServiceTypes,
    s.MiscParameters1, s.MiscParameters2, s.MiscParameters3
  FROM ReportDeliverySchedule s INNER JOIN Report r ON r.ReportID = s.ReportID
  WHERE (userName IS NULL OR s.UserName = userName) AND (reportID = 0 OR s.ReportID = reportID)
  ORDER BY s.ReportDeliveryScheduleID;
END$$

CREATE OR REPLACE PROCEDURE ReportDeliveredAddItem(IN reportDeliveryScheduledID INT, IN emailAddressList TEXT)
BEGIN
  INSERT INTO ReportDelivered (ReportDeliveryScheduleID, EmailAddressList)
  VALUES (reportDeliveryScheduledID, emailAddressList);
END$$
DELIMITER ;
