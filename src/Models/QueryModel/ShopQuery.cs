using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 商店分页查询Query
    /// </summary>
    public class ShopQuery : PagesQuery
    {
        /// <summary>
        /// 经纬度
        /// </summary>
        public string lnglat { get; set; }
    }
}
