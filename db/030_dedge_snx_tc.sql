-- Tables the DEDGE, SNX and TC channels read and write (001_ChannelManagerLib: clsInterDEDGE/SNX/TC,
-- clsBookingDEDGE/SNX/TC, clsGDSInterDEDGE/SNX/TC, GetInventoryDEDGE, GetRateMsgDEDGE,
-- clsSyncInventorySNX/TC, clsSyncRateSNX/TC), with the columns that code uses beyond those the
-- earlier scripts declare.
CREATE TABLE FO_ROOM_RATE_TYPE (
    A2_ID VARCHAR(20)
);
CREATE TABLE YYINTM0108 (
    COMPANY_ID VARCHAR(20),
    INT_HOTEL_ID VARCHAR(40),
    CM_ID VARCHAR(20),
    ROOM_TY_ID VARCHAR(10),
    RATE_TY_ID VARCHAR(10),
    CURRENCY_ID VARCHAR(10),
    FROM_DT VARCHAR(10),
    TO_DT VARCHAR(10),
    TAR_SINGLE NUMERIC(18,2),
    W_ADL1 NUMERIC(18,2),
    UP_IND INT,
    C_DT DATETIME,
    U_DT DATETIME
);
CREATE TABLE YYINTM0101 (
    STP_LOG_FULL_INV INT
);
CREATE TABLE YYINTM0106 (
    HIDE_IND INT
);
