-- Part 009 (Norbevik.Tools): the billing log of templated mails.
INSERT IGNORE INTO ServiceType (Description, SystemYN) VALUES ('InlineEmailer', 0);

CREATE OR REPLACE TABLE InlineEmailLog (
  InlineEmailLogID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ServiceTypeID INT NOT NULL,
  InlineEmailType VARCHAR(100) NOT NULL,
  CustomerID VARCHAR(100) NOT NULL,
  Data1 VARCHAR(255) NULL, Data2 VARCHAR(255) NULL, Data3 VARCHAR(255) NULL, Data4 VARCHAR(255) NULL,
  Data5 VARCHAR(255) NULL, Data6 VARCHAR(255) NULL, Data7 VARCHAR(255) NULL, Data8 VARCHAR(255) NULL,
  Data9 VARCHAR(255) NULL, Data10 VARCHAR(255) NULL,
  LogDate DATETIME NOT NULL
);

DELIMITER $$

-- -101: no inline-e-mail type or customer ID; -102: unknown service type; -103: the insert failed.
CREATE OR REPLACE PROCEDURE LogInlineEmailAddItem(IN serviceType VARCHAR(100), IN inlineEmailType VARCHAR(255),
  IN customerID VARCHAR(100), IN data1 VARCHAR(255), IN data2 VARCHAR(255), IN data3 VARCHAR(255),
  IN data4 VARCHAR(255), IN data5 VARCHAR(255), IN data6 VARCHAR(255), IN data7 VARCHAR(255),
  IN data8 VARCHAR(255), IN data9 VARCHAR(255), IN data10 VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE stID INT DEFAULT NULL;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION SET RETURN_VALUE = -103;
  IF IFNULL(inlineEmailType, '') = '' OR IFNULL(customerID, '') = '' THEN
    SET RETURN_VALUE = -101;
    LEAVE proc;
  END IF;
  SELECT s.ServiceTypeID INTO stID FROM ServiceType s WHERE s.Description = serviceType;
  IF stID IS NULL THEN
    SET RETURN_VALUE = -102;
    LEAVE proc;
  END IF;
  INSERT INTO InlineEmailLog (ServiceTypeID, InlineEmailType, CustomerID, Data1, Data2, Data3, Data4, Data5,
                              Data6, Data7, Data8, Data9, Data10, LogDate)
  VALUES (stID, inlineEmailType, customerID, data1, data2, data3, data4, data5, data6, data7, data8, data9,
          data10, GetDate());
  SET RETURN_VALUE = 0;
END$$

DELIMITER ;
