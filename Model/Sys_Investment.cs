namespace Model
{
    /// <summary>
    /// Listed by IndexResult and IndexSearchResult; it has no insert time.
    /// </summary>
    public class Sys_Investment
    {
        public int id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string prov { get; set; }
        public string city { get; set; }
        public string area { get; set; }
    }
}
