namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// Province, city and district fields, shared by the query types that inherit from this class.
    /// </summary>
    public class PCA
    {
        /// <summary>
        /// 省
        /// </summary>
        public string prov { get; set; }

        /// <summary>
        /// 市
        /// </summary>
        public string city { get; set; }

        /// <summary>
        /// 区
        /// </summary>
        public string area { get; set; }
    }
}
