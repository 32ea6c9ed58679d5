-- Brims database as the service's SQL uses it, for the PostgreSQL stand-in of SQL Server
-- (loaded into schema dbo of database brims by stubs/sqlserver-standin.sh).
-- Columns that OrderDataPro and MessageDataPro cast from a row are NOT NULL with a default.

CREATE TABLE Customer (
    Cust_ID bigint PRIMARY KEY,
    Cust_Name varchar(50),
    Cust_Pro_Len varchar(10),
    Cust_As_Cstr varchar(255),
    Cust_Cd_Mode varchar(10)
);

CREATE TABLE Department (
    Dept_ID bigint PRIMARY KEY,
    Cust_ID bigint
);

CREATE TABLE Asset (
    Asset_ID bigint PRIMARY KEY,
    Dept_ID bigint,
    Asset_AppName varchar(50),
    Asset_Pin varchar(16),
    Asset_Phone varchar(16),
    Asset_BBID varchar(30),
    Asset_User varchar(30) NOT NULL DEFAULT '',
    Asset_Pswd varchar(30),
    Asset_BPAS_Reg boolean,
    Asset_Order_Update boolean,
    Asset_Msg_Update boolean,
    Asset_SubmitItem_Update boolean,
    Asset_Member_Update boolean,
    Asset_Type integer
);

CREATE TABLE MngToken (
    Asset_ID bigint,
    Token varchar(30)
);

CREATE TABLE DevHist (
    Asset_ID bigint,
    Pin varchar(16),
    Token varchar(30),
    LastUpdate timestamp,
    Status varchar(10)
);

CREATE TABLE Messages (
    Msg_ID bigint PRIMARY KEY,
    Msg_From bigint NOT NULL DEFAULT 0,
    Msg_To bigint,
    Msg_Short varchar(100) NOT NULL DEFAULT '',
    Msg_Info varchar(1000) NOT NULL DEFAULT '',
    Msg_TimeStamp timestamp NOT NULL DEFAULT '1900-01-01',
    Msg_Urgent boolean NOT NULL DEFAULT false,
    Msg_SendTime timestamp NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE OrderDetail (
    OD_ID bigint PRIMARY KEY,
    OD_DepartId smallint NOT NULL DEFAULT 0,
    OD_OrderNo bigint NOT NULL DEFAULT 0,
    OD_SeqId smallint NOT NULL DEFAULT 0,
    OD_DriverNo varchar(20) NOT NULL DEFAULT '',
    OD_UnitId varchar(20) NOT NULL DEFAULT '',
    OD_Trailer varchar(20) NOT NULL DEFAULT '',
    OD_Stop integer NOT NULL DEFAULT 0,
    OD_Type integer NOT NULL DEFAULT 0,
    OD_Status integer NOT NULL DEFAULT 0,
    OD_SubStatus integer NOT NULL DEFAULT 0,
    OD_Company varchar(50) NOT NULL DEFAULT '',
    OD_Address1 varchar(50) NOT NULL DEFAULT '',
    OD_Address2 varchar(50) NOT NULL DEFAULT '',
    OD_City varchar(30) NOT NULL DEFAULT '',
    OD_Prov varchar(10) NOT NULL DEFAULT '',
    OD_Country varchar(20) NOT NULL DEFAULT '',
    OD_Postal varchar(10) NOT NULL DEFAULT '',
    OD_Phone varchar(20) NOT NULL DEFAULT '',
    OD_Contact varchar(50) NOT NULL DEFAULT '',
    OD_OrderTime timestamp NOT NULL DEFAULT '1900-01-01',
    OD_Appt varchar(30) NOT NULL DEFAULT '',
    OD_Arrived timestamp NOT NULL DEFAULT '1900-01-01',
    OD_Comp_Date timestamp NOT NULL DEFAULT '1900-01-01',
    OD_Departed timestamp NOT NULL DEFAULT '1900-01-01',
    OD_Ready_At timestamp,
    OD_TPcs integer NOT NULL DEFAULT 0,
    OD_TWgt double precision NOT NULL DEFAULT 0,
    OD_TPlt integer NOT NULL DEFAULT 0,
    OD_TCube integer NOT NULL DEFAULT 0,
    OD_Message1 varchar(100) NOT NULL DEFAULT '',
    OD_Message2 varchar(100) NOT NULL DEFAULT '',
    OD_Message3 varchar(100) NOT NULL DEFAULT '',
    OD_UpdateTime timestamp NOT NULL DEFAULT '1900-01-01',
    OD_SendTime timestamp NOT NULL DEFAULT '1900-01-01'
);

CREATE TABLE ProdDtl (
    ORTPID bigint PRIMARY KEY,
    OD_ID bigint NOT NULL DEFAULT 0,
    OR_Pcs integer NOT NULL DEFAULT 0,
    OR_Wgt double precision NOT NULL DEFAULT 0,
    OR_Plt integer NOT NULL DEFAULT 0,
    OR_Cube double precision NOT NULL DEFAULT 0,
    OR_Description varchar(100) NOT NULL DEFAULT '',
    OR_Destination varchar(100) NOT NULL DEFAULT ''
);

CREATE TABLE OrderGetTime (
    OD_ID bigint,
    OD_Get_Time timestamp
);

CREATE TABLE OrderDeleteTime (
    OD_ID bigint,
    OD_Del_Time timestamp
);

CREATE TABLE OrderSubmitItem (
    OSI_ID bigint PRIMARY KEY,
    Dept_ID bigint,
    OSI_Tag varchar(30),
    OSI_DisplayName varchar(50),
    OSI_OrderType varchar(10),
    OSI_DisplayValue varchar(100),
    OSI_SeqNo varchar(10),
    OSI_Mandatory varchar(10),
    OSI_ItemType varchar(10),
    OSI_ItemList varchar(500)
);

CREATE TABLE OrderSubmitData (
    OSI_ID bigint,
    OD_ID bigint,
    OSD_Value varchar(500),
    OSD_UpateTime timestamp,
    OSI_Tag varchar(30)
);

CREATE TABLE UptoAS400 (
    UA_TYPE varchar(20),
    UA_SQL varchar(4000),
    UA_DATE timestamp
);

CREATE TABLE UptoScanOrdAS400 (
    UA_TYPE varchar(20),
    UA_Data varchar(4000),
    UA_DATE timestamp
);

CREATE TABLE Location (
    Asset_ID bigint,
    Loc_Lat double precision,
    Loc_Long double precision,
    Loc_Record_Time bigint,
    Loc_TimeZone bigint,
    Loc_Send integer,
    Loc_TimeStamp timestamp,
    Loc_Altitude double precision,
    Loc_DateTime timestamp,
    Loc_Speed double precision,
    Loc_Course double precision
);

CREATE TABLE DocCapture (
    Asset_ID bigint,
    DC_Date timestamp,
    DC_Type integer,
    DC_Url varchar(255),
    DC_Note varchar(100),
    DC_Unit varchar(100)
);

CREATE TABLE OrderPickupScan (
    OPS_AssetId bigint,
    OPS_OrderId bigint,
    OPS_OrderNo integer,
    OPS_Pcs integer,
    OPS_Wt integer,
    OPS_Skid integer,
    OPS_DesTerminal integer,
    OPS_DesPrv varchar(2),
    OPS_DesCity varchar(20),
    OPS_Shipper varchar(30),
    OPS_Consignee varchar(30),
    OPS_Collect integer,
    OPS_ScanTime bigint,
    OPS_yyyymmdd integer,
    OPS_hhmmss integer,
    OPS_Note varchar(50),
    OPS_Updated boolean
);

CREATE TABLE DailyLog (
    DL_Pin varchar(16),
    DL_User varchar(16),
    DL_Name varchar(30),
    DL_App integer,
    DL_Type integer,
    DL_Mode integer,
    DL_Day varchar(8),
    DL_Stamp timestamp,
    DL_AddDate timestamp,
    DL_Note varchar(200)
);

CREATE TABLE DailyLog_Type (
    DLT_ID bigint PRIMARY KEY,
    DLT_Name varchar(50),
    DLT_Name_Fr varchar(50),
    DLT_Status varchar(10),
    DLT_Note varchar(200),
    Cust_ID bigint
);

CREATE TABLE OrdExtraServicesItem (
    OESI_ID bigint PRIMARY KEY,
    OESI_Name varchar(50),
    OESI_Name_Fr varchar(50),
    OESI_Type varchar(10),
    OESI_AddDay varchar(10),
    OESI_Note varchar(200),
    Cust_ID bigint,
    OESI_Item varchar(100),
    OESI_Unit varchar(20)
);

CREATE TABLE OrdExtraServicesData (
    OD_ID bigint,
    OESI_ID bigint,
    OESD_Data varchar(500),
    OESD_Date timestamp,
    Cust_ID bigint
);

CREATE TABLE DeviceData (
    Asset_ID bigint,
    Type varchar(30),
    DataId varchar(50),
    AddDate timestamp,
    DataVal varchar(500)
);

CREATE TABLE InspectionItem (
    InspItem_ID bigint PRIMARY KEY,
    ItemName varchar(100),
    IncludeTrailer boolean
);

CREATE TABLE InspectionData (
    InspItem_ID bigint,
    Asset_ID bigint,
    Record_UtcTime varchar(30),
    Record_DateTime varchar(30),
    Location varchar(100),
    Loc_Lat varchar(30),
    Loc_Long varchar(30),
    Truck_Maker varchar(50),
    Truck_Plate varchar(20),
    Odometer_Read varchar(20),
    Defect_Truck varchar(200),
    Repair_Truck varchar(200),
    Trailer1_Plate varchar(20),
    Trailer2_Plate varchar(20),
    Defect_Trailer1 varchar(200),
    Repair_Trailer1 varchar(200),
    Defect_Trailer2 varchar(200),
    Repair_Trailer2 varchar(200)
);

CREATE TABLE InspectionHx (
    InspItem_ID bigint,
    Asset_ID bigint,
    InspHx_Type varchar(10),
    InspHx_UtcTime varchar(30),
    InspHx_LocTime timestamp,
    Loc_Lat varchar(30),
    Loc_Long varchar(30),
    Trailer_No varchar(20),
    Insp_Status varchar(10),
    Insp_Note varchar(200)
);

CREATE TABLE SelectItemMng (
    List_Id bigint,
    Data_Nm varchar(50),
    Name_En varchar(100),
    Name_Fr varchar(100)
);

CREATE TABLE ShortMessageMng (
    ID bigint PRIMARY KEY,
    Phone varchar(20),
    Email varchar(100),
    Body varchar(1000)
);

CREATE TABLE WtData (
    Cust_ID bigint,
    WT_Phone varchar(20),
    WT_Guid varchar(50),
    WT_ProNo varchar(20),
    WT_Pcs varchar(10),
    WT_Skid varchar(10),
    WT_Wgt varchar(10),
    WT_Terminal varchar(10),
    WT_User varchar(30),
    WT_Status varchar(10),
    WT_AddDate varchar(8),
    WT_AddTime varchar(6)
);

CREATE TABLE Parameter (
    Dept_ID bigint,
    PM_GPSSendTime varchar(10),
    PM_GPSCaptureTime varchar(10),
    PM_Push_Service varchar(10),
    PM_SendDataWithGPS varchar(10),
    PM_History_Ord varchar(10),
    PM_History_Msg varchar(10),
    PM_History_Log varchar(10),
    PM_Pic_Num varchar(10),
    PM_OrdUp_Mth varchar(10),
    PM_OrdScanCube varchar(10),
    PM_OrdScanCubeData varchar(100)
);
