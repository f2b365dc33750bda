namespace Model
{
    /// <summary>
    /// The three sales counters are separate nullable columns, and none is derived here.
    /// </summary>
    public class Sys_Service
    {
        public int id { get; set; }
        public int? serviceTypeId { get; set; }
        public string serviceName { get; set; }
        public string description { get; set; }
        public decimal? servicePrice { get; set; }
        public int? initSalesVolume { get; set; }
        public int? salesVolume { get; set; }
        public int? showSalesVolume { get; set; }
        public int? sort { get; set; }
        public int? isShelves { get; set; }
        public string servicePic { get; set; }
        public int? isDelete { get; set; }
        public string insDateTime { get; set; }
    }
}
