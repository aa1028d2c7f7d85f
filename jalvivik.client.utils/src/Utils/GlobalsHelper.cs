/*
 * Holds the session after login as static state. Login fills Customer, DevelopStores,
 * MainDevelopStore and Sign from the web service's DataSet, and the remaining methods read
 * Customer or MainDevelopStore, so they need a successful Login first. VerifyOrderTerms returns
 * one DataSet. GetSendingModeTable, GetCustomerTerm and GetConsigneeTable each read a table from
 * that DataSet and add display columns to it in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using jalvivik.client.data.model;
using jalvivik.client.Model;
using V8WseHelper;

namespace jalvivik.client.Utils
{
    /// <summary>
    /// 登录后的全局信息
    /// </summary>
    public static class GlobalsHelper
    {
        private static string sign = string.Empty;

        /// <summary>
        /// 登录标识，登录前为空
        /// </summary>
        public static string Sign
        {
            get { return sign; }
            set { sign = value; }
        }

        public static Customer Customer { get; set; }

        /// <summary>
        /// 冲印店，主冲印店在前
        /// </summary>
        public static List<DevelopStore> DevelopStores { get; set; }

        public static DevelopStore MainDevelopStore { get; set; }

        /// <summary>
        /// 登录
        /// </summary>
        public static bool Login(string storeCode, string loginName, string password)
        {
            DataSet ds = new WseHelper().Login(storeCode, loginName, password);
            DataTable customerTable = ds.Tables["Customer"];
            // Rejected credentials come back as a missing or empty Customer table. Returning here
            // leaves any earlier session values untouched.
            if (customerTable == null || customerTable.Rows.Count == 0)
            {
                return false;
            }
            DataRow row = customerTable.Rows[0];
            Customer customer = new Customer();
            // The id columns must hold GUID text, because new Guid throws on anything else. Any
            // exception raised in Login reaches the catch in LoginForm.
            customer.CustomerId = new Guid(row["CustomerId"].ToString());
            customer.Code = Convert.ToString(row["Code"]);
            customer.LoginName = Convert.ToString(row["LoginName"]);
            customer.DevelopStoreId = new Guid(row["DevelopStoreId"].ToString());
            customer.Sign = Convert.ToString(row["Sign"]);
            List<DevelopStore> stores = new List<DevelopStore>();
            // Stores keep the order of the DevelopStore rows, so the first row becomes
            // MainDevelopStore.
            foreach (DataRow storeRow in ds.Tables["DevelopStore"].Rows)
            {
                DevelopStore store = new DevelopStore();
                store.DevelopStoreId = new Guid(storeRow["DevelopStoreId"].ToString());
                store.Name = Convert.ToString(storeRow["Name"]);
                store.Phone = Convert.ToString(storeRow["Phone"]);
                store.MiniUrl = Convert.ToString(storeRow["MiniUrl"]);
                stores.Add(store);
            }
            // The statics are assigned only after every row has parsed, so a failure above never
            // leaves a half-filled session.
            Customer = customer;
            DevelopStores = stores;
            // An empty store list leaves MainDevelopStore null.
            MainDevelopStore = stores.Count > 0 ? stores[0] : null;
            Sign = customer.Sign;
            return true;
        }

        /// <summary>
        /// 取得当前客户的订单条件：发货方式、余额、收货人
        /// </summary>
        public static DataSet VerifyOrderTerms(int orderType)
        {
            return new WseHelper().VerifyOrderTerms(Customer.CustomerId, orderType);
        }

        /// <summary>
        /// 发货方式，DisplayName 以名称开头，如 "店面取件(城东店) 运费:0.00"
        /// </summary>
        public static DataTable GetSendingModeTable(DataSet ds)
        {
            DataTable table = ds.Tables["SendingMode"];
            // Adding this column a second time to the same DataSet throws DuplicateNameException,
            // so call this method once per VerifyOrderTerms result.
            table.Columns.Add("DisplayName", typeof(string));
            foreach (DataRow row in table.Rows)
            {
                // {1:N} gives two decimals with group separators: a Payment of 1234.5 shows as
                // "1,234.50" in cultures that group with commas.
                row["DisplayName"] = string.Format("{0} 运费:{1:N}", row["Name"], Convert.ToDecimal(row["Payment"]));
            }
            return table;
        }

        /// <summary>
        /// Only the first CustomerTerm row is read, so the table must have at least one row.
        /// </summary>
        public static CustomerTerm GetCustomerTerm(DataSet ds)
        {
            CustomerTerm term = new CustomerTerm();
            term.Balance = Convert.ToDecimal(ds.Tables["CustomerTerm"].Rows[0]["Balance"]);
            return term;
        }

        /// <summary>
        /// 收货人，第一行为空行
        /// </summary>
        public static DataTable GetConsigneeTable(DataSet ds)
        {
            DataTable table = ds.Tables["Consignee"];
            table.Columns.Add("DisplayName", typeof(string));
            foreach (DataRow row in table.Rows)
            {
                row["DisplayName"] = string.Format("{0} {1} {2}", row["Consignee"], row["Address"], row["Phone"]);
            }
            // The blank row is inserted after the loop, so the row at index 0 has no DisplayName.
            table.Rows.InsertAt(table.NewRow(), 0);
            return table;
        }

        /// <summary>
        /// 主冲印店的冲印价格
        /// </summary>
        public static DataTable GetDevelopPriceTable()
        {
            DataTable allPriceTable = new WseHelper().GetAllPhotoPrintPriceTable(Customer.DevelopStoreId);
            // The Guid formats in its hyphenated form, for example "DevelopStoreId =
            // '3f2504e0-4f89-11d3-9a0c-0305e82c3301'". ToTable copies only the rows that pass this
            // filter, while the filter stays set on the fetched table's view.
            allPriceTable.DefaultView.RowFilter = string.Format("DevelopStoreId = '{0}'", MainDevelopStore.DevelopStoreId);
            return allPriceTable.DefaultView.ToTable();
        }
    }
}
