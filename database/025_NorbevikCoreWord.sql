-- Part 025 (Word): the recorded words (audio prompts) and the words asked for but not recorded.
CREATE OR REPLACE TABLE Words (
  WordID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceType VARCHAR(50) NOT NULL,
  Word VARCHAR(100) NOT NULL,
  Phonetic VARCHAR(255),
  Number VARCHAR(20),
  FilePath VARCHAR(255),
  Language VARCHAR(20),
  Final INT NOT NULL DEFAULT 0
);

CREATE OR REPLACE TABLE UnknownWords (
  WordID INT AUTO_INCREMENT PRIMARY KEY,
  ServiceType VARCHAR(50) NOT NULL,
  Word VARCHAR(100) NOT NULL,
  InsertDate DATETIME NOT NULL
);

DELIMITER $$
-- wordID 0 adds a word; any other id rewrites that word (no such id: no row affected).
CREATE OR REPLACE PROCEDURE WordAddItem(IN serviceType VARCHAR(50), IN word VARCHAR(100), IN phonetic VARCHAR(255),
  IN number VARCHAR(20), IN filePath VARCHAR(255), IN language VARCHAR(20), IN final INT, IN wordID INT)
BEGIN
  IF IFNULL(wordID, 0) = 0 THEN
    INSERT INTO Words (ServiceType, Word, Phonetic, Number, FilePath, Language, Final)
    VALUES (serviceType, word, phonetic, number, filePath, language, IFNULL(final, 0));
  ELSE
    UPDATE Words w SET w.ServiceType = serviceType, w.Word = word, w.Phonetic = phonetic, w.Number = number,
      w.FilePath = filePath, w.Language = language, w.Final = IFNULL(final, 0)
    WHERE w.WordID = wordID;
  END IF;
END$$

-- The words of a service type; a word (and a word id other than 0) narrows them down.
CREATE OR REPLACE PROCEDURE WordGetItem(IN wordID INT, IN word VARCHAR(100), IN serviceType VARCHAR(50),
  OUT RETURN_VALUE INT)
BEGIN
  SELECT w.WordID, w.ServiceType, w.Word, w.Phonetic, w.Number, w.FilePath, w.Language, w.Final
  FROM Words w WHERE w.ServiceType = serviceType AND (IFNULL(wordID, 0) = 0 OR w.WordID = wordID)
    AND (word IS NULL OR w.Word = word)
  ORDER BY w.Word, w.WordID;
  SET RETURN_VALUE = 0;
END$$

CREATE OR REPLACE PROCEDURE WordGetPanelList(IN serviceType VARCHAR(50))
BEGIN
  SELECT w.WordID, w.Word, w.Number, w.Language FROM Words w WHERE w.ServiceType = serviceType
  ORDER BY w.Language, w.Word;
END$$

CREATE OR REPLACE PROCEDURE WordGetLanguages(IN serviceType VARCHAR(50))
BEGIN
  SELECT DISTINCT w.Language FROM Words w WHERE w.ServiceType = serviceType ORDER BY w.Language;
END$$

-- First column: 0, or -105 for a service type that does not exist.
CREATE OR REPLACE PROCEDURE WordGetByNum(IN serviceType VARCHAR(50), IN wordNumber VARCHAR(20))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ServiceType s WHERE s.Description = serviceType) THEN
    SELECT -105 AS RetCode, NULL AS FilePath;
  ELSE
    SELECT 0 AS RetCode, w.FilePath FROM Words w WHERE w.ServiceType = serviceType AND w.Number = wordNumber
    ORDER BY w.WordID;
  END IF;
END$$

-- First column as in WordGetByNum; nextNum is one above the highest number of the service type (1 when none).
CREATE OR REPLACE PROCEDURE WordGetNextNum(IN serviceType VARCHAR(50))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM ServiceType s WHERE s.Description = serviceType) THEN
    SELECT -105 AS RetCode, NULL AS nextNum;
  ELSE
    SELECT 0 AS RetCode, CAST(IFNULL(MAX(CAST(w.Number AS UNSIGNED)), 0) + 1 AS CHAR) AS nextNum
    FROM Words w WHERE w.ServiceType = serviceType;
  END IF;
END$$

CREATE OR REPLACE PROCEDURE WordDeleteItem(IN wordID INT)
BEGIN
  DELETE FROM Words WHERE Words.WordID = wordID;
END$$

CREATE OR REPLACE PROCEDURE UnknownWordGetItem(IN wordID INT, IN serviceType VARCHAR(50))
BEGIN
  SELECT u.WordID, u.ServiceType, u.Word, u.InsertDate FROM UnknownWords u
  WHERE u.ServiceType = serviceType AND (IFNULL(wordID, 0) = 0 OR u.WordID = wordID) ORDER BY u.Word;
END$$

-- Records a word once per service type.
CREATE OR REPLACE PROCEDURE UnknownWordAddItem(IN serviceType VARCHAR(50), IN word VARCHAR(100), IN wordID INT)
BEGIN
  INSERT INTO UnknownWords (ServiceType, Word, InsertDate)
  SELECT serviceType, word, NOW() FROM DUAL
  WHERE NOT EXISTS (SELECT 1 FROM UnknownWords u WHERE u.ServiceType = serviceType AND u.Word = word);
END$$

CREATE OR REPLACE PROCEDURE UnknownWordDeleteItem(IN serviceType VARCHAR(50), IN word VARCHAR(100))
BEGIN
  DELETE FROM UnknownWords WHERE UnknownWords.ServiceType = serviceType AND UnknownWords.Word = word;
END$$
DELIMITER ;

-- The audio root, read through part 002 (loaded before this file): *Global / Core / Words, detail WordFileRoot.
CALL ConfigAddItem('Core', 'Words', '1', '*Global', '[name/value in ConfigDetails]', '', @wordsConfigID, @wordsRet);
CALL ConfigAddItemDetails(@wordsConfigID, 'WordFileRoot', '/var/lib/norbevik/words');
