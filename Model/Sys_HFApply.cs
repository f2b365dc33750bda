namespace Model
{
    /// <summary>
    /// userId is nullable; hfsiIds is a single string column, not a link table.
    /// </summary>
    public class Sys_HFApply
    {
        public int id { get; set; }
        public int? userId { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string prov { get; set; }
        public string city { get; set; }
        public string area { get; set; }
        public string address { get; set; }
        public string hfsiIds { get; set; }
        public string insDateTime { get; set; }
    }
}
