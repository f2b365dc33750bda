using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 结算 Query对象
    /// </summary>
    public class SettlementRangeQuery
    {

        /// <summary>
        /// 客户Id
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// 商店Id
        /// </summary>
        public int shopId { get; set; }

        /// <summary>
        /// 购物车列表
        /// </summary>
        public string shoppingCartIds { get; set; }

    }
}
