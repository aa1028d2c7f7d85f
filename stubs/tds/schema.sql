-- Replaces the dpm tables of the SQL Server database V8_dpm: only the columns that
-- Uploader/src/OrderMaker.cs writes and reads. Used by tds_server.py (sqlite3).
CREATE TABLE IF NOT EXISTS dpm_Order (
  OrderId UNIQUEIDENTIFIER PRIMARY KEY, CustomerId UNIQUEIDENTIFIER NOT NULL, Code NVARCHAR(50) NOT NULL,
  UniqueNo NVARCHAR(50) NOT NULL, PackNo NVARCHAR(50), OrderType INT NOT NULL, Name NVARCHAR(50), State INT,
  GotState INT, SendingModeId UNIQUEIDENTIFIER, Downloader NVARCHAR(50), ReqMemo NVARCHAR(255), CrtTime DATETIME NOT NULL);
CREATE TABLE IF NOT EXISTS dpm_OrderItem (
  OrderItemId UNIQUEIDENTIFIER PRIMARY KEY, OrderId UNIQUEIDENTIFIER NOT NULL, Sequence INT, FileName NVARCHAR(50),
  Size INT, CurDevelopPrice DECIMAL(18,2), DevelopCount INT, UDate NVARCHAR(50), SID NVARCHAR(50), PhotoSpecId INT,
  StorageHostId INT, Memo NVARCHAR(255));
CREATE TABLE IF NOT EXISTS dpm_OrderDiy (
  OrderDiyId UNIQUEIDENTIFIER PRIMARY KEY, DiyProductId UNIQUEIDENTIFIER, CurBasePrice DECIMAL(18,2),
  CurPagePrice DECIMAL(18,2), AppendPageCount INT, OrderId UNIQUEIDENTIFIER NOT NULL, DiyCount INT, ProcessInfo NTEXT);
CREATE TABLE IF NOT EXISTS dpm_OrderFund (
  OrderFundId UNIQUEIDENTIFIER PRIMARY KEY, OrderId UNIQUEIDENTIFIER NOT NULL, OrderBaseAmount DECIMAL(18,2),
  BaseAmountType INT, DevelopAmount DECIMAL(18,2), SendingAmount DECIMAL(18,2), DiscountAmount DECIMAL(18,2),
  TotalAmount DECIMAL(18,2), State INT);
CREATE TABLE IF NOT EXISTS dpm_CustomerDisbursementHis (
  CustomerDisbursementHisId UNIQUEIDENTIFIER PRIMARY KEY, CustomerId UNIQUEIDENTIFIER NOT NULL,
  DevelopStoreId UNIQUEIDENTIFIER, OrderId UNIQUEIDENTIFIER NOT NULL, Code NVARCHAR(50), CashAmount DECIMAL(18,2),
  ScoreCashAmount DECIMAL(18,2), TotalAmount DECIMAL(18,2), State INT, Memo NVARCHAR(255), DisburseDate DATETIME,
  RecTime DATETIME);
CREATE TABLE IF NOT EXISTS dpm_SendingOrder (
  SendingOrderId UNIQUEIDENTIFIER PRIMARY KEY, OrderId UNIQUEIDENTIFIER NOT NULL, Consignee NVARCHAR(50),
  Address NVARCHAR(255), Phone NVARCHAR(255));
