using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 首页按地区查询
    /// </summary>
    public class IndexSearchResult
    {
        /// <summary>
        /// IndexResult without index and pca.
        /// </summary>
        public List<Sys_Investment> investmentList { get; set; }
        public List<Sys_Shop> shopList { get; set; }
    }
}
