-- Part 010 (Norbevik.Core.Inspector): inspectors per service type. HostPassword and Pin hold the text the code encrypts.
CREATE OR REPLACE TABLE Inspector (
  InspectorID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ServiceType VARCHAR(50) NOT NULL,
  LastName VARCHAR(50) NOT NULL,
  FirstName VARCHAR(50) NOT NULL,
  Initials VARCHAR(10) NOT NULL,
  HostUserID VARCHAR(50) NOT NULL,
  HostPassword VARCHAR(100) NULL,
  Pin VARCHAR(100) NULL
);

DELIMITER $$

-- -104: the last name is taken in this service type; -105: the PIN is taken in this service type.
CREATE OR REPLACE PROCEDURE InspectorAddItem(IN inspectorID INT, IN serviceType VARCHAR(50), IN lastName VARCHAR(100),
  IN firstName VARCHAR(50), IN initials VARCHAR(10), IN hostUserID VARCHAR(50), IN hostPassword VARCHAR(100),
  IN pin VARCHAR(100), OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = 0;
  IF EXISTS (SELECT 1 FROM Inspector i WHERE i.ServiceType = serviceType AND i.LastName = lastName) THEN
    SET RETURN_VALUE = -104;
  ELSEIF EXISTS (SELECT 1 FROM Inspector i WHERE i.ServiceType = serviceType AND i.Pin = pin) THEN
    SET RETURN_VALUE = -105;
  ELSE
    INSERT INTO Inspector (ServiceType, LastName, FirstName, Initials, HostUserID, HostPassword, Pin)
    VALUES (serviceType, lastName, firstName, initials, hostUserID, hostPassword, pin);
  END IF;
END$$

CREATE OR REPLACE PROCEDURE InspectorGetItems(IN serviceType VARCHAR(50))
BEGIN
  SELECT i.InspectorID, i.LastName, i.FirstName, i.Initials, i.HostUserID, i.HostPassword, i.Pin
  FROM Inspector i WHERE i.ServiceType = serviceType ORDER BY i.InspectorID;
END$$

CREATE OR REPLACE PROCEDURE InspectorDeleteItem(IN inspectorID INT)
BEGIN
  DELETE FROM Inspector WHERE Inspector.InspectorID = inspectorID;
END$$

DELIMITER ;
