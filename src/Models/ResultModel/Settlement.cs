using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 结算行
    /// </summary>
    public class Settlement
    {
        public int shoppingCartId { get; set; }
        public int serviceId { get; set; }
        public string serviceName { get; set; }
        public string servicePic { get; set; }
        /// <summary>
        /// Stays nullable, as in the source tables, so totals must handle null.
        /// </summary>
        public decimal? servicePrice { get; set; }
        public int? num { get; set; }
    }
}
