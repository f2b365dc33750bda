namespace Model
{
    /// <summary>
    /// pId and deptLevel are nullable, so top-level rows may leave them null.
    /// </summary>
    public class Sys_Dept
    {
        public int id { get; set; }
        public string deptName { get; set; }
        public int? pId { get; set; }
        public int? deptLevel { get; set; }
        public int? sort { get; set; }
        public int? isView { get; set; }
    }
}
