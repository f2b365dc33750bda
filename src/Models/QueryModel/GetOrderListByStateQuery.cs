using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 按状态查询订单Query对象
    /// </summary>
    public class GetOrderListByStateQuery
    {
        /// <summary>
        /// 状态
        /// </summary>
        public int orderState { get; set; }

        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId;

        /// <summary>
        /// 页码
        /// </summary>
        public int pageIndex { get; set; }

        /// <summary>
        /// 大小
        /// </summary>
        public int pageSize { get; set; }
    }
}
