using Common.API;
using Model;
using System.ComponentModel.DataAnnotations;

namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// SaveFeedBack Query 对象
    /// </summary>
    public class FeedBackQuery
    {

        /// <summary>
        /// 用户Id
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string name;

        /// <summary>
        /// 电话
        /// </summary>
        public string phone;

        /// <summary>
        /// 反馈内容
        /// </summary>
        public string content;
    }
}
