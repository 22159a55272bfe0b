-- Part 014 (PaymentLog): the payment log and its procedures. Service types come from ServiceType (000_common.sql);
-- portals from LogPaymentPortal (PortalID, PortalDesc), seeded with the portal names a caller sends.
CREATE OR REPLACE TABLE LogPaymentPortal (
  PortalID INT AUTO_INCREMENT PRIMARY KEY,
  PortalDesc VARCHAR(50) NOT NULL UNIQUE
);
INSERT IGNORE INTO LogPaymentPortal (PortalDesc) VALUES ('IVR'), ('Web');

CREATE OR REPLACE TABLE LogPayment (
  LogPaymentID INT AUTO_INCREMENT PRIMARY KEY,
  TransactionID INT NOT NULL,
  SessionID INT NOT NULL,
  ServiceTypeID INT NOT NULL,
  PortalID INT NOT NULL,
  ConfirmationNo VARCHAR(50),
  ProcessStep VARCHAR(50),
  PaymentType VARCHAR(50),
  HostAcctNo VARCHAR(50),
  BankAcctNo VARCHAR(50),
  ExpDate VARCHAR(10),
  CheckNo VARCHAR(20),
  Info1 VARCHAR(255),
  Info2 VARCHAR(255),
  Amount DECIMAL(19,4) NOT NULL,
  Surcharge DECIMAL(19,4) NOT NULL,
  Total DECIMAL(19,4) NOT NULL,
  VeriSignResult VARCHAR(50),
  ProcessorResult VARCHAR(255),
  ApprovalCode VARCHAR(50),
  ProcessorRecNo VARCHAR(50),
  ProcessorAppr TINYINT(1) NOT NULL DEFAULT 0,
  HostResponse VARCHAR(255),
  HostAppr TINYINT(1) NOT NULL DEFAULT 0,
  Exported TINYINT(1) NOT NULL DEFAULT 0,
  ExportDate DATETIME NULL,
  InsertDate DATETIME NOT NULL
);

-- The payment columns the callers read, for one WHERE clause each.
CREATE OR REPLACE VIEW LogPaymentView AS
  SELECT p.LogPaymentID, p.TransactionID, p.SessionID, p.ServiceTypeID, s.Description AS ServiceDesc, p.PortalID,
    o.PortalDesc, p.ConfirmationNo, p.ProcessStep, p.PaymentType, p.HostAcctNo, p.BankAcctNo, p.ExpDate, p.CheckNo,
    p.Info1, p.Info2, p.Amount, p.Surcharge, p.Total, p.VeriSignResult, p.ProcessorResult, p.ApprovalCode,
    p.ProcessorRecNo, p.ProcessorAppr, p.HostResponse, p.HostAppr, p.Exported, p.ExportDate, p.InsertDate
  FROM LogPayment p JOIN ServiceType s ON s.ServiceTypeID = p.ServiceTypeID
    JOIN LogPaymentPortal o ON o.PortalID = p.PortalID;

DELIMITER $$
-- 0 ok; -120 same transaction, confirmation number and service type already logged; -105 unknown service type;
-- -104 unknown portal or no payment type; -101 insert failed.
CREATE OR REPLACE PROCEDURE LogPaymentAddItem(IN transactionID INT, IN sessionID INT, IN confirmationNo VARCHAR(50),
  IN serviceType VARCHAR(50), IN portalType VARCHAR(50), IN processStep VARCHAR(50), IN paymentType VARCHAR(50),
  IN hostAcctNo VARCHAR(50), IN bankAcctNo VARCHAR(50), IN expDate VARCHAR(10), IN checkNo VARCHAR(20),
  IN info1 VARCHAR(255), IN info2 VARCHAR(255), IN amount DECIMAL(19,4), IN surcharge DECIMAL(19,4),
  IN total DECIMAL(19,4), OUT LogPaymentID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE sID INT DEFAULT NULL;
  DECLARE pID INT DEFAULT NULL;
  DECLARE EXIT HANDLER FOR SQLEXCEPTION SET RETURN_VALUE = -101;
  SET LogPaymentID = 0;
  SELECT s.ServiceTypeID INTO sID FROM ServiceType s WHERE s.Description = serviceType;
  IF sID IS NULL THEN SET RETURN_VALUE = -105; LEAVE proc; END IF;
  SELECT o.PortalID INTO pID FROM LogPaymentPortal o WHERE o.PortalDesc = portalType;
  IF pID IS NULL OR IFNULL(paymentType, '') = '' THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM LogPayment p WHERE p.TransactionID = transactionID
             AND p.ConfirmationNo <=> confirmationNo AND p.ServiceTypeID = sID) THEN
    SET RETURN_VALUE = -120; LEAVE proc;
  END IF;
  INSERT INTO LogPayment (TransactionID, SessionID, ServiceTypeID, PortalID, ConfirmationNo, ProcessStep, PaymentType,
    HostAcctNo, BankAcctNo, ExpDate, CheckNo, Info1, Info2, Amount, Surcharge, Total, InsertDate)
  VALUES (transactionID, sessionID, sID, pID, confirmationNo, processStep, paymentType, hostAcctNo, bankAcctNo,
    expDate, checkNo, info1, info2, amount, surcharge, total, NOW());
  SET LogPaymentID = LAST_INSERT_ID();
  SET RETURN_VALUE = 0;
END$$

-- Updates: a NULL (not sent) keeps the stored value. 0 ok; -121 no such row; -104 no process step; -102 failed.
CREATE OR REPLACE PROCEDURE LogPaymentUpdateProcItem(IN logPaymentID INT, IN processStep VARCHAR(50),
  IN veriSignResult VARCHAR(50), IN processorResult VARCHAR(255), IN approvalCode VARCHAR(50),
  IN processorRecNo VARCHAR(50), IN processorApproved BIT, IN hostResponse VARCHAR(255), IN hostApproved BIT,
  OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE EXIT HANDLER FOR SQLEXCEPTION SET RETURN_VALUE = -102;
  IF IFNULL(processStep, '') = '' THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM LogPayment p WHERE p.LogPaymentID = logPaymentID) THEN
    SET RETURN_VALUE = -121; LEAVE proc;
  END IF;
  UPDATE LogPayment p SET p.ProcessStep = processStep,
    p.VeriSignResult = IFNULL(veriSignResult, p.VeriSignResult),
    p.ProcessorResult = IFNULL(processorResult, p.ProcessorResult),
    p.ApprovalCode = IFNULL(approvalCode, p.ApprovalCode),
    p.ProcessorRecNo = IFNULL(processorRecNo, p.ProcessorRecNo),
    p.ProcessorAppr = IFNULL(processorApproved, p.ProcessorAppr),
    p.HostResponse = IFNULL(hostResponse, p.HostResponse),
    p.HostAppr = IFNULL(hostApproved, p.HostAppr)
  WHERE p.LogPaymentID = logPaymentID;
  SET RETURN_VALUE = 0;
END$$

CREATE OR REPLACE PROCEDURE LogPaymentUpdateHostItem(IN logPaymentID INT, IN processStep VARCHAR(50),
  IN hostResponse VARCHAR(255), IN hostApproved BIT, OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE EXIT HANDLER FOR SQLEXCEPTION SET RETURN_VALUE = -102;
  IF IFNULL(processStep, '') = '' THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM LogPayment p WHERE p.LogPaymentID = logPaymentID) THEN
    SET RETURN_VALUE = -121; LEAVE proc;
  END IF;
  UPDATE LogPayment p SET p.ProcessStep = processStep, p.HostResponse = IFNULL(hostResponse, p.HostResponse),
    p.HostAppr = IFNULL(hostApproved, p.HostAppr)
  WHERE p.LogPaymentID = logPaymentID;
  SET RETURN_VALUE = 0;
END$$

-- Sets Exported and stamps ExportDate (cleared with the flag). 0 ok; -121 no such row; -102 failed.
CREATE OR REPLACE PROCEDURE LogPaymentUpdateExport(IN logPaymentID INT, IN exportedFlag BIT, OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE EXIT HANDLER FOR SQLEXCEPTION SET RETURN_VALUE = -102;
  IF NOT EXISTS (SELECT 1 FROM LogPayment p WHERE p.LogPaymentID = logPaymentID) THEN
    SET RETURN_VALUE = -121; LEAVE proc;
  END IF;
  UPDATE LogPayment p SET p.Exported = IFNULL(exportedFlag, 0),
    p.ExportDate = IF(IFNULL(exportedFlag, 0) = 1, NOW(), NULL)
  WHERE p.LogPaymentID = logPaymentID;
  SET RETURN_VALUE = 0;
END$$

-- Reads: payments inserted between the two dates (inclusive), of one payment type ("" or NULL = any).
-- 0 ok; -111 no rows; -104 start after end.
CREATE OR REPLACE PROCEDURE LogPaymentGetList(IN startDateTime DATETIME, IN endDateTime DATETIME,
  IN paymentType VARCHAR(50), OUT RETURN_VALUE INT)
proc: BEGIN
  IF startDateTime > endDateTime THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  SELECT v.* FROM LogPaymentView v WHERE v.InsertDate BETWEEN startDateTime AND endDateTime
    AND (IFNULL(paymentType, '') = '' OR v.PaymentType = paymentType) ORDER BY v.LogPaymentID;
  SET RETURN_VALUE = IF(FOUND_ROWS() = 0, -111, 0);
END$$

-- As LogPaymentGetList, optionally not yet exported only; with updateFlag the rows read are then flagged exported.
CREATE OR REPLACE PROCEDURE LogPaymentExportList(IN startDateTime DATETIME, IN endDateTime DATETIME,
  IN notExportedOnly BIT, IN paymentType VARCHAR(50), IN updateFlag BIT, OUT RETURN_VALUE INT)
proc: BEGIN
  DECLARE nFound INT;
  IF startDateTime > endDateTime THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  SELECT v.* FROM LogPaymentView v WHERE v.InsertDate BETWEEN startDateTime AND endDateTime
    AND (IFNULL(paymentType, '') = '' OR v.PaymentType = paymentType)
    AND (IFNULL(notExportedOnly, 0) = 0 OR v.Exported = 0) ORDER BY v.LogPaymentID;
  SET nFound = FOUND_ROWS();
  IF IFNULL(updateFlag, 0) = 1 THEN
    UPDATE LogPayment p SET p.Exported = 1, p.ExportDate = NOW()
    WHERE p.InsertDate BETWEEN startDateTime AND endDateTime
      AND (IFNULL(paymentType, '') = '' OR p.PaymentType = paymentType)
      AND (IFNULL(notExportedOnly, 0) = 0 OR p.Exported = 0);
  END IF;
  SET RETURN_VALUE = IF(nFound = 0, -111, 0);
END$$

-- 0 ok; -104 no id; -111 no such row.
CREATE OR REPLACE PROCEDURE LogPaymentGetItem(IN logPaymentID INT, OUT RETURN_VALUE INT)
proc: BEGIN
  IF IFNULL(logPaymentID, 0) <= 0 THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  SELECT v.* FROM LogPaymentView v WHERE v.LogPaymentID = logPaymentID;
  SET RETURN_VALUE = IF(FOUND_ROWS() = 0, -111, 0);
END$$

-- An account's payments between the two dates, host-approved only on request. 0 ok; -104 no account; -111 no rows.
CREATE OR REPLACE PROCEDURE LogPaymentGetAcctPayments(IN hostAcctNo VARCHAR(50), IN startDateTime DATETIME,
  IN endDateTime DATETIME, IN hostApprovedOnly BIT, OUT RETURN_VALUE INT)
proc: BEGIN
  IF IFNULL(hostAcctNo, '') = '' THEN SET RETURN_VALUE = -104; LEAVE proc; END IF;
  SELECT p.Amount, p.Surcharge, p.Total FROM LogPayment p WHERE p.HostAcctNo = hostAcctNo
    AND p.InsertDate BETWEEN startDateTime AND endDateTime AND (IFNULL(hostApprovedOnly, 0) = 0 OR p.HostAppr = 1);
  SET RETURN_VALUE = IF(FOUND_ROWS() = 0, -111, 0);
END$$
DELIMITER ;
