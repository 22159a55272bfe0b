-- Part 018 (Norbevik.Core.Security): users, groups, a user's group per service type, access control,
-- and the procedures AuthenticationMain and UserMain call. Passwords are stored as the code's own hash.

CREATE OR REPLACE TABLE SecurityGroup (
  GroupID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  GroupName VARCHAR(100) NOT NULL UNIQUE,
  Weight INT NOT NULL DEFAULT 0
);
-- The two groups UserMain.ResetPassword accepts as administrators.
INSERT IGNORE INTO SecurityGroup (GroupName) VALUES ('System Administrator'), ('Administrator');

CREATE OR REPLACE TABLE SecurityUser (
  UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  UserName VARCHAR(50) NOT NULL UNIQUE,
  Password VARCHAR(100) NOT NULL,
  XmlText TEXT NULL,
  GroupID INT NOT NULL DEFAULT 0,
  ActiveYN TINYINT(1) NOT NULL DEFAULT 1
);

-- The group a user has in one service type (ServiceType of 000_common.sql).
CREATE OR REPLACE TABLE SecurityUserServiceType (
  UserID INT NOT NULL,
  ServiceTypeID INT NOT NULL,
  GroupID INT NOT NULL,
  PRIMARY KEY (UserID, ServiceTypeID)
);

CREATE OR REPLACE TABLE AccessControl (
  AccessControlID INT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

DELIMITER $$

-- The active user with this name and password hash.
CREATE OR REPLACE PROCEDURE GetUser(IN userName VARCHAR(50), IN password VARCHAR(100))
BEGIN
  SELECT u.UserName, u.GroupID, u.UserID FROM SecurityUser u
   WHERE u.UserName = userName AND u.Password = password AND u.ActiveYN = 1;
END$$

-- userID given: that user with its group. Otherwise the user's group rows per service type.
CREATE OR REPLACE PROCEDURE UserGetItem(IN userID INT, IN userName VARCHAR(50), IN serviceType VARCHAR(50))
BEGIN
  IF userID <> 0 THEN
    SELECT u.UserID, u.UserName, u.GroupID, IFNULL(g.GroupName, '') AS GroupName
      FROM SecurityUser u LEFT JOIN SecurityGroup g ON g.GroupID = u.GroupID
     WHERE u.UserID = userID;
  ELSE
    SELECT u.UserID, u.UserName, s.Description AS ServiceType, g.GroupID, g.GroupName, g.Weight
      FROM SecurityUser u
      JOIN SecurityUserServiceType l ON l.UserID = u.UserID
      JOIN ServiceType s ON s.ServiceTypeID = l.ServiceTypeID
      JOIN SecurityGroup g ON g.GroupID = l.GroupID
     WHERE u.UserName = userName AND (IFNULL(serviceType, '') = '' OR s.Description = serviceType)
     ORDER BY g.Weight;
  END IF;
END$$

-- No user name: the groups (by name when given). A user name: that user's group.
CREATE OR REPLACE PROCEDURE UserGroupGetItem(IN groupName VARCHAR(100), IN userName VARCHAR(50))
BEGIN
  IF IFNULL(userName, '') = '' THEN
    SELECT g.GroupID, g.GroupName, g.Weight FROM SecurityGroup g
     WHERE IFNULL(groupName, '') = '' OR g.GroupName = groupName ORDER BY g.GroupName;
  ELSE
    SELECT g.GroupID, g.GroupName, g.Weight, u.UserName
      FROM SecurityUser u JOIN SecurityGroup g ON g.GroupID = u.GroupID
     WHERE u.UserName = userName AND (IFNULL(groupName, '') = '' OR g.GroupName = groupName);
  END IF;
END$$

CREATE OR REPLACE PROCEDURE AccessControlDeleteItem(IN accessControlID INT,
  OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  DELETE FROM AccessControl WHERE AccessControl.AccessControlID = accessControlID;
  IF ROW_COUNT() = 0 THEN
    SET RETURN_VALUE = -101, messageOut = 'Access control entry not found';
  ELSE
    SET RETURN_VALUE = 0, messageOut = '';
  END IF;
END$$

-- userID 0 adds a user and hands back its ID; otherwise updates name and XmlText (the password is kept).
CREATE OR REPLACE PROCEDURE UserAddItem(IN userName VARCHAR(50), IN password VARCHAR(100), IN xmlText TEXT,
  INOUT userID INT, OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  SET RETURN_VALUE = 0, messageOut = '';
  IF EXISTS (SELECT 1 FROM SecurityUser u WHERE u.UserName = userName AND u.UserID <> userID) THEN
    SET RETURN_VALUE = -104, messageOut = 'User already exists';
  ELSEIF userID = 0 THEN
    INSERT INTO SecurityUser (UserName, Password, XmlText) VALUES (userName, password, xmlText);
    SET userID = LAST_INSERT_ID();
  ELSEIF NOT EXISTS (SELECT 1 FROM SecurityUser u WHERE u.UserID = userID) THEN
    SET RETURN_VALUE = -103, messageOut = 'User not found';
  ELSE
    UPDATE SecurityUser u SET u.UserName = userName, u.XmlText = xmlText WHERE u.UserID = userID;
  END IF;
END$$

CREATE OR REPLACE PROCEDURE DisableUser(IN userName VARCHAR(50), OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  SET RETURN_VALUE = 0, messageOut = '';
  IF NOT EXISTS (SELECT 1 FROM SecurityUser u WHERE u.UserName = userName) THEN
    SET RETURN_VALUE = -103, messageOut = 'User not found';
  ELSE
    UPDATE SecurityUser u SET u.ActiveYN = 0 WHERE u.UserName = userName;
  END IF;
END$$

CREATE OR REPLACE PROCEDURE UserLoginUpdate(IN userName VARCHAR(50), IN password VARCHAR(100),
  OUT RETURN_VALUE INT, OUT messageOut VARCHAR(255))
BEGIN
  SET RETURN_VALUE = 0, messageOut = '';
  IF NOT EXISTS (SELECT 1 FROM SecurityUser u WHERE u.UserName = userName) THEN
    SET RETURN_VALUE = -103, messageOut = 'User not found';
  ELSE
    UPDATE SecurityUser u SET u.Password = password WHERE u.UserName = userName;
  END IF;
END$$

DELIMITER ;
