namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 用户Id+Id Query对象
    /// </summary>
    public class QueryUserIdId
    {
        public int userId { get; set; }
        public int id { get; set; }
    }
}
