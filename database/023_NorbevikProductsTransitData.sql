-- Part 023 (TransitData): routes, stops, route stops, service levels and departures loaded from the transit feeds.
CREATE OR REPLACE TABLE TransitRoutes (
  RouteID INT AUTO_INCREMENT PRIMARY KEY,
  RouteNumber INT NOT NULL,
  ShortName VARCHAR(50) NULL,
  LongName VARCHAR(255) NULL,
  RouteType VARCHAR(50) NULL,
  TrolleyYN BIT NOT NULL DEFAULT 0,
  RouteMessageActiveYN BIT NOT NULL DEFAULT 0,
  DeleteDate DATETIME NULL
);

CREATE OR REPLACE TABLE TransitDataDiff (
  RouteNumber INT NOT NULL
);

CREATE OR REPLACE TABLE TransitStops (
  StopID INT PRIMARY KEY,
  Name VARCHAR(255) NULL,
  Description VARCHAR(255) NULL,
  Latitude DOUBLE NULL,
  Longitude DOUBLE NULL,
  DeleteDate DATETIME NULL
);

CREATE OR REPLACE TABLE TransitRouteStops (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  RouteNumber INT NOT NULL,
  StopID INT NOT NULL,
  StopSequence INT NOT NULL,
  Directional VARCHAR(50) NULL,
  PublishedYN INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE TransitRouteStopDirections (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  RouteNumber INT NOT NULL,
  StopID INT NOT NULL,
  Direction VARCHAR(50) NULL,
  ServiceLevelID INT NOT NULL,
  ServiceLevelDescription VARCHAR(255) NULL,
  TimePoint INT NOT NULL DEFAULT 0,
  StopOrder INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE TransitDepartures (
  StopID INT NOT NULL,
  RouteNumber INT NOT NULL,
  Direction VARCHAR(50) NULL,
  EstimatedTime1 VARCHAR(20) NULL,
  EstimatedTime2 VARCHAR(20) NULL,
  EstimatedTime3 VARCHAR(20) NULL,
  ScheduledTime1 VARCHAR(20) NULL,
  ScheduledTime2 VARCHAR(20) NULL,
  ScheduledTime3 VARCHAR(20) NULL,
  DeleteDate DATETIME NULL
);

CREATE OR REPLACE TABLE TransitServiceDates (
  ServiceLevelID INT NOT NULL,
  ServiceDate DATE NOT NULL
);

DELIMITER $$
-- routeNumber 0 (not sent): every route not deleted.
CREATE OR REPLACE PROCEDURE TransitGetRoutes(IN routeNumber INT)
BEGIN
  SELECT r.RouteID, r.RouteNumber, r.ShortName, r.LongName, r.RouteType, r.TrolleyYN, r.RouteMessageActiveYN
  FROM TransitRoutes r
  WHERE r.DeleteDate IS NULL AND (routeNumber = 0 OR r.RouteNumber = routeNumber)
  ORDER BY r.RouteNumber;
END$$

-- Check only: -112 when the stop ID is unknown, nothing written. Otherwise add the stop or update it.
CREATE OR REPLACE PROCEDURE TransitStopAddItem(IN name VARCHAR(255), IN Description VARCHAR(255), IN stopID INT,
  IN Latitude DOUBLE, IN Longitude DOUBLE, IN DataCheckOnly BIT, OUT RETURN_VALUE INT)
proc: BEGIN
  SET RETURN_VALUE = 0;
  IF DataCheckOnly = 1 THEN
    IF NOT EXISTS (SELECT 1 FROM TransitStops s WHERE s.StopID = stopID) THEN SET RETURN_VALUE = -112; END IF;
    LEAVE proc;
  END IF;
  INSERT INTO TransitStops (StopID, Name, Description, Latitude, Longitude)
  VALUES (stopID, name, Description, Latitude, Longitude)
  ON DUPLICATE KEY UPDATE Name = VALUES(Name), Description = VALUES(Description),
    Latitude = VALUES(Latitude), Longitude = VALUES(Longitude);
END$$

CREATE OR REPLACE PROCEDURE TransitRouteStopAddItem(IN routeNumber INT, IN stopID INT, IN stopSequence INT,
  IN directional VARCHAR(50))
BEGIN
  INSERT INTO TransitRouteStops (RouteNumber, StopID, StopSequence, Directional)
  VALUES (routeNumber, stopID, stopSequence, directional);
END$$

CREATE OR REPLACE PROCEDURE TransitRouteEditItem(IN routeID INT, IN routeMessageActiveYN BIT, IN trolleyYN BIT,
  IN routeType VARCHAR(50))
BEGIN
  UPDATE TransitRoutes r SET r.RouteMessageActiveYN = routeMessageActiveYN, r.TrolleyYN = trolleyYN,
    r.RouteType = routeType
  WHERE r.RouteID = routeID;
END$$

-- serviceDate is the caller's text, yyyy-MM-dd or M/d/yyyy; serviceLevelID 0 when no level has that date.
CREATE OR REPLACE PROCEDURE TransitGetServiceLevel(IN serviceDate VARCHAR(30), OUT serviceLevelID INT)
BEGIN
  DECLARE d DATE DEFAULT NULL;
  DECLARE CONTINUE HANDLER FOR SQLEXCEPTION SET d = NULL;
  SET d = IF(serviceDate LIKE '%/%/%', STR_TO_DATE(SUBSTRING_INDEX(serviceDate, ' ', 1), '%c/%e/%Y'),
    STR_TO_DATE(LEFT(serviceDate, 10), '%Y-%m-%d'));
  SET serviceLevelID = IFNULL((SELECT MIN(t.ServiceLevelID) FROM TransitServiceDates t WHERE t.ServiceDate = d), 0);
END$$
DELIMITER ;

INSERT IGNORE INTO ServiceType (Description, SystemYN) VALUES ('Transit', 0);
