namespace Model
{
    /// <summary>
    /// admin_edit stores password as EncryPassword.Encrypt output, not as the typed text.
    /// </summary>
    public class Sys_Admin
    {
        public int id { get; set; }
        public string adminName { get; set; }
        public string password { get; set; }
        public int roleId { get; set; }
    }
}
