-- The tables that dynCompile reads, with the columns it reads.
CREATE TABLE IF NOT EXISTS Script (
    SC_ID int PRIMARY KEY,
    SC_NAME varchar(200) NOT NULL,
    SC_CONTENT text NOT NULL,
    SC_PARAMETER text NOT NULL
);

CREATE TABLE IF NOT EXISTS BaseParameter (
    PA_PRJID int PRIMARY KEY,
    PA_COMMONVAR text NOT NULL
);

CREATE TABLE IF NOT EXISTS OleScriptTree (
    NODE_ID int PRIMARY KEY,
    NODE_PIC_ID int NOT NULL,
    NODE_TYPE int NOT NULL,
    Column5 varchar(50),
    Column7 varchar(200)
);
