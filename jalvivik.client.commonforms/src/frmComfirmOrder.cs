/*
 * Prices and submits a print order for one of three sources: the shopping cart, a single DIY
 * product, or a single photo-print save. On load the form reads send modes, customer terms and
 * consignees, then a BackgroundWorker fills DataList with semicolon-separated rows (name; count;
 * original price; unit price; amount; photo spec id). On the UI thread initOrderData copies those
 * rows into the grid, and CountPayPrice totals them. That total filters the send modes and is
 * checked against the balance at submit. Each submit path registers an uncomplete order with the
 * web service, then writes tb_uploadOrder, tb_uploadOrderItem and a detail table to the local
 * SQLite file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Xml;
using System.Data.SQLite;
using System.Data.Common;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using jalvivik.client.commonforms.Properties;
using jalvivik.client.Model;
using jalvivik.client.Utils;
using V8WseHelper;

namespace jalvivik.client.commonforms
{
    public partial class frmComfirmOrder : Form
    {
        /// <summary>
        /// The flag chooses both the loader and the submit writer. When it is false, the caller
        /// must set IsDiy and SaveGuidString before the form loads, because Load reads both of
        /// them.
        /// </summary>
        public frmComfirmOrder(bool isComfirmFromShoppingCart)
        {
            InitializeComponent();
            IsComfirmFromShoppingCart = isComfirmFromShoppingCart;
        }

        /// <summary>
        /// Each entry becomes one grid row, its fields going into the cells in column order. The
        /// cart and DIY loaders replace the list. The photo-print loader appends to a list the
        /// caller already set.
        /// </summary>
        private List<String> dataList;

        public List<String> DataList
        {
            get { return dataList; }
            set { dataList = value; }
        }
     
        /// <summary>
        /// Guid of the save folder. The photo-print loader uses the string as given as a folder
        /// name under Work. The photo-print and DIY submits store it as saveFolderGuid.
        /// </summary>
        private String saveGuidString;

        public String SaveGuidString
        {
            get { return saveGuidString; }
            set { saveGuidString = value; }
        }
        
        /// <summary>
        /// Read in Load and btnSubmit_Click, so both always take the same branch and the grid
        /// layout matches what the writer expects.
        /// </summary>
        private bool isComfirmFromShoppingCart = false;

        public bool IsComfirmFromShoppingCart
        {
            get { return isComfirmFromShoppingCart; }
            set { isComfirmFromShoppingCart = value; }
        }

        /// <summary>
        /// Only consulted when the order does not come from the shopping cart.
        /// </summary>
        private bool isDiy = false;

        public bool IsDiy
        {
            get { return isDiy; }
            set { isDiy = value; }
        }

        /// <summary>
        /// All send modes for the customer. BindSendModesData shows only the modes for the first
        /// develop store whose minimum spend is below the current goods total.
        /// </summary>
        private DataTable sendingModeTable = null;
        private DataTable consigneeTable = null;
        /// <summary>
        /// Supplies Balance, from which the amount of unfinished orders is subtracted both for
        /// display and for the submit check.
        /// </summary>
        private CustomerTerm customerTerm = null;
        /// <summary>
        /// Sum of count × unit price (column 3) over all grid rows, rebuilt by CountPayPrice. It is
        /// written as orderAmount, checked against the balance, and used in the send-mode filter.
        /// </summary>
        private Decimal MoneyCounterForDiscount=0;//计算折扣金额
        /// <summary>
        /// Each photo-print album of the cart, by its guid, with its amount at the store prices.
        /// </summary>
        private Dictionary<string, decimal> photoPrintAlbumAmounts = new Dictionary<string, decimal>();
        /// <summary>
        /// Created at the start of Load, before any worker starts, because the workers call it for
        /// price tables.
        /// </summary>
        private WseHelper wseHelper=null;
        /// <summary>
        /// Pages beyond the product's MinPage, set by countSingleDiyProductOrderPrice. In the cart
        /// loader each DIY album overwrites it. Only SumbitDiYProduc stores it.
        /// </summary>
        private int appendPagecount = 0;
        /// <summary>
        /// Local product prices from tb_diyProduct. The RealPay pair starts equal to them and is
        /// replaced by the customer's prices when the web service returns any.
        /// </summary>
        private decimal basePrice=0;
        private decimal pagePrice=0;
        private decimal RealPayBasePrice = 0;
        private decimal RealPayPagePrice = 0;
        /// <summary>
        /// Payment column of the selected send mode, or 0 when nothing is selected. It is stored
        /// separately from the goods amount.
        /// </summary>
        private decimal sendingPayment = 0;

        /// <summary>
        /// Stored on the order row by the photo-print and DIY submits. The cart submit stores an
        /// empty string there and takes each album's value from info.xml instead.
        /// </summary>
        private String printRequirt;

        public String PrintRequirt
        {
            get { return printRequirt; }
            set { printRequirt = value; }
        }

        /// <summary>
        /// Set by the cart and DIY submits to the guid written to tb_uploadOrder.
        /// </summary>
        private Guid orderId;

        public Guid OrderId
        {
            get { return orderId; }
            set { orderId = value; }
        }

        #region  event

        /// <summary>
        /// The three tables all come from one DataSet fetched synchronously before binding. Binding
        /// the consignees fires SelectedIndexChanged, which fills the text boxes. The balance line
        /// runs right after a worker is started, so it does not wait for the grid. Example: balance
        /// 100 and unfinished orders 30.5 show 70.50, with the current culture's {0:N} format.
        /// </summary>
        private void frmComfirmOrder_Load(object sender, EventArgs e)
        {
            wseHelper = new WseHelper();
            DataSet ds = GlobalsHelper.VerifyOrderTerms(-1);
            this.sendingModeTable = GlobalsHelper.GetSendingModeTable(ds);
            this.customerTerm = GlobalsHelper.GetCustomerTerm(ds);
            this.consigneeTable = GlobalsHelper.GetConsigneeTable(ds);
            BindConsigneeInfos();
            BindDevStores();
            
            // The cart path passes the info.xml path as the worker argument. The other two paths
            // choose their loader by IsDiy.
            if (this.IsComfirmFromShoppingCart)
            {
                BackgroundWorker ShoppingCartInfoThread = new BackgroundWorker();
                ShoppingCartInfoThread.DoWork += new DoWorkEventHandler(ShoppingCartInfoThread_DoWork);
                ShoppingCartInfoThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ShoppingCartInfoThread_RunWorkerCompleted);
                ShoppingCartInfoThread.RunWorkerAsync(Path.Combine(Application.StartupPath, @"Work\customResultTempFolder\info.xml"));
            }
            else 
            {
                if (IsDiy)
                {
                    initDiyProductData();
                }
                else 
                {
                    initPhotoPrintData();
                }
            }
            this.txtBalance.Text = string.Format("{0:N}", customerTerm.Balance-wseHelper.getUncompleteOrderAmount(GlobalsHelper.Customer.CustomerId));
        }

        /// <summary>
        /// Raised back on the UI thread, so the grid can be touched here. The grid is filled before
        /// CountPayPrice because the totals are read from the grid cells.
        /// </summary>
        private void ShoppingCartInfoThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (LoadFailed(e))
            {
                return;
            }
            initOrderData();
            CountPayPrice();
        }

        /// <summary>
        /// Runs on the worker thread and reads albums marked inOrder. Every album whose type is not
        /// photoprint is priced as a DIY row at once, in album order. Photo-print albums are
        /// collected into one counter whose rows are added after all DIY rows.
        /// SubmitOrderFromShoppingCart relies on this order when it reads DIY rows by position.
        /// </summary>
        private void ShoppingCartInfoThread_DoWork(object sender, DoWorkEventArgs e)
        {
            DataList = new List<string>();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(e.Argument.ToString());
            XmlNodeList selectedProductNodes = xmldoc.SelectNodes("albumlist/album[@inOrder='true']");
            XmlNodeList PhotoPrintNodes = xmldoc.SelectNodes("albumlist/album[@inOrder='true' and @producttype='photoprint']");
            DataTable DevelopPriceTable=null;
            DataTable AllPhotoPrintPriceTable=null;
            PhotoPrintPayCounter PhotoPrintPayCounter=null;
            // The price tables are fetched only when a photo-print album is in the order, so a
            // cart with only DIY albums makes no price-table calls.
            if (PhotoPrintNodes != null && PhotoPrintNodes.Count > 0)
            {
                DevelopPriceTable = GlobalsHelper.GetDevelopPriceTable();
                AllPhotoPrintPriceTable = wseHelper.GetAllPhotoPrintPriceTable(GlobalsHelper.Customer.DevelopStoreId);
                PhotoPrintPayCounter = new PhotoPrintPayCounter();
            }
            for (int i = 0; i < selectedProductNodes.Count; i++)
            {
                if (selectedProductNodes[i].Attributes["producttype"].Value == "photoprint")
                {
                    // The price tables and the counter are created whenever at least one
                    // photo-print node exists, so they are never null when this branch runs. The
                    // album's own amount at the store prices is kept for its cart row.
                    PhotoPrintPayCounter albumCounter = CounerPhotoPrintOrderPrice(selectedProductNodes[i], DevelopPriceTable, AllPhotoPrintPriceTable);
                    // Pairs each print count with the DiscountPriceList entry at the same index.
                    // Example: counts 10 and 5 at 0.8 and 1.5 give 8 + 7.5 = 15.5.
                    decimal albumAmount = 0;
                    for (int j = 0; j < albumCounter.PrintNumberList.Count; j++)
                    {
                        albumAmount += albumCounter.PrintNumberList[j] * albumCounter.DiscountPriceList[j];
                    }
                    // Keyed by the album guid. A repeated guid overwrites the earlier amount.
                    photoPrintAlbumAmounts[selectedProductNodes[i].Attributes["guid"].Value] = albumAmount;
                    PhotoPrintPayCounter.InsertNewRecorder(albumCounter);
                    continue;
                    
                }
                else
                {
                    // The album's copy count, used as devolopNumber and multiplied into the row
                    // amount.
                    int i_printnum = int.Parse(selectedProductNodes[i].Attributes["printnumber"].Value);
                    DataList.Add(countSingleDiyProductOrderPrice(new Guid(selectedProductNodes[i].Attributes["guid"].Value), true, i_printnum));
                }
                
            }
            // GetData may return null, and then no photo-print rows are added.
            if (PhotoPrintPayCounter != null)
            {
                string[] str_photoPrintItems = PhotoPrintPayCounter.GetData();
                if (str_photoPrintItems != null)
                {
                    for (int i = 0; i < str_photoPrintItems.Length; i++)
                    {
                        DataList.Add(str_photoPrintItems[i]);
                    }
                }
            }
        }

        private string[] GetOrderPrice(XmlNode node)
        { 
            return null;
        }

        /// <summary>
        /// 计算某个特定的订单打印订单的价格信息
        /// </summary>
        /// <param name="PhotoPrintOrderNode"></param>
        private PhotoPrintPayCounter CounerPhotoPrintOrderPrice(XmlNode PhotoPrintOrderNode, DataTable PriceTable, DataTable AllPriceTable)
        {
            // Builds one album's record per photo spec. The spec list comes from the develop price
            // table, the counts from the album's mainfest.xml under Work\<guid in N format>. If a
            // spec appears twice in the price table, the later count is added to the first record
            // instead of creating a new one.
            PhotoPrintPayCounter result = new PhotoPrintPayCounter();
            Guid OrderGuid = new Guid(PhotoPrintOrderNode.Attributes["guid"].Value);
            string workPath = Path.Combine(Application.StartupPath, "Work");
            XmlDocument xmlMainfest = new XmlDocument();
            xmlMainfest.Load(Path.Combine(workPath, OrderGuid.ToString("N") + @"\mainfest.xml"));
            for (int i = 0; i < PriceTable.Rows.Count; i++)
            {
                // The XPath holds the spec id. A spec with no manifest items produces no record.
                XmlNodeList nodeList = xmlMainfest.SelectNodes("printInfo/item[@photoSpecId='" + PriceTable.Rows[i]["PhotoSpecId"].ToString() + "']");//当前种类的所有可能参与选择的
                if (nodeList == null || nodeList.Count == 0)
                {
                    continue;
                }
                // Example: three items with devcount 2, 1 and 4, the middle one with noprint
                // "true", give c = 6. Every item needs both attributes, or the worker throws and
                // LoadFailed closes the form.
                int c = 0;//计算出要打印的数量
                for (int j = 0; j < nodeList.Count; j++)
                {
                    XmlNode tSelNode = nodeList[j];
                    if (tSelNode.Attributes["noprint"].Value == "true")//被标识成original的照片或没被选中的照片
                        continue;
                    c = c + int.Parse(tSelNode.Attributes["devcount"].Value);
                }
                decimal price = decimal.Parse(PriceTable.Rows[i]["Price"].ToString());
                // The highest price for this spec across the rows of the all-stores table. It is
                // recorded as the original price beside the store price.
                decimal maxPhotoPrintPrice = GetMaxPhotoPrintPrice(AllPriceTable, PriceTable.Rows[i]["PhotoSpecId"].ToString());
                bool isComputed = false;
                int recordIndex = -1;
                for (int indexR = 0; indexR < result.PhotoSpecIdList.Count; indexR++)
                {
                    if(result.PhotoSpecIdList[indexR]==PriceTable.Rows[i]["PhotoSpecId"].ToString())
                    {
                        isComputed=true;
                        recordIndex=indexR;
                        break;
                    }
                }
                if(isComputed)
                {
                    result.UpdatePrintNumber(c,recordIndex);
                }
                else
                {
                    // The size name is taken from the first manifest item of the spec.
                    result.InsertNewRecorder(PriceTable.Rows[i]["PhotoSpecId"].ToString(), nodeList[0].Attributes["sizeName"].Value, maxPhotoPrintPrice, price, c);
                }
            }
            return result;
        }

        private void initDiyProductData()
        {
            // The save guid string is passed as the worker argument and parsed in DoWork.
            BackgroundWorker initDiyProductDataThread = new BackgroundWorker();
            initDiyProductDataThread.DoWork += new DoWorkEventHandler(initDiyProductDataThread_DoWork);
            initDiyProductDataThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(initDiyProductDataThread_RunWorkerCompleted);

            initDiyProductDataThread.RunWorkerAsync(SaveGuidString);
        }

        private void initDiyProductDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (LoadFailed(e))
            {
                return;
            }
            // Errors while filling the grid or totalling are only logged here, and the form stays
            // open.
            try
            {
                initOrderData();
                CountPayPrice();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.Print(exc.ToString());
            }
        }

        private void initDiyProductDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // A non-guid SaveGuidString throws here, which reaches LoadFailed. The single DIY row
            // always starts with count 1.
            Guid SaveGuid = new Guid(e.Argument.ToString());
            DataList = new List<string>();
            DataList.Add(countSingleDiyProductOrderPrice(SaveGuid, false, 1));
        }

        /// <summary>
        /// Returns one row: name; count; original unit price; charged unit price; amount; empty
        /// spec id. As a side effect it sets the page and price fields that SumbitDiYProduc stores.
        /// Example: 24 images, MinPage 20, base 50, page 2 gives 4 extra pages and 58. Customer
        /// prices of 45 and 1.5 give 51, and 3 copies give 153.00.
        /// </summary>
        private string countSingleDiyProductOrderPrice(Guid SaveGuid, bool isShoppingcart, int devolopNumber)
        {
            string mainfestPath = "";
            // Cart albums keep their manifest under customResultTempFolder\<guid N>\originImage. A
            // single DIY product uses the fixed customTempFolder path, so SaveGuid does not affect
            // that path.
            if (isShoppingcart)
            {
                mainfestPath = Path.Combine(Application.StartupPath, @"Work\customResultTempFolder\" + SaveGuid.ToString("N") + @"\originImage\mainfest.xml");
            }
            else
            {
                mainfestPath = Path.Combine(Application.StartupPath, @"Work\customTempFolder\originImage\mainfest.xml");
            }
            XmlDocument mainfestDoc = new XmlDocument();
            mainfestDoc.Load(mainfestPath);
            DataSet ds = new DataSet();
            // The document's first child must carry diyproductid and albumname.
            Guid proGuid = new Guid(mainfestDoc.FirstChild.Attributes["diyproductid"].Value);
            readDataset(ds, proGuid);
            appendPagecount = mainfestDoc.SelectNodes("imageList/item").Count - int.Parse(ds.Tables[0].Rows[0]["MinPage"].ToString());
            // The chained assignment makes the charged prices default to the local ones when no
            // customer price exists.
            pagePrice = RealPayPagePrice = decimal.Parse(ds.Tables[0].Rows[0]["PagePrice"].ToString());
            basePrice = RealPayBasePrice = decimal.Parse(ds.Tables[0].Rows[0]["BasePrice"].ToString());
            decimal onceFinished = basePrice + appendPagecount * pagePrice;
            decimal totalfinished =onceFinished;
            DataTable priceTable = wseHelper.GetDIYProductPriceTable(GlobalsHelper.Customer.CustomerId, proGuid);
            if (priceTable != null && priceTable.Rows.Count > 0)
            {
                RealPayBasePrice = decimal.Parse(priceTable.Rows[0]["BasePrice"].ToString());
                RealPayPagePrice = decimal.Parse(priceTable.Rows[0]["PagePrice"].ToString()); 
                totalfinished = RealPayBasePrice + appendPagecount * RealPayPagePrice;
            }
            // The empty last field leaves the spec cell blank, which lets
            // dataGridView1_CellBeginEdit allow editing the count. Prices are written with {N},
            // and later parsed back with decimal.Parse under the same culture.
            string finnalResult = string.Format("{0};{1};{2:N};{3:N};{4:N};{5}", mainfestDoc.FirstChild.Attributes["albumname"].Value, devolopNumber, onceFinished, totalfinished, devolopNumber * totalfinished,"");
            ds.Dispose();
            mainfestDoc = null;
            return finnalResult;
        }

        /// <summary>
        /// Fills a table named diyproduct from the local clientdb.3df file. The caller reads
        /// Tables[0].Rows[0], so the product must exist locally, otherwise indexing throws.
        /// </summary>
        private void readDataset(DataSet ds, Guid productId)
        {
            string connectionString = "data source=" + Path.Combine(Application.StartupPath, "clientdb.3df");
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                SQLiteCommand selectCommand = new SQLiteCommand("select * from tb_diyProduct where DiyProductId=@guid", connection);
                selectCommand.Parameters.Add("@guid", DbType.Guid).Value = productId;
                SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand);
                adapter.Fill(ds, "diyproduct");
            }
        }

        private void initPhotoPrintData()
        {
            // Photo-print counts come from the manifest, so the count column is locked for this
            // path.
            dataGridView1.Columns[1].ReadOnly = true;
            BackgroundWorker initPhotoPrintDataThread = new BackgroundWorker();
            initPhotoPrintDataThread.DoWork += new DoWorkEventHandler(initPhotoPrintDataThread_DoWork);
            initPhotoPrintDataThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(initPhotoPrintDataThread_RunWorkerCompleted);
            initPhotoPrintDataThread.RunWorkerAsync();
        }

        private void initPhotoPrintDataThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (LoadFailed(e))
            {
                return;
            }
            try
            {
                initOrderData();
                CountPayPrice();
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.Print(exc.ToString());
            }
        }

        /// <summary>
        /// A loader that failed, e.g. on a missing manifest, leaves nothing to price: the user is told and the
        /// dialog closes without an order.
        /// </summary>
        private bool LoadFailed(RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                return false;
            }
            Debug.Print(e.Error.ToString());
            MessageBox.Show("数据读取失败");
            // Close runs on the UI thread here. Returning true tells the caller to skip the grid
            // and totals.
            this.Close();
            return true;
        }

        /// <summary>
        /// Adds one row for each spec in the develop price table that has items in the manifest.
        /// The amount is count × store price and the original price is the cross-store maximum.
        /// Example: 12 prints at 0.5, with a maximum of 0.8, give "name;12;0.8;0.5;6.00;specId".
        /// The unit price field is the raw ToString of the price. The non-empty spec id makes
        /// CellBeginEdit reject edits.
        /// </summary>
        private void initPhotoPrintDataThread_DoWork(object sender, DoWorkEventArgs e)
        {
            Guid saveguid = new Guid(SaveGuidString);
            string workPath = Path.Combine(Application.StartupPath, "Work");
            XmlDocument xmlMainfest = new XmlDocument();

            // SaveGuidString is used as written for the folder name, while the cart path formats
            // guids with "N".
            xmlMainfest.Load(Path.Combine(workPath, SaveGuidString + @"\mainfest.xml"));
            DataTable PriceTable = GlobalsHelper.GetDevelopPriceTable();
            DataTable AllPriceTable = wseHelper.GetAllPhotoPrintPriceTable(GlobalsHelper.Customer.DevelopStoreId);
            if (DataList == null)
            {
                DataList = new List<string>();
            }
            for (int i = 0; i < PriceTable.Rows.Count; i++)
            {
                XmlNodeList nodeList = xmlMainfest.SelectNodes("printInfo/item[@photoSpecId='" + PriceTable.Rows[i]["PhotoSpecId"].ToString() + "']");//当前种类的所有可能参与选择的
                if (nodeList == null || nodeList.Count == 0)
                {
                    continue;
                }
                int c = 0;//计算出要打印的数量
                for (int j = 0; j < nodeList.Count; j++)
                {
                    XmlNode tSelNode = nodeList[j];
                    if (tSelNode.Attributes["noprint"].Value == "true")//被标识成original的照片或没被选中的照片
                        continue;
                    c = c + int.Parse(tSelNode.Attributes["devcount"].Value);
                }
                decimal lineAmount = c * decimal.Parse(PriceTable.Rows[i]["Price"].ToString());
                DataList.Add(string.Format("{0};{1};{2};{3};{4};{5}", PriceTable.Rows[i]["PhotoSpecName"].ToString(), c, GetMaxPhotoPrintPrice(AllPriceTable, PriceTable.Rows[i]["PhotoSpecId"].ToString()), PriceTable.Rows[i]["Price"].ToString(), string.Format("{0:N}", lineAmount), PriceTable.Rows[i]["PhotoSpecId"].ToString()));
            }
        }

        /// <summary>
        /// 获取某种打印规格在所有冲印店中的最大价格
        /// </summary>
        /// <param name="priceTable"></param>
        /// <param name="photoSpec"></param>
        /// <returns></returns>
        private decimal GetMaxPhotoPrintPrice(DataTable priceTable, string photoSpec)
        {
            // Starts from 0, so a spec with no rows yields 0. Example: prices 0.6, 0.9 and 0.75
            // give 0.9.
            decimal maxPhotoPrintPrice = 0;
            DataRow[] rows=priceTable.Select("PhotoSpecId='" + photoSpec + "'");
            for (int i = 0; i < rows.Length; i++)
            {
                maxPhotoPrintPrice = Math.Max(maxPhotoPrintPrice, decimal.Parse(rows[i]["Price"].ToString()));
            }
            return maxPhotoPrintPrice;
        }

        private void BindConsigneeInfos()
        {
            if (this.consigneeTable != null)
            {
                this.ddlConsignees.DisplayMember = "DisplayName";
                this.ddlConsignees.DataSource = this.consigneeTable;
                // Setting DataSource already fires SelectedIndexChanged. Choosing index 1 needs
                // the table to have at least two rows.
                this.ddlConsignees.SelectedIndex = 1;//去除空行
            }
        }

        private void ddlConsignees_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The item must be a bound DataRowView. Convert.ToString turns DBNull into an empty
            // string.
            DataRow selRow = (this.ddlConsignees.SelectedItem as DataRowView).Row;
            this.txtConsignee.Text = Convert.ToString(selRow["Consignee"]);
            this.txtAddress.Text = Convert.ToString(selRow["Address"]);
            this.txtPhone.Text = Convert.ToString(selRow["Phone"]);
        }

        private void BindDevStores()
        {
        }

        /// <summary>
        /// 绑定发货方式
        /// </summary>
        private void BindSendModesData()
        {
            Guid devstoreid = GlobalsHelper.DevelopStores[0].DevelopStoreId;
            if (this.sendingModeTable != null)
            {
                // The comparison is strict. With a goods total of 30, a mode whose
                // LowExpenditureOnce is 30 is hidden and one of 29.9 is shown. ToTable copies the
                // filtered rows, and rebinding selects the first remaining mode.
                this.sendingModeTable.DefaultView.RowFilter = string.Format("DevelopStoreId = '{0}' and LowExpenditureOnce<" + MoneyCounterForDiscount.ToString(), devstoreid);
                this.ddlSendModes.DisplayMember = "DisplayName";
                this.ddlSendModes.ValueMember = "SendingModeId";
                this.ddlSendModes.DataSource = this.sendingModeTable.DefaultView.ToTable();
            }
        }


        private void initOrderData()
        {
            // Cells are cloned from each column's template so every row has all six cells before
            // values are set. Fields fill cells by position, and missing trailing fields leave
            // cells null. Grid row order equals DataList order.
            for (int i = 0; i < DataList.Count; i++)
            {
                string s = DataList[i];
                string[] strarray = s.Split(';');
                DataGridViewRow myrow = new DataGridViewRow();
                foreach (DataGridViewColumn col in dataGridView1.Columns)
                {
                    myrow.Cells.Add(col.CellTemplate.Clone() as DataGridViewCell);
                }
                for (int j = 0; j < strarray.Length; j++)
                {
                    myrow.Cells[j].Value = strarray[j];
                }
                dataGridView1.Rows.Add(myrow);
            }
        }

        //DataGridView中值被修改
        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Only the count column is handled. Input that is not an integer is reset to 1.
            // Example: count 4 at unit price 0.5 sets the amount to 2.00, then the totals are
            // redone.
            if (e.ColumnIndex == 1)//数量
            {
                int num = 1;
                try
                {
                    num = int.Parse(dataGridView1.Rows[e.RowIndex].Cells[1].Value.ToString());
                }
                catch (Exception exc)
                {
                    num = 1;
                    dataGridView1.Rows[e.RowIndex].Cells[1].Value = "1";
                }
                decimal price = decimal.Parse(dataGridView1.Rows[e.RowIndex].Cells[3].Value.ToString());
                dataGridView1.Rows[e.RowIndex].Cells[4].Value = string.Format("{0:N}", num * price);
                CountPayPrice();

            }
        }
        /// <summary>
        /// Sum of count × original price (column 2), used only for the savings shown in the label.
        /// </summary>
        private Decimal MoneyCounterForOriginalPrice = 0;//计算原价
        /// <summary>
        /// Both totals restart from zero and are rebuilt from every grid row, so each row needs
        /// numeric count, original-price and unit-price cells. Example: rows (2, 60, 51) and (10,
        /// 0.8, 0.5) give 107 charged and 128 original, a saving of 21, and 117 total with 10
        /// freight. The send modes are rebound with the handler detached so only this method writes
        /// the label with the saving.
        /// </summary>
        private void CountPayPrice()
        {
            MoneyCounterForDiscount = 0;
            MoneyCounterForOriginalPrice = 0;
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                int num = int.Parse(dataGridView1.Rows[i].Cells[1].Value.ToString());
                MoneyCounterForDiscount = MoneyCounterForDiscount + num * decimal.Parse(dataGridView1.Rows[i].Cells[3].Value.ToString());
                MoneyCounterForOriginalPrice = MoneyCounterForOriginalPrice + num * decimal.Parse(dataGridView1.Rows[i].Cells[2].Value.ToString());
            }
            ddlSendModes.SelectedIndexChanged -= new EventHandler(ddlSendModes_SelectedIndexChanged);
            BindSendModesData();
            ddlSendModes.SelectedIndexChanged += new EventHandler(ddlSendModes_SelectedIndexChanged);
            DataRowView row = ddlSendModes.SelectedItem as DataRowView;
            sendingPayment = row != null ? Convert.ToDecimal(row.Row["Payment"]) : 0.0M;
            // Placeholder {3} (the saving) comes before {2} (the total) in the text.
            lb_payinfo.Text = string.Format("商品金额:{0:N}元+运费:{1:N}元,比原价优惠:{3:N}元,应付总额:{2:N}", MoneyCounterForDiscount, sendingPayment, sendingPayment + MoneyCounterForDiscount, MoneyCounterForOriginalPrice - MoneyCounterForDiscount);
        }

        private void ddlSendModes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A manual choice changes only the freight and total, and the label then omits the
            // saving.
            DataRowView row = ddlSendModes.SelectedItem as DataRowView;
            sendingPayment = row != null ? Convert.ToDecimal(row.Row["Payment"]) : 0.0M;
            lb_payinfo.Text = string.Format("商品金额:{0:N}元+运费:{1:N}元,应付总额:{2:N}", MoneyCounterForDiscount, sendingPayment, sendingPayment + MoneyCounterForDiscount);
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            if (IsComfirmFromShoppingCart)
            {
                SubmitOrderFromShoppingCart();//购物车提交订单
            }
            else 
            {
                if (IsDiy)
                {
                    SumbitDiYProduc();
                }
                else
                {
                    SumbitPhotoPrint();
                }
            }
        }

        private void SubmitOrderFromShoppingCart()
        {
            // Only the goods total is compared with the available balance; freight is not part of
            // this check.
            if (customerTerm.Balance-wseHelper.getUncompleteOrderAmount(GlobalsHelper.Customer.CustomerId) < MoneyCounterForDiscount)
            {
                MessageBox.Show("金额不足,请先充值");
                return;
            }
            // The first four characters of the displayed send mode decide self pickup, and then
            // consignee, address and phone are stored empty.
            string sendstype = ddlSendModes.Text.Substring(0, 4);
            bool isSelfTake = false;
            //取件人相关信息
            if (sendstype == "店面取件")
            {
                isSelfTake = true;
            }
            //收货人信息
            string consignee = isSelfTake ? string.Empty : this.txtConsignee.Text.Trim();
            string address = isSelfTake ? string.Empty : this.txtAddress.Text.Trim();
            string phone = isSelfTake ? string.Empty : this.txtPhone.Text.Trim();
            // The remote uncomplete order is registered before any local rows. If it fails,
            // nothing is written and the dialog stays open.
            Guid orderId = System.Guid.NewGuid();
            this.OrderId = orderId;
            try
            {
                wseHelper.InsertUncompleteOrder(orderId, MoneyCounterForDiscount, GlobalsHelper.Customer.CustomerId);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.Print(exc.ToString());
                MessageBox.Show("提交订单失败！");
                return;
            }


            // info.xml is read again with the same query as the worker, so the albums come in the
            // same order as the grid rows.
            XmlDocument doc = new XmlDocument();
            string path = Path.Combine(Application.StartupPath, @"Work\customResultTempFolder\info.xml");
            doc.Load(path);
            XmlNodeList selectedProductNodes = doc.SelectNodes("albumlist/album[@inOrder='true']");
            
            using (SQLiteConnection sqlConn = new SQLiteConnection("data source=" + Path.Combine(Application.StartupPath, @"clientdb.3df")))
            {
                sqlConn.Open();

                //插入订单数据，不免费
                SQLiteCommand sqlCmd = new SQLiteCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandText = "INSERT INTO tb_uploadOrder (orderid, customerid, customercode, username, storeid, sendmodeid,sendingPayment,orderAmount,Consignee,Address,Phone,printRequirt) VALUES (@orderid, @customerid, @customercode, @username, @storeid, @sendmodeid,@sendingPayment, @orderAmount,@Consignee,@Address,@Phone,@printRequirt)";

                sqlCmd.Parameters.Add("@orderid", DbType.Guid).Value = orderId;
                sqlCmd.Parameters.Add("@customerid", DbType.Guid).Value = GlobalsHelper.Customer.CustomerId;
                sqlCmd.Parameters.Add("@customercode", DbType.String).Value = GlobalsHelper.Customer.Code;
                sqlCmd.Parameters.Add("@username", DbType.String).Value = GlobalsHelper.Customer.LoginName;
                sqlCmd.Parameters.Add("@storeid", DbType.Guid).Value = GlobalsHelper.Customer.DevelopStoreId;
                DataRowView row = ddlSendModes.SelectedItem as DataRowView;
                sqlCmd.Parameters.Add("@sendmodeid", DbType.Guid).Value = new Guid(row.Row["SendingModeId"].ToString());
                sqlCmd.Parameters.Add("@sendingPayment", DbType.Decimal).Value = sendingPayment;
                sqlCmd.Parameters.Add("@orderAmount", DbType.Decimal).Value = MoneyCounterForDiscount;
                
                sqlCmd.Parameters.Add("@Consignee", DbType.String).Value = consignee;
                sqlCmd.Parameters.Add("@Address", DbType.String).Value = address;
                sqlCmd.Parameters.Add("@Phone", DbType.String).Value = phone;
                sqlCmd.Parameters.Add("@printRequirt", DbType.String).Value =string.Empty ;

                
                sqlCmd.ExecuteNonQuery();
                sqlCmd.Parameters.Clear();

                //插入对应的订单项
                sqlCmd.CommandText = "INSERT INTO tb_uploadOrderItem (orderId, orderItemId,saveFolderGuid,isDiy, uploadComplete,createTime) VALUES (@orderId, @orderItemId,@saveFolderGuid, @isDiy, @uploadComplete,@createTime)";
                sqlCmd.Parameters.Add("@orderId", DbType.Guid).Value = orderId;
                sqlCmd.Parameters.Add("@orderItemId", DbType.Guid).Value = Guid.NewGuid();
                //一个订单项一个保存目录，存放购物车信息，订单，结果信息等
                sqlCmd.Parameters.Add("@saveFolderGuid", DbType.Guid).Value = Guid.Empty;
                sqlCmd.Parameters.Add("@isDiy", DbType.Boolean).Value = true;
                //是否上传完毕
                sqlCmd.Parameters.Add("@uploadComplete", DbType.Boolean).Value = false;

                sqlCmd.Parameters.Add("@createTime", DbType.DateTime).Value = DateTime.Now;
                sqlCmd.ExecuteNonQuery();

                sqlCmd.CommandText = "INSERT INTO tb_shoppingCartOrder (orderId, saveGuid, idDiy, devolopNumber,productName,price,printRequirt) VALUES (@orderId, @saveGuid, @idDiy, @devolopNumber,@productName,@price,@printRequirt)";
                // The parameters are declared once, and only their values change for each album.
                sqlCmd.Parameters.Clear();
                sqlCmd.Parameters.Add("@orderId", DbType.Guid);
                sqlCmd.Parameters.Add("@saveGuid", DbType.Guid);
                sqlCmd.Parameters.Add("@idDiy", DbType.Boolean);
                sqlCmd.Parameters.Add("@devolopNumber", DbType.Int32);
                sqlCmd.Parameters.Add("@productName", DbType.String);
                sqlCmd.Parameters.Add("@price", DbType.Decimal);
                sqlCmd.Parameters.Add("@printRequirt", DbType.String);
                sqlCmd.Parameters["@orderId"].Value = orderId;
                int diyRow = 0;
                for (int i = 0; i < selectedProductNodes.Count; i++)
                {
                    bool isDiyNode = selectedProductNodes[i].Attributes["producttype"].Value == "diy";
                    sqlCmd.Parameters["@saveGuid"].Value = new Guid(selectedProductNodes[i].Attributes["guid"].Value);
                    sqlCmd.Parameters["@idDiy"].Value = isDiyNode;
                    // The DIY albums own the first grid rows, in album order, and store their count,
                    // name and charged price (column 3). A photo-print album's prints are merged by
                    // spec into the rows after them, so it is stored once, with its name and its amount.
                    if (isDiyNode)
                    {
                        sqlCmd.Parameters["@devolopNumber"].Value = int.Parse(dataGridView1.Rows[diyRow].Cells[1].Value.ToString());
                        sqlCmd.Parameters["@productName"].Value = dataGridView1.Rows[diyRow].Cells[0].Value.ToString();
                        sqlCmd.Parameters["@price"].Value = decimal.Parse(dataGridView1.Rows[diyRow].Cells[3].Value.ToString());
                        diyRow++;
                    }
                    else
                    {
                        // Count 1, because the stored price is the album's full amount from
                        // photoPrintAlbumAmounts, filled by the cart worker.
                        sqlCmd.Parameters["@devolopNumber"].Value = 1;
                        sqlCmd.Parameters["@productName"].Value = selectedProductNodes[i].Attributes["albumname"].Value;
                        sqlCmd.Parameters["@price"].Value = photoPrintAlbumAmounts[selectedProductNodes[i].Attributes["guid"].Value];
                    }
                    // Each album must carry a printrequirt attribute.
                    sqlCmd.Parameters["@printRequirt"].Value = selectedProductNodes[i].Attributes["printrequirt"].Value;
                    sqlCmd.ExecuteNonQuery();
                }

                // Starts the uploader with the order id only after all rows for that order are
                // inserted.
                this.RunUploadProcess(orderId.ToString());
            }

            doc.Save(path);
            doc = null;
            // Setting DialogResult closes the modal dialog with OK.
            this.DialogResult = DialogResult.OK;
        }

        private void SumbitPhotoPrint()
        {
            // Same balance check, pickup rule and remote registration as the cart path. The order
            // item points at SaveGuidString with isDiy false.
            if (customerTerm.Balance-wseHelper.getUncompleteOrderAmount(GlobalsHelper.Customer.CustomerId) < MoneyCounterForDiscount)
            {
                MessageBox.Show("金额不足,请先充值");
                return;
            }

            string sendstype = ddlSendModes.Text.Substring(0, 4);
            bool isSelfTake = false;
            //取件人相关信息
            if (sendstype == "店面取件")
            {
                isSelfTake = true;
            }
            //收货人信息
            string consignee = isSelfTake ? string.Empty : this.txtConsignee.Text.Trim();
            string address = isSelfTake ? string.Empty : this.txtAddress.Text.Trim();
            string phone = isSelfTake ? string.Empty : this.txtPhone.Text.Trim();

            Guid orderId = Guid.NewGuid();
            try
            {
                wseHelper.InsertUncompleteOrder(orderId, MoneyCounterForDiscount, GlobalsHelper.Customer.CustomerId);
            }
            catch (Exception exc)
            {
                Debug.Print(exc.ToString());
                MessageBox.Show("提交订单失败！");
                return;
            }

            using (SQLiteConnection sqlConn = new SQLiteConnection("data source=" + Path.Combine(Application.StartupPath, @"clientdb.3df")))
            {
                sqlConn.Open();
                //插入订单数据，不免费
                SQLiteCommand sqlCmd = new SQLiteCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandText = "INSERT INTO tb_uploadOrder (orderid, customerid, customercode, username, storeid, sendmodeid,sendingPayment,orderAmount,Consignee,Address,Phone,printRequirt) VALUES (@orderid, @customerid, @customercode, @username, @storeid, @sendmodeid,@sendingPayment, @orderAmount,@Consignee,@Address,@Phone,@printRequirt)";

                sqlCmd.Parameters.Add("@orderid", DbType.Guid).Value = orderId;
                sqlCmd.Parameters.Add("@customerid", DbType.Guid).Value = GlobalsHelper.Customer.CustomerId;
                sqlCmd.Parameters.Add("@customercode", DbType.String).Value = GlobalsHelper.Customer.Code;
                sqlCmd.Parameters.Add("@username", DbType.String).Value = GlobalsHelper.Customer.LoginName;
                sqlCmd.Parameters.Add("@storeid", DbType.Guid).Value = GlobalsHelper.Customer.DevelopStoreId;
                DataRowView row = ddlSendModes.SelectedItem as DataRowView;
                sqlCmd.Parameters.Add("@sendmodeid", DbType.Guid).Value = new Guid(row.Row["SendingModeId"].ToString());
                sqlCmd.Parameters.Add("@sendingPayment", DbType.Decimal).Value = sendingPayment;
                sqlCmd.Parameters.Add("@orderAmount", DbType.Decimal).Value = MoneyCounterForDiscount;
                
                sqlCmd.Parameters.Add("@Consignee", DbType.String).Value = consignee;
                sqlCmd.Parameters.Add("@Address", DbType.String).Value = address;
                sqlCmd.Parameters.Add("@Phone", DbType.String).Value = phone;
                sqlCmd.Parameters.Add("@printRequirt", DbType.String).Value = PrintRequirt;

                sqlCmd.ExecuteNonQuery();
                
                sqlCmd.Parameters.Clear();
                //插入对应的订单项
                
                sqlCmd.CommandText = "INSERT INTO tb_uploadOrderItem (orderId, orderItemId,saveFolderGuid,isDiy, uploadComplete,createTime) VALUES (@orderId, @orderItemId,@saveFolderGuid, @isDiy, @uploadComplete,@createTime)";
                sqlCmd.Parameters.Add("@orderId", DbType.Guid).Value = orderId;
                sqlCmd.Parameters.Add("@orderItemId", DbType.Guid).Value = Guid.NewGuid();
                //一个订单项一个保存目录，存放购物车信息，订单，结果信息等
                sqlCmd.Parameters.Add("@saveFolderGuid", DbType.Guid).Value = new Guid(SaveGuidString);
                sqlCmd.Parameters.Add("@isDiy", DbType.Boolean).Value = false;
                //是否上传完毕
                sqlCmd.Parameters.Add("@uploadComplete", DbType.Boolean).Value = false;
                sqlCmd.Parameters.Add("@createTime", DbType.DateTime).Value = DateTime.Now;
                sqlCmd.ExecuteNonQuery();

                sqlCmd.Parameters.Clear();
                sqlCmd.CommandText = "INSERT INTO tb_photoPrintOrder (OrderId, photoSpecId, price, number) VALUES (@OrderId, @photoSpecId, @price, @number)";
                sqlCmd.Parameters.Add("@OrderId", DbType.Guid);
                sqlCmd.Parameters.Add("@photoSpecId", DbType.String);
                sqlCmd.Parameters.Add("@price", DbType.Decimal);
                sqlCmd.Parameters.Add("@number", DbType.Int32);
                //insert photoprint order info
                for (int i = 0; i < dataGridView1.Rows.Count; i++)
                {
                    sqlCmd.Parameters["@OrderId"].Value = orderId;
                    sqlCmd.Parameters["@photoSpecId"].Value = dataGridView1.Rows[i].Cells[5].Value.ToString();
                    sqlCmd.Parameters["@price"].Value = decimal.Parse(dataGridView1.Rows[i].Cells[3].Value.ToString());
                    sqlCmd.Parameters["@number"].Value = int.Parse(dataGridView1.Rows[i].Cells[1].Value.ToString());
                    sqlCmd.ExecuteNonQuery();
                }
                RunUploadProcess(orderId.ToString());
            }
            this.DialogResult = DialogResult.OK;
        }

        private void SumbitDiYProduc() 
        {
            // Writes the order header, one order item with isDiy true, and a tb_DiyOrder row.
            if (customerTerm.Balance - wseHelper.getUncompleteOrderAmount(GlobalsHelper.Customer.CustomerId) < MoneyCounterForDiscount)
            {
                MessageBox.Show("金额不足,请先充值");
                return;
            }

            string sendstype = ddlSendModes.Text.Substring(0, 4);
            bool isSelfTake = false;
            //取件人相关信息
            if (sendstype == "店面取件")
            {
                isSelfTake = true;
            }
            //收货人信息
            string consignee = isSelfTake ? string.Empty : this.txtConsignee.Text.Trim();
            string address = isSelfTake ? string.Empty : this.txtAddress.Text.Trim();
            string phone = isSelfTake ? string.Empty : this.txtPhone.Text.Trim();

            
            Guid orderId = Guid.NewGuid();
            this.OrderId = orderId;
            try
            {
                wseHelper.InsertUncompleteOrder(orderId, MoneyCounterForDiscount, GlobalsHelper.Customer.CustomerId);
            }
            catch (Exception exc)
            {
                Debug.Print(exc.ToString());
                MessageBox.Show("提交订单失败！");
                return;
            }
            using (SQLiteConnection sqlConn = new SQLiteConnection("data source=" + Path.Combine(Application.StartupPath, @"clientdb.3df")))
            {
                sqlConn.Open();
                //插入订单数据，不免费
                SQLiteCommand sqlCmd = new SQLiteCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandText = "INSERT INTO tb_uploadOrder (orderid, customerid, customercode, username, storeid, sendmodeid,sendingPayment,orderAmount,Consignee,Address,Phone,printRequirt) VALUES (@orderid, @customerid, @customercode, @username, @storeid, @sendmodeid,@sendingPayment, @orderAmount,@Consignee,@Address,@Phone,@printRequirt)";

                sqlCmd.Parameters.Add("@orderid", DbType.Guid).Value = orderId;
                sqlCmd.Parameters.Add("@customerid", DbType.Guid).Value = GlobalsHelper.Customer.CustomerId;
                sqlCmd.Parameters.Add("@customercode", DbType.String).Value = GlobalsHelper.Customer.Code;
                sqlCmd.Parameters.Add("@username", DbType.String).Value = GlobalsHelper.Customer.LoginName;
                sqlCmd.Parameters.Add("@storeid", DbType.Guid).Value = GlobalsHelper.Customer.DevelopStoreId;
                DataRowView row = ddlSendModes.SelectedItem as DataRowView;
                sqlCmd.Parameters.Add("@sendmodeid", DbType.Guid).Value = new Guid(row.Row["SendingModeId"].ToString());
                sqlCmd.Parameters.Add("@sendingPayment", DbType.Decimal).Value = sendingPayment;
                sqlCmd.Parameters.Add("@orderAmount", DbType.Decimal).Value = MoneyCounterForDiscount;
                
                sqlCmd.Parameters.Add("@Consignee", DbType.String).Value = consignee;
                sqlCmd.Parameters.Add("@Address", DbType.String).Value = address;
                sqlCmd.Parameters.Add("@Phone", DbType.String).Value = phone;
                sqlCmd.Parameters.Add("@printRequirt", DbType.String).Value = PrintRequirt;

                sqlCmd.ExecuteNonQuery();
                
                sqlCmd.Parameters.Clear();

                //插入对应的订单项
                sqlCmd.CommandText = "INSERT INTO tb_uploadOrderItem (orderId, orderItemId,saveFolderGuid,isDiy, uploadComplete,createTime) VALUES (@orderId, @orderItemId,@saveFolderGuid, @isDiy, @uploadComplete,@createTime)";
                sqlCmd.Parameters.Add("@orderId", DbType.Guid).Value = orderId;
                sqlCmd.Parameters.Add("@orderItemId", DbType.Guid).Value = Guid.NewGuid();
                //一个订单项一个保存目录，存放购物车信息，订单，结果信息等
                sqlCmd.Parameters.Add("@saveFolderGuid", DbType.Guid).Value = new Guid(SaveGuidString);
                sqlCmd.Parameters.Add("@isDiy", DbType.Boolean).Value = true;
                //是否上传完毕
                sqlCmd.Parameters.Add("@uploadComplete", DbType.Boolean).Value = false;
                sqlCmd.Parameters.Add("@createTime", DbType.DateTime).Value = DateTime.Now;
                sqlCmd.ExecuteNonQuery();

                sqlCmd.Parameters.Clear();

                //插入DIY相关订单
                sqlCmd.CommandText = "INSERT INTO tb_DiyOrder (OrderId, appendPageCount, basePrice, pagePrice,deolopNumber,diyProductName) VALUES (@OrderId, @appendPageCount, @basePrice, @pagePrice,@deolopNumber,@diyProductName)";
                sqlCmd.Parameters.Add("@OrderId", DbType.Guid);
                sqlCmd.Parameters.Add("@appendPageCount", DbType.Int32);
                sqlCmd.Parameters.Add("@basePrice", DbType.Decimal);
                sqlCmd.Parameters.Add("@pagePrice", DbType.Decimal);
                sqlCmd.Parameters.Add("@deolopNumber", DbType.Int32);
                sqlCmd.Parameters.Add("@diyProductName", DbType.String);

                sqlCmd.Parameters["@OrderId"].Value = orderId;
                // The page count and the charged prices come from the last
                // countSingleDiyProductOrderPrice call. The copy count and name come from the only
                // grid row.
                sqlCmd.Parameters["@appendPageCount"].Value = appendPagecount;
                sqlCmd.Parameters["@basePrice"].Value = RealPayBasePrice;
                sqlCmd.Parameters["@pagePrice"].Value = RealPayPagePrice;
                sqlCmd.Parameters["@deolopNumber"].Value = int.Parse(dataGridView1.Rows[0].Cells[1].Value.ToString());
                sqlCmd.Parameters["@diyProductName"].Value = dataGridView1.Rows[0].Cells[0].Value.ToString();
                sqlCmd.ExecuteNonQuery();
            }
            this.DialogResult = DialogResult.OK;
        }

        private void RunUploadProcess(string arg)
        {
            // Uploader.exe is launched from the application folder with the order guid in its
            // default hyphenated form, and the method does not wait for it.
            Process.Start(Path.Combine(Application.StartupPath, "Uploader.exe"), arg);
        }

        private void dataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Photo-print rows carry a spec id, so their counts cannot be edited here. DIY rows
            // have an empty spec id, so their counts stay editable.
            if(dataGridView1.Rows[e.RowIndex].Cells[5].Value.ToString().Trim()!="")
            {
                MessageBox.Show("网上冲印不能修改数量");
                e.Cancel = true;
            }
        }
        #endregion
    }

    
}
