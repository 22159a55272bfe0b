-- Shared by every part: the T-SQL GETDATE() that given SQL calls, HOST_NAME() (the client's machine, which the
-- SqlClient stand-in sets on opening), and the service types (006, 002, 015).
CREATE OR REPLACE FUNCTION GetDate() RETURNS DATETIME RETURN NOW();
CREATE OR REPLACE FUNCTION HOST_NAME() RETURNS VARCHAR(100) RETURN @HostName;

CREATE OR REPLACE TABLE ServiceType (
  ServiceTypeID INT AUTO_INCREMENT PRIMARY KEY,
  Description VARCHAR(50) NOT NULL UNIQUE,
  SystemYN BOOLEAN NOT NULL DEFAULT 0
);
INSERT INTO ServiceType (Description, SystemYN) VALUES ('Core', 1);

DELIMITER $$
CREATE OR REPLACE PROCEDURE ServiceTypeGetItem(IN serviceTypeID INT, IN description VARCHAR(50),
  IN excludeSystemServiceTypeYN INT, OUT RETURN_VALUE INT)
BEGIN
  SELECT s.ServiceTypeID, s.Description, s.SystemYN FROM ServiceType s
  WHERE (serviceTypeID = 0 OR s.ServiceTypeID = serviceTypeID)
    AND (IFNULL(description, '') = '' OR s.Description = description)
    AND (IFNULL(excludeSystemServiceTypeYN, 0) = 0 OR s.SystemYN = 0)
  ORDER BY s.Description;
  SET RETURN_VALUE = 0;
END$$
DELIMITER ;
