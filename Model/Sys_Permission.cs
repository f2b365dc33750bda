namespace Model
{
    /// <summary>
    /// Holds menu fields per role; sort is required, as in Sys_Menu.
    /// </summary>
    public class Sys_Permission
    {
        public int id { get; set; }
        public int roleId { get; set; }
        public string menuSn { get; set; }
        public string menuUrl { get; set; }
        public string menuName { get; set; }
        public int sort { get; set; }
        public string parentSn { get; set; }
        public string buttonIds { get; set; }
    }
}
