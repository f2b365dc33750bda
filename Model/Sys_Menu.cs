namespace Model
{
    /// <summary>
    /// sort is non-nullable, so every menu row needs a value; isShow may be null.
    /// </summary>
    public class Sys_Menu
    {
        public int id { get; set; }
        public string menuSn { get; set; }
        public string menuName { get; set; }
        public string menuUrl { get; set; }
        public string parentSn { get; set; }
        public int sort { get; set; }
        public string buttonIds { get; set; }
        public int? isShow { get; set; }
    }
}
