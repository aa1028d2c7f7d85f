using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SQLite;
using System.IO;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Xml;
using Uploader.com.telnerel.cpv81;
using OrderHelper;
using System.Runtime.InteropServices;
using System.Text;
using Uploader.Properties;


namespace Uploader
{
 
    public partial class mainform : Form
    {
 

        /// <summary>
        /// Full path of the SQLite database file; init only starts the packaging worker when this
        /// file exists.
        /// </summary>
        string dataFileName = "";
        /// <summary>
        /// Built once in init as "data source=" plus the database path; every method opens its own
        /// short-lived connection from it, including those running on worker threads.
        /// </summary>
        string cnnString = "";
        /// <summary>
        /// Folder for package files, each named by its order item id in "N" format plus ".rar";
        /// init and mainform_Load both set it to the same path.
        /// </summary>
        string uploadPath = "";
        
        /// <summary>
        /// Startup packaging worker, created in init and started only when the database file
        /// exists.
        /// </summary>
        BackgroundWorker checkUploadOrderThread = null;
       
        /// <summary>
        /// Message id handled in DefWndProc to receive order ids and the "close" request from other
        /// processes.
        /// </summary>
        const int WM_COPYDATA = 0x4A;
        public mainform()
        {
            // Must run before init, which assigns notifyIcon1.Icon and so needs the designer
            // controls in place.
            InitializeComponent();
            init();
           
        }

        private void mainform_Load(object sender, EventArgs e)
        {
            // Same value init already stored, so uploadPath does not change between construction
            // and Load.
            uploadPath = Path.Combine(Application.StartupPath, "Work\\upload");
        }

        /// <summary>
        /// Sets the paths and, only when the database exists, starts the startup worker. With no
        /// database a message is shown and no worker runs, so InitUploadList is never reached and
        /// the panel stays empty until an order arrives through WM_COPYDATA.
        /// </summary>
        private void init()
        {
            checkUploadOrderThread = new BackgroundWorker();


            notifyIcon1.Icon = Resources.Logo;
            dataFileName = Path.Combine(Application.StartupPath, "clientdb.3df");
            uploadPath = Path.Combine(Application.StartupPath, "Work\\upload");
            cnnString = "data source=" + dataFileName;

            if (!File.Exists(dataFileName))
            {
                MessageBox.Show("数据库文件不存在");
            }
            else
            {
                // Handlers are attached before RunWorkerAsync so completion is never missed; the
                // constructor runs on the UI thread after controls exist, so RunWorkerCompleted
                // comes back on that thread.
                checkUploadOrderThread.WorkerSupportsCancellation = true;
                checkUploadOrderThread.DoWork += new DoWorkEventHandler(checkUploadOrderThread_DoWork);
                checkUploadOrderThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(checkUploadOrderThread_RunWorkerCompleted);

                checkUploadOrderThread.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread in two passes over snapshots read at the start: items without
        /// a stored package are built and stored, then items with a stored package get their disk
        /// copy checked against the stored md5 and rewritten from the database when it is missing
        /// or different. Both snapshots are filled before any update, so an item packaged in the
        /// first pass is not rechecked in the second.
        /// </summary>
        private void checkUploadOrderThread_DoWork(object sender, DoWorkEventArgs e)
        {
           
            DataSet ds = new DataSet();
            

            using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
            {
                cnn.Open();
                // First snapshot: unfinished items whose package has never been built.
                SQLiteCommand cmd = new SQLiteCommand("SELECT orderId, orderItemId, saveFolderGuid,isDiy FROM tb_uploadOrderItem WHERE (itemFile IS NULL) AND (uploadComplete = 0)", cnn);
                SQLiteDataAdapter adap = new SQLiteDataAdapter(cmd);
                adap.Fill(ds, "fileNullTable");

                // The adapter holds this same command as its SelectCommand, so changing
                // CommandText is enough for the second Fill to read a different set.
                cmd.CommandText = "SELECT orderId,orderItemId, saveFolderGuid, md5 FROM tb_uploadOrderItem WHERE (NOT (itemFile IS NULL)) AND (uploadComplete = 0)";
                adap.Fill(ds, "fileNotNullTable");

                // Stores the package bytes, their length and their MD5 string together; the second
                // pass and bar_UploadComplete both compare against this md5.
                string sqlString = "UPDATE tb_uploadOrderItem SET itemFile = @itemFile, fileSize = @fileSize, md5 = @md5 where orderItemId=@orderItemId";
                byte[] value=null;
                if (!Directory.Exists(uploadPath))
                {
                    Directory.CreateDirectory(uploadPath);
                }

                int iLoop = 0;
                Guid saveFolderGuid= Guid.Empty;
               //case of file is null
                for (iLoop = 0; iLoop < ds.Tables["fileNullTable"].Rows.Count; iLoop++)
                {
                    // These parses sit outside the try below, so a value that is not a GUID or
                    // boolean text ends the whole pass and reaches RunWorkerCompleted as e.Error.
                    Guid orderItemId = new Guid( ds.Tables["fileNullTable"].Rows[iLoop]["orderItemId"].ToString());
                    saveFolderGuid = new Guid(ds.Tables["fileNullTable"].Rows[iLoop]["saveFolderGuid"].ToString());
                    bool isDiy = bool.Parse(ds.Tables["fileNullTable"].Rows[iLoop]["isDiy"].ToString() );
                    Guid orderId =new Guid( ds.Tables["fileNullTable"].Rows[iLoop]["orderId"].ToString());

                    // An empty saveFolderGuid marks a shopping-cart order, whose package is built
                    // from all its cart rows. SumbitOrder uses the same rule. An item whose package
                    // cannot be built is reported and skipped, so the later items are still packaged.
                    try
                    {
                        if (saveFolderGuid == Guid.Empty)
                        {
                            value = getShoppingCartItemsData(orderId);
                        }
                        else
                        {
                            value = getItemData(saveFolderGuid, isDiy,orderId);
                        }
                    }
                    catch (Exception ep)
                    {
                        MessageBox.Show(ep.ToString());
                        continue;
                    }
                    // getShoppingCartItemsData returns null after showing its own error; such a
                    // row keeps itemFile null and is tried again on the next start.
                    if (value == null)
                    {
                        continue;
                    }
                    // The disk copy is written before the row is updated, and its name is the same
                    // one InitUploadList and the submitters build from the item id.
                    File.WriteAllBytes(Path.Combine(uploadPath,orderItemId.ToString("N") + ".rar"), value);
                    // The command object is shared with the queries and every loop turn, so old
                    // parameters are cleared before the UPDATE's four are added.
                    cmd.Parameters.Clear();
                    cmd.CommandText = sqlString;

                    cmd.Parameters.Add("@itemFile", DbType.Binary).Value = value;
                    cmd.Parameters.Add("@fileSize", DbType.Int32).Value = value.Length;
                    // getFileMD5 gives uppercase hex pairs joined by '-', the same form the second
                    // pass compares with.
                    cmd.Parameters.Add("@md5", DbType.String).Value = getFileMD5(value);
                    cmd.Parameters.Add("@orderItemId", DbType.Guid).Value = orderItemId;
                    cmd.ExecuteNonQuery();
                }
                //end of case of file is null
                //case of file is not null
                SQLiteDataReader rd = null;
                // Second pass: the package is already in the database, only the disk copy may need
                // restoring.
                for (iLoop = 0; iLoop < ds.Tables["fileNotNullTable"].Rows.Count; iLoop++)
                {
                    Guid orderItemId = new Guid(ds.Tables["fileNotNullTable"].Rows[iLoop]["orderItemId"].ToString());
                    
                    string uploadFile = Path.Combine(uploadPath, orderItemId.ToString("N") + ".rar");

                    // A file whose MD5 differs from the stored one is deleted so the next check
                    // rewrites it from the database blob.
                    if (File.Exists(uploadFile))// if file exits
                    {
                        string oldMd5 = ds.Tables["fileNotNullTable"].Rows[iLoop]["md5"].ToString();
                        string newMd5 = getFileMD5(File.ReadAllBytes(uploadFile));
                        if (oldMd5 != newMd5)
                        {
                            File.Delete(uploadFile);
                        }
                    }

                    // True both when the file was never there and when it was just deleted for a
                    // mismatch.
                    if (!File.Exists(uploadFile))
                    {
                        cmd.CommandText = "SELECT itemFile FROM tb_uploadOrderItem WHERE (orderItemId = @itemid)";
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@itemid", DbType.Guid).Value = orderItemId;
                        // The reader must be positioned on the row before GetBytes reads column 0,
                        // and it is closed right after because the same command and connection are
                        // reused in the next turn.
                        rd = cmd.ExecuteReader();
                        rd.Read();
                       

                        File.WriteAllBytes(uploadFile, GetBytes(rd, 0));
                        rd.Close();
                    }
                }
                // end of case if file is not null
               
            }

            // The file name holds only minutes and seconds, e.g. "0712.txt", so runs in a later
            // hour can reuse the same name. The folder is made on the first run.
            CheckFolderIsExit(Path.Combine(Application.StartupPath, "uploaddebug"));
            using (StreamWriter sw=new StreamWriter(Path.Combine(Application.StartupPath,"uploaddebug\\"+DateTime.Now.ToString("mmss")+".txt")))
            {
                // With no placeholders String.Format returns the text as built, e.g. three and one
                // rows give "fileNotNullTable3fileNullTable:1".
                sw.Write(String.Format("fileNotNullTable"
                    + ds.Tables["fileNotNullTable"].Rows.Count.ToString()
                    + "fileNullTable:"
                    + ds.Tables["fileNullTable"].Rows.Count.ToString()));
            }

            // Releases the two snapshot tables once the counts are written.
            ds.Dispose();
            
        }

        /// <summary>
        /// This runs on the UI thread even when DoWork threw, so the list is still built from
        /// whatever package files exist on disk. The error is shown first.
        /// </summary>
        private void checkUploadOrderThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.ToString());
            }
            // InitUploadList ends in UploadFiles, so this is where automatic uploading first
            // starts.
            InitUploadList();
            
        }

        /// <summary>
        /// For every unfinished item that has a package file on disk, adds a bar unless one with
        /// the same ItemId is already in the panel, then starts uploads. The id check lets this run
        /// after CheckNewOrderType has already added bars without adding them twice.
        /// </summary>
        private void InitUploadList()
        {
            using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
            {
                cnn.Open();
                SQLiteCommand cmd = new SQLiteCommand();
                // Reads all unfinished rows, including those whose packaging failed; the file
                // check below filters those out.
                cmd.CommandText = "SELECT orderItemId, isDiy, createTime FROM tb_uploadOrderItem where uploadComplete = 0";
                cmd.Connection = cnn;
                SQLiteDataReader rd = cmd.ExecuteReader();
                
                while (rd.Read())
                {
                    Guid itemId = rd.GetGuid(0);

                    string file = Path.Combine(uploadPath, itemId.ToString("N") + ".rar");

                    // The display name is the product kind plus the item's createTime as
                    // "yyMMddHHmmss".
                    string ordername =rd.GetBoolean(1)?"个性产品":"网上冲印";
                    // The item's stored createTime is appended as twelve digits: two each for
                    // year, month, day, hour, minute and second.
                    ordername += rd.GetDateTime(2).ToString("yyMMddHHmmss");

                    // Items with no package on disk get no bar now and wait for the next start.
                    if (!File.Exists(file))
                    {
                        Debug.Print("no file");
                        continue;
                    }
                    bool isExit= false;
                    // The as-cast assumes every panel control is an UploadFileControlbar, which
                    // holds because only bars are ever added.
                    for (int iLoop = 0; iLoop < container_upload.Controls.Count; iLoop++)
                    {

                        if (itemId == (container_upload.Controls[iLoop] as UploadFileControlbar).ItemId)
                        {
                            isExit=true;
                            break;
                        }
                    }
                    if(isExit)
                    {                        
                        continue;
                    }

                    UploadFileControlbar bar = new UploadFileControlbar(ordername, file, itemId);

                    // Every bar, whether added here or in CheckNewOrderType, reports completion
                    // through bar_UploadComplete.
                    bar.UploadComplete += new UploadFileControlbar.DelegateUploadComplete(bar_UploadComplete);
                    container_upload.Controls.Add(bar);
                }
            }

            UploadFiles();
        }

        /// <summary>
        /// Handles a bar's completion: optionally removes the bar, starts the next waiting uploads,
        /// then submits the order on a new worker only if the md5 the bar reports equals the stored
        /// md5 of that item.
        /// </summary>
        void bar_UploadComplete(Guid itemGuid, string md5, UploadFileControlbar bar)
        {
            // Read first because the bar may be removed from the panel next.
            string ordername = bar.OrderName;
            if (cb_clearFinishOrder.Checked)
            {
                container_upload.Controls.Remove(bar);
            }


            // Called before the database check so a freed upload slot is reused at once, even if
            // the check or the submit fails.
            UploadFiles();

            bool complete = false;
            Guid ordeGuid = Guid.Empty;
            try
            {
                using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
                {
                    cnn.Open();
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = cnn;

                    cmd.CommandText = "select orderId,md5 from tb_uploadOrderItem  where orderItemId=@guid";
                    cmd.Parameters.Add("@guid", DbType.Guid).Value=itemGuid;
                    SQLiteDataReader rd = cmd.ExecuteReader();
                    rd.Read();

                    // Only an exact string match counts; a different value, a NULL md5, a missing
                    // row or any other exception leaves complete false and the order stays
                    // unsubmitted.
                    if (rd.GetString(1)== md5)
                    {
                        complete = true;
                         ordeGuid = rd.GetGuid(0);
                    }


                    rd.Close();
                    rd.Dispose();
                }
            }

            catch (Exception ep)
            {
                Debug.Print(ep.ToString());
                complete = false;
            }
            if (complete && ordeGuid !=Guid.Empty)
            {

                // One worker per order with no completion handler, so SumbitOrder must catch and
                // show its own errors.
                BackgroundWorker th = new BackgroundWorker();
                th.DoWork += new DoWorkEventHandler(SumbitOrderThread_DoWork);
                // Index 0 holds the order Guid and index 1 the display name;
                // SumbitOrderThread_DoWork casts them back in that order.
                object[] args = new object[2];
                args[0] = ordeGuid;
                args[1] = ordername;
                th.RunWorkerAsync(args);
            }
        }

        /// <summary>
        /// Unpacks the argument array built in bar_UploadComplete and runs the submit on the worker
        /// thread.
        /// </summary>
        private void SumbitOrderThread_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = e.Argument as object[];
            SumbitOrder((Guid)args[0], (string)args[1]);
        }


        /// <summary>
        /// Loads the order header, its item rows and one detail table into a single DataSet, then
        /// hands it to the photo-print or DIY submitter. Any failure in loading or submitting ends
        /// up in the message box below.
        /// </summary>
        private void SumbitOrder(Guid orderId, string OrderName)
        {
            try
            {
                DataSet dataset = new DataSet();
                bool isDiyProduct = false;
                bool isShoppingCart = false;

                using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
                {
                    cnn.Open();
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = cnn;
                    // The header lands in "tb_order", which both submitters read as row 0.
                    cmd.CommandText = "select * from tb_uploadOrder where orderid=@orderid";
                    cmd.Parameters.Add("@orderid", DbType.Guid).Value = orderId;
                    SQLiteDataAdapter adap = new SQLiteDataAdapter(cmd);
                    adap.Fill(dataset, "tb_order");

                    // Same command and @orderid parameter; only the text changes before the next
                    // Fill.
                    cmd.CommandText = "select orderItemId,isDiy,fileSize,saveFolderGuid from tb_uploadOrderItem where orderid=@orderid";

                    adap.SelectCommand = cmd;

                    adap.Fill(dataset, "tb_orderItem");

                    // The product kind comes from the first item row alone; an order with no item
                    // rows throws here and is reported below.
                    isDiyProduct = bool.Parse(dataset.Tables["tb_orderItem"].Rows[0]["isDiy"].ToString());

                    if (!isDiyProduct)
                    {
                        cmd.CommandText = "select * from tb_photoPrintOrder where OrderId=@orderid";
                    }
                    else
                    {
                        Guid saveFolderGuid = new Guid(dataset.Tables["tb_orderItem"].Rows[0]["saveFolderGuid"].ToString());

                        // A cart is only recognised when the first item is marked isDiy; a non-DIY
                        // item with an empty saveFolderGuid goes the photo-print way.
                        if (saveFolderGuid == Guid.Empty)
                        {
                            cmd.CommandText = "select * from tb_shoppingCartOrder where orderId=@orderid";
                            isShoppingCart = true;
                        }
                        else
                        {
                            cmd.CommandText = "select * from tb_DiyOrder where orderId=@orderid";

                            isShoppingCart = false;

                        }


                    }

                    adap.SelectCommand = cmd;
                    // Whichever table was chosen, its rows are stored as "tb_orderDetails", the
                    // name both submitters read.
                    adap.Fill(dataset, "tb_orderDetails");

                
                }


                // Dispatches on the same flag that chose the detail table, so each submitter gets
                // the table shape it expects.
                if (!isDiyProduct)
                {
                    SumbitPrintPhotoOrder(dataset, OrderName);
                }
                else
                {
                    SumbitDiyProductOrder(dataset, OrderName, isShoppingCart);
                }
                dataset.Dispose();           

            }
            catch (Exception ep)
            {
                MessageBox.Show("SumbitOrder:\r\n" + ep.ToString());
            }
        }

        /// <summary>
        /// Builds the arguments for CreateDIYProductOrder from the header row and either the cart
        /// rows or the single DIY detail row, sends them, and on any reply but "false" deletes the
        /// order's local rows and shows a balloon. A reply other than "true" is also written out
        /// and opened first.
        /// </summary>
        private void SumbitDiyProductOrder(DataSet ds, string orderName,bool isShoppingCart)
        {
            try
            {
                ClientHandler handler = new ClientHandler();
                
                Guid orderId = new Guid(ds.Tables["tb_order"].Rows[0]["orderid"].ToString());
                Guid customerId = new Guid(ds.Tables["tb_order"].Rows[0]["customerid"].ToString());
                string customerCode = ds.Tables["tb_order"].Rows[0]["customercode"].ToString();
                Guid sendModeId = new Guid(ds.Tables["tb_order"].Rows[0]["sendmodeid"].ToString());
                decimal sendingPayment = decimal.Parse(ds.Tables["tb_order"].Rows[0]["sendingPayment"].ToString());
                Guid tradeDeskId = new Guid(ds.Tables["tb_order"].Rows[0]["storeid"].ToString());
                // A cart has no single product name, so a fixed label is sent instead.
                string productName = isShoppingCart ? "购物车订单" : ds.Tables["tb_orderDetails"].Rows[0]["diyProductName"].ToString();

                string printRequerit = ds.Tables["tb_order"].Rows[0]["printRequirt"].ToString();

                

                // Defaults used by a cart: no extra pages, no page price and a count of 1, so the
                // price arguments below reduce to orderAmount and 0.
                int appendPageCount = 0;
                decimal basePrice = 0;
                decimal pagePrice = 0;
                int DevolopNumber = 1;

                StringBuilder sb = new StringBuilder();

                if (isShoppingCart)
                {
                    // For a cart the whole order amount is the base price.
                    basePrice = decimal.Parse(ds.Tables["tb_order"].Rows[0]["orderAmount"].ToString());
                    DataTable dt = ds.Tables["tb_orderDetails"];
                    // The shopping-cart detail is sent as one <item> element per detail row, with
                    // productName (escaped for the quoted attribute), number and price attributes.
                    sb.Append("<xml name='shoppingcart'>");
                    //添加订单明细xml
                    for (int iLoop = 0; iLoop < dt.Rows.Count; iLoop++)
                    {
                        DataRow row = dt.Rows[iLoop];
                        // Example: a row with productName "A&B", devolopNumber 2 and price 10 adds
                        // <item productName='A&amp;B' number='2' price='10' />.
                        sb.Append(String.Format("<item productName='{0}' number='{1}' price='{2}' />",
                            System.Security.SecurityElement.Escape(row["productName"].ToString()),
                            row["devolopNumber"].ToString(),
                            row["price"].ToString()));

                    }
                    // end of 添加订单明细xml
                    sb.Append("</xml>");
                }
                else
                {
                    // A non-cart DIY order reads every price field from the first detail row,
                    // including the column spelled deolopNumber.
                    appendPageCount = int.Parse(ds.Tables["tb_orderDetails"].Rows[0]["appendPageCount"].ToString());
                    basePrice = decimal.Parse(ds.Tables["tb_orderDetails"].Rows[0]["basePrice"].ToString());
                    pagePrice = decimal.Parse(ds.Tables["tb_orderDetails"].Rows[0]["pagePrice"].ToString());
                    DevolopNumber = int.Parse(ds.Tables["tb_orderDetails"].Rows[0]["deolopNumber"].ToString());
                }
                // Only the first item's package name and size are sent, e.g. "<item id in N
                // format>.rar".
                Guid itemGuid = new Guid(ds.Tables["tb_orderItem"].Rows[0]["orderItemId"].ToString());

                string Consignee = ds.Tables["tb_order"].Rows[0]["Consignee"].ToString();
                string Address = ds.Tables["tb_order"].Rows[0]["Address"].ToString();
                string Phone = ds.Tables["tb_order"].Rows[0]["Phone"].ToString();

                // Example: basePrice 50, pagePrice 2, appendPageCount 4 and DevolopNumber 3 send
                // 150 as base amount and 3 x 2 x 4 = 24 for extra pages; a cart sends orderAmount
                // and 0.
                string responsxml = handler.CreateDIYProductOrder(orderId,
                    customerId,
                    customerCode,
                    productName,
                    printRequerit,
                    sendModeId,
                    new string[] { itemGuid.ToString("N") + ".rar" },
                    new int[] { int.Parse(ds.Tables["tb_orderItem"].Rows[0]["fileSize"].ToString()) },
                    appendPageCount,
                    DevolopNumber,
                    sb.ToString(),
                    basePrice * DevolopNumber,
                    DevolopNumber * pagePrice * appendPageCount,
                    sendingPayment,
                    tradeDeskId,
                    Consignee,
                    Address,
                    Phone);

                // On "false" the local rows stay, so the order remains pending in the database.
                if (responsxml == "false")
                {
                    return;
                }

                // Any reply other than "true" is taken as text for the operator, one line per
                // ';'-separated part.
                if (responsxml != "true")
                {
                    AlertSelfTakeOrderInfo(responsxml);
                }


                //删除临时订单记录
                using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
                {
                    cnn.Open();
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = cnn;
                    // Removes the order header, all its items and the DIY or cart detail rows in one
                    // connection, keyed by the same order id parameter.
                    cmd.CommandText = "DELETE FROM tb_uploadOrder WHERE (tb_uploadOrder.orderid = @orderid)";
                    cmd.Parameters.Add("@orderid", DbType.Guid).Value = orderId;
                    cmd.ExecuteNonQuery();


                    cmd.CommandText = "DELETE FROM tb_uploadOrderItem WHERE (orderId = @orderid)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE FROM tb_DiyOrder WHERE (orderId = @orderid)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE FROM tb_shoppingCartOrder WHERE (orderId = @orderid)";
                    cmd.ExecuteNonQuery();



                }

                // This path leaves the package file in uploadPath, while SumbitPrintPhotoOrder
                // deletes it after the rows.
                showBallInfo(orderName + "上传完成!");
            }
            catch (Exception ep)
            {
                // Runs on the submit worker, so the message box is shown from that thread.
                System.Windows.Forms.MessageBox.Show(ep.ToString());
            }
        }

        private void showBallInfo(string info)
        {
            // No balloon while the tray icon is hidden, which is the case after the main-window
            // menu item sets Visible to false.
            if (!notifyIcon1.Visible) return;
            notifyIcon1.BalloonTipText = info;
            // The 10 passed is the balloon timeout in milliseconds.
            notifyIcon1.ShowBalloonTip(10);

        }

        /// <summary>
        /// Sends a photo-print order: header fields plus one "number;price;photoSpecId" string per
        /// detail row and the first item's package name and size. The reply is handled as for DIY
        /// orders; on success the local rows and the package file are deleted.
        /// </summary>
        private void SumbitPrintPhotoOrder(DataSet ds, string orderName)
        {
            try
            {
                ClientHandler handler = new ClientHandler();
                Guid orderId = new Guid(ds.Tables["tb_order"].Rows[0]["orderid"].ToString());
                Guid customerId = new Guid(ds.Tables["tb_order"].Rows[0]["customerid"].ToString());
                string customerCode = ds.Tables["tb_order"].Rows[0]["customercode"].ToString();
                Guid sendModeId = new Guid(ds.Tables["tb_order"].Rows[0]["sendmodeid"].ToString());
                Guid tradeDeskId = new Guid(ds.Tables["tb_order"].Rows[0]["storeid"].ToString());
                string printRequerit = ds.Tables["tb_order"].Rows[0]["printRequirt"].ToString();
                decimal orderAmount = decimal.Parse(ds.Tables["tb_order"].Rows[0]["orderAmount"].ToString());
                decimal sendingPayment = decimal.Parse(ds.Tables["tb_order"].Rows[0]["sendingPayment"].ToString());

                string Consignee = ds.Tables["tb_order"].Rows[0]["Consignee"].ToString();
                string Address = ds.Tables["tb_order"].Rows[0]["Address"].ToString();
                string Phone = ds.Tables["tb_order"].Rows[0]["Phone"].ToString();

                string[] details = new string[ds.Tables["tb_orderDetails"].Rows.Count];
                //添加订单明细
                for (int iLoop = 0; iLoop < ds.Tables["tb_orderDetails"].Rows.Count; iLoop++)
                {
                    // Example: a row with number 2, price 1.5 and some photoSpecId gives "2;1.5;"
                    // followed by that id.
                    details[iLoop] = String.Format("{0};{1};{2}",
                        ds.Tables["tb_orderDetails"].Rows[iLoop]["number"].ToString(),
                        ds.Tables["tb_orderDetails"].Rows[iLoop]["price"].ToString(),
                        ds.Tables["tb_orderDetails"].Rows[iLoop]["photoSpecId"].ToString());
                }
                // end of添加订单明细

                Guid itemGuid = new Guid(ds.Tables["tb_orderItem"].Rows[0]["orderItemId"].ToString());
                string fileName = itemGuid.ToString("N") + ".rar";
                int fileSize = int.Parse(ds.Tables["tb_orderItem"].Rows[0]["fileSize"].ToString());

                string responsxml = handler.CreateNewPhotoPrintOrder(orderId, customerId, customerCode, sendModeId, printRequerit, tradeDeskId, fileName, fileSize, details, orderAmount, sendingPayment,
                    Consignee, Address, Phone);

                // Same reply rule as the DIY submitter: "false" keeps everything, any other
                // non-"true" text is shown to the operator.
                if (responsxml == "false") return;
                if (responsxml != "true")
                {
                    AlertSelfTakeOrderInfo(responsxml);
                }
                //删除临时订单记录
                using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
                {
                    cnn.Open();
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = cnn;
                    cmd.CommandText = "DELETE FROM tb_uploadOrder WHERE (tb_uploadOrder.orderid = @orderid)";
                    cmd.Parameters.Add("@orderid", DbType.Guid).Value = orderId;
                    cmd.ExecuteNonQuery();


                    cmd.CommandText = "DELETE FROM tb_uploadOrderItem WHERE (orderId = @orderid)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DELETE FROM tb_photoPrintOrder WHERE (OrderId = @orderid)";
                    cmd.ExecuteNonQuery();
                }

                // The name is rebuilt from the same item id as fileName above, so the file that
                // was uploaded is the one removed.
                File.Delete(Path.Combine(uploadPath, new Guid(ds.Tables["tb_orderItem"].Rows[0]["orderItemId"].ToString()).ToString("N")+".rar"));
                showBallInfo(orderName + "上传完成!");
              }
            catch (Exception ep)
            {
                System.Windows.Forms.MessageBox.Show(ep.ToString());
            }
        }

        /// <summary>
        /// Writes the reply as one line per ';'-separated part into a new GUID-named text file,
        /// then opens it with the shell's default program for .txt (under Mono, which cannot shell-open it, through
        /// xdg-open).
        /// </summary>
        private void AlertSelfTakeOrderInfo(string infoValue)
        {
            // Each reply gets its own new GUID file, so earlier replies are never overwritten.
            string path = Path.Combine(Application.StartupPath, "SelftTakeInfo");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string filename = Path.Combine(path, Guid.NewGuid().ToString("N") + ".txt");

            File.WriteAllLines(filename, infoValue.Split(new char[] { ';' }));

            Process shell = new Process();
            // Outside Unix this relies on UseShellExecute defaulting to true on .NET Framework, so
            // the .txt opens in its associated program.
            shell.StartInfo.FileName = filename;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Replaces the whole StartInfo, so the FileName set just above is not used on
                // Unix.
                shell.StartInfo = new ProcessStartInfo("xdg-open", "\"" + filename + "\"") { UseShellExecute = false };
            }
            shell.Start();
        }

        /// <summary>
        /// Starts idle bars, but only among the first threadNum unfinished bars in the panel. Busy
        /// bars still count toward that number, finished ones don't. Example: limit 2 with three
        /// idle bars starts the first two.
        /// </summary>
        private void UploadFiles()
        {
            // With auto upload off nothing starts; turning it back on calls this method again.
            if (!cb_autoUpload.Checked)
                return;

            //上传线程数量
             int threadNum = CheckUploadLimit();
 
             // Counts unfinished bars seen so far, busy or idle; finished bars are skipped before
             // counting.
             int iNum = 0;
             for (int iLoop = 0; iLoop < container_upload.Controls.Count; iLoop++)
             {
                 if ((container_upload.Controls[iLoop] as UploadFileControlbar).IsFinish) continue;

                 iNum++;
                 // Once the count passes the limit the rest of the panel is not looked at, so bars
                 // further down wait for a later call.
                 if (iNum > threadNum)
                     return;
                UploadFileControlbar bar = (UploadFileControlbar)container_upload.Controls[iLoop];
                // A busy bar uses one slot but needs no new start.
                if (bar.isBusy) continue;
               
               bar.Upload();
             }
        }

        /// <summary>
        /// Reads the thread limit from the text box. Text that is not an integer is reset to "2"
        /// and 2 is returned; 0 or a negative number parses and makes UploadFiles start nothing,
        /// since the first unfinished bar already passes the limit.
        /// </summary>
        private int CheckUploadLimit()
        {
            int limitNumber = 2;
            try
            {
                limitNumber = int.Parse(tb_uploadNumber.Text.Trim());
            }
            catch (Exception e)
            {
                Debug.Print(e.ToString());
                tb_uploadNumber.Text = "2";
            }
            return limitNumber;
        }

        /// <summary>
        /// Asks for confirmation only when some bar is unfinished; answering No cancels the close.
        /// Otherwise the tray icon is hidden and disposed so it leaves the notification area with
        /// the form. Application.Exit from the menu also passes through here.
        /// </summary>
        private void mainform_FormClosing(object sender, FormClosingEventArgs e)
        {

            bool hasItem = false;
            for (int iLoop = 0; iLoop < container_upload.Controls.Count; iLoop++)
            {
                if (!(container_upload.Controls[iLoop] as UploadFileControlbar).IsFinish)
                {
                    hasItem = true;
                    break;
                }
            }
            if (hasItem && MessageBox.Show("有尚未完成的任务是否退出上传程序？", "", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                e.Cancel = true;
            }
            else
            {
                notifyIcon1.Visible = false;
                notifyIcon1.Dispose();
            }

        }

        /// <summary>
        /// Creates the folder when missing; an existing folder is left untouched.
        /// </summary>
        private void CheckFolderIsExit(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
      

        /// <summary>
        /// Returns the part after the last '/', e.g. "a/b/c.jpg" gives "c.jpg"; text without '/'
        /// comes back whole.
        /// </summary>
        private string GetFileName(string flashTypeFileName)
        {
            string[] strs = flashTypeFileName.Split('/');
            return strs[strs.Length - 1];
        }

        /// <summary>
        /// Hashes the bytes with MD5 and formats the 16 bytes as uppercase hex pairs joined by '-',
        /// 47 characters in all; this string is what the database stores and compares.
        /// </summary>
        private string getFileMD5(byte[] data)
        {
            String md5Str = String.Empty;

            using (System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
            {
                md5Str = BitConverter.ToString(md5.ComputeHash(data));
            }
            return md5Str;

        }

        #region get byte array from sqlite
        /// <summary>
        /// Copies a blob column of the current row into one array in 2048-byte steps, advancing
        /// dataIndex by what each call returned until a call returns 0. Example: a 5000-byte blob
        /// is read as 2048, 2048 and 904 bytes. The reader must already be on a row.
        /// </summary>
        public byte[] GetBytes(SQLiteDataReader reader, int colIndex)
        {
            byte[] buffer = new byte[2048];
            long l;
            long dataIndex = 0;

            using (MemoryStream stream = new MemoryStream())
            {
                while ((l = reader.GetBytes(colIndex, dataIndex, buffer, 0, buffer.Length)) > 0)
                {
                    byte[] b = new byte[l];
                    Buffer.BlockCopy(buffer, 0, b, 0, (int)l);
                    stream.Write(b, 0, b.Length);

                    dataIndex += l;

                }

                return stream.ToArray();
            }


        }
        #endregion

        /// <summary>
        /// Returns the order's printRequirt from tb_uploadOrder, or an empty string when the order
        /// has no row.
        /// </summary>
        private string getPrintRequirt(Guid OrderId)
        {
            string printRequirt = string.Empty;
            using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
            {
                cnn.Open();
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = cnn;
                cmd.CommandText = "select printRequirt from tb_uploadOrder where orderid=@orderid";
                cmd.Parameters.Add("@orderid", DbType.Guid).Value = OrderId;
                SQLiteDataReader rd = cmd.ExecuteReader();
                rd.Read();
                if (rd.HasRows)
                {
                    printRequirt = rd.GetString(0);
                }
                rd.Close();
                rd.Dispose();
                    
            }
            return printRequirt;
        }

        /// <summary>
        /// Builds a photo-print package from Work\&lt;saveFolderGuid in N format&gt;\mainfest.xml.
        /// Items marked noprint='true' are only copied into a Reserved\&lt;timestamp&gt; folder;
        /// items marked noprint='false' are rendered by DealPrintPhoto, saved as JPEG into the
        /// order folder and added to the package as JPEG bytes. The manifest text, ItemType 1 and
        /// the print requirement are then set, and the work folder is deleted.
        /// </summary>
        private PhotoPrintItem GetPhotoItem(Guid saveFolderGuid, string printRequirt)
        {   
            string workFoler = Path.Combine(Application.StartupPath, "Work\\" + saveFolderGuid.ToString("N"));
            DateTime dt = DateTime.Now;
            string reservedFolder = Path.Combine(Application.StartupPath, "Reserved\\" + dt.ToString("yyMMddHHmmss"));
            // Creates the date and kind folders now; the final timestamp folder is only created
            // inside the loop when there is a photo to write.
            string orderFolder = GetSavedOrderFolderName(dt, false);
            PhotoPrintItem uploadItem = new PhotoPrintItem();
            XmlDocument xml = new XmlDocument();

            xml.Load(Path.Combine(workFoler, "mainfest.xml"));

            XmlNodeList xnodes = xml.SelectNodes("printInfo/item[@noprint='true']");

            for (int iLoop = 0; iLoop < xnodes.Count; iLoop++)
            {
                if (!Directory.Exists(reservedFolder))
                {
                    Directory.CreateDirectory(reservedFolder);
                }
                string fileName = xnodes[iLoop].Attributes["originalImage"].Value;
                // Copies from the path in originalImage as stored, overwriting a copy of the same
                // name.
                File.Copy(fileName, Path.Combine(reservedFolder, Path.GetFileName(fileName)), true);
 
            }

            
            xnodes = xml.SelectNodes("printInfo/item[@noprint='false']");
            Bitmap batchBitmap = null;
            try
            {
                for (int iLoop = 0; iLoop < xnodes.Count; iLoop++)
                {
                    if (!Directory.Exists(orderFolder))
                    {
                        Directory.CreateDirectory(orderFolder);
                    }

                    string fileName = xnodes[iLoop].Attributes["originalImage"].Value;

                    batchBitmap = DealPrintPhoto(xnodes[iLoop]);
                    
                    // Each saved copy gets a fresh GUID name, so its name has no link to the
                    // source file.
                    BitmapSaveToJpeg(batchBitmap, Path.Combine(orderFolder, Guid.NewGuid().ToString("N") + ".jpg"), 95);
                   
                    // Example: sizeName "A" and devcount "2" give the label "A-2" stored with the
                    // photo.
                    string sizeString = string.Format("{0}-{1}",
                        xnodes[iLoop].Attributes["sizeName"].Value,
                        xnodes[iLoop].Attributes["devcount"].Value);

                    // Encodes the bitmap again at the same quality, so the packaged bytes and the
                    // saved copy are two separate encodings.
                    uploadItem.InsertFileData(BitmapToArray(batchBitmap, 95), Path.GetFileName(fileName), sizeString);
                    batchBitmap.Dispose();
                    batchBitmap = null;
                }
            }
            catch (Exception ep)
            {
                // A photo that cannot be rendered ends the packaging: no incomplete package is
                // returned and the work folder stays for a later try.
                System.Windows.Forms.MessageBox.Show(ep.ToString());
                throw;
            }
            if (batchBitmap != null)
            {
                batchBitmap.Dispose();
            }
            uploadItem.ProductSttingInfo = xml.OuterXml;
            uploadItem.ItemType = 1;
            uploadItem.PrintRequirt = printRequirt;
            
            try
            {
                // A folder that cannot be deleted is only logged; the finished package is still
                // returned.
                Directory.Delete(workFoler, true);
            }
            catch (Exception ep)
            {
                Debug.Print(ep.ToString());
            }
            return uploadItem;

            
        }


        /// <summary>
        /// Looks up the order's print requirement in tb_uploadOrder and builds the package with it.
        /// </summary>
        private PhotoPrintItem GetPhotoItem(Guid saveFolderGuid, Guid OrderId)
        {
            string printRequirt = getPrintRequirt(OrderId);
             return GetPhotoItem(saveFolderGuid, printRequirt);
            
           
        }

        

        /// <summary>
        /// Saves the bitmap as JPEG at the given quality (95 here). Backslashes are turned into the
        /// platform separator so paths built with "\\" also work on Unix.
        /// </summary>
        private void BitmapSaveToJpeg(Bitmap bitmap, string filename, int Quality)
        {
            //先定义结果图像文件的EncoderParameters对象，便于压缩
            System.Drawing.Imaging.EncoderParameters eps = new System.Drawing.Imaging.EncoderParameters(1);


            System.Drawing.Imaging.EncoderParameter eqp = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Quality);


            eps.Param[0] = eqp;
            //保存
            bitmap.Save(filename.Replace('\\', Path.DirectorySeparatorChar), GetCodecInfo("image/jpeg"), eps);

        }

        /// <summary>
        /// Encodes the bitmap as JPEG at the given quality into memory and returns the bytes;
        /// ToArray is taken before the stream is disposed.
        /// </summary>
        private byte[] BitmapToArray(Bitmap bitmap, int Quality)
        {

            byte[] resultBytes=null;
            using (MemoryStream ms=new MemoryStream())
            {
                //先定义结果图像文件的EncoderParameters对象，便于压缩
                System.Drawing.Imaging.EncoderParameters eps = new System.Drawing.Imaging.EncoderParameters(1);


                System.Drawing.Imaging.EncoderParameter eqp = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Quality);


                eps.Param[0] = eqp;
                //保存
                bitmap.Save(ms, GetCodecInfo("image/jpeg"), eps);
                resultBytes = ms.ToArray();
            }
            return resultBytes;
        }

        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null when there
        /// is none.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetCodecInfo(string mimeType)
        {
            System.Drawing.Imaging.ImageCodecInfo[] CodecInfo = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            foreach (System.Drawing.Imaging.ImageCodecInfo ici in CodecInfo)
            {
                if (ici.MimeType == mimeType)
                    return ici;
            }
            return null;
        }



        /// <summary>
        /// Picks how a photo is fitted to its print size. isfullsceen "true" keeps the whole image
        /// on a white canvas; otherwise the custom cut from scale, cutX and cutY is used. Any
        /// exception in the cut branch, such as a missing attribute or a number that does not
        /// parse, falls back to a centred crop; a missing isfullsceen attribute throws before the
        /// try and reaches GetPhotoItem.
        /// </summary>
        private Bitmap DealPrintPhoto(XmlNode node)
        {
            string originalFileName = node.Attributes["originalImage"].Value;

            int settingWidth = int.Parse(node.Attributes["settingWidth"].Value);
            int settingHeight = int.Parse(node.Attributes["settingHeight"].Value);

            bool isFullSceen = node.Attributes["isfullsceen"].Value == "true";

            if (isFullSceen)
            {
                return MakeFullScreenResultImage(originalFileName, settingWidth, settingHeight);
            }

            try
            {
                // These three parses sit inside the try so an item without cut data takes the
                // centred-crop fallback.
                double scale = double.Parse(node.Attributes["scale"].Value);
                int cutX = int.Parse(node.Attributes["cutX"].Value);
                int cutY = int.Parse(node.Attributes["cutY"].Value);

                return MakeCustomCutResultImage(originalFileName, settingWidth, settingHeight, scale, cutX, cutY);
            }
            catch (Exception)
            {
                return MakeNoCuttomAndNotFullSceenResultImage(originalFileName, settingWidth, settingHeight);

            }
        }




        /// <summary>
        /// Places the whole image unscaled in the middle of a white canvas sized by
        /// GetFullScreenRec, then shrinks the canvas to the setting size when its width exceeds
        /// settingWidth. Example: a 4000x2000 image with setting 1200x1800 gets a 4000x2666 canvas
        /// with 333-pixel white bands above and below, then ScaleResultImage gives 1800x1200.
        /// </summary>
        public Bitmap MakeFullScreenResultImage(string filename, int settingWidth, int settingHeight)
        {
            Image originalImage = Image.FromFile(filename, false);
            int originalImageWidth = originalImage.Width;
            int originalImageHeight = originalImage.Height;
            int[] sizeArr = GetFullScreenRec(originalImageWidth, originalImageHeight, settingWidth, settingHeight);

            Bitmap resultBitmap = new Bitmap(sizeArr[0], sizeArr[1]);

            resultBitmap.SetResolution(300F, 300F);
            Graphics g = Graphics.FromImage(resultBitmap);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            g.Clear(Color.White);


            // Half the spare space on each axis centres the image; the canvas is never smaller
            // than the image, so both offsets are zero or more.
            int moveX = (sizeArr[0] - originalImageWidth) / 2;
            int moveY = (sizeArr[1] - originalImageHeight) / 2;


            g.DrawImage(originalImage, new Rectangle(moveX, moveY, originalImageWidth, originalImageHeight), new Rectangle(0, 0, originalImageWidth, originalImageHeight), GraphicsUnit.Pixel);
            g.Dispose();
            originalImage.Dispose();

            // Compares against settingWidth as given, not the sorted size, before scaling.
            if (sizeArr[0] > settingWidth)
            {
                resultBitmap = ScaleResultImage(resultBitmap, settingWidth, settingHeight);
            }


            return resultBitmap;
        }

        /// <summary>
        /// Returns the smallest canvas with the setting's aspect ratio that holds the whole image.
        /// Both pairs are sorted so the short side comes first, and fw and fo are long side over
        /// short side. An image more elongated than the setting keeps its long side; otherwise it
        /// keeps its short side. Example: 4000x2000 with setting 1200x1800 has fo 2 &gt; fw 1.5, so
        /// the long side stays 4000 and the short side becomes (int)(4000 / 1.5) = 2666.
        /// </summary>
        private int[] GetFullScreenRec(int originalImageWidth, int originalImageHeight, int settingWidth, int settingHeight)
        {
            #region 排序参数
            int WS = settingWidth;
            int HS = settingHeight;
            int temp = 0;
            if (HS < WS)
            {
                temp = HS;
                HS = WS;
                WS = temp;
            }

            int WO = originalImageWidth;
            int HO = originalImageHeight;

            if (HO < WO)
            {
                temp = HO;
                HO = WO;
                WO = temp;
            }
            #endregion


            double fw = (double)HS / (double)WS;
            double fo = (double)HO / (double)WO;

           
            int resultH = 0;
            int resultW = 0;

            if (fo > fw)   //高除以宽的比例 图片上部列入裁剪队伍
            {
                resultH = HO;
                resultW = (int)(HO / fw);
            }
            else
            {
                resultW = WO;
                resultH = (int)(WO * fw);
            }

            if (resultW > resultH)
            {
                temp = resultW;
                resultW = resultH;
                resultH = temp;
            }
            int[] sizeValue = new int[2];


            // The canvas takes the original's orientation; a square image takes the else branch
            // and comes out short side first.
            if (originalImageWidth > originalImageHeight)
            {
                sizeValue[0] = resultH;
                sizeValue[1] = resultW;
            }
            else
            {
                sizeValue[0] = resultW;
                sizeValue[1] = resultH;
            }

            return sizeValue;
        }

        /// <summary>
        /// Stretches the whole bitmap onto a canvas of the setting size, with width and height
        /// swapped to match the bitmap's orientation. Example: a 4000x2666 bitmap with setting
        /// 1200x1800 becomes 1800x1200. The aspect ratio is not checked here. The full-size bitmap is
        /// disposed, since each caller replaces it with the result.
        /// </summary>
        private Bitmap ScaleResultImage(Bitmap bitmap, int settingWidth, int settingHeight)
        {



            // true asks SortArray for the short side first, false for the long side first,
            // matching the bitmap.
            bool order = true;
            if (bitmap.Width > bitmap.Height)
            {
                order = false;
            }


            int[] s = SortArray(settingWidth, settingHeight, order);

            Bitmap result = new Bitmap(s[0], s[1]);

            result.SetResolution(300F, 300F);
            Graphics g = Graphics.FromImage(result);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.Clear(Color.White);

            g.DrawImage(bitmap, new Rectangle(0, 0, s[0], s[1]), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);

            g.Dispose();
            bitmap.Dispose();
            return result;

        }


        /// <summary>
        /// Orders two sizes: order true returns the smaller first, false the larger first. Example:
        /// (1200, 1800, false) gives [1800, 1200]; equal values come back unchanged.
        /// </summary>
        private int[] SortArray(int w, int h, bool order)
        {
            int[] sizeValue = new int[2];

            sizeValue[0] = w;
            sizeValue[1] = h;

            // true w <h
            // false w>H
            if (order)
            {
                if (w > h)
                {
                    sizeValue[0] = h;
                    sizeValue[1] = w;
                }
            }
            else
            {
                if (w < h)
                {
                    sizeValue[0] = h;
                    sizeValue[1] = w;
                }
            }

            return sizeValue;
        }



        /// <summary>
        /// Copies a region of the image at 1:1 into a canvas sized by GetCutFitRec, starting at the
        /// cut offset, then shrinks it like the other modes. The offsets are multiplied by scale
        /// and truncated first, e.g. scale 2.5 and cutX 100 give 250.
        /// </summary>
        private Bitmap MakeCustomCutResultImage(
            string filename,
            int settingWidth,
            int settingHeight,
            double scale,
            int cutX,
            int cutY)
        {
            cutX = (int)(scale * cutX);
            cutY = (int)(scale * cutY);

            Image originalImage = Image.FromFile(filename, false);
            int originalImageWidth = originalImage.Width;
            int originalImageHeight = originalImage.Height;

            int[] sizeArr = GetCutFitRec(originalImageWidth, originalImageHeight, settingWidth, settingHeight);

            Bitmap resultBitmap=new Bitmap(sizeArr[0],sizeArr[1]);
            resultBitmap.SetResolution(300F, 300F);

            Graphics g = Graphics.FromImage(resultBitmap);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.Clear(Color.White);


            // Source and destination rectangles have the same size, so no resizing happens in this
            // step; only the offset selects what part of the image is kept.
            g.DrawImage(originalImage, new Rectangle(0, 0, sizeArr[0], sizeArr[1]), new Rectangle(cutX, cutY, sizeArr[0], sizeArr[1]), GraphicsUnit.Pixel);
            g.Dispose();
            originalImage.Dispose();


            if (sizeArr[0] > settingWidth)
            {
                resultBitmap = ScaleResultImage(resultBitmap, settingWidth, settingHeight);
            }

            return resultBitmap;
        }


        /// <summary>
        /// Returns the largest rectangle with the setting's aspect ratio that fits inside the
        /// image, oriented like the image. Example: 2400x2000 with setting 1200x1800 has fo 1.2
        /// &lt; fw 1.5, so the long side stays 2400 and the short side becomes (int)(2400 / 1.5) =
        /// 1600, giving [2400, 1600]; a 4000x2000 image keeps its short side 2000 and gives [3000,
        /// 2000].
        /// </summary>
        private int[] GetCutFitRec(int originalImageWidth, int originalImageHeight, int settingWidth, int settingHeight)
        {
            #region 排序参数
            int WS = settingWidth;
            int HS = settingHeight;
            int temp = 0;
            if (HS < WS)
            {
                temp = HS;
                HS = WS;
                WS = temp;
            }

            int WO = originalImageWidth;
            int HO = originalImageHeight;

            if (HO < WO)
            {
                temp = HO;
                HO = WO;
                WO = temp;
            }
            #endregion


            double fw = (double)HS / (double)WS;
            double fo = (double)HO / (double)WO;

            int resultH = 0;
            int resultW = 0;

            if (fo < fw)   //高除以宽的比例 图片上部列入裁剪队伍
            {
                resultH = HO;
                resultW = (int)(HO / fw);
            }
            else
            {
                resultW = WO;
                resultH = (int)(WO * fw);
            }

            if (resultW > resultH)
            {
                temp = resultW;
                resultW = resultH;
                resultH = temp;
            }
            int[] sizeValue = new int[2];


            if (originalImageWidth > originalImageHeight)
            {
                sizeValue[0] = resultH;
                sizeValue[1] = resultW;
            }
            else
            {
                sizeValue[0] = resultW;
                sizeValue[1] = resultH;
            }

            return sizeValue;
        }

        /// <summary>
        /// Crops the GetCutFitRec rectangle from the middle of the image and shrinks it like the
        /// other modes. Example: a 4000x2000 image with a 3000x2000 crop starts the copy at x 500,
        /// y 0.
        /// </summary>
        private Bitmap MakeNoCuttomAndNotFullSceenResultImage(
           string filename,
           int settingWidth,
           int settingHeight)
        {


            Image originalImage = Image.FromFile(filename, false);
            int originalImageWidth = originalImage.Width;
            int originalImageHeight = originalImage.Height;

            int[] sizeArr = GetCutFitRec(originalImageWidth, originalImageHeight, settingWidth, settingHeight);

            Bitmap resultBitmap = new Bitmap(sizeArr[0],sizeArr[1]);

            resultBitmap.SetResolution(300F, 300F);

            Graphics g = Graphics.FromImage(resultBitmap);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.Clear(Color.White);

            int moveX = (originalImageWidth - sizeArr[0]) / 2;
            int moveY = (originalImageHeight - sizeArr[1]) / 2;

            g.DrawImage(originalImage, new Rectangle(0, 0, sizeArr[0], sizeArr[1]), new Rectangle(moveX, moveY, sizeArr[0], sizeArr[1]), GraphicsUnit.Pixel);
            g.Dispose();
            originalImage.Dispose();


            if (sizeArr[0] > settingWidth)
            {
                resultBitmap = ScaleResultImage(resultBitmap, settingWidth, settingHeight);
            }

            return resultBitmap;
        }

        /// <summary>
        /// Builds Orders\&lt;yyMMdd&gt;\&lt;kind&gt;\&lt;yyMMddHHmmss&gt;, creating the first two
        /// levels and returning the last one without creating it; GetPhotoItem creates it when it
        /// has a photo to write.
        /// </summary>
        private string GetSavedOrderFolderName(DateTime dt, bool isDiy)
        {

            string folder = Path.Combine(Application.StartupPath, "Orders\\" + dt.ToString("yyMMdd"));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            folder = Path.Combine(folder, isDiy ? "个性相册" : "网上冲印");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, dt.ToString("yyMMddHHmmss"));
        }

        /// <summary>
        /// diy相册对象
        /// </summary>
        /// <param name="saveFolderGuid">作品保存目录</param>
        /// <param name="printRequirt">冲印要求</param>
        /// <returns></returns>
        private DiyProductItem GetDiyProductItem(Guid saveFolderGuid, string printRequirt)
        {

            // Builds a DIY package from Work\customResultTempFolder\<saveFolderGuid in N format>.
            // Each image node in originImage\mainfest.xml names a picture that is read from the
            // userImage subfolder by file name only, so the folder part of the stored path is
            // ignored. The manifest text, ItemType 0 and the print requirement complete the
            // package.
            string workFolder = Path.Combine(Application.StartupPath, "Work\\customResultTempFolder\\" + saveFolderGuid.ToString("N"));


            string date = DateTime.Now.ToString("yyyyMMddHHmmss"); 

            string orderFolder = Path.Combine(Application.StartupPath, "Orders\\" + date);
            DiyProductItem uploadItem = new DiyProductItem();
            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(workFolder, "originImage\\mainfest.xml"));
            XmlNodeList nodes = xml.SelectNodes("imageList/item/container/item");

            for (int iLoop = 0; iLoop < nodes.Count; iLoop++)
            {
                if (!Directory.Exists(orderFolder))
                {
                    Directory.CreateDirectory(orderFolder);
                }

                string file = nodes[iLoop].Attributes["originalFileName"].Value;
                if (file.IndexOf("file:///") == 0)
                {
                    file = DecodeFileName(file);                    
                }
                file = Path.GetFileName(file);
                file = Path.Combine(workFolder, "userImage\\" + file);
                // DIY pictures are packaged as read from disk with no re-encoding, unlike printed
                // photos.
                uploadItem.InsertFileData(File.ReadAllBytes(file), Path.GetFileName(file));
            }

            uploadItem.ProductSttingInfo = xml.OuterXml;
            uploadItem.ItemType = 0;
            uploadItem.PrintRequirt = printRequirt;

            

            return uploadItem;
           
        }

        /// <summary>
        /// Looks up the order's print requirement in tb_uploadOrder and builds the DIY package with
        /// it.
        /// </summary>
        private DiyProductItem GetDiyProductItem(Guid saveFolderGuid, Guid OrderId)
        {
            string printRequirt = getPrintRequirt(OrderId);
            return GetDiyProductItem(saveFolderGuid, printRequirt);
        }


        public string DecodeFileName(string filename)
        {
            string localPath = filename;
            localPath = localPath.Replace("/", "\\");
            localPath = localPath.Replace("|", ":");
            localPath = localPath.Remove(0, 8);

            return localPath;            
        }
        /// <summary>
        /// 读取订单项数据到数组
        /// </summary>
        /// <param name="saveFolderGuid"></param>
        /// <param name="isDiy"></param>
        /// <param name="OrderId"></param>
        /// <returns></returns>
        private byte[] getItemData(Guid saveFolderGuid, bool isDiy,Guid OrderId)
        {
            // Serialized package for one order item; the print requirement is looked up by order
            // id.
            return isDiy ? getDiyItemData(saveFolderGuid,OrderId) : getPhotoItemData(saveFolderGuid,OrderId);             
        }

        private byte[] getShoppingCartItemData(Guid saveFolderGuid, bool isDiy,string printRequrit)
        {
            // Same choice as getItemData, but with the print requirement taken from the cart row,
            // since each cart entry has its own.
            return isDiy ? getDiyItemData(saveFolderGuid,printRequrit)  : getPhotoItemData(saveFolderGuid,printRequrit);
             
        }

        /// <summary>
        /// Serializes the photo-print package with BinaryFormatter; these bytes, not an archive,
        /// are what the ".rar" file holds. Exceptions from GetPhotoItem pass through to the caller.
        /// </summary>
        private byte[] getPhotoItemData(Guid saveFolderGuid,string printRequirt)
        {
            byte[] value = null;

            using (MemoryStream ms = new MemoryStream())
            {
                PhotoPrintItem meminstance = GetPhotoItem(saveFolderGuid, printRequirt);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, meminstance);
                value = ms.ToArray();

            }

            return value;
        }

        /// <summary>
        /// Same as the overload above with the print requirement read from tb_uploadOrder.
        /// </summary>
        private byte[] getPhotoItemData(Guid saveFolderGuid, Guid OrderId)
        {
            byte[] value = null;

            using (MemoryStream ms = new MemoryStream())
            {
                PhotoPrintItem meminstance = GetPhotoItem(saveFolderGuid, OrderId);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, meminstance);
                value = ms.ToArray();

            }

            return value;
        }

        /// <summary>
        /// Serializes the DIY package with BinaryFormatter; exceptions from reading the work folder
        /// pass through.
        /// </summary>
        private byte[] getDiyItemData(Guid saveFolderGuid, string printRequirt)
        {
            byte[] value = null;

            using (MemoryStream ms = new MemoryStream())
            {
                DiyProductItem meminstance = GetDiyProductItem(saveFolderGuid,printRequirt);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, meminstance);
                value = ms.ToArray();

            }

            return value;
        }


        /// <summary>
        /// Same as the overload above with the print requirement read from tb_uploadOrder.
        /// </summary>
        private byte[] getDiyItemData(Guid saveFolderGuid, Guid OrderId)
        {
            byte[] value = null;

            using (MemoryStream ms = new MemoryStream())
            {
                DiyProductItem meminstance = GetDiyProductItem(saveFolderGuid, OrderId);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(ms, meminstance);
                value = ms.ToArray();

            }

            return value;
        }

        /// <summary>
        /// Packs a whole cart: for each tb_shoppingCartOrder row of the order it adds the row's
        /// count and a nested serialized package built from that row's own work folder, then
        /// serializes the cart. Any failure shows a message and returns null, which the callers
        /// check or catch.
        /// </summary>
        private byte[] getShoppingCartItemsData(Guid orderId)
        {
            byte[] shoppingValue = null;

            try
            {
                ShoppingCartItem shoppingCartItem = new ShoppingCartItem();
                DataSet dataset = new DataSet();
                using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
                {
                    cnn.Open();
                    SQLiteCommand cmd = new SQLiteCommand();
                    cmd.Connection = cnn;
                    cmd.CommandText = "SELECT saveGuid, idDiy, devolopNumber,printRequirt FROM tb_shoppingCartOrder WHERE (orderId = @orderId)";

                    cmd.Parameters.Add("@orderId", DbType.Guid).Value = orderId;
                    SQLiteDataAdapter adap = new SQLiteDataAdapter(cmd);
                    // Fill without a table name puts the rows into Tables[0], which the loop
                    // reads.
                    adap.Fill(dataset);
                    cnn.Close();


                }

                for (int iLoop = 0; iLoop < dataset.Tables[0].Rows.Count; iLoop++)
                {
                    // The count is added just before the matching package, so index i of both
                    // lists refers to cart row i.
                    shoppingCartItem.DevolopNumberList.Add(int.Parse(dataset.Tables[0].Rows[iLoop]["devolopNumber"].ToString()));
                    bool isDiyItem = bool.Parse(dataset.Tables[0].Rows[iLoop]["idDiy"].ToString());
                    Guid saveFolderGuid = new Guid(dataset.Tables[0].Rows[iLoop]["saveGuid"].ToString());
                    string printRequirit=dataset.Tables[0].Rows[iLoop]["printRequirt"].ToString();

                    shoppingCartItem.InsertFileData(getShoppingCartItemData(saveFolderGuid, isDiyItem,printRequirit), "");
                }

                using (MemoryStream ms = new MemoryStream())
                {

                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    formatter.Serialize(ms, shoppingCartItem);
                    shoppingValue = ms.ToArray();

                }
            }
            catch (Exception ep)
            {
                MessageBox.Show("getShoppingCartItemsData:" + ep.ToString());
            }

            return shoppingValue;
        }

        /// <summary>
        /// Restores the hidden, minimized window from the tray.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            this.Show();
            WindowState = FormWindowState.Normal;
            this.Activate();
        }

        /// <summary>
        /// Minimizing hides the window and keeps the tray icon visible so it can be restored by
        /// double-click.
        /// </summary>
        private void mainform_Deactivate(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                notifyIcon1.Visible = true;
                this.Hide();
            }
        }
        
        /// <summary>
        /// Writes the window handle as a decimal number to handler.txt, where another process can
        /// read it to send WM_COPYDATA. Setting ShowInTaskbar in mainform_SizeChanged recreates the
        /// handle, so this runs again and keeps the file current.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            using (StreamWriter sw = new StreamWriter(Path.Combine(Application.StartupPath, "handler.txt")))
            {
                sw.Write(Handle.ToString());
            }
        }
        /// <summary>
        /// Handles WM_COPYDATA: "close" exits only when no bar is busy; otherwise the window is
        /// restored. Any other text must be an order GUID, which is then queued through
        /// CheckNewOrder. All other messages go to the base handler.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_COPYDATA: //窗口消息             
                    {
                        COPYDATASTRUCT cs = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));

                        
                        // With a busy bar a "close" request only brings the window up and returns
                        // below, leaving uploads running.
                        if (cs.lpData == "close" && !HasWorkingUploadThread())
                        {
                            
                            Application.Exit();
                            return;
                        }

                        this.Show();
                        WindowState = FormWindowState.Normal;
                        this.Activate();

                        if (cs.lpData == "close") return;
                        // Text that is not a GUID makes this constructor throw FormatException.
                        CheckNewOrder(new Guid(cs.lpData));
                        return;
                    }
            }
            base.DefWndProc(ref m);
        }


        /// <summary>
        /// Opens the main window and hides the tray icon, which also stops showBallInfo balloons
        /// until the window is minimized again.
        /// </summary>
        private void 主界面ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Show();
            WindowState= FormWindowState.Normal;
            notifyIcon1.Visible= false;
            
        }

        private void 退出ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Application.Exit raises FormClosing, so the prompt about unfinished tasks still
            // applies.
            Application.Exit();
        }

        /// <summary>
        /// Reads the order's item row and hands it on to CheckNewOrderType; when no item row exists
        /// the order id is reported as wrong and nothing is queued.
        /// </summary>
        private void CheckNewOrder(Guid orderGuid)
        {
            Guid orderItemId = Guid.Empty;
            Guid saveFolderGuid = Guid.Empty;
            bool isDiy = false;
                
            using (SQLiteConnection cnn =new SQLiteConnection(cnnString))
            {
                cnn.Open();

                SQLiteCommand cmd = new SQLiteCommand();
                cmd.CommandText = "SELECT orderItemId, saveFolderGuid,isDiy FROM tb_uploadOrderItem where orderid=@orderGuid";
                cmd.Connection = cnn;
                cmd.Parameters.Add("@orderGuid", DbType.Guid).Value = orderGuid;
                SQLiteDataReader rd = cmd.ExecuteReader();
                // Only the first item row of the order is used.
                rd.Read();
                if (rd.HasRows)
                {
                    orderItemId = rd.GetGuid(0);
                    saveFolderGuid = rd.GetGuid(1);
                    isDiy = rd.GetBoolean(2);
                }
            }

            if (orderItemId == Guid.Empty)
            {
                MessageBox.Show("订单错误！");
                return;
            }
            CheckNewOrderType(orderGuid, orderItemId, saveFolderGuid, isDiy);
        }
        /// <summary>
        /// Adds a bar at once with the package path it will use, then builds the package on a
        /// worker: the whole cart when saveFolderGuid is empty, otherwise the single item. The
        /// display name uses the current time, not createTime. Each worker's completion calls
        /// UploadFiles.
        /// </summary>
        private void CheckNewOrderType(Guid orderId, Guid orderItemid, Guid saveFolderGuid, bool isDiy)
        {


            string file = Path.Combine(uploadPath, orderItemid.ToString("N") + ".rar");
            string ordername = isDiy ? "个性产品" : "网上冲印";
            ordername += System.DateTime.Now.ToString("yyMMddHHmmss");


            UploadFileControlbar bar = new UploadFileControlbar(ordername, file, orderItemid);
            bar.UploadComplete += new UploadFileControlbar.DelegateUploadComplete(bar_UploadComplete);
            container_upload.Controls.Add(bar);

            if (saveFolderGuid == Guid.Empty)
            {
                BackgroundWorker th = new BackgroundWorker();

                th.DoWork += new DoWorkEventHandler(initShoppingCartFileThread_DoWork);
                th.RunWorkerCompleted += new RunWorkerCompletedEventHandler(initShoppingCartFileThread_RunWorkerCompleted);


                // The array order here must match the casts in initShoppingCartFileThread_DoWork:
                // orderId, item id, file path.
                th.RunWorkerAsync(new object[] { orderId, orderItemid, file });
            }
            else
            {
                BackgroundWorker th = new BackgroundWorker();


                th.DoWork += new DoWorkEventHandler(initFileThread_DoWork);
                th.RunWorkerCompleted += new RunWorkerCompletedEventHandler(initFileThread_RunWorkerCompleted);
                // The array order here must match the casts in initFileThread_DoWork: item id,
                // saveFolderGuid, isDiy, file path, orderId.
                th.RunWorkerAsync(new object[] { orderItemid, saveFolderGuid, isDiy, file, orderId });
            }

        }

        /// <summary>
        /// Also runs after DoWork caught and showed an error, so waiting bars are still started.
        /// </summary>
        private void initShoppingCartFileThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UploadFiles();
        }

        /// <summary>
        /// Builds the cart package for a newly arrived order, stores it in the item row and moves
        /// it into place under its final name.
        /// </summary>
        private void initShoppingCartFileThread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
            
                object[] p = e.Argument as object[];

                Guid orderId = (Guid)p[0];
                Guid orderitemid = (Guid)p[1];
                string file = (string)p[2];
                

                // A null result from a failed cart build makes the next write throw; the catch
                // shows it and the row stays unchanged.
                byte[] itemFile = getShoppingCartItemsData(orderId);
                // The file is written under a temporary name and takes its own name only once the
                // database row holds its md5, so a bar never starts on a missing or partial
                // package. The stored md5 is computed from the same bytes that were written.
                File.WriteAllBytes(file + ".part", itemFile);
                //修改数据库记录
                using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
                {
                    cnn.Open();
                    string sqlstr = "UPDATE tb_uploadOrderItem SET itemFile = @itemFile, fileSize = @fileSize, md5 = @md5 where orderItemId=@orderItemId";
                    SQLiteCommand cmd = new SQLiteCommand(sqlstr, cnn);
                    cmd.Parameters.Add("@itemFile", DbType.Binary).Value = itemFile;
                    cmd.Parameters.Add("@fileSize", DbType.Int32).Value = itemFile.Length;
                    cmd.Parameters.Add("@md5", DbType.String).Value = getFileMD5(itemFile);
                    cmd.Parameters.Add("@orderItemId", DbType.Guid).Value = orderitemid;

                    cmd.ExecuteNonQuery();
                }
                // File.Move throws when the target exists, so any older copy is deleted first;
                // deleting a missing file does nothing.
                File.Delete(file);
                File.Move(file + ".part", file);
                itemFile = null;
            }
            catch (Exception ep)
            {
                MessageBox.Show("initShoppingCartFileThread_DoWork"+ep.ToString());
            }
        }

        /// <summary>
        /// Also runs after a caught error, so other waiting bars are still started.
        /// </summary>
        private void initFileThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UploadFiles();
             
     }

        /// <summary>
        /// Builds the single-item package for a newly arrived order; any exception is shown and the
        /// row keeps its old values.
        /// </summary>
        private void initFileThread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {                

                object[] p = e.Argument as object[];
                Guid orderitemid = (Guid)p[0];
                Guid saveFolderGuid = (Guid)p[1];
                bool isDiy = (bool)p[2];
                string file = (string)p[3];
                Guid orderId = (Guid)p[4];

                byte[] itemFile = getItemData(saveFolderGuid, isDiy,orderId);

                // As for a cart: the package takes its own name once its row is updated.
                File.WriteAllBytes(file + ".part", itemFile);

                //修改数据库记录
                using (SQLiteConnection cnn = new SQLiteConnection(cnnString))
                {
                    cnn.Open();
                    string sqlstr = "UPDATE tb_uploadOrderItem SET itemFile = @itemFile, fileSize = @fileSize, md5 = @md5 where orderItemId=@orderItemId";
                    SQLiteCommand cmd = new SQLiteCommand(sqlstr, cnn);
                    cmd.Parameters.Add("@itemFile", DbType.Binary).Value = itemFile;
                    cmd.Parameters.Add("@fileSize", DbType.Int32).Value = itemFile.Length;
                    cmd.Parameters.Add("@md5", DbType.String).Value = getFileMD5(itemFile);
                    cmd.Parameters.Add("@orderItemId", DbType.Guid).Value = orderitemid;

                    cmd.ExecuteNonQuery();
                }
                // Any older copy is removed first because File.Move throws when the target exists.
                File.Delete(file);
                File.Move(file + ".part", file);
                
                itemFile = null;               
               
            }
            catch (Exception ep)
            {
                MessageBox.Show("initFileThread_DoWork:"+ep.ToString());
            }
        }


        /// <summary>
        /// Only switching auto upload on triggers a start; switching it off stops new starts in
        /// UploadFiles but leaves running bars alone.
        /// </summary>
        private void cb_autoUpload_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_autoUpload.Checked)
            {
                UploadFiles();
            }
        }

        /// <summary>
        /// Removes finished bars; the index steps back after each RemoveAt so the bar shifted into
        /// that slot is checked too. Example: finished bars at 0 and 1 are both removed, each time
        /// at index 0.
        /// </summary>
        private void cb_clearFinishOrder_CheckedChanged(object sender, EventArgs e)
        {
            
            for (int iLoop 
                = 0; iLoop < container_upload.Controls.Count; iLoop++)
            {

                if ( (container_upload.Controls[iLoop] as UploadFileControlbar).IsFinish)
                {
                    container_upload.Controls.RemoveAt(iLoop);
                    iLoop--;
                }
            }
        }

        private void mainform_VisibleChanged(object sender, EventArgs e)
        {
            
        }

       /// <summary>
       /// True when any bar in the panel reports isBusy; DefWndProc uses it to refuse a "close"
       /// request.
       /// </summary>
       private bool HasWorkingUploadThread()
       {
           bool hasBusy = false;
           for (int iLoop = 0; iLoop < container_upload.Controls.Count; iLoop++)
           {

               if ((container_upload.Controls[iLoop] as UploadFileControlbar).isBusy)
               {
                   hasBusy = true;
                   break;
               }
           }

           return hasBusy;
       }

        private void mainform_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the form off the taskbar while minimized; this recreates the window handle,
            // which OnHandleCreated writes out again.
            ShowInTaskbar = WindowState != FormWindowState.Minimized;
        }

       

       
    }
}
