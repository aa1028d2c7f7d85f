-- Schema of clientdb.3df, the client's and the uploader's local SQLite database (beside the exes).
-- The build creates clientdb.3df from this file in the output folder when it is missing.
CREATE TABLE IF NOT EXISTS tb_uploadOrder (
    orderid GUID PRIMARY KEY, customerid GUID, customercode TEXT, username TEXT, storeid GUID, sendmodeid GUID,
    sendingPayment DECIMAL, orderAmount DECIMAL, Consignee TEXT, Address TEXT, Phone TEXT, printRequirt TEXT);
CREATE TABLE IF NOT EXISTS tb_uploadOrderItem (
    orderItemId GUID PRIMARY KEY, orderId GUID, saveFolderGuid GUID, isDiy BIT, uploadComplete BIT, createTime DATETIME,
    itemFile BLOB, fileSize INTEGER, md5 TEXT);
CREATE TABLE IF NOT EXISTS tb_shoppingCartOrder (
    orderId GUID, saveGuid GUID, idDiy BIT, devolopNumber INTEGER, productName TEXT, price DECIMAL, printRequirt TEXT);
CREATE TABLE IF NOT EXISTS tb_photoPrintOrder (
    OrderId GUID, photoSpecId TEXT, price DECIMAL, number INTEGER);
CREATE TABLE IF NOT EXISTS tb_DiyOrder (
    OrderId GUID, appendPageCount INTEGER, basePrice DECIMAL, pagePrice DECIMAL, deolopNumber INTEGER, diyProductName TEXT);
CREATE TABLE IF NOT EXISTS tb_diyProduct (
    DiyProductId GUID PRIMARY KEY, DiyCategoryId GUID, Name TEXT, BasePrice DECIMAL, PagePrice DECIMAL, MaxPage INTEGER,
    MinPage INTEGER, MinPhotoCount INTEGER, AppendPagePer INTEGER, UpdTime DATETIME, Rank INTEGER, Description TEXT,
    ClientTemplateUrl TEXT);
