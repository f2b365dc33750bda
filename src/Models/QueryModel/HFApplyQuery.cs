using quaveria.Models.ResultModel;
namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 护工申请 Query对象
    /// </summary>
    public class HFApplyQuery: PCA
    {

        /// <summary>
        /// 客户Id
        /// </summary>
        public int userId { get; set; }

        /// <summary>
        /// 护工姓名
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

        /// <summary>
        /// 证书IDS
        /// </summary>
        public string ids { get; set; }

    }
}
