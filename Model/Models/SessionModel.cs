namespace Model.Models.SessionModel
{
    /// <summary>
    /// Not an entity: the context has no DbSet for it.
    /// </summary>
    public class SessionModel
    {
        public int id { get; set; }
        public string adminName { get; set; }
        public int roleId { get; set; }
    }
}
