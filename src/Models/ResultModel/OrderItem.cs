using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 订单详情行
    /// </summary>
    public class OrderItem : Sys_ServiceOrderItem
    {
        /// <summary>
        /// Inherits id from Sys_ServiceOrderItem, so orderItemId is a separate field.
        /// </summary>
        public int orderItemId { get; set; }
        public string serviceName { get; set; }
        public string servicePic { get; set; }
    }
}
