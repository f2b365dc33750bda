using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 商品Query对象
    /// </summary>
    public class GoodsQuery: PagesQuery
    {
        /// <summary>
        /// 二级分类Id
        /// </summary>
        public int subTypeId { get; set; }
    }
}
