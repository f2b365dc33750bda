using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 已选护工分页查询Query
    /// </summary>
    public class XiHuQuery : PagesQuery
    {
        /// <summary>
        /// 商店Id
        /// </summary>
        public int shopId { get; set; }

        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId { get; set; }
    }
}
