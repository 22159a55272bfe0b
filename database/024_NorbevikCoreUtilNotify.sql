-- Part 024 (UtilNotify): utility-inspection notifications. Every value is kept as text, as the callers compare it.
CREATE OR REPLACE TABLE UtilNotify (
  CallID INT AUTO_INCREMENT PRIMARY KEY,
  CallDate VARCHAR(50),
  Utility VARCHAR(100),
  DeliveryLocation VARCHAR(100),
  PermitNumber VARCHAR(50),
  InspectionType VARCHAR(100),
  InspectionDate VARCHAR(50),
  SiteAddress VARCHAR(255)
);

DELIMITER $$
-- CallID 0: a new record (-104 when the same five search values are stored already, -101 insert failed);
-- otherwise that call is rewritten (-102 no such call, -103 update failed).
CREATE OR REPLACE PROCEDURE UtilNotifyAddItem(IN CallDate VARCHAR(50), IN Utility VARCHAR(100),
  IN DeliveryLocation VARCHAR(100), IN PermitNumber VARCHAR(50), IN InspectionType VARCHAR(100),
  IN InspectionDate VARCHAR(50), IN SiteAddress VARCHAR(255), IN CallID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE failCode INT DEFAULT -101;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION SET RETURN_VALUE = failCode;
  IF IFNULL(CallID, 0) = 0 THEN
    IF EXISTS (SELECT 1 FROM UtilNotify u WHERE u.Utility = Utility AND u.DeliveryLocation = DeliveryLocation
               AND u.PermitNumber = PermitNumber AND u.InspectionType = InspectionType
               AND u.InspectionDate = InspectionDate) THEN
      SET RETURN_VALUE = -104; LEAVE proc;
    END IF;
    INSERT INTO UtilNotify (CallDate, Utility, DeliveryLocation, PermitNumber, InspectionType, InspectionDate, SiteAddress)
    VALUES (CallDate, Utility, DeliveryLocation, PermitNumber, InspectionType, InspectionDate, SiteAddress);
  ELSE
    IF NOT EXISTS (SELECT 1 FROM UtilNotify u WHERE u.CallID = CallID) THEN SET RETURN_VALUE = -102; LEAVE proc; END IF;
    SET failCode = -103;
    UPDATE UtilNotify u SET u.CallDate = CallDate, u.Utility = Utility, u.DeliveryLocation = DeliveryLocation,
      u.PermitNumber = PermitNumber, u.InspectionType = InspectionType, u.InspectionDate = InspectionDate,
      u.SiteAddress = SiteAddress
    WHERE u.CallID = CallID;
  END IF;
  SET RETURN_VALUE = 0;
END$$

-- -104 when a search value is empty.
CREATE OR REPLACE PROCEDURE UtilNotifyGetItem(IN Utility VARCHAR(100), IN DeliveryLocation VARCHAR(100),
  IN PermitNumber VARCHAR(50), IN InspectionType VARCHAR(100), IN InspectionDate VARCHAR(50), OUT RETURN_VALUE INT)
proc: BEGIN
  IF IFNULL(Utility, '') = '' OR IFNULL(DeliveryLocation, '') = '' OR IFNULL(PermitNumber, '') = ''
     OR IFNULL(InspectionType, '') = '' OR IFNULL(InspectionDate, '') = '' THEN
    SET RETURN_VALUE = -104; LEAVE proc;
  END IF;
  SELECT u.CallID, u.CallDate, u.Utility, u.DeliveryLocation, u.PermitNumber, u.InspectionType, u.InspectionDate,
    u.SiteAddress
  FROM UtilNotify u WHERE u.Utility = Utility AND u.DeliveryLocation = DeliveryLocation
    AND u.PermitNumber = PermitNumber AND u.InspectionType = InspectionType AND u.InspectionDate = InspectionDate
  ORDER BY u.CallID;
  SET RETURN_VALUE = 0;
END$$
DELIMITER ;
