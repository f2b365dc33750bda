namespace Model
{
    /// <summary>
    /// A single row of picture paths; every field except id is optional.
    /// </summary>
    public class Sys_HSCulture
    {
        public int id { get; set; }
        public string hsPic1 { get; set; }
        public string hsPic2 { get; set; }
        public string hfPic { get; set; }
    }
}
