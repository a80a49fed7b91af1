-- Tables the STH channel jobs read and write (ChannelManagerLib), beyond those 002_common.sql and
-- 002_core.sql declare: the virtual card fetch's settings and card log (clsBookingSTHCreditCardInfo:
-- INTERFACE_SETTINGS, AAFO0M0919) and the group and nationality in the confirmation mail
-- (clsCommonData.fnFoResvConfPrintDet: FO_GROUP, MST_NAT).
CREATE TABLE INTERFACE_SETTINGS (
    COMPANY_ID VARCHAR(20),
    INT_TYPE VARCHAR(20),
    CENTER_ID VARCHAR(50),
    INT_REQ_SNO INT,
    CALL_URL VARCHAR(500),
    APP_ID VARCHAR(100),
    APP_SEC_KEY VARCHAR(200),
    CNCL_URL VARCHAR(500),
    REFRESH_TKN VARCHAR(500),
    PUB_KEY VARCHAR(500),
    CALL_BCK_URL VARCHAR(500),
    TKN VARCHAR(500),
    U_DT DATETIME
);

CREATE TABLE AAFO0M0919 (
    COMPANY_ID VARCHAR(20),
    CC_FOR VARCHAR(10),
    RS_NO BIGINT,
    S_NO INT,
    C_ID VARCHAR(500),
    C_EX VARCHAR(20),
    C_TY VARCHAR(20),
    DISP_RS_NO BIGINT,
    C_AT_A VARCHAR(100),
    C_BY VARCHAR(20),
    C_DT DATETIME
);

CREATE TABLE FO_GROUP (
    COMPANY_ID VARCHAR(20),
    GROUP_NM VARCHAR(100),
    GROUP_ID VARCHAR(20)
);

CREATE TABLE MST_NAT (
    NAT_NM VARCHAR(100),
    NAT_ID VARCHAR(100)
);
