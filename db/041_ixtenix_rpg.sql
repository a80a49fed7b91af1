-- What the reservation posts to Ixtenix (ChannelManagerLib Ixtenix/clsPostIxtenix) and RoomPriceGenie (ChannelManagerLib RoomPriceGenie/
-- clsRoomPriceGenie) read and write in a property database: the interface settings (ZZINTM0102), the queue of
-- changed reservations (ZACRSM0001: T_TY 06 changed, 04 checked out, 05 posted, 010 status log), and the
-- guest's region and state look-ups (MST_COUNTRY_CITY, ZAMSTM0012). The reservation, check-in, guest and
-- tariff rows the message is built from are in 002_common.sql and 002_core.sql.
CREATE TABLE ZZINTM0102 (
    COMPANY_ID VARCHAR(20),
    HOTEL_CODE VARCHAR(50),
    INTERFACE_ID VARCHAR(20),
    A_IND INT,
    POST_RES_URL VARCHAR(500),
    API_USR_ID VARCHAR(100),
    API_PWD VARCHAR(100),
    PAST_YEAR VARCHAR(10),
    REQUESTER_ID VARCHAR(50),
    MIN_CONTENT_IND VARCHAR(10),
    SEND_CHKIN_COPY_IND VARCHAR(10),
    COPY_TIME VARCHAR(20)
);

CREATE TABLE ZACRSM0001 (
    COMPANY_ID VARCHAR(20),
    T_TY VARCHAR(10),
    S_NO INT,
    G_N BIGINT,
    R_N BIGINT,
    R_S INT,
    U_BY VARCHAR(20),
    U_DT DATETIME
);

CREATE TABLE MST_COUNTRY_CITY (
    COUNTRY_ID VARCHAR(20),
    CITY_NM VARCHAR(100),
    RG_ID VARCHAR(20)
);

CREATE TABLE ZAMSTM0012 (
    COMPANY_ID VARCHAR(20),
    COUNTRY_ID VARCHAR(20),
    TY_ID VARCHAR(10),
    SR_ID VARCHAR(20),
    SR_NM VARCHAR(100)
);
