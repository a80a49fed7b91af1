-- What the service (004 RennoLio, Service1) reads in each property database: the channel accounts
-- (YYINTM0105), the channel endpoints (YYINTM0102), the last booking reference fetched (YYINTT0100)
-- and the front-office date the full inventory push compares with (FO_CONTROL).
CREATE TABLE YYINTM0105 (
    COMPANY_ID VARCHAR(20),
    INT_HOTEL_ID VARCHAR(50),
    CM_ID VARCHAR(20),
    A_ID VARCHAR(50),
    G_USR VARCHAR(100),
    G_PWD VARCHAR(100),
    OFF_STATUS VARCHAR(10),
    RES_IND INT,
    LAST_INV_DT DATETIME
);

CREATE TABLE YYINTM0102 (
    COMPANY_ID VARCHAR(20),
    INT_HOTEL_ID VARCHAR(50),
    CM_ID VARCHAR(20),
    I_METH VARCHAR(10),
    I_URL VARCHAR(500),
    A_IND INT
);

CREATE TABLE YYINTT0100 (
    COMPANY_ID VARCHAR(20),
    INT_HOTEL_ID VARCHAR(50),
    CM_ID VARCHAR(20),
    WEBREF_1 VARCHAR(100),
    C_DT DATETIME
);

CREATE TABLE FO_CONTROL (
    COMPANY_ID VARCHAR(20),
    CUR_DT DATETIME
);
