-- Part 020 (Norbevik.Core.Session SessionState): a running process's state row per session,
-- and the procedures SessionState calls.

CREATE OR REPLACE TABLE SessionState (
  SessionStateID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SessionID INT NOT NULL,
  ProcessName VARCHAR(255) NULL,
  PortalType VARCHAR(50) NULL,
  Machine VARCHAR(100) NULL,
  Line INT NOT NULL DEFAULT -1,
  Application VARCHAR(255) NULL,
  State VARCHAR(20) NULL,
  Action VARCHAR(255) NULL,
  LastError TEXT NULL,
  SessionTime INT NOT NULL DEFAULT 0,
  ChildSessionID INT NOT NULL DEFAULT 0,
  InsertDate DATETIME NOT NULL,
  KEY (SessionID)
);

DELIMITER $$

CREATE OR REPLACE PROCEDURE SessionStateAdd(IN sessionID INT, IN processName VARCHAR(255), IN portalType VARCHAR(50),
  IN machine VARCHAR(100), IN line INT, IN application VARCHAR(255))
BEGIN
  INSERT INTO SessionState (SessionID, ProcessName, PortalType, Machine, Line, Application, InsertDate)
  VALUES (sessionID, processName, portalType, machine, line, application, NOW());
END$$

CREATE OR REPLACE PROCEDURE SessionStateEnd(IN sessionID INT)
BEGIN
  DELETE FROM SessionState WHERE SessionState.SessionID = sessionID;
END$$

-- "-1" (application, action, lastError) and state "Null" keep the stored value.
CREATE OR REPLACE PROCEDURE SessionStateUpdate(IN sessionID INT, IN application VARCHAR(255), IN state VARCHAR(20),
  IN action VARCHAR(255), IN sessionTime INT, IN childSessionID INT, IN lastError TEXT)
BEGIN
  UPDATE SessionState s SET
    s.Application = IF(application = '-1', s.Application, application),
    s.State = IF(state = 'Null', s.State, state),
    s.Action = IF(action = '-1', s.Action, action),
    s.LastError = IF(lastError = '-1', s.LastError, lastError),
    s.SessionTime = sessionTime,
    s.ChildSessionID = childSessionID
  WHERE s.SessionID = sessionID;
END$$

-- machine "" = every machine; sessionStateID 0 = every row.
CREATE OR REPLACE PROCEDURE SessionStateGetItem(IN machine VARCHAR(100), IN sessionStateID INT)
BEGIN
  SELECT s.SessionStateID, s.SessionID, s.ProcessName, s.PortalType, s.Machine, s.Line, s.Application,
         s.State, s.Action, s.LastError, s.SessionTime, s.ChildSessionID, s.InsertDate
    FROM SessionState s
   WHERE (IFNULL(machine, '') = '' OR s.Machine = machine)
     AND (sessionStateID = 0 OR s.SessionStateID = sessionStateID)
   ORDER BY s.SessionStateID;
END$$

-- Session states with their log events (006 LogMain); whereClause is the caller's WHERE text
-- over these columns, maxRecords <= 0 = no limit.
CREATE OR REPLACE PROCEDURE SessionStateGetDebug(IN whereClause TEXT, IN maxRecords INT)
BEGIN
  SET @sessionStateDebugSql = CONCAT(
    'SELECT s.SessionStateID, s.SessionID, s.ProcessName, s.PortalType, s.Machine, s.Line, s.Application,',
    ' s.State, s.Action, s.LastError, l.LogID, l.LogType, l.ActivityDesc, l.LogDate',
    ' FROM SessionState s LEFT JOIN LogMain l ON l.SessionID = s.SessionID',
    IF(IFNULL(whereClause, '') = '', '', CONCAT(' WHERE ', whereClause)),
    ' ORDER BY s.SessionStateID, l.LogID',
    IF(maxRecords > 0, CONCAT(' LIMIT ', maxRecords), ''));
  PREPARE sessionStateDebugStmt FROM @sessionStateDebugSql;
  EXECUTE sessionStateDebugStmt;
  DEALLOCATE PREPARE sessionStateDebugStmt;
END$$

DELIMITER ;
