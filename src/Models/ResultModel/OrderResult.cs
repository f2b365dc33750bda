using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 订单
    /// </summary>
    public class OrderResult
    {
        public int id { get; set; }
        public string orderNO { get; set; }
        /// <summary>
        /// Non-nullable here, unlike Sys_ServiceOrder. Null source values must be mapped before
        /// assignment.
        /// </summary>
        public int orderState { get; set; }
        public string orderStateName { get; set; }
        public decimal totalPrice { get; set; }
        public List<OrderItem> orderItemList { get; set; }
    }
}
