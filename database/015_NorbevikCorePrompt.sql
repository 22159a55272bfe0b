-- Part 015 (Norbevik.Core.Prompt): the prompt catalogue, DIS prompt sets and missing prompt files.
-- Categories and languages are those the service type's prompts use. Rows read as prompts carry a
-- status (0) as column 0. ServiceTypeGetItem is in 000_common.sql.
CREATE OR REPLACE TABLE Prompt (
  PromptID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceType VARCHAR(50) NOT NULL,
  Category VARCHAR(100) NOT NULL,
  PromptName VARCHAR(100) NOT NULL,
  PromptText TEXT NULL,
  Phonetic TEXT NULL,
  PromptNumber VARCHAR(20) NOT NULL,
  FilePath VARCHAR(500) NOT NULL,
  PromptLanguage VARCHAR(50) NOT NULL,
  Final INT NOT NULL DEFAULT 0
);

-- A DIS prompt set: its prompt numbers in order.
CREATE OR REPLACE TABLE PromptDIS (
  PromptDISNumber VARCHAR(20) NOT NULL,
  Sequence INT NOT NULL,
  PromptNumber VARCHAR(20) NOT NULL,
  PRIMARY KEY (PromptDISNumber, Sequence)
);

CREATE OR REPLACE TABLE PromptMissingFile (
  PromptMissingFileID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceType VARCHAR(50) NOT NULL,
  Category VARCHAR(100) NULL,
  PromptName VARCHAR(100) NULL,
  PromptFile VARCHAR(500) NOT NULL,
  PromptLanguage VARCHAR(50) NULL,
  ReportedDate DATETIME NOT NULL
);

DELIMITER $$

CREATE OR REPLACE PROCEDURE PromptDeleteItem(IN promptID INT)
BEGIN
  DELETE FROM Prompt WHERE Prompt.PromptID = promptID;
END$$

CREATE OR REPLACE PROCEDURE PromptCategoryGetItem(IN serviceType VARCHAR(50))
BEGIN
  SELECT DISTINCT p.Category FROM Prompt p WHERE p.ServiceType = serviceType ORDER BY p.Category;
END$$

CREATE OR REPLACE PROCEDURE PromptGetLanguages(IN serviceType VARCHAR(50))
BEGIN
  SELECT DISTINCT p.PromptLanguage FROM Prompt p WHERE p.ServiceType = serviceType ORDER BY p.PromptLanguage;
END$$

-- promptID 0 and an empty name match any.
CREATE OR REPLACE PROCEDURE PromptGetItem(IN promptID INT, IN promptName VARCHAR(100), IN serviceType VARCHAR(50),
  IN promptCategory VARCHAR(100), IN promptLanguage VARCHAR(50))
BEGIN
  SELECT 0 AS Status, p.PromptID, p.PromptName, p.PromptText, p.PromptNumber, p.FilePath, p.Category,
         p.PromptLanguage, p.Phonetic, p.ServiceType
    FROM Prompt p
   WHERE (promptID = 0 OR p.PromptID = promptID) AND (IFNULL(promptName, '') = '' OR p.PromptName = promptName)
     AND p.ServiceType = serviceType AND p.Category = promptCategory AND p.PromptLanguage = promptLanguage
   ORDER BY p.PromptName;
END$$

-- An empty category means all categories.
CREATE OR REPLACE PROCEDURE PromptGetPromptsByLanguage(IN serviceType VARCHAR(50), IN promptLanguage VARCHAR(50),
  IN promptCategory VARCHAR(100))
BEGIN
  SELECT p.PromptID, p.Category, p.PromptName, p.PromptText, p.PromptNumber, p.FilePath, p.Phonetic
    FROM Prompt p
   WHERE p.ServiceType = serviceType AND p.PromptLanguage = promptLanguage
     AND (IFNULL(promptCategory, '') = '' OR p.Category = promptCategory)
   ORDER BY p.Category, p.PromptName;
END$$

-- One past the highest prompt number of the service type (1 for none).
CREATE OR REPLACE PROCEDURE PromptGetNextNum(IN serviceType VARCHAR(50))
BEGIN
  SELECT 0 AS Status, IFNULL(MAX(CAST(p.PromptNumber AS INT)), 0) + 1 AS nextNum
    FROM Prompt p WHERE p.ServiceType = serviceType;
END$$

CREATE OR REPLACE PROCEDURE PromptGetByNum(IN serviceType VARCHAR(50), IN promptNumber VARCHAR(20))
BEGIN
  SELECT 0 AS Status, p.PromptID, p.PromptName, p.PromptText, p.PromptNumber, p.FilePath, p.Category,
         p.PromptLanguage, p.Phonetic, p.ServiceType
    FROM Prompt p WHERE p.ServiceType = serviceType AND p.PromptNumber = promptNumber
   ORDER BY p.PromptID;
END$$

CREATE OR REPLACE PROCEDURE PromptGetDISPrompts(IN promptDISNumber VARCHAR(20))
BEGIN
  SELECT d.PromptNumber FROM PromptDIS d WHERE d.PromptDISNumber = promptDISNumber ORDER BY d.Sequence;
END$$

-- promptID 0 adds a prompt; another ID rewrites that prompt.
CREATE OR REPLACE PROCEDURE PromptAddItem(IN serviceType VARCHAR(50), IN promptCategory VARCHAR(100),
  IN promptName VARCHAR(100), IN promptText TEXT, IN phonetic TEXT, IN promptNumber VARCHAR(20),
  IN filePath VARCHAR(500), IN promptLanguage VARCHAR(50), IN promptID INT, IN final INT)
BEGIN
  IF promptID = 0 THEN
    INSERT INTO Prompt (ServiceType, Category, PromptName, PromptText, Phonetic, PromptNumber, FilePath,
                        PromptLanguage, Final)
      VALUES (serviceType, promptCategory, promptName, promptText, phonetic, promptNumber, filePath,
              promptLanguage, final);
  ELSE
    UPDATE Prompt p SET p.ServiceType = serviceType, p.Category = promptCategory, p.PromptName = promptName,
           p.PromptText = promptText, p.Phonetic = phonetic, p.PromptNumber = promptNumber, p.FilePath = filePath,
           p.PromptLanguage = promptLanguage, p.Final = final
     WHERE p.PromptID = promptID;
  END IF;
END$$

CREATE OR REPLACE PROCEDURE PromptAddMissingFile(IN serviceType VARCHAR(50), IN promptCategory VARCHAR(100),
  IN promptName VARCHAR(100), IN promptFile VARCHAR(500), IN promptLanguage VARCHAR(50))
BEGIN
  INSERT INTO PromptMissingFile (ServiceType, Category, PromptName, PromptFile, PromptLanguage, ReportedDate)
    VALUES (serviceType, promptCategory, promptName, promptFile, promptLanguage, NOW());
END$$

CREATE OR REPLACE PROCEDURE PromptUpdateName(IN serviceType VARCHAR(50), IN promptCategory VARCHAR(100),
  IN promptNameOld VARCHAR(100), IN promptNameNew VARCHAR(100))
BEGIN
  UPDATE Prompt p SET p.PromptName = promptNameNew
   WHERE p.ServiceType = serviceType AND p.Category = promptCategory AND p.PromptName = promptNameOld;
END$$

DELIMITER ;
