namespace Model
{
    /// <summary>
    /// Maps to table Sys_HFServiceItem; the flag columns are nullable ints.
    /// </summary>
    public class Sys_HFServiceItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public int? isView { get; set; }
        public int? sort { get; set; }
        public int? isDelete { get; set; }
    }
}
