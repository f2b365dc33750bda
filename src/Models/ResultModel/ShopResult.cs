using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 门店分页
    /// </summary>
    public class ShopResult
    {
        public List<ShopKM> shopList { get; set; }
        /// <summary>
        /// Since this is a paged result, total is given separately from shopList.Count.
        /// </summary>
        public int total { get; set; }
    }
}
