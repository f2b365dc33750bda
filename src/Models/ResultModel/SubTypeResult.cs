namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 二级分类
    /// </summary>
    public class SubTypeResult
    {
        public int id { get; set; }
        public string goodsTypeName { get; set; }
        /// <summary>
        /// Copied from Sys_GoodsType.pId.
        /// </summary>
        public int pId { get; set; }
    }
}
