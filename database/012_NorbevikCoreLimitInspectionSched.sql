-- Part 012 (LimitInspectionScheduling): inspection groups with a default daily limit, and per-day overrides.
-- Dates arrive as text in the caller's culture and are converted by the stand-in; overrides are kept by day.
-- Return codes: -101 group name empty or already used by another group, -102 unknown group.
CREATE OR REPLACE TABLE LimitInspectionGroup (
  LimitInspectionGroupID INT AUTO_INCREMENT PRIMARY KEY,
  GroupName VARCHAR(100) NOT NULL UNIQUE,
  InspectionLimit INT NOT NULL,
  GroupData TEXT NOT NULL
);

CREATE OR REPLACE TABLE LimitInspectionOverride (
  LimitInspectionGroupID INT NOT NULL,
  OverrideDate DATE NOT NULL,
  InspectionLimit INT NOT NULL,
  PRIMARY KEY (LimitInspectionGroupID, OverrideDate)
);

DELIMITER $$
CREATE OR REPLACE PROCEDURE LimitInspectionGetGroups()
BEGIN
  SELECT g.LimitInspectionGroupID, g.GroupName, g.InspectionLimit, g.GroupData
  FROM LimitInspectionGroup g ORDER BY g.GroupName;
END$$

CREATE OR REPLACE PROCEDURE LimitInspectionGetSingleGroup(IN InspectionGroup VARCHAR(100))
BEGIN
  SELECT g.LimitInspectionGroupID, g.GroupName, g.InspectionLimit, g.GroupData
  FROM LimitInspectionGroup g WHERE g.GroupName = InspectionGroup;
END$$

-- The permit types of 001's code rows that are not deleted.
CREATE OR REPLACE PROCEDURE CodeGetDistinctPermitTypes()
BEGIN
  SELECT DISTINCT c.PermitType FROM Codes c WHERE c.DeleteDate IS NULL ORDER BY c.PermitType;
END$$

-- GroupID 0 (or unknown) adds a group; an existing GroupID is updated.
CREATE OR REPLACE PROCEDURE LimitInspectionAddGroup(IN GroupID INT, IN GroupName VARCHAR(100), IN GroupData TEXT,
  IN DefaultCount INT, OUT RETURN_VALUE INT)
BEGIN
  IF IFNULL(GroupName, '') = '' OR EXISTS (SELECT 1 FROM LimitInspectionGroup g
      WHERE g.GroupName = GroupName AND g.LimitInspectionGroupID <> GroupID) THEN
    SET RETURN_VALUE = -101;
  ELSEIF EXISTS (SELECT 1 FROM LimitInspectionGroup g WHERE g.LimitInspectionGroupID = GroupID) THEN
    UPDATE LimitInspectionGroup g SET g.GroupName = GroupName, g.GroupData = IFNULL(GroupData, ''),
      g.InspectionLimit = DefaultCount
    WHERE g.LimitInspectionGroupID = GroupID;
    SET RETURN_VALUE = 0;
  ELSE
    INSERT INTO LimitInspectionGroup (GroupName, InspectionLimit, GroupData)
    VALUES (GroupName, DefaultCount, IFNULL(GroupData, ''));
    SET RETURN_VALUE = 0;
  END IF;
END$$

CREATE OR REPLACE PROCEDURE LimitInspectionDeleteGroup(IN GroupID INT)
BEGIN
  DELETE FROM LimitInspectionOverride WHERE LimitInspectionOverride.LimitInspectionGroupID = GroupID;
  DELETE FROM LimitInspectionGroup WHERE LimitInspectionGroup.LimitInspectionGroupID = GroupID;
END$$

CREATE OR REPLACE PROCEDURE LimitInspectionGetOverride(IN OverrideDate DATE)
BEGIN
  SELECT g.LimitInspectionGroupID, g.GroupName, g.GroupData, o.InspectionLimit
  FROM LimitInspectionOverride o JOIN LimitInspectionGroup g ON g.LimitInspectionGroupID = o.LimitInspectionGroupID
  WHERE o.OverrideDate = OverrideDate ORDER BY g.GroupName;
END$$

CREATE OR REPLACE PROCEDURE LimitInspectionGetSingleOverride(IN OverrideDate DATE, IN InspectionGroup VARCHAR(100))
BEGIN
  SELECT g.LimitInspectionGroupID, g.GroupName, g.GroupData, o.InspectionLimit
  FROM LimitInspectionOverride o JOIN LimitInspectionGroup g ON g.LimitInspectionGroupID = o.LimitInspectionGroupID
  WHERE o.OverrideDate = OverrideDate AND g.GroupName = InspectionGroup;
END$$

-- Sets the limit of a group on the day of OverrideDate (any time part is dropped).
CREATE OR REPLACE PROCEDURE LimitInspectionAddOverride(IN GroupID INT, IN OverrideDate DATETIME, IN `Limit` INT,
  OUT RETURN_VALUE INT)
BEGIN
  IF NOT EXISTS (SELECT 1 FROM LimitInspectionGroup g WHERE g.LimitInspectionGroupID = GroupID) THEN
    SET RETURN_VALUE = -102;
  ELSE
    INSERT INTO LimitInspectionOverride (LimitInspectionGroupID, OverrideDate, InspectionLimit)
    VALUES (GroupID, DATE(OverrideDate), `Limit`)
    ON DUPLICATE KEY UPDATE LimitInspectionOverride.InspectionLimit = `Limit`;
    SET RETURN_VALUE = 0;
  END IF;
END$$

-- Removes every override on the day of `Date`.
CREATE OR REPLACE PROCEDURE LimitInspectionDeleteOverride(IN `Date` DATETIME)
BEGIN
  DELETE FROM LimitInspectionOverride WHERE LimitInspectionOverride.OverrideDate = DATE(`Date`);
END$$
DELIMITER ;
