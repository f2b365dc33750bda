using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 修改购物车 Query对象
    /// </summary>
    public class EditShoppingCartQuery
    {

        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// 购物车Id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int num { get; set; }

    }
}
