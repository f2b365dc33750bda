using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 清空购物车 Query对象
    /// </summary>
    public class ClearShoppingCartQuery
    {

        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// 商店Id
        /// </summary>
        public int shopId { get; set; }

    }
}
