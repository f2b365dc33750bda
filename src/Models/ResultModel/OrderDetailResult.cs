using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 订单详情
    /// </summary>
    public class OrderDetailResult : Sys_ServiceOrder
    {
        /// <summary>
        /// Inherits every Sys_ServiceOrder column and adds lines and the shop.
        /// </summary>
        public List<OrderItem> orderItemList { get; set; }
        public Sys_Shop shop { get; set; }
    }
}
