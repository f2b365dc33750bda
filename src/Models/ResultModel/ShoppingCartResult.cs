using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 购物车行及服务
    /// </summary>
    public class ShoppingCartResult : Sys_ShoppingCart
    {
        public string serviceName { get; set; }
        public string servicePic { get; set; }
        /// <summary>
        /// Service display fields added to a cart row.
        /// </summary>
        public decimal? servicePrice { get; set; }
    }
}
