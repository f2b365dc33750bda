namespace Model
{
    /// <summary>
    /// userId, shopId and serviceId are required; num may be null.
    /// </summary>
    public class Sys_ShoppingCart
    {
        public int id { get; set; }
        public int userId { get; set; }
        public int shopId { get; set; }
        public int serviceId { get; set; }
        public int? serviceTypeId { get; set; }
        public int? num { get; set; }
        public string insDateTime { get; set; }
    }
}
