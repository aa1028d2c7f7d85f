/*
 * Writes new orders to SQL Server, each create method inside one transaction on its own
 * connection. Each method first calls GetOrderTableCode, which uses a separate connection to read
 * the customer's earlier orders and build two codes, a daily order code and a running unique
 * number, padded with zeros by AppendNumber. A single SqlCommand then runs a fixed series of
 * INSERTs for the order header, its item rows, the price rows, a disbursement row and possibly a
 * delivery row, all tied together by one order GUID. The command text is replaced and its
 * parameters cleared between statements. Each call reads the connection string as it stands when
 * the call begins.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;

public class OrderMaker
{
    /// <summary>
    /// Starts empty, but the constructor always replaces it, so an instance is never left with an
    /// empty string unless a caller assigns one through the property.
    /// </summary>
    private string connectionString = "";

    public string ConnectionString
    {
        get { return connectionString; }
        set { connectionString = value; }
    }
    /// <summary>
    /// Points every new instance at a fixed SQL Express database that uses Windows authentication.
    /// Assign ConnectionString after construction to use another server.
    /// </summary>
    public OrderMaker()
    {
        connectionString = "Data Source=dbhost.example\\SQLEXPRESS;Initial Catalog=V8_dpm;Integrated Security=True";
    }
    /// <summary>
    /// Stores one custom-product order: the order, its items, the product row, the charges, the
    /// customer payment and the delivery row, all in one transaction. On success it returns
    /// "done"; any exception rolls everything back and its text is returned instead.
    /// </summary>
    public string CreateNewDIYProcductOrder(Guid customerGuid, string customerCode, string ProductName, Guid SendingModeId, string[] filenames, int[] sizes, string[] ReqMemo, int AppendPageCount, int DiyCount, decimal OrderBaseAmount, decimal DevelopAmount, decimal SendingAmount, Guid DevelopStoreId, string Consignee, string Address, string Phone)
    {
        // The new order's key. Every later INSERT in this method reuses it as OrderId, so all rows
        // of one call point at the same order.
        Guid OrderGuid = Guid.NewGuid();
        // Read once and reused for the code lookup, CrtTime, UDate and the disbursement
        // timestamps, so every row of one order has the same time.
        DateTime CurrentDateTime = DateTime.Now;
        // Runs before the connection and transaction below are opened, so its reads are not part
        // of the transaction. An exception thrown there reaches the caller directly instead of
        // coming back as returned text.
        string[] TableCode = GetOrderTableCode(customerGuid, customerCode, CurrentDateTime);
        string return_message = "done";

        // Build insert command.
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            // the insert query
            con.Open();
            // The transaction must be set on the command: SqlCommand throws when it runs on a
            // connection that has a pending local transaction without it.
            SqlTransaction trans = con.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.Transaction = trans;

            // Any failure from here to Commit, including a bad index into the parallel arrays,
            // ends in the catch below and undoes every row already inserted.
            try
            {
                // insert order table 
                cmd.CommandText = "INSERT INTO dpm_Order (OrderId, CustomerId, Code, UniqueNo, PackNo, OrderType, Name, State, GotState,SendingModeId, Downloader, ReqMemo, CrtTime) " +
                " VALUES (@OrderId,@CustomerId,@Code,@UniqueNo,'',8,@Name,0,0,@SendingModeId,'','',@CrtTime)";

                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@CustomerId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@Code", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@UniqueNo", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@SendingModeId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@CrtTime", System.Data.SqlDbType.DateTime);

                cmd.Parameters["@OrderId"].Value = OrderGuid;
                cmd.Parameters["@CustomerId"].Value = customerGuid;
                cmd.Parameters["@Code"].Value = TableCode[0];
                cmd.Parameters["@UniqueNo"].Value = TableCode[1];
                cmd.Parameters["@Name"].Value = ProductName;
                cmd.Parameters["@SendingModeId"].Value = SendingModeId;
                cmd.Parameters["@CrtTime"].Value = CurrentDateTime;

                // The row count is only traced; Debug.Print calls are compiled only into DEBUG
                // builds, so release builds do not check it.
                int count = cmd.ExecuteNonQuery();
                Debug.Print(count.ToString());
                // Later statements declare some of the same parameter names, @OrderId among them,
                // so the collection is emptied and each statement starts with only its own
                // placeholders.
                cmd.Parameters.Clear();

                // insert orderitem table 
                cmd.CommandText = "INSERT INTO dpm_OrderItem (OrderItemId, OrderId, Sequence, FileName, Size, CurDevelopPrice, DevelopCount,UDate, SID, PhotoSpecId, StorageHostId, Memo) " +
                " VALUES (@OrderItemId,@OrderId,@Sequence,@FileName,@Size,0.00,0,@UDate,@SID,0,1,@Memo)";
                // Parameters are declared once, and the loop below only overwrites their values
                // for each file.
                cmd.Parameters.Add("@OrderItemId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@Sequence", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@FileName", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@Size", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@UDate", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@SID", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@Memo", System.Data.SqlDbType.NVarChar, 255);
                // Set outside the loop because every item row of this order gets the same yyMMdd
                // date, taken from the shared timestamp.
                cmd.Parameters["@UDate"].Value = CurrentDateTime.ToString("yyMMdd");

                // filenames sets the row count. sizes and ReqMemo are read at the same index, so
                // each must have at least as many entries as filenames. A shorter array throws
                // IndexOutOfRangeException and the whole order is rolled back. An empty filenames
                // array inserts no item rows, but the other rows are still written.
                for (int i = 0; i < filenames.Length; i++)
                {
                    Guid orderitemguid = Guid.NewGuid();
                    cmd.Parameters["@OrderItemId"].Value = orderitemguid;
                    cmd.Parameters["@OrderId"].Value = OrderGuid;
                    // Sequence is 1-based: the first file gets 1.
                    cmd.Parameters["@Sequence"].Value = i + 1;
                    cmd.Parameters["@FileName"].Value = filenames[i];
                    cmd.Parameters["@Size"].Value = sizes[i];
                    // The "N" format gives the GUID as 32 hex digits without hyphens. With the
                    // "s-" prefix that is 34 characters, which fits the declared 50.
                    cmd.Parameters["@SID"].Value = string.Format("s-{0}", orderitemguid.ToString("N"));
                    cmd.Parameters["@Memo"].Value = ReqMemo[i];
                    count = cmd.ExecuteNonQuery();
                    Debug.Print("rv:{0}", count);
                }
                cmd.Parameters.Clear();

                // insert order diy table
                cmd.CommandText = "INSERT INTO dpm_OrderDiy (OrderDiyId, DiyProductId, CurBasePrice, CurPagePrice, AppendPageCount, OrderId,DiyCount, ProcessInfo) " +
               "VALUES (@OrderDiyId,@DiyProductId,@CurBasePrice,@CurPagePrice,@AppendPageCount,@OrderId,@DiyCount,'<imagelist />')";
                cmd.Parameters.Add("@OrderDiyId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@DiyProductId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@CurBasePrice", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@CurPagePrice", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@AppendPageCount", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@DiyCount", System.Data.SqlDbType.Int);

                // Both keys are new random GUIDs, so the product row is linked to the order only
                // through @OrderId.
                cmd.Parameters["@OrderDiyId"].Value = Guid.NewGuid();
                cmd.Parameters["@DiyProductId"].Value = Guid.NewGuid();
                // The base price and the develop amount passed in are stored here and again in the
                // fund row below, so the two rows hold the same figures.
                cmd.Parameters["@CurBasePrice"].Value = OrderBaseAmount;
                cmd.Parameters["@CurPagePrice"].Value = DevelopAmount;
                cmd.Parameters["@AppendPageCount"].Value = AppendPageCount;
                cmd.Parameters["@OrderId"].Value = OrderGuid;
                cmd.Parameters["@DiyCount"].Value = DiyCount;
                
                count = cmd.ExecuteNonQuery();
                Debug.Print("rv:{0}", count);
                cmd.Parameters.Clear();

                // insert order fund
                cmd.CommandText = "INSERT INTO dpm_OrderFund (OrderFundId, OrderId, OrderBaseAmount, BaseAmountType, DevelopAmount,SendingAmount, DiscountAmount, TotalAmount, State) " +
                "VALUES (@OrderFundId,@OrderId,@OrderBaseAmount,8,@DevelopAmount,@SendingAmount,0.00,@TotalAmount,0)";
                cmd.Parameters.Add("@OrderFundId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderBaseAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@DevelopAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@SendingAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@TotalAmount", System.Data.SqlDbType.Decimal);

                cmd.Parameters["@OrderFundId"].Value = Guid.NewGuid();
                cmd.Parameters["@OrderId"].Value = OrderGuid;
                cmd.Parameters["@OrderBaseAmount"].Value = OrderBaseAmount;
                cmd.Parameters["@DevelopAmount"].Value = DevelopAmount;
                cmd.Parameters["@SendingAmount"].Value = SendingAmount;

                // For example, base 20.00, develop 5.00 and sending 8.00 give 33.00. The discount
                // is fixed at 0.00 in the SQL, so this sum is stored as the total unchanged.
                decimal TotalAmount = OrderBaseAmount + DevelopAmount + SendingAmount;
                cmd.Parameters["@TotalAmount"].Value = TotalAmount;
                count = cmd.ExecuteNonQuery();
                Debug.Print("rv:{0}", count);
                cmd.Parameters.Clear();

                // customer disbursement
                cmd.CommandText = "INSERT INTO dpm_CustomerDisbursementHis (CustomerDisbursementHisId, CustomerId, DevelopStoreId, OrderId, Code,CashAmount, ScoreCashAmount, TotalAmount, State, Memo, DisburseDate, RecTime) " +
                    "VALUES (@CustomerDisbursementHisId,@CustomerId,@DevelopStoreId,@OrderId,@Code,@CashAmount,0.00,@TotalAmount,0,'',@DisburseDate,@RecTime)";
                cmd.Parameters.Add("@CustomerDisbursementHisId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@CustomerId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@DevelopStoreId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@Code", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@CashAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@TotalAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@DisburseDate", System.Data.SqlDbType.DateTime);
                cmd.Parameters.Add("@RecTime", System.Data.SqlDbType.DateTime);
                cmd.Parameters["@CustomerDisbursementHisId"].Value = Guid.NewGuid();
                cmd.Parameters["@CustomerId"].Value = customerGuid;
                cmd.Parameters["@DevelopStoreId"].Value = DevelopStoreId;
                cmd.Parameters["@OrderId"].Value = OrderGuid;
                // Uses the unique number (TableCode[1]), not the daily order code, so the
                // disbursement row matches the order's UniqueNo.
                cmd.Parameters["@Code"].Value = TableCode[1];
                // The whole total is recorded as cash, and the score-cash column is fixed at 0.00
                // in the SQL.
                cmd.Parameters["@CashAmount"].Value = TotalAmount;
                cmd.Parameters["@TotalAmount"].Value = TotalAmount;
                cmd.Parameters["@DisburseDate"].Value = CurrentDateTime;
                cmd.Parameters["@RecTime"].Value = CurrentDateTime;
                count = cmd.ExecuteNonQuery();
                Debug.Print("rv:{0}", count);
                cmd.Parameters.Clear();

                 // sending order
                cmd.CommandText = "INSERT INTO dpm_SendingOrder (SendingOrderId, OrderId, Consignee, Address, Phone) " + " VALUES (@SendingOrderId,@OrderId,@Consignee,@Address,@Phone)";
                cmd.Parameters.Add("@SendingOrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@Consignee", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@Address", System.Data.SqlDbType.NVarChar, 255);
                cmd.Parameters.Add("@Phone", System.Data.SqlDbType.NVarChar, 255);
                cmd.Parameters["@SendingOrderId"].Value = Guid.NewGuid();
                cmd.Parameters["@OrderId"].Value = OrderGuid;
                cmd.Parameters["@Consignee"].Value = Consignee;
                cmd.Parameters["@Address"].Value = Address;
                cmd.Parameters["@Phone"].Value = Phone;
                count = cmd.ExecuteNonQuery();
                Debug.Print("rv:{0}", count);

                // Runs only after every INSERT has succeeded, so the order header, items, product,
                // fund, disbursement and delivery rows are stored together or not at all.
                trans.Commit();
            }
            catch (Exception ex)
            {
                Debug.Print(ex.ToString());
                trans.Rollback();
                // Exception.ToString includes the type, the message and the stack trace, and this
                // whole text is what the caller gets in place of "done".
                return_message = ex.ToString();
            }
            finally
            {
                // Runs whether the commit succeeded or not. The using block also disposes the
                // connection when it ends.
                con.Close();
            }
        }
        return return_message;
    }

    /// <summary>
    /// Unlike the custom-product method, the caller supplies the order GUID here, and there is no
    /// base price: the total is develop plus sending. Items are described by encoded strings, not
    /// file names.
    /// </summary>
    public string CreateNewPhotoPrintOrder(Guid OrderGuid, Guid customerGuid, string customerCode, Guid SendingModeId,  Guid DevelopStoreId, string[] itemContents, decimal DevelopAmount, decimal SendingAmount, string Consignee, string Address, string Phone)
    {
        string return_message = "done";
        DateTime CurrentDateTime = DateTime.Now;
        // As in the custom-product method, the codes are read before the transaction starts, so an
        // exception from this lookup is thrown to the caller instead of being returned as text.
        string[] TableCode = GetOrderTableCode(customerGuid, customerCode, CurrentDateTime);

        // Build insert command.
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            // the insert query
            con.Open();
            // Every later statement is bound to this transaction through cmd.Transaction.
            SqlTransaction trans = con.BeginTransaction();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.Transaction = trans;

            try
            {
                // insert order table 
                cmd.CommandText = "INSERT INTO dpm_Order (OrderId, CustomerId, Code, UniqueNo, PackNo, OrderType, Name, State, GotState,SendingModeId, Downloader, ReqMemo, CrtTime) " +
                " VALUES (@OrderId,@CustomerId,@Code,@UniqueNo,'',1,@Name,0,0,@SendingModeId,'','',@CrtTime)";

                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@CustomerId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@Code", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@UniqueNo", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@SendingModeId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@CrtTime", System.Data.SqlDbType.DateTime);

                cmd.Parameters["@OrderId"].Value = OrderGuid;
                cmd.Parameters["@CustomerId"].Value = customerGuid;
                cmd.Parameters["@Code"].Value = TableCode[0];
                cmd.Parameters["@UniqueNo"].Value = TableCode[1];
                // The name is a fixed prefix followed by the shared timestamp as yyMMddHHmmss, so
                // two orders created in the same second get the same name.
                cmd.Parameters["@Name"].Value = string.Format("网上冲印:{0}",CurrentDateTime.ToString("yyMMddHHmmss"));
                cmd.Parameters["@SendingModeId"].Value = SendingModeId;
                cmd.Parameters["@CrtTime"].Value = CurrentDateTime;

                int count = cmd.ExecuteNonQuery();
                Debug.Print("order:{0}", count.ToString());
                cmd.Parameters.Clear();

                // insert orderitem table 
                cmd.CommandText = "INSERT INTO dpm_OrderItem (OrderItemId, OrderId, Sequence, FileName, Size, CurDevelopPrice, DevelopCount,UDate, SID, PhotoSpecId, StorageHostId, Memo) " +
                " VALUES (@OrderItemId,@OrderId,@Sequence,@FileName,1,@CurDevelopPrice,@DevelopCount,@UDate,@SID,@PhotoSpecId,1,@Memo)";
                // FileName is set empty below, and Size is written as the literal 1 in the SQL.
                // Only the count, price and spec vary from item to item.
                cmd.Parameters.Add("@OrderItemId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@Sequence", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@FileName", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@CurDevelopPrice", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@DevelopCount", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@UDate", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@SID", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@PhotoSpecId", System.Data.SqlDbType.Int);
                cmd.Parameters.Add("@Memo", System.Data.SqlDbType.NVarChar, 255);
                cmd.Parameters["@UDate"].Value = CurrentDateTime.ToString("yyMMdd");

                //o-item content foramt : count;price;photospecId
                for (int i = 0; i < itemContents.Length; i++)
                {
                    // For example, "3;0.50;2" splits into count 3, price 0.50 and spec 2. A string
                    // with fewer than three parts throws IndexOutOfRangeException, and a
                    // non-numeric part throws FormatException. Either one rolls back the whole
                    // order. Extra parts are ignored.
                    string[] strs = itemContents[i].Split(';');
                    Guid orderitemguid = Guid.NewGuid();
                    cmd.Parameters["@OrderItemId"].Value = orderitemguid;
                    cmd.Parameters["@OrderId"].Value = OrderGuid;
                    cmd.Parameters["@Sequence"].Value = i + 1;
                    cmd.Parameters["@FileName"].Value ="";
                    // decimal.Parse uses the current culture, so the decimal separator in the
                    // price part must match that culture.
                    cmd.Parameters["@CurDevelopPrice"].Value = decimal.Parse(strs[1]);
                    cmd.Parameters["@DevelopCount"].Value = int.Parse(strs[0]);
                    cmd.Parameters["@SID"].Value = string.Format("s-{0}", orderitemguid.ToString("N")); 
                    cmd.Parameters["@PhotoSpecId"].Value = int.Parse(strs[2]);
                    cmd.Parameters["@Memo"].Value ="";
                    count = cmd.ExecuteNonQuery();
                    Debug.Print("orderItem:{0}", count);
                }
                cmd.Parameters.Clear();

                // insert order fund
                cmd.CommandText = "INSERT INTO dpm_OrderFund (OrderFundId, OrderId, OrderBaseAmount, BaseAmountType, DevelopAmount,SendingAmount, DiscountAmount, TotalAmount, State) " +
                "VALUES (@OrderFundId,@OrderId,0.00,1,@DevelopAmount,@SendingAmount,0.00,@TotalAmount,0)";
                cmd.Parameters.Add("@OrderFundId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@DevelopAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@SendingAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@TotalAmount", System.Data.SqlDbType.Decimal);

                cmd.Parameters["@OrderFundId"].Value = Guid.NewGuid();
                cmd.Parameters["@OrderId"].Value = OrderGuid;
                cmd.Parameters["@DevelopAmount"].Value = DevelopAmount;
                cmd.Parameters["@SendingAmount"].Value = SendingAmount;

                // For example, develop 12.00 plus sending 6.00 gives 18.00. That value goes into
                // the fund row and twice into the disbursement row.
                decimal TotalAmount = DevelopAmount + SendingAmount;
                cmd.Parameters["@TotalAmount"].Value = TotalAmount;
                count = cmd.ExecuteNonQuery();
                Debug.Print("rv:{0}", count);
                cmd.Parameters.Clear();

                // customer disbursement
                cmd.CommandText = "INSERT INTO dpm_CustomerDisbursementHis (CustomerDisbursementHisId, CustomerId, DevelopStoreId, OrderId, Code,CashAmount, ScoreCashAmount, TotalAmount, State, Memo, DisburseDate, RecTime) " +
                    "VALUES (@CustomerDisbursementHisId,@CustomerId,@DevelopStoreId,@OrderId,@Code,@CashAmount,0.00,@TotalAmount,0,'',@DisburseDate,@RecTime)";
                cmd.Parameters.Add("@CustomerDisbursementHisId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@CustomerId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@DevelopStoreId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@Code", System.Data.SqlDbType.NVarChar, 50);
                cmd.Parameters.Add("@CashAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@TotalAmount", System.Data.SqlDbType.Decimal);
                cmd.Parameters.Add("@DisburseDate", System.Data.SqlDbType.DateTime);
                cmd.Parameters.Add("@RecTime", System.Data.SqlDbType.DateTime);
                cmd.Parameters["@CustomerDisbursementHisId"].Value = Guid.NewGuid();
                cmd.Parameters["@CustomerId"].Value = customerGuid;
                cmd.Parameters["@DevelopStoreId"].Value = DevelopStoreId;
                cmd.Parameters["@OrderId"].Value = OrderGuid;
                // Uses the unique number as the disbursement code, as the custom-product path
                // does.
                cmd.Parameters["@Code"].Value = TableCode[1];
                cmd.Parameters["@CashAmount"].Value = TotalAmount;
                cmd.Parameters["@TotalAmount"].Value = TotalAmount;
                cmd.Parameters["@DisburseDate"].Value = CurrentDateTime;
                cmd.Parameters["@RecTime"].Value = CurrentDateTime;
                count = cmd.ExecuteNonQuery();
                Debug.Print("rv:{0}", count);

                // sending order
                if (Consignee != "")
                {
                    // Parameters are cleared only inside this branch because the delivery INSERT
                    // is the only statement left. With an empty consignee the command is not used
                    // again.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "INSERT INTO dpm_SendingOrder (SendingOrderId, OrderId, Consignee, Address, Phone) " + " VALUES (@SendingOrderId,@OrderId,@Consignee,@Address,@Phone)";
                    cmd.Parameters.Add("@SendingOrderId", System.Data.SqlDbType.UniqueIdentifier);
                    cmd.Parameters.Add("@OrderId", System.Data.SqlDbType.UniqueIdentifier);
                    cmd.Parameters.Add("@Consignee", System.Data.SqlDbType.NVarChar, 50);
                    cmd.Parameters.Add("@Address", System.Data.SqlDbType.NVarChar, 255);
                    cmd.Parameters.Add("@Phone", System.Data.SqlDbType.NVarChar, 255);
                    cmd.Parameters["@SendingOrderId"].Value = Guid.NewGuid();
                    cmd.Parameters["@OrderId"].Value = OrderGuid;
                    cmd.Parameters["@Consignee"].Value = Consignee;
                    cmd.Parameters["@Address"].Value = Address;
                    cmd.Parameters["@Phone"].Value = Phone;
                    count = cmd.ExecuteNonQuery();
                    Debug.Print("rv:{0}", count);
                }

                // Commits the header, items, fund, disbursement and the optional delivery row as
                // one unit.
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // Unlike the custom-product method, there is no finally here. The connection is
                // closed only when the using block disposes it.
                return_message = ex.ToString();
            }
        }
        return return_message;
    }

    /// <summary>
    /// Returns two codes. [0] is "&lt;yyyyMMdd&gt;-&lt;customerCode&gt;-NNN", where NNN is the
    /// count of the customer's orders created today plus one. [1] is "&lt;yyMMdd&gt;-NNNNN", which
    /// continues the customer's highest stored UniqueNo. It uses its own connection and no
    /// transaction.
    /// </summary>
    private string[] GetOrderTableCode(Guid customerGuid, string customerCode, DateTime CurrentDateTime)
    {
        string[] tableCode = new string[2];

        // Build insert command.
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            // the query
            con.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;

            // DATEDIFF(day, ...) = 0 matches rows whose CrtTime falls on the same calendar day as
            // @currenttime. The time of day is therefore ignored, and it is set to midnight below.
            cmd.CommandText = "select count(code) from dpm_Order where CustomerId=@CustomerId and DATEDIFF(day,CrtTime,@currenttime)=0";
            cmd.Parameters.Add("@CustomerId", System.Data.SqlDbType.UniqueIdentifier);
            cmd.Parameters.Add("@currenttime", System.Data.SqlDbType.DateTime);
            cmd.Parameters["@CustomerId"].Value = customerGuid;
            DateTime today = new DateTime(CurrentDateTime.Year, CurrentDateTime.Month, CurrentDateTime.Day, 0, 0, 0);
            cmd.Parameters["@currenttime"].Value = today;
            SqlDataReader dataReader = cmd.ExecuteReader();
            // COUNT always returns exactly one row, so Read succeeds even when the customer has no
            // orders (the count is then 0).
            dataReader.Read();
            // For example, with two orders already today and customer code C01, the count becomes
            // 3 and is padded to "003", giving "<yyyyMMdd>-C01-003". After 999 orders the part
            // grows to four digits instead of wrapping.
            tableCode[0] = string.Format("{0}-{1}-{2}", today.ToString("yyyyMMdd"), customerCode, AppendNumber(string.Format("{0}", dataReader.GetInt32(0) + 1), 3));
            dataReader.Close();

            // MAX is taken over the text of the UniqueNo column. Codes that share a yyMMdd prefix
            // and have a five-digit counter therefore compare by the later date first, then by the
            // higher counter.
            cmd.CommandText = "SELECT MAX(UniqueNo) FROM dpm_Order where CustomerId=@CustomerId";
            cmd.Parameters.Clear();
            cmd.Parameters.Add("@CustomerId", System.Data.SqlDbType.UniqueIdentifier);
            cmd.Parameters["@CustomerId"].Value = customerGuid;
            dataReader = cmd.ExecuteReader();
            dataReader.Read();
            // With no earlier orders, MAX yields NULL. The reader returns DBNull, whose ToString
            // is empty, so the split gives one part and numbering starts at 1.
            string str = dataReader[0].ToString().Trim();
            int nextNumber = 1;
            string[] strs = str.Split('-');
            if (strs.Length==2)
            {
                // For example, "xxxxxx-00041" splits into two parts, 00041 parses to 41, and the
                // next number is 42, stored as "<yyMMdd>-00042". A second part that is not an
                // integer makes int.Parse throw, and this exception reaches the create method's
                // caller.
                nextNumber = int.Parse(strs[1])+1;
            }
            // The counter carries on from the customer's previous maximum, so it does not reset
            // when the date prefix changes.
            tableCode[1] = string.Format("{0}-{1}", today.ToString("yyMMdd"), AppendNumber(nextNumber.ToString(), 5));
            dataReader.Close();
            dataReader.Dispose();
        }
        return tableCode;
    }

    /// <summary>
    /// Left-pads numberString with zeros up to stringLenght characters. For example, ("7", 3) gives
    /// "007". A string that is already as long or longer, such as ("1234", 3), comes back
    /// unchanged, because the loop then runs zero times.
    /// </summary>
    private string AppendNumber(string numberString, int stringLenght)
    {
        string rv = numberString;
        for (int i = stringLenght - numberString.Length; i > 0; i--)
        {
            rv = "0" + rv;
        }
        return rv;
    }
}
