using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 商品分类及商品
    /// </summary>
    public class HuanXinResult
    {
        public List<TypeResult> typeList { get; set; }
        /// <summary>
        /// Pairs the type tree with one goodsResult.
        /// </summary>
        public GoodsResult goodsResult { get; set; }
    }
}
