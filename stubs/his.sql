-- Stand-in for the hospital's HIS database: schema and seed data. The stand-in runs this script
-- when the SQLite file named by the appSetting HISDatabase is missing. Schedules are dated from
-- the day the file is made, in local time.

-- Patients.
CREATE TABLE jmgl_jmxx (SJM_ID INTEGER PRIMARY KEY, SZJH TEXT NOT NULL UNIQUE, SXM TEXT, SXBMC TEXT, DCSRQ TEXT, SZJ_DZ TEXT, SNL TEXT, SCZYBM_DJ TEXT);
-- Departments.
CREATE TABLE yygh_ksxx (SBMDM TEXT PRIMARY KEY, SBMMC TEXT NOT NULL);
-- Diagnose types: fee code, title, registration and consultation fees.
CREATE TABLE yygh_zclb (SZCFBM TEXT PRIMARY KEY, SYSZC TEXT NOT NULL, CGHF DECIMAL NOT NULL, CZCF DECIMAL NOT NULL);
-- Doctors, each in one department with one diagnose type.
CREATE TABLE yygh_ysxx (SYSBM TEXT PRIMARY KEY, SYSMC TEXT NOT NULL, SBMDM TEXT NOT NULL REFERENCES yygh_ksxx, SZCFBM TEXT NOT NULL REFERENCES yygh_zclb);
-- Schedules: SZT "1" open, "2" stopped; IKYYSL places, IYYYSL booked.
CREATE TABLE yygh_yspb (IPBID INTEGER PRIMARY KEY, SBMDM TEXT NOT NULL, SYSBM TEXT NOT NULL REFERENCES yygh_ysxx, DPBRQ TEXT NOT NULL, SZT TEXT NOT NULL, IKYYSL INTEGER NOT NULL, IYYYSL INTEGER NOT NULL);
-- Time slots of a schedule: ISDGHS places, IYYSL booked.
CREATE TABLE yygh_yssd (ISDID INTEGER PRIMARY KEY, IPBID INTEGER NOT NULL REFERENCES yygh_yspb, SJZSJ TEXT NOT NULL, ISDGHS INTEGER NOT NULL, IYYSL INTEGER NOT NULL);
-- Appointments: SZT "0" booked, "1" paid, "2" cancelled; IMZH, the outpatient number, is set
-- when the patient takes the number at the hospital.
CREATE TABLE yygh_yyxx (IYYID INTEGER PRIMARY KEY, IPBID INTEGER NOT NULL REFERENCES yygh_yspb, ISDID INTEGER NOT NULL REFERENCES yygh_yssd,
    SJM_ID INTEGER NOT NULL REFERENCES jmgl_jmxx, SLX TEXT, SZT TEXT NOT NULL DEFAULT '0', IMZH INTEGER, DYYSJ TEXT NOT NULL DEFAULT (datetime('now', 'localtime')));
-- Pays of an appointment: SZFLB the pay class (SPAY, MIPAY), CZFJE the amount, SJSXX the
-- medical-insurance settlement as JSON.
CREATE TABLE yygh_zfxx (IZFID INTEGER PRIMARY KEY, IYYID INTEGER NOT NULL REFERENCES yygh_yyxx, SZFLB TEXT NOT NULL, CZFJE DECIMAL NOT NULL, SJSXX TEXT,
    DZFSJ TEXT NOT NULL DEFAULT (datetime('now', 'localtime')));

INSERT INTO yygh_ksxx VALUES ('101', '内科'), ('102', '外科'), ('103', '儿科');
INSERT INTO yygh_zclb VALUES ('01', '普通门诊', 1, 10), ('02', '副主任医师', 1, 20), ('03', '主任医师', 1, 30), ('04', '急诊医师', 1, 15), ('05', '知名专家', 1, 50);
INSERT INTO yygh_ysxx VALUES ('1001', '张伟', '101', '03'), ('1002', '李娜', '101', '02'), ('1003', '王芳', '102', '01'), ('1004', '刘洋', '103', '05');
INSERT INTO yygh_yspb VALUES
    (1, '101', '1001', date('now', 'localtime', '+1 day'), '1', 30, 12),
    (2, '101', '1002', date('now', 'localtime', '+1 day'), '1', 20, 0),
    (3, '102', '1003', date('now', 'localtime', '+1 day'), '2', 10, 0),
    (4, '103', '1004', date('now', 'localtime', '+2 day'), '1', 5, 5);
INSERT INTO yygh_yssd VALUES
    (1, 1, '08:00-09:00', 15, 12), (2, 1, '09:00-10:00', 15, 0),
    (3, 2, '08:00-09:00', 10, 0), (4, 2, '09:00-10:00', 10, 0),
    (5, 3, '08:00-09:00', 10, 0),
    (6, 4, '08:00-09:00', 5, 5);
INSERT INTO jmgl_jmxx (SJM_ID, SZJH, SXM, SXBMC, DCSRQ) VALUES (1, '110101198001010018', '陈明', '男', '1980-01-01');
-- The bookings that the slots count: 12 in slot 1, three of them taken at the hospital, and 5 in
-- the full slot 6.
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 17)
INSERT INTO yygh_yyxx (IPBID, ISDID, SJM_ID, SLX, IMZH)
    SELECT CASE WHEN i <= 12 THEN 1 ELSE 4 END, CASE WHEN i <= 12 THEN 1 ELSE 6 END, 1, '2', CASE WHEN i <= 3 THEN 1000 + i END FROM n;
