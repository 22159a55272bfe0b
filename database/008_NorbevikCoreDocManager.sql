-- Part 008 (Norbevik.Core.DocManager): the document registry and the temporary file-name source.
CREATE OR REPLACE TABLE Documents (
  ServiceType VARCHAR(100) NOT NULL,
  DisplayName VARCHAR(100) NOT NULL,
  DocLanguage VARCHAR(50) NOT NULL,
  FileName VARCHAR(255) NOT NULL,
  FileExt VARCHAR(20) NOT NULL,
  PRIMARY KEY (ServiceType, DisplayName, DocLanguage)
);

-- Kept across reloads so that a name once handed out is not handed out again.
CREATE SEQUENCE IF NOT EXISTS UniqueFileNameSeq;

DELIMITER $$

CREATE OR REPLACE PROCEDURE DocumentsGetItem(IN serviceType VARCHAR(100), IN displayName VARCHAR(100),
  IN docLanguage VARCHAR(50))
BEGIN
  SELECT d.ServiceType, d.DisplayName, d.DocLanguage, d.FileName, d.FileExt FROM Documents d
   WHERE d.ServiceType = serviceType AND d.DisplayName = displayName AND d.DocLanguage = docLanguage;
END$$

-- Insert, or replace the file of the same (service type, display name, language).
CREATE OR REPLACE PROCEDURE DocumentsAddItem(IN serviceType VARCHAR(100), IN displayName VARCHAR(100),
  IN docLanguage VARCHAR(50), IN fileName VARCHAR(255), IN fileExt VARCHAR(20))
BEGIN
  INSERT INTO Documents (ServiceType, DisplayName, DocLanguage, FileName, FileExt)
  VALUES (serviceType, displayName, docLanguage, fileName, fileExt)
  ON DUPLICATE KEY UPDATE FileName = VALUES(FileName), FileExt = VALUES(FileExt);
END$$

CREATE OR REPLACE PROCEDURE DocumentsDeleteItem(IN serviceType VARCHAR(100), IN displayName VARCHAR(100),
  IN docLanguage VARCHAR(50))
BEGIN
  DELETE FROM Documents
   WHERE Documents.ServiceType = serviceType AND Documents.DisplayName = displayName
     AND Documents.DocLanguage = docLanguage;
END$$

CREATE OR REPLACE PROCEDURE DocumentsGetList(IN serviceType VARCHAR(100), IN docLanguage VARCHAR(50))
BEGIN
  SELECT d.ServiceType, d.DisplayName, d.DocLanguage, d.FileName, d.FileExt FROM Documents d
   WHERE d.ServiceType = serviceType AND d.DocLanguage = docLanguage ORDER BY d.DisplayName;
END$$

-- A new file-name stem on every call (column 0).
CREATE OR REPLACE PROCEDURE GetUniqueFileName()
BEGIN
  SELECT CONCAT('TMP', NEXTVAL(UniqueFileNameSeq)) AS UniqueFileName;
END$$

DELIMITER ;
