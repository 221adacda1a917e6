-- The local translation database of one translator: its languages (Code is the Windows
-- language id) and one table of strings per kind, one text column per language.
CREATE TABLE Languages (Name TEXT PRIMARY KEY, Code INTEGER NOT NULL);
CREATE TABLE Strings (IdAutomation INTEGER PRIMARY KEY, DEV TEXT, ENG TEXT, FRA TEXT, GER TEXT);
CREATE TABLE ControlStrings (IdAutomation INTEGER PRIMARY KEY, DEV TEXT, ENG TEXT, FRA TEXT, GER TEXT);
CREATE TABLE ToolTips (IdAutomation INTEGER PRIMARY KEY, DEV TEXT, ENG TEXT, FRA TEXT, GER TEXT);
CREATE TABLE SuperToolTips (IdAutomation INTEGER PRIMARY KEY, DEV TEXT, ENG TEXT, FRA TEXT, GER TEXT);
CREATE TABLE ReportStrings (IdAutomation INTEGER PRIMARY KEY, DEV TEXT, ENG TEXT, FRA TEXT, GER TEXT);
CREATE TABLE BarScheduleStrings (IdAutomation INTEGER PRIMARY KEY, DEV TEXT, ENG TEXT, FRA TEXT, GER TEXT);
INSERT INTO Languages VALUES ('DEV', 0), ('ENG', 9), ('FRA', 12), ('GER', 7);
