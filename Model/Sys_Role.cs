namespace Model
{
    /// <summary>
    /// Listed in full to fill admin_edit's role drop-down.
    /// </summary>
    public class Sys_Role
    {
        public int id { get; set; }
        public string roleName { get; set; }
        public string description { get; set; }
    }
}
