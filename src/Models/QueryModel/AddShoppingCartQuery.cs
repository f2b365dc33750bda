using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 加入购物车 Query对象
    /// </summary>
    public class AddShoppingCartQuery
    {

        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// 商店Id
        /// </summary>
        public int shopId { get; set; }

        /// <summary>
        /// 服务Id
        /// </summary>
        public int serviceId { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int num { get; set; }

    }
}
