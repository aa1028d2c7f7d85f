/*
 * Plain data for the logged-in customer, filled by GlobalsHelper.Login from the Customer row.
 */
using System;

namespace jalvivik.client.data.model
{
    /// <summary>
    /// 登录的客户
    /// </summary>
    public class Customer
    {
        public Guid CustomerId { get; set; }

        public string Code { get; set; }

        public string LoginName { get; set; }

        /// <summary>
        /// 客户所属门店的唯一值
        /// </summary>
        public Guid DevelopStoreId { get; set; }

        /// <summary>
        /// GlobalsHelper.Sign is set to this same value.
        /// </summary>
        public string Sign { get; set; }
    }
}
