-- Part 005 (Customer): customers by account. Codes come back in RetVal (and, for a failed read, RETURN_VALUE).
CREATE OR REPLACE TABLE Customer (
  Account VARCHAR(50) PRIMARY KEY,
  CustomerPIN VARCHAR(20) NULL,
  POCode VARCHAR(20) NULL,
  POBox VARCHAR(20) NULL,
  CustomerPhone VARCHAR(30) NULL
);

DELIMITER $$
-- The record comes back as OUT parameters. -100: no account; -103: no such account (RETURN_VALUE -1).
CREATE OR REPLACE PROCEDURE CustomerGetItem(IN Account VARCHAR(50), OUT CustomerPIN VARCHAR(20),
  OUT POCode VARCHAR(20), OUT POBox VARCHAR(20), OUT CustomerPhone VARCHAR(30), OUT RetVal INT,
  OUT ErrMsg VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  SET RetVal = 0, ErrMsg = '', RETURN_VALUE = 0;
  IF IFNULL(Account, '') = '' THEN SET RetVal = -100, ErrMsg = 'Account required', RETURN_VALUE = -1; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM Customer c WHERE c.Account = Account) THEN
    SET RetVal = -103, ErrMsg = 'Account incorrect', RETURN_VALUE = -1; LEAVE proc;
  END IF;
  SELECT c.CustomerPIN, c.POCode, c.POBox, c.CustomerPhone INTO CustomerPIN, POCode, POBox, CustomerPhone
  FROM Customer c WHERE c.Account = Account;
END$$

-- Inserts a new account, updates a known one. -100: no account.
CREATE OR REPLACE PROCEDURE CustomerUpdateItem(IN Account VARCHAR(50), IN CustomerPIN VARCHAR(20),
  IN POCode VARCHAR(20), IN POBox VARCHAR(20), IN CustomerPhone VARCHAR(30), OUT RetVal INT,
  OUT ErrMsg VARCHAR(255), OUT RETURN_VALUE INT)
proc: BEGIN
  SET RetVal = 0, ErrMsg = '', RETURN_VALUE = 0;
  IF IFNULL(Account, '') = '' THEN SET RetVal = -100, ErrMsg = 'Account required'; LEAVE proc; END IF;
  IF EXISTS (SELECT 1 FROM Customer c WHERE c.Account = Account) THEN
    UPDATE Customer c SET c.CustomerPIN = CustomerPIN, c.POCode = POCode, c.POBox = POBox,
      c.CustomerPhone = CustomerPhone WHERE c.Account = Account;
  ELSE
    INSERT INTO Customer VALUES (Account, CustomerPIN, POCode, POBox, CustomerPhone);
  END IF;
END$$

-- -100: no account; -102: no such account.
CREATE OR REPLACE PROCEDURE CustomerDeleteItem(IN Account VARCHAR(50), OUT RetVal INT, OUT ErrMsg VARCHAR(255),
  OUT RETURN_VALUE INT)
proc: BEGIN
  SET RetVal = 0, ErrMsg = '', RETURN_VALUE = 0;
  IF IFNULL(Account, '') = '' THEN SET RetVal = -100, ErrMsg = 'Account required'; LEAVE proc; END IF;
  IF NOT EXISTS (SELECT 1 FROM Customer c WHERE c.Account = Account) THEN
    SET RetVal = -102, ErrMsg = 'Account incorrect'; LEAVE proc;
  END IF;
  DELETE FROM Customer WHERE Customer.Account = Account;
END$$
DELIMITER ;
