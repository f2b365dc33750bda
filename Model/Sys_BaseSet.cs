namespace Model
{
    /// <summary>
    /// GYJPic carries the same three picture fields.
    /// </summary>
    public class Sys_BaseSet
    {
        public int id { get; set; }
        public int? cancelDays { get; set; }
        public int? pickDays { get; set; }
        public int? evaluateDays { get; set; }
        public string guanjunPic { get; set; }
        public string yajunPic { get; set; }
        public string jijunPic { get; set; }
    }
}
