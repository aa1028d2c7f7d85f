// Stand-in: replaces the ClientHandler web service (wse/ClientHandler.asmx) that the client (V8WseHelper) and the
// uploader call. It reads stores, customers, prices and templates from App_Data/data.xml, keeps the unfinished and
// the created orders in a state file and the uploaded files by bare name in a folder (web.config), and hands the orders
// on to OrderMaker (Uploader/src/OrderMaker.cs, linked in), whose database is the SQL Server stand-in (stubs/tds).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.Services;
using System.Xml;

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ClientHandler : WebService
{
    private static readonly object stateLock = new object();
    private static DataSet data;

    [WebMethod]
    public DataSet getAllTemplateInfo(Guid storeId)
    {
        DataSet ds = new DataSet("TemplateInfo");
        DataTable category = NewTable("DiyCategory", "DiyCategoryId", typeof(Guid), "ParentId", typeof(Guid), "Name", typeof(string),
            "CrtTime", typeof(DateTime), "Rank", typeof(int));
        DataTable product = NewTable("DiyProduct", "DiyProductId", typeof(Guid), "DiyCategoryId", typeof(Guid), "Name", typeof(string),
            "BasePrice", typeof(decimal), "PagePrice", typeof(decimal), "MaxPage", typeof(int), "MinPage", typeof(int),
            "MinPhotoCount", typeof(int), "AppendPagePer", typeof(int), "UpdTime", typeof(DateTime), "Rank", typeof(int),
            "Description", typeof(string), "ClientTemplateUrl", typeof(string));
        ds.Tables.Add(category);
        ds.Tables.Add(product);
        foreach (DataRow c in Rows("DiyCategory", "StoreId", storeId))
        {
            Copy(c, category);
            foreach (DataRow p in Rows("DiyProduct", "DiyCategoryId", c["DiyCategoryId"]))
                Copy(p, product);
        }
        return ds;
    }

    [WebMethod]
    public Guid GetStoreId(string storeCode)
    {
        DataRow[] stores = Rows("Store", "Code", storeCode);
        return stores.Length == 0 ? Guid.Empty : new Guid(stores[0]["StoreId"].ToString());
    }

    [WebMethod]
    public Guid CheckUserNameExitsInStore(string loginName, string storeCode)
    {
        DataRow customer = FindCustomer(loginName, GetStoreId(storeCode));
        return customer == null ? Guid.Empty : new Guid(customer["CustomerId"].ToString());
    }

    [WebMethod]
    public bool CheckUserNameIsExistInStore(string loginName, Guid storeId)
    {
        return FindCustomer(loginName, storeId) != null;
    }

    [WebMethod]
    public DataTable GetPhotoPrintPriceTable(Guid storeId)
    {
        DataTable table = NewTable("PhotoPrintPrice", "DevelopStoreId", typeof(Guid), "PhotoSpecId", typeof(string),
            "PhotoSpecName", typeof(string), "Price", typeof(decimal));
        foreach (DataRow row in Rows("PhotoPrintPrice", "StoreId", storeId))
            Copy(row, table);
        return table;
    }

    [WebMethod]
    public DataTable GetDIYProductPriceTable(Guid customerId, Guid productId)
    {
        DataTable table = NewTable("DiyProductPrice", "BasePrice", typeof(decimal), "PagePrice", typeof(decimal));
        foreach (DataRow row in Rows("CustomerDiyPrice", "CustomerId", customerId))
            if (Same(row["DiyProductId"], productId))
                Copy(row, table);
        return table;
    }

    [WebMethod]
    public decimal GetUserUnCompleteOrderAmount(Guid userId)
    {
        lock (stateLock)
        {
            decimal amount = 0;
            foreach (DataRow row in LoadState().Tables["UnCompleteOrder"].Rows)
                if ((Guid)row["UserId"] == userId)
                    amount += (decimal)row["Amount"];
            return amount;
        }
    }

    [WebMethod]
    public int InsertUnCompleteOrder(Guid orderId, decimal amount, Guid userId)
    {
        lock (stateLock)
        {
            DataSet state = LoadState();
            DataTable table = state.Tables["UnCompleteOrder"];
            DataRow row = table.Rows.Find(orderId);
            if (row == null)
                table.Rows.Add(orderId, amount, userId);
            else
                row["Amount"] = amount;
            state.WriteXml(StateFile, XmlWriteMode.WriteSchema);
            return 1;
        }
    }

    [WebMethod]
    public int ClearUnCompleteOrder()
    {
        lock (stateLock)
        {
            DataSet state = LoadState();
            int count = state.Tables["UnCompleteOrder"].Rows.Count;
            state.Tables["UnCompleteOrder"].Clear();
            state.WriteXml(StateFile, XmlWriteMode.WriteSchema);
            return count;
        }
    }

    [WebMethod]
    public DataSet Login(string storeCode, string loginName, string password)
    {
        DataSet ds = new DataSet("Login");
        DataTable customer = NewTable("Customer", "CustomerId", typeof(Guid), "Code", typeof(string), "LoginName", typeof(string),
            "DevelopStoreId", typeof(Guid), "Sign", typeof(string));
        DataTable developStore = NewTable("DevelopStore", "DevelopStoreId", typeof(Guid), "Name", typeof(string),
            "Phone", typeof(string), "MiniUrl", typeof(string));
        ds.Tables.Add(customer);
        ds.Tables.Add(developStore);
        Guid storeId = GetStoreId(storeCode);
        DataRow found = FindCustomer(loginName, storeId);
        if (found == null || found["Password"].ToString() != password)
            return ds;
        Copy(found, customer)["Sign"] = Guid.NewGuid().ToString("N");
        // the main develop store first
        foreach (DataRow row in Rows("DevelopStore", "StoreId", storeId))
            if (row["IsMain"].ToString() == "true")
                Copy(row, developStore);
        foreach (DataRow row in Rows("DevelopStore", "StoreId", storeId))
            if (row["IsMain"].ToString() != "true")
                Copy(row, developStore);
        return ds;
    }

    [WebMethod]
    public DataSet VerifyOrderTerms(Guid customerId, int orderType)
    {
        DataSet ds = new DataSet("OrderTerms");
        DataTable sendingMode = NewTable("SendingMode", "SendingModeId", typeof(Guid), "DevelopStoreId", typeof(Guid),
            "Name", typeof(string), "Payment", typeof(decimal), "LowExpenditureOnce", typeof(decimal));
        DataTable term = NewTable("CustomerTerm", "Balance", typeof(decimal));
        DataTable consignee = NewTable("Consignee", "Consignee", typeof(string), "Address", typeof(string), "Phone", typeof(string));
        ds.Tables.Add(sendingMode);
        ds.Tables.Add(term);
        ds.Tables.Add(consignee);
        DataRow[] customers = Rows("Customer", "CustomerId", customerId);
        if (customers.Length == 0)
            return ds;
        // the data holds one set of send modes for both order types: those of the customer's store's develop stores
        foreach (DataRow store in Rows("DevelopStore", "StoreId", customers[0]["StoreId"]))
            foreach (DataRow row in Rows("SendingMode", "DevelopStoreId", store["DevelopStoreId"]))
                Copy(row, sendingMode);
        Copy(customers[0], term);
        foreach (DataRow row in Rows("Consignee", "CustomerId", customerId))
            Copy(row, consignee);
        return ds;
    }

    [WebMethod]
    public long checkExitsFileLenght(string fileName)
    {
        FileInfo file = new FileInfo(UploadedPath(fileName));
        return file.Exists ? file.Length : 0;
    }

    [WebMethod]
    public void AppendChunk(string fileName, byte[] buffer, long offset)
    {
        using (FileStream fs = new FileStream(UploadedPath(fileName), offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
        {
            fs.Position = offset;
            fs.Write(buffer, 0, buffer.Length);
        }
    }

    [WebMethod]
    public string getFileMD5(string fileName)
    {
        string path = UploadedPath(fileName);
        if (!File.Exists(path))
            return string.Empty;
        using (FileStream fs = File.OpenRead(path))
        using (MD5 md5 = MD5.Create())
        {
            return BitConverter.ToString(md5.ComputeHash(fs));
        }
    }

    [WebMethod]
    public string CreateDIYProductOrder(Guid orderId, Guid customerId, string customerCode, string productName, string printRequirement,
        Guid sendModeId, string[] fileNames, int[] fileSizes, int appendPageCount, int devolopNumber, string shoppingCartXml,
        decimal baseAmount, decimal developAmount, decimal sendingAmount, Guid developStoreId, string consignee, string address, string phone)
    {
        if (Rows("Customer", "CustomerId", customerId).Length == 0 || fileNames.Length != fileSizes.Length)
            return "false";
        string[] memos = new string[fileNames.Length];
        for (int i = 0; i < fileNames.Length; i++)
        {
            if (checkExitsFileLenght(fileNames[i]) != fileSizes[i])
                return "false";
            memos[i] = printRequirement;
        }
        string done = NewOrderMaker().CreateNewDIYProcductOrder(customerId, customerCode, productName, sendModeId, fileNames, fileSizes, memos,
            appendPageCount, devolopNumber, baseAmount, developAmount, sendingAmount, developStoreId, consignee, address, phone);
        if (done != "done")
            return "false";
        return OrderCreated(orderId, customerId, productName, string.Join(",", fileNames), shoppingCartXml,
            baseAmount + developAmount + sendingAmount, sendModeId, consignee, phone);
    }

    [WebMethod]
    public string CreateNewPhotoPrintOrder(Guid orderId, Guid customerId, string customerCode, Guid sendModeId, string printRequirement,
        Guid developStoreId, string fileName, int fileSize, string[] details, decimal orderAmount, decimal sendingAmount,
        string consignee, string address, string phone)
    {
        if (Rows("Customer", "CustomerId", customerId).Length == 0 || checkExitsFileLenght(fileName) != fileSize)
            return "false";
        string done = NewOrderMaker().CreateNewPhotoPrintOrder(orderId, customerId, customerCode, sendModeId, developStoreId, details,
            orderAmount, sendingAmount, consignee, address, phone);
        if (done != "done")
            return "false";
        return OrderCreated(orderId, customerId, "网上冲印", fileName, string.Join("|", details) + " " + printRequirement,
            orderAmount + sendingAmount, sendModeId, consignee, phone);
    }

    /// <summary>
    /// Ends the order's unfinished entry, keeps the created order, and gives the reply: "true", or the pick-up
    /// information as ';'-separated text when the send mode is a shop pick-up (店面取件).
    /// </summary>
    private static string OrderCreated(Guid orderId, Guid customerId, string name, string files, string detail, decimal amount,
        Guid sendModeId, string consignee, string phone)
    {
        string reply = "true";
        DataRow[] modes = Rows("SendingMode", "SendingModeId", sendModeId);
        if (modes.Length > 0 && modes[0]["Name"].ToString().StartsWith("店面取件"))
        {
            DataRow store = Rows("DevelopStore", "DevelopStoreId", modes[0]["DevelopStoreId"])[0];
            reply = string.Join(";", new string[] { modes[0]["Name"].ToString(), "订单号:" + orderId.ToString("N"),
                "取件门店:" + store["Name"], "门店电话:" + store["Phone"], "取件人:" + consignee, "联系电话:" + phone });
        }
        lock (stateLock)
        {
            DataSet state = LoadState();
            DataRow unfinished = state.Tables["UnCompleteOrder"].Rows.Find(orderId);
            if (unfinished != null)
                state.Tables["UnCompleteOrder"].Rows.Remove(unfinished);
            state.Tables["CreatedOrder"].Rows.Add(orderId, customerId, name, files, detail, amount, sendModeId, reply, DateTime.Now);
            state.WriteXml(StateFile, XmlWriteMode.WriteSchema);
        }
        return reply;
    }

    private static OrderMaker NewOrderMaker()
    {
        OrderMaker maker = new OrderMaker();
        maker.ConnectionString = ConfigurationManager.ConnectionStrings["V8_dpm"].ConnectionString;
        return maker;
    }

    private static DataRow FindCustomer(string loginName, Guid storeId)
    {
        foreach (DataRow row in Rows("Customer", "LoginName", loginName))
            if (Same(row["StoreId"], storeId))
                return row;
        return null;
    }

    private static string StateFile
    {
        get { return ConfigurationManager.AppSettings["StateFile"]; }
    }

    /// <summary>Uploaded files are kept by their bare name, whatever folder (also a Windows one) the client sends.</summary>
    private static string UploadedPath(string fileName)
    {
        string folder = ConfigurationManager.AppSettings["UploadFolder"];
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, Path.GetFileName(fileName.Replace('\\', '/')));
    }

    private static DataSet LoadState()
    {
        DataSet state = new DataSet("ClientHandlerState");
        if (File.Exists(StateFile))
        {
            state.ReadXml(StateFile, XmlReadMode.ReadSchema);
        }
        else
        {
            state.Tables.Add(NewTable("UnCompleteOrder", "OrderId", typeof(Guid), "Amount", typeof(decimal), "UserId", typeof(Guid)));
            state.Tables.Add(NewTable("CreatedOrder", "OrderId", typeof(Guid), "CustomerId", typeof(Guid), "Name", typeof(string),
                "FileNames", typeof(string), "Detail", typeof(string), "Amount", typeof(decimal), "SendingModeId", typeof(Guid),
                "Reply", typeof(string), "CrtTime", typeof(DateTime)));
        }
        DataTable unfinished = state.Tables["UnCompleteOrder"];
        unfinished.PrimaryKey = new DataColumn[] { unfinished.Columns["OrderId"] };
        return state;
    }

    private static DataSet Data
    {
        get
        {
            if (data == null)
            {
                // element by element (DataSet.ReadXml would take Consignee's own Consignee column for a nested table)
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data/data.xml"));
                DataSet ds = new DataSet();
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("*"))
                {
                    DataTable table = ds.Tables.Contains(e.Name) ? ds.Tables[e.Name] : ds.Tables.Add(e.Name);
                    DataRow row = table.NewRow();
                    foreach (XmlElement field in e.SelectNodes("*"))
                    {
                        if (!table.Columns.Contains(field.Name))
                            table.Columns.Add(field.Name);
                        row[field.Name] = field.InnerText;
                    }
                    table.Rows.Add(row);
                }
                data = ds;
            }
            return data;
        }
    }

    /// <summary>The rows of a data.xml table whose column holds the value (compared as text, case ignored).</summary>
    private static DataRow[] Rows(string table, string column, object value)
    {
        List<DataRow> rows = new List<DataRow>();
        foreach (DataRow row in Data.Tables[table].Rows)
            if (Same(row[column], value))
                rows.Add(row);
        return rows.ToArray();
    }

    private static bool Same(object a, object b)
    {
        return string.Equals(Convert.ToString(a), Convert.ToString(b), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A named table of the given columns (name, type, name, type, ...).</summary>
    private static DataTable NewTable(string name, params object[] columns)
    {
        DataTable table = new DataTable(name);
        for (int i = 0; i < columns.Length; i += 2)
            table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
        return table;
    }

    /// <summary>Copies a data.xml row (text) into a typed table: the columns of the same names.</summary>
    private static DataRow Copy(DataRow from, DataTable to)
    {
        DataRow row = to.NewRow();
        foreach (DataColumn column in to.Columns)
        {
            if (!from.Table.Columns.Contains(column.ColumnName))
                continue;
            string text = from[column.ColumnName].ToString();
            row[column] = column.DataType == typeof(Guid) ? new Guid(text) : Convert.ChangeType(text, column.DataType, CultureInfo.InvariantCulture);
        }
        to.Rows.Add(row);
        return row;
    }
}
