-- The central database's property list, read by the service (RennoLio, Service1) and written by the
-- channel-manager setup (ChannelManagerLib clsControlpagetTrn): one row per property and channel manager, with the
-- server, database and login of that property's own database.
CREATE TABLE YYINTM0100 (
    COMPANY_ID VARCHAR(20),
    WIN_PROP_ID VARCHAR(20),
    INT_HOTEL_ID VARCHAR(50),
    CM_HOTEL_ID VARCHAR(50),
    CM_ID VARCHAR(20),
    SR_N VARCHAR(100),
    DB_N VARCHAR(100),
    US_ID VARCHAR(50),
    US_PS VARCHAR(100),
    A_IND INT,
    PUSH_METHOD_IND VARCHAR(10),
    COMPANY_NM VARCHAR(100),
    C_BY VARCHAR(20),
    VACT_HOTEL_ID VARCHAR(40)
);
