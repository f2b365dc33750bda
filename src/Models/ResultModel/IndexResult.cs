using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 首页
    /// </summary>
    public class IndexResult
    {
        public Sys_Index index { get; set; }
        public PCA pca { get; set; }
        public List<Sys_Investment> investmentList { get; set; }
        /// <summary>
        /// The same two lists as IndexSearchResult, plus index and pca.
        /// </summary>
        public List<Sys_Shop> shopList { get; set; }
    }
}
