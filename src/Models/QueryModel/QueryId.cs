namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// Id Query对象
    /// </summary>
    public class QueryId
    {
        public int id { get; set; }
    }
}
