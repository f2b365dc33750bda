namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 分页Query对象
    /// </summary>
    public class PagesQuery
    {
        /// <summary>
        /// Both bind as 0 when absent.
        /// </summary>
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }
}
