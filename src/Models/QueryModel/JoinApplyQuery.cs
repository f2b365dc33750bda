using quaveria.Models.ResultModel;
namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 加盟申请 Query对象
    /// </summary>
    public class JoinApplyQuery : PCA
    {

        /// <summary>
        /// 客户Id
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string phone { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }

    }
}
