using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 商品分页
    /// </summary>
    public class GoodsResult
    {
        public List<Goods_Goods> goodsList { get; set; }
        /// <summary>
        /// Since this is a paged result, total is given separately from goodsList.Count.
        /// </summary>
        public int total { get; set; }
        public GYJPic gyjPic { get; set; }
    }
}
