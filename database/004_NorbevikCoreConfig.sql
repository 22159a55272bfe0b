-- Part 004 (Config, CustomDataMain): read, insert, update and delete rows of a table the caller names.
-- Dynamic SQL; the caller sends data values with ' already doubled, so they are pasted inside '...'
-- (backslashes are doubled here so they stay as sent). Up to 10 column/data pairs; unused pairs arrive NULL.
DELIMITER $$
CREATE OR REPLACE PROCEDURE CustomDataRun(IN stmt LONGTEXT)
BEGIN
  SET @customDataSql = stmt;
  PREPARE customDataStmt FROM @customDataSql;
  EXECUTE customDataStmt;
  DEALLOCATE PREPARE customDataStmt;
END$$

CREATE OR REPLACE PROCEDURE CustomDataGetTable(IN tableName VARCHAR(128))
BEGIN
  CALL CustomDataRun(CONCAT('SELECT * FROM ', tableName));
END$$

-- Appends one column/data pair to the insert lists and the update SET list; a NULL column is skipped.
CREATE OR REPLACE PROCEDURE CustomDataPair(INOUT cols LONGTEXT, INOUT vals LONGTEXT, INOUT sets LONGTEXT,
  IN col VARCHAR(128), IN val LONGTEXT)
BEGIN
  DECLARE lit LONGTEXT DEFAULT CONCAT('''', REPLACE(IFNULL(val, ''), '\\', '\\\\'), '''');
  IF col IS NOT NULL THEN
    SET cols = CONCAT_WS(', ', cols, col), vals = CONCAT_WS(', ', vals, lit),
      sets = CONCAT_WS(', ', sets, CONCAT(col, ' = ', lit));
  END IF;
END$$

-- Inserts a row when identityColumn is NULL (newIdentity = the new key), else updates the row whose
-- identityColumn holds identityData (newIdentity = identityData).
CREATE OR REPLACE PROCEDURE CustomDataAddItem(IN tableName VARCHAR(128), IN identityColumn VARCHAR(128),
  IN identityData VARCHAR(255),
  IN column1 VARCHAR(128), IN data1 LONGTEXT, IN column2 VARCHAR(128), IN data2 LONGTEXT,
  IN column3 VARCHAR(128), IN data3 LONGTEXT, IN column4 VARCHAR(128), IN data4 LONGTEXT,
  IN column5 VARCHAR(128), IN data5 LONGTEXT, IN column6 VARCHAR(128), IN data6 LONGTEXT,
  IN column7 VARCHAR(128), IN data7 LONGTEXT, IN column8 VARCHAR(128), IN data8 LONGTEXT,
  IN column9 VARCHAR(128), IN data9 LONGTEXT, IN column10 VARCHAR(128), IN data10 LONGTEXT,
  OUT newIdentity VARCHAR(255))
BEGIN
  DECLARE cols, vals, sets LONGTEXT DEFAULT NULL;
  CALL CustomDataPair(cols, vals, sets, column1, data1);
  CALL CustomDataPair(cols, vals, sets, column2, data2);
  CALL CustomDataPair(cols, vals, sets, column3, data3);
  CALL CustomDataPair(cols, vals, sets, column4, data4);
  CALL CustomDataPair(cols, vals, sets, column5, data5);
  CALL CustomDataPair(cols, vals, sets, column6, data6);
  CALL CustomDataPair(cols, vals, sets, column7, data7);
  CALL CustomDataPair(cols, vals, sets, column8, data8);
  CALL CustomDataPair(cols, vals, sets, column9, data9);
  CALL CustomDataPair(cols, vals, sets, column10, data10);
  IF identityColumn IS NULL THEN
    CALL CustomDataRun(CONCAT('INSERT INTO ', tableName, ' (', IFNULL(cols, ''), ') VALUES (', IFNULL(vals, ''), ')'));
    SET newIdentity = LAST_INSERT_ID();
  ELSE
    CALL CustomDataRun(CONCAT('UPDATE ', tableName, ' SET ', sets, ' WHERE ', identityColumn, ' = ''', identityData, ''''));
    SET newIdentity = identityData;
  END IF;
END$$

CREATE OR REPLACE PROCEDURE CustomDataDeleteItem(IN tableName VARCHAR(128), IN identityColumn VARCHAR(128),
  IN identityData VARCHAR(255))
BEGIN
  CALL CustomDataRun(CONCAT('DELETE FROM ', tableName, ' WHERE ', identityColumn, ' = ''', identityData, ''''));
END$$
DELIMITER ;
