/*
 * Calls OrderMaker's photo-print and DIY order methods against a SQL Server endpoint and checks
 * what they wrote by reading that server's SQLite file back through Q, one concatenated string per
 * query. xUnit builds a new instance for each test. Each test therefore gets its own OrderMaker
 * and new mode, store and customer GUIDs, so a query by CustomerId finds only that test's orders.
 * The two date strings are taken when the instance is built and are compared with the codes,
 * unique numbers and item dates the maker writes.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using Xunit;

// OrderMaker (Uploader) against the running SQL Server stand-in (stubs/tds); rows are read back from its sqlite file.
public class OrderMakerTests
{
    const string Conn = "Data Source=127.0.0.1,14330;Initial Catalog=V8_dpm;User ID=sa;Password=standin";
    /// <summary>
    /// The server keeps its tables in this SQLite file. The TDS_DB environment variable overrides
    /// the fixed temp-folder default.
    /// </summary>
    static readonly string Db = Environment.GetEnvironmentVariable("TDS_DB") ?? "/tmp/jalvivik-dpm.db";
    readonly OrderMaker maker = new OrderMaker { ConnectionString = Conn };
    readonly Guid mode = Guid.NewGuid(), store = Guid.NewGuid(), customer = Guid.NewGuid();
    /// <summary>
    /// day is the yyyyMMdd prefix of dpm_Order.Code. d6 is the yyMMdd prefix of UniqueNo and of the
    /// payment Code, and it is the expected value of each item's UDate.
    /// </summary>
    readonly string day = DateTime.Now.ToString("yyyyMMdd"), d6 = DateTime.Now.ToString("yyMMdd");

    /// <summary>
    /// Returns the first column of the first row as invariant text, or an empty string when no row
    /// comes back. The id is bound as the GUID's default hyphenated text, and the OrderId and
    /// CustomerId columns are matched against that text.
    /// </summary>
    static string Q(string sql, object id)
    {
        using (var con = new SQLiteConnection("Data Source=" + Db))
        {
            con.Open();
            var cmd = new SQLiteCommand(sql, con);
            cmd.Parameters.AddWithValue("@id", id.ToString());
            return Convert.ToString(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
        }
    }

    [Fact]
    public void PhotoPrintOrdersWriteAllRowsAndCountOn()
    {
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();
        // Each item string is count;price;spec id. Two at 1.50 plus three at 2.00 gives the 9.00
        // develop amount, and with 5.00 sending the fund row totals 14.
        Assert.Equal("done", maker.CreateNewPhotoPrintOrder(first, customer, "C001", mode, store, new[] { "2;1.50;1", "3;2.00;2" }, 9.00m, 5.00m, "张三", "城东路1号", "13800000000"));
        // A second order under the same code on the same day takes the next numbers, -002 and
        // -00002. It also has zero sending and empty consignee fields.
        Assert.Equal("done", maker.CreateNewPhotoPrintOrder(second, customer, "C001", mode, store, new[] { "1;1.50;3" }, 1.50m, 0m, "", "", ""));

        // OrderType 1 marks a photo-print order; the DIY test expects 8.
        Assert.Equal(day + "-C001-001|" + d6 + "-00001|1|" + mode, Q("select Code||'|'||UniqueNo||'|'||OrderType||'|'||SendingModeId from dpm_Order where OrderId=@id", first));
        Assert.Equal(day + "-C001-002|" + d6 + "-00002", Q("select Code||'|'||UniqueNo from dpm_Order where OrderId=@id", second));
        // Items keep their input order as Sequence 1 and 2, and each one carries Size 1 and
        // today's UDate.
        Assert.Equal("1:2:1.5:1:1:" + d6 + ";2:3:2:2:1:" + d6, Q("select group_concat(s, ';') from (select Sequence||':'||DevelopCount||':'||CurDevelopPrice||':'||PhotoSpecId||':'||Size||':'||UDate s from dpm_OrderItem where OrderId=@id order by Sequence)", first));
        Assert.Equal("0|9|5|14", Q("select OrderBaseAmount||'|'||DevelopAmount||'|'||SendingAmount||'|'||TotalAmount from dpm_OrderFund where OrderId=@id", first));
        // The payment row reuses the order's UniqueNo as its Code and books the whole 14 as cash
        // against the given store.
        Assert.Equal(d6 + "-00001|14|14|" + store, Q("select Code||'|'||CashAmount||'|'||TotalAmount||'|'||DevelopStoreId from dpm_CustomerDisbursementHis where OrderId=@id", first));
        Assert.Equal("张三|城东路1号|13800000000", Q("select Consignee||'|'||Address||'|'||Phone from dpm_SendingOrder where OrderId=@id", first));
        // The second order has no consignee and zero sending, and it gets no shipping row at all.
        Assert.Equal("0", Q("select count(*) from dpm_SendingOrder where OrderId=@id", second));
    }

    [Fact]
    public void DiyOrderWritesAllRows()
    {
        // The DIY method takes no order id, so the order is found by this test's fresh customer.
        // Its return value is not checked here.
        maker.CreateNewDIYProcductOrder(customer, "C002", "宝宝成长册", mode, new[] { "a.zip", "b.zip" }, new[] { 100, 200 }, new[] { "封面", "" }, 2, 3, 10.00m, 2.50m, 5.00m, store, "李四", "城西路2号", "13900000000");

        string order = Q("select OrderId from dpm_Order where CustomerId=@id", customer);
        Assert.Equal(day + "-C002-001|" + d6 + "-00001|8|宝宝成长册", Q("select Code||'|'||UniqueNo||'|'||OrderType||'|'||Name from dpm_Order where OrderId=@id", order));
        // The SID filter counts only items whose SID is s- followed by their OrderItemId without
        // hyphens. An empty memo is stored as an empty string.
        Assert.Equal("1:a.zip:100:封面;2:b.zip:200:", Q("select group_concat(s, ';') from (select Sequence||':'||FileName||':'||Size||':'||Memo s from dpm_OrderItem where OrderId=@id and SID='s-'||replace(OrderItemId,'-','') order by Sequence)", order));
        Assert.Equal("10|2.5|2|3", Q("select CurBasePrice||'|'||CurPagePrice||'|'||AppendPageCount||'|'||DiyCount from dpm_OrderDiy where OrderId=@id", order));
        // Total is base 10 plus develop 2.5 plus sending 5, which is 17.5. BaseAmountType holds 8,
        // the same value as the DIY OrderType.
        Assert.Equal("10|8|2.5|5|17.5", Q("select OrderBaseAmount||'|'||BaseAmountType||'|'||DevelopAmount||'|'||SendingAmount||'|'||TotalAmount from dpm_OrderFund where OrderId=@id", order));
        Assert.Equal(d6 + "-00001|17.5|17.5", Q("select Code||'|'||CashAmount||'|'||TotalAmount from dpm_CustomerDisbursementHis where OrderId=@id", order));
        Assert.Equal("李四|城西路2号|13900000000", Q("select Consignee||'|'||Address||'|'||Phone from dpm_SendingOrder where OrderId=@id", order));
    }

    [Fact]
    public void FailingInsertRollsTheWholeOrderBack()
    {
        Guid order = Guid.NewGuid();
        // No phone: the last insert (dpm_SendingOrder) fails after the order, item, fund and payment rows.
        string result = maker.CreateNewPhotoPrintOrder(order, customer, "C003", mode, store, new[] { "1;1.50;1" }, 1.50m, 5m, "王五", "城南路3号", null);

        // Failures come back as the exception's text instead of being thrown. The test therefore
        // checks the type name and that the text names the missing @Phone parameter.
        Assert.StartsWith("System.Data.SqlClient.SqlException", result);
        Assert.Contains("@Phone", result);
        // One sum over the four tables: any row left by the earlier inserts would make it
        // non-zero.
        Assert.Equal("0", Q("select (select count(*) from dpm_Order where OrderId=@id)+(select count(*) from dpm_OrderItem where OrderId=@id)+(select count(*) from dpm_OrderFund where OrderId=@id)+(select count(*) from dpm_CustomerDisbursementHis where OrderId=@id)", order));

        // A DIY order with fewer sizes than files fails at its second item and says so.
        Assert.StartsWith("System.IndexOutOfRangeException", maker.CreateNewDIYProcductOrder(customer, "C003", "宝宝成长册", mode, new[] { "a.zip", "b.zip" }, new[] { 100 }, new[] { "", "" }, 0, 1, 10m, 0m, 5m, store, "王五", "城南路3号", "13900000000"));
        // Both failed calls used this test's customer, so a zero here also shows that the first
        // order left no dpm_Order row.
        Assert.Equal("0", Q("select count(*) from dpm_Order where CustomerId=@id", customer));
    }
}
