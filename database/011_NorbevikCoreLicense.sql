-- Part 011 (Norbevik.Core.License): the licence tables and the procedures LicenseMain calls.
-- No licence rows are shipped: the tables are created empty, so the check refuses (LicenseNotImported).

CREATE OR REPLACE TABLE License (
  LicenseID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CheckSum VARCHAR(100) NOT NULL,
  ActiveYN TINYINT(1) NOT NULL DEFAULT 1
);

CREATE OR REPLACE TABLE LicenseMachine (
  LicenseID INT NOT NULL,
  MachineName VARCHAR(100) NOT NULL,
  PortCount SMALLINT NULL
);

CREATE OR REPLACE TABLE LicensePortal (
  LicenseID INT NOT NULL,
  MachineName VARCHAR(100) NOT NULL,
  PortalName VARCHAR(100) NOT NULL
);

CREATE OR REPLACE TABLE LicenseServiceType (
  LicenseID INT NOT NULL,
  MachineName VARCHAR(100) NOT NULL,
  PortalName VARCHAR(100) NOT NULL,
  ServiceType VARCHAR(50) NOT NULL,
  ServiceTypeDisplayName VARCHAR(100) NOT NULL,
  PortCount SMALLINT NOT NULL DEFAULT 0,
  MultiDepartmentYN TINYINT(1) NOT NULL DEFAULT 0
);

-- Service-type properties are kept per licence and service type.
CREATE OR REPLACE TABLE LicenseServiceTypeProperty (
  LicenseID INT NOT NULL,
  ServiceType VARCHAR(50) NOT NULL,
  DataName VARCHAR(100) NOT NULL,
  DataValue VARCHAR(255) NOT NULL
);

CREATE OR REPLACE TABLE LicenseModule (
  LicensedModuleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  LicenseID INT NOT NULL,
  MachineName VARCHAR(100) NOT NULL,
  PortalName VARCHAR(100) NOT NULL,
  ServiceType VARCHAR(50) NOT NULL,
  ModuleName VARCHAR(100) NOT NULL,
  AdminYN TINYINT(1) NOT NULL DEFAULT 0,
  AdminGroupID SMALLINT NOT NULL DEFAULT 0,
  PanelID VARCHAR(100) NOT NULL DEFAULT ''
);

CREATE OR REPLACE TABLE LicenseModuleProperty (
  LicensedModuleID INT NOT NULL,
  DataName VARCHAR(100) NOT NULL,
  DataValue VARCHAR(255) NOT NULL,
  UNIQUE KEY (LicensedModuleID, DataName)
);

DELIMITER $$

-- licenseID 0 = the newest active licence. The flags choose what is returned:
-- machines only: T0 the licence (CheckSum), T1 its machines; + portals: T0 portals;
-- + service types: T0 service types, T1 their properties; + modules: T0 modules, T1 their properties.
CREATE OR REPLACE PROCEDURE LicenseGetItem(
  IN licenseID INT, IN licensedMachinesYN INT, IN licensedPortalsYN INT,
  IN licensedServiceTypesYN INT, IN licensedModulesYN INT)
BEGIN
  DECLARE id INT;
  IF licenseID = 0 THEN
    SELECT MAX(l.LicenseID) INTO id FROM License l WHERE l.ActiveYN = 1;
  ELSE
    SELECT l.LicenseID INTO id FROM License l WHERE l.LicenseID = licenseID AND l.ActiveYN = 1;
  END IF;
  IF licensedModulesYN = 1 THEN
    SELECT m.LicensedModuleID, m.MachineName, m.PortalName, m.ServiceType, m.ModuleName, m.AdminYN,
           m.AdminGroupID, m.PanelID,
           (SELECT COUNT(*) FROM LicenseModuleProperty p WHERE p.LicensedModuleID = m.LicensedModuleID) AS Properties
      FROM LicenseModule m WHERE m.LicenseID = id;
    SELECT p.LicensedModuleID, m.ServiceType AS Description, p.DataName, p.DataValue
      FROM LicenseModuleProperty p JOIN LicenseModule m ON m.LicensedModuleID = p.LicensedModuleID
     WHERE m.LicenseID = id;
  ELSEIF licensedServiceTypesYN = 1 THEN
    SELECT s.MachineName, s.PortalName, s.ServiceType, s.ServiceTypeDisplayName, s.PortCount, s.MultiDepartmentYN,
           (SELECT COUNT(*) FROM LicenseServiceTypeProperty p
             WHERE p.LicenseID = s.LicenseID AND p.ServiceType = s.ServiceType) AS Properties
      FROM LicenseServiceType s WHERE s.LicenseID = id;
    SELECT p.ServiceType, p.DataName, p.DataValue FROM LicenseServiceTypeProperty p WHERE p.LicenseID = id;
  ELSEIF licensedPortalsYN = 1 THEN
    SELECT p.MachineName, p.PortalName FROM LicensePortal p WHERE p.LicenseID = id;
  ELSE
    SELECT l.LicenseID, l.CheckSum FROM License l WHERE l.LicenseID = id;
    SELECT m.MachineName, m.PortCount FROM LicenseMachine m WHERE m.LicenseID = id;
  END IF;
END$$

-- Clears the licence's active flag; an unknown licence gives -1.
CREATE OR REPLACE PROCEDURE DisableLicense(IN licenseID INT, OUT RETURN_VALUE INT)
BEGIN
  SET RETURN_VALUE = IF(EXISTS(SELECT 1 FROM License l WHERE l.LicenseID = licenseID), 0, -1);
  UPDATE License l SET l.ActiveYN = 0 WHERE l.LicenseID = licenseID;
END$$

DELIMITER ;
