CREATE SCHEMA dbo;
CREATE TABLE dbo."Dials" ("DialID" serial PRIMARY KEY, "SimpleText" varchar(50) NOT NULL);
CREATE TABLE dbo."DetailTable" ("PhoneNum" varchar(50) NOT NULL, "DestName" varchar(50) NOT NULL, "DialID" int NOT NULL);
