namespace Model
{
    /// <summary>
    /// IndexResult returns this row as index.
    /// </summary>
    public class Sys_Index
    {
        public int id { get; set; }
        public string companyPic { get; set; }
        public string mapPic { get; set; }
    }
}
