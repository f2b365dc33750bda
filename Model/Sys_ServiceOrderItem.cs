namespace Model
{
    /// <summary>
    /// Every column except id is nullable, including price and num.
    /// </summary>
    public class Sys_ServiceOrderItem
    {
        public int id { get; set; }
        public int? serviceOrderId { get; set; }
        public int? userId { get; set; }
        public int? shopId { get; set; }
        public int? serviceId { get; set; }
        public int? num { get; set; }
        public decimal? servicePrice { get; set; }
    }
}
