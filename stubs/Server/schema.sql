-- Stand-in for the office server: its schema and a little seed data.
CREATE TABLE USERS (Name TEXT NOT NULL);
CREATE TABLE SITES (ID INTEGER PRIMARY KEY, Name TEXT, ClientRef TEXT, Contact1 TEXT, Contact2 TEXT, Address TEXT, Notes TEXT);
CREATE TABLE INSPECTIONS (ID INTEGER PRIMARY KEY, Name TEXT);
CREATE TABLE ITEMS (ID INTEGER PRIMARY KEY, EvalID INTEGER, Description TEXT, DropDown TEXT);
CREATE TABLE OPTIONS (ItemID INTEGER, Description TEXT);
CREATE TABLE RESULTS (SiteID INTEGER, EvalID INTEGER, EvalName TEXT, ItemID TEXT, Description TEXT, Result TEXT, Staff TEXT, PhoneTime TEXT);
CREATE TABLE TEMPLATE_60001 (CompanyName TEXT, CompanyColour TEXT, CompanyImage TEXT, CompanyPIN TEXT);
CREATE TABLE TEMPLATE_60029 (AlarmsEmailSettingTo TEXT);
CREATE TABLE TEMPLATE_60119 (EmailQueueDate TEXT, EmailQueueTo TEXT, EmailQueueSubject TEXT, EmailQueueBody TEXT, EmailQueueStatus TEXT);

INSERT INTO USERS VALUES ('Anna Smith'), ('Ben Jones'), ('Carol White');
INSERT INTO SITES VALUES
  (101, 'City Library', 'CL-01', 'Jane Hill 01632 960001', 'Tom Reed 01632 960002', '1 Market Street', 'Keys at reception'),
  (102, 'Harbour Offices', 'HO-07', 'Sam Price 01632 960010', '', '12 Quay Road', 'Alarm code from the supervisor'),
  (103, 'Northgate School', 'NS-03', 'Amy Lord 01632 960020', 'Ray Finch 01632 960021', 'Northgate Lane', 'No access before 4pm');
INSERT INTO INSPECTIONS VALUES (1, 'Washrooms'), (2, 'Offices');
INSERT INTO ITEMS VALUES
  (1, 1, 'Floors', '1'), (2, 1, 'Mirrors', '1'), (3, 1, 'Comments', '0'),
  (4, 2, 'Desks', '1'), (5, 2, 'Bins emptied', '1'), (6, 2, 'Notes', '0');
INSERT INTO OPTIONS VALUES
  (1, 'Good'), (1, 'Fair'), (1, 'Poor'), (2, 'Clean'), (2, 'Smeared'),
  (4, 'Good'), (4, 'Poor'), (5, 'Yes'), (5, 'No');
INSERT INTO TEMPLATE_60001 VALUES ('Bright Clean Ltd', '#1E6BB8',
  'iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=', '1234');
INSERT INTO TEMPLATE_60029 VALUES ('manager@example.com'), ('office@example.com'), ('');
