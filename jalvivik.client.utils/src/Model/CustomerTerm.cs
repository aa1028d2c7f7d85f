namespace jalvivik.client.Model
{
    /// <summary>
    /// 客户的订单条件
    /// </summary>
    public class CustomerTerm
    {
        /// <summary>
        /// 余额
        /// </summary>
        public decimal Balance { get; set; }
    }
}
