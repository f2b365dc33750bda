namespace Model
{
    /// <summary>
    /// userId is nullable, so feedback rows may have no user.
    /// </summary>
    public class Sys_FeedBack
    {
        public int id { get; set; }
        public int? userId { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string content { get; set; }
        public string insDateTime { get; set; }
    }
}
