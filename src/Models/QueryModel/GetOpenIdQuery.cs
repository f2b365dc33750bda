namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 获取openid query对象
    /// </summary>
    public class GetOpenIdQuery
    {
        /// <summary>
        /// 临时授权code
        /// </summary>
        public string code { get; set; }
    }
}
