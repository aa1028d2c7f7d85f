/*
 * Wraps a SOAP client proxy for store, customer, order and price calls, and turns album template
 * data into an XML menu with template covers fetched in the background. initMenuXml reads the
 * DiyCategory and DiyProduct tables of a DataSet and builds one XML document. While it does, it
 * queues the id of every album it writes in needUpdateTemplateCoverList. downloadTemplateCovers
 * then works through that shared queue one file at a time. So initMenuXml must run first, and
 * CoverFolder must be set before the downloads start.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Data;
using System.Net;
using System.IO;
using V8WseHelper.com.telnerel.cpv81.ClientHandler;
using System.Xml;
using System.Security;

namespace V8WseHelper
{
    public class WseHelper
    {
        public string CoverFolder { get; set; }

        /// <summary>
        /// Wse 处理器 包括 模板 取得服务器订单数据
        /// </summary>
        private ClientHandler wseClientHandler = null;

        /// <summary>
        /// Templatecover列表为需更新的列表
        /// </summary>
        private List<Guid> needUpdateTemplateCoverList = new List<Guid>();

        /// <summary>
        /// Initializes a new instance of the WseHelper class.
        /// </summary>
        public WseHelper()
        {
            wseClientHandler = new ClientHandler();
        }

        /// <summary>
        /// 取得基础信息
        /// </summary>
        public DataSet getBasicData(Guid storeId)
        {
            return wseClientHandler.getAllTemplateInfo(storeId);
        }

        /// <summary>
        /// 初使化菜单
        /// </summary>
        /// <param name="ds">DataSet</param>
        /// <returns>XmlDocument</returns>
        public XmlDocument initMenuXml(DataSet ds)
        {
            // The menu and album list go into two builders, and the album list is appended after
            // the menu is closed. The menu has two levels: root categories, each holding its child
            // categories as empty items. Grandchild categories and products of root categories are
            // not output.
            StringBuilder mb = new StringBuilder("<?xml version='1.0' encoding='utf-8'?>\r\n");
            mb.Append("<root>\r\n");
            mb.Append("<menu>\r\n");
            StringBuilder ab = new StringBuilder("<albumlist>\r\n");
            // Root categories are the DiyCategory rows whose ParentId equals Guid.Empty. The
            // filter compares the text form of the Guid.
            DataRow[] rootRows = ds.Tables["DiyCategory"].Select("ParentId='" + Guid.Empty + "'");

            for (int i = 0; i < rootRows.Length; i++)
            {
                Guid pId = new Guid(rootRows[i]["DiyCategoryId"].ToString());

                // Names, descriptions and addresses are escaped for the single-quoted attributes, so
                // an apostrophe, '<' or '&' in them stays text.
                mb.Append("<item label='" + SecurityElement.Escape(rootRows[i]["Name"].ToString()) + "' closed='true' parentid='" + pId.ToString("N") + "' productlastupdtime='" + rootRows[i]["CrtTime"] + "'>\r\n");

                // Children are matched on the default hyphenated Guid text, while the attributes
                // use the 32-digit "N" form without hyphens.
                DataRow[] rows = ds.Tables["DiyCategory"].Select("ParentId='" + pId.ToString() + "'");
                for (int j = 0; j < rows.Length; j++)
                {
                    Guid cId = new Guid(rows[j]["DiyCategoryId"].ToString());
                    // The id is the child's 1-based position among its siblings, so the third
                    // child of any root gets id='3'. productcount and orderrate are written as
                    // fixed zeros.
                    mb.Append("<item id='" + (j + 1) + "' label='" + SecurityElement.Escape(rows[j]["Name"].ToString()) + "' diycategoryid='" + cId.ToString("N") + "' productcount='0' rank='" + rows[j]["Rank"] + "' productlastupdtime='" + rows[j]["CrtTime"] + "' orderrate='0' description='' />\r\n");

                    DataRow[] productRows = ds.Tables["DiyProduct"].Select("DiyCategoryId='" + cId.ToString() + "'");

                    // Select returns an empty array when nothing matches, so a category without
                    // products writes no albums.
                    if (productRows != null && productRows.Length > 0)
                    {
                        for (int k = 0; k < productRows.Length; k++)
                        {
                            Guid albumGuid = new Guid(productRows[k]["DiyProductId"].ToString());
                            // The list is not cleared here, so each call appends again. Calling
                            // initMenuXml twice queues every cover twice.
                            needUpdateTemplateCoverList.Add(albumGuid);
                            // The album id is the category position j+1, not a per-product
                            // counter, so all products of the second child share id='2'. thumbfile
                            // uses the same "N"-form name that downloadTemplateCovers saves, so a
                            // downloaded cover matches its album entry.
                            ab.Append("<album id='" + (j + 1) + "' albumname='" + SecurityElement.Escape(productRows[k]["Name"].ToString())
                                + "' guid='" + albumGuid.ToString("N") + "' thumbfile='" + albumGuid.ToString("N") + ".jpg" + "' price='" + productRows[k]["BasePrice"]
                                + "' diyproductid='" + albumGuid.ToString("N") + "' baseprice='" + productRows[k]["BasePrice"] + "' pageprice='" + productRows[k]["PagePrice"]
                                + "' maxpage='" + productRows[k]["MaxPage"] + "' minpage='" + productRows[k]["MinPage"]
                                + "' minphotocount='" + productRows[k]["MinPhotoCount"] + "' appendpageper='" + productRows[k]["AppendPagePer"]
                                + "' updtime='" + productRows[k]["UpdTime"] + "' crttime=''"
                                + " enabled='1' categoryname='" + SecurityElement.Escape(rows[j]["Name"].ToString())
                                + "' rank='" + productRows[k]["Rank"] + "' orderrate='0' description='" + SecurityElement.Escape(productRows[k]["Description"].ToString())
                                + "' templateurl='" + SecurityElement.Escape(productRows[k]["ClientTemplateUrl"].ToString()) + "' />");
                        }
                    }
                }

                mb.Append("</item>\r\n");
            }

            mb.Append("</menu>\r\n");
            ab.Append("</albumlist>\r\n");
            // The album list becomes a sibling of menu under root.
            mb.Append(ab);
            mb.Append("</root>\r\n");

            XmlDocument doc = new XmlDocument();
            // If the built text is not well-formed XML, LoadXml throws an XmlException and no
            // document is returned.
            doc.LoadXml(mb.ToString());

            return doc;
        }

        /// <summary>
        /// 异步下载模板封面
        /// </summary>
        public void downloadTemplateCovers()
        {
            // An empty queue ends the download chain, which is also where the completion handler's
            // recursion stops.
            if (needUpdateTemplateCoverList.Count == 0)
                return;

            // initMenuXml fills needUpdateTemplateCoverList with every album it writes. The cover
            // is fetched from the service's own host (the proxy's Url).
            string filename = needUpdateTemplateCoverList[0].ToString("N") + ".jpg";
            // A new WebClient is made for each file. Only one download is in flight at a time,
            // because the next one starts from the completion handler.
            WebClient c = new WebClient();
            c.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            c.DownloadFileAsync(new Uri(new Uri(wseClientHandler.Url), "/wse/templateimage/cover/" + filename), Path.Combine(this.CoverFolder, filename));
        }

        /// <summary>
        /// Runs on completion whatever the outcome; e.Error and e.Cancelled are not read, so the
        /// chain moves on after a failed download too.
        /// </summary>
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (needUpdateTemplateCoverList.Count > 0)
            {
                // Drops the finished head so the recursive call starts the next file.
                needUpdateTemplateCoverList.RemoveAt(0);
                downloadTemplateCovers();
            }
        }

        /// <summary>
        /// 取得未完成订单金额
        /// </summary>
        /// <param name="userId">客户的唯一值</param>
        /// <returns>decimal</returns>
        public decimal getUncompleteOrderAmount(Guid userId)
        {
            // This and each method below pass their arguments unchanged to one proxy call and
            // return its result. Exceptions from the service call reach the caller.
            return wseClientHandler.GetUserUnCompleteOrderAmount(userId);
        }

        /// <summary>
        /// 插入预消费金额
        /// </summary>
        /// <param name="OrderId">订单的唯一值</param>
        /// <param name="Amount">消费金额</param>
        /// <param name="userId">客户的唯一值</param>
        /// <returns>int</returns>
        public int InsertUncompleteOrder(Guid OrderId, decimal Amount, Guid userId)
        {
            return wseClientHandler.InsertUnCompleteOrder(OrderId, Amount, userId);
        }

        /// <summary>
        /// 根据门店编号取得门店的唯一值
        /// </summary>
        /// <param name="storeCode">门店编号</param>
        /// <returns>Guid</returns>
        public Guid getStoreId(string storeCode)
        {
            return wseClientHandler.GetStoreId(storeCode);
        }

        /// <summary>
        /// 检测用户是否存在
        /// </summary>
        /// <param name="loginName">客户的登陆名</param>
        /// <param name="StoreCode">门店编号</param>
        /// <returns>Guid</returns>
        public Guid CheckUserNameExitsInStore(string loginName, string StoreCode)
        {
            return wseClientHandler.CheckUserNameExitsInStore(loginName, StoreCode);
        }

        /// <summary>
        /// 检测用户是否存在
        /// </summary>
        /// <param name="LoginName">客户的登陆名</param>
        /// <param name="StoreGuid">门店唯一值</param>
        /// <returns>bool</returns>
        public bool CheckUserNameIsExist(string LoginName, Guid StoreGuid)
        {
            return wseClientHandler.CheckUserNameIsExistInStore(LoginName, StoreGuid);
        }

        /// <summary>
        /// 取得商品价格
        /// </summary>
        /// <param name="StoreId">门店唯一值</param>
        public DataTable GetAllPhotoPrintPriceTable(Guid StoreId)
        {
            return wseClientHandler.GetPhotoPrintPriceTable(StoreId);
        }

        /// <summary>
        /// 取得DIY相册商品价格
        /// </summary>
        /// <param name="CustomerId">客户的唯一值</param>
        /// <param name="ProductId">DIY相册的唯一值</param>
        public DataTable GetDIYProductPriceTable(Guid CustomerId, Guid ProductId)
        {
            return wseClientHandler.GetDIYProductPriceTable(CustomerId, ProductId);
        }

        /// <summary>
        /// 清除预消费金额
        /// </summary>
        /// <returns>int</returns>
        public int ClearUncompleteOrderAmount()
        {
            return wseClientHandler.ClearUnCompleteOrder();
        }

        /// <summary>
        /// 客户登陆
        /// </summary>
        /// <param name="storeCode">门店编号</param>
        /// <param name="loginName">客户的登陆名</param>
        /// <param name="password">密码</param>
        /// <returns>DataSet</returns>
        public DataSet Login(string storeCode, string loginName, string password)
        {
            // The password is forwarded as given.
            return wseClientHandler.Login(storeCode, loginName, password);
        }

        /// <summary>
        /// 取得下单条件(送货方式,余额,收货人)
        /// </summary>
        /// <param name="customerId">客户的唯一值</param>
        /// <param name="orderType">订单类型</param>
        /// <returns>DataSet</returns>
        public DataSet VerifyOrderTerms(Guid customerId, int orderType)
        {
            // orderType is passed to the service as a plain int; no values are checked here.
            return wseClientHandler.VerifyOrderTerms(customerId, orderType);
        }
    }
}
