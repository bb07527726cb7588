-- Dorvitec retail back end: the tables and procedures the code reads and writes.
-- Plain T-SQL for Microsoft SQL Server; the development stand-in (stubs/sqlserver) runs it too.

CREATE TABLE Customer (
    Customer_ID VARCHAR(20) NOT NULL PRIMARY KEY,
    Abbrev NVARCHAR(50) NULL
)
GO

CREATE TABLE CustomerVip (
    Vip VARCHAR(30) NOT NULL PRIMARY KEY,
    Name NVARCHAR(50) NULL,
    Sex NVARCHAR(4) NULL,
    MobileTel VARCHAR(30) NULL,
    Tel VARCHAR(30) NULL,
    BirthDate DATETIME NULL,
    Flag BIT NULL DEFAULT 0,
    Posted BIT NULL DEFAULT 0,
    Customer_ID VARCHAR(20) NULL,
    [Group] NVARCHAR(30) NULL,
    Discount DECIMAL(5,2) NULL,
    IdCard VARCHAR(30) NULL,
    Height VARCHAR(10) NULL,
    Information NVARCHAR(200) NULL,
    Remark NVARCHAR(200) NULL,
    Address NVARCHAR(200) NULL,
    BegainDate DATETIME NULL,
    ExpireDate DATETIME NULL,
    Input_Date DATETIME NULL DEFAULT GETDATE(),
    Status NVARCHAR(10) NULL DEFAULT N'正常'
)
GO

CREATE TABLE RightCust (
    UserNo VARCHAR(20) NOT NULL,
    Customer_ID VARCHAR(20) NOT NULL,
    PRIMARY KEY (UserNo, Customer_ID)
)
GO

CREATE TABLE [RIGHT] (
    userno VARCHAR(20) NOT NULL PRIMARY KEY,
    password VARCHAR(100) NULL
)
GO

CREATE TABLE dictgroup (
    [group] NVARCHAR(30) NOT NULL PRIMARY KEY
)
GO

CREATE TABLE SmsQueue (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MobileTel VARCHAR(1000) NULL,
    Message NVARCHAR(500) NULL,
    Operator VARCHAR(50) NULL,
    Vip VARCHAR(30) NULL,
    VipName NVARCHAR(50) NULL,
    SmsType NVARCHAR(50) NULL,
    Account VARCHAR(50) NULL,
    Customer_ID VARCHAR(20) NULL
)
GO

CREATE TABLE Sms_Log (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Operator VARCHAR(50) NULL,
    Tel VARCHAR(1000) NULL,
    Vip VARCHAR(50) NULL,
    VipName NVARCHAR(50) NULL,
    MsgContent NVARCHAR(500) NULL,
    Succeed INT NULL,
    Status NVARCHAR(500) NULL,
    SmsType NVARCHAR(50) NULL,
    Account VARCHAR(50) NULL,
    Customer_ID VARCHAR(50) NULL,
    SendTime DATETIME NOT NULL DEFAULT GETDATE()
)
GO

CREATE TABLE Sms_MessageTemplate (
    Name NVARCHAR(50) NOT NULL PRIMARY KEY,
    Content NVARCHAR(500) NULL
)
GO

CREATE TABLE Sms_Provider (
    ID INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(50) NOT NULL,
    AssemblyFile VARCHAR(200) NOT NULL,
    TypeName VARCHAR(200) NOT NULL
)
GO

-- Points (Integral) and stored value (Amount) movements of a VIP card; a balance is the sum.
CREATE TABLE VipLedger (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Vip VARCHAR(30) NOT NULL,
    Integral DECIMAL(18,2) NOT NULL DEFAULT 0,
    Amount DECIMAL(18,2) NOT NULL DEFAULT 0,
    LedgerDate DATETIME NOT NULL DEFAULT GETDATE()
)
GO

-- Creates the table named by @DataTable with (Vip, IntegralAmount): every Vip of the table named
-- by @VipTable with its points balance from VipLedger, counting movements up to and including
-- the day @EndDate ('yyyy-MM-dd'); NULL means no limit.
CREATE PROCEDURE p_GetVipIntegral
    @VipTable NVARCHAR(128),
    @EndDate VARCHAR(30) = NULL,
    @DataTable NVARCHAR(128)
AS
BEGIN
    DECLARE @sql NVARCHAR(4000)
    SET @sql = N'SELECT v.Vip, CAST(ISNULL(SUM(l.Integral), 0) AS DECIMAL(18,2)) AS IntegralAmount INTO '
        + QUOTENAME(@DataTable) + N' FROM (SELECT DISTINCT Vip FROM ' + QUOTENAME(@VipTable) + N') v'
        + N' LEFT JOIN VipLedger l ON l.Vip = v.Vip'
    IF @EndDate IS NOT NULL
        SET @sql = @sql + N' AND l.LedgerDate < DATEADD(DAY, 1, CONVERT(DATETIME, @EndDate, 120))'
    SET @sql = @sql + N' GROUP BY v.Vip'
    EXEC sp_executesql @sql, N'@EndDate VARCHAR(30)', @EndDate = @EndDate
END
GO

-- Same as p_GetVipIntegral for the stored-value balance: creates @DataTable with (Vip, Amount).
CREATE PROCEDURE p_GetVipAmount
    @VipTable NVARCHAR(128),
    @EndDate VARCHAR(30) = NULL,
    @DataTable NVARCHAR(128)
AS
BEGIN
    DECLARE @sql NVARCHAR(4000)
    SET @sql = N'SELECT v.Vip, CAST(ISNULL(SUM(l.Amount), 0) AS DECIMAL(18,2)) AS Amount INTO '
        + QUOTENAME(@DataTable) + N' FROM (SELECT DISTINCT Vip FROM ' + QUOTENAME(@VipTable) + N') v'
        + N' LEFT JOIN VipLedger l ON l.Vip = v.Vip'
    IF @EndDate IS NOT NULL
        SET @sql = @sql + N' AND l.LedgerDate < DATEADD(DAY, 1, CONVERT(DATETIME, @EndDate, 120))'
    SET @sql = @sql + N' GROUP BY v.Vip'
    EXEC sp_executesql @sql, N'@EndDate VARCHAR(30)', @EndDate = @EndDate
END
GO
