using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 门店详情
    /// </summary>
    public class XhShop : Sys_Shop
    {
        /// <summary>
        /// Non-nullable, so it reads 0 unless set.
        /// </summary>
        public decimal score { get; set; }
        public List<Sys_ServiceType> serviceTypeList { get; set; }
        public List<Sys_Service> serviceList { get; set; }
        public List<ShoppingCartResult> shoppingCartList { get; set; }
    }
}
