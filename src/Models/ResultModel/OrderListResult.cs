using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 订单分页
    /// </summary>
    public class OrderListResult
    {
        public int total { get; set; }
        public List<OrderResult> orderList { get; set; }
    }
}
