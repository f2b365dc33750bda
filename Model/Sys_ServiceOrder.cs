namespace Model
{
    /// <summary>
    /// userId and shopId are non-nullable, so every order needs both. The step times are text, and
    /// null means the step has no recorded time.
    /// </summary>
    public class Sys_ServiceOrder
    {
        public int id { get; set; }
        public string orderNO { get; set; }
        public int userId { get; set; }
        public int shopId { get; set; }
        public int? orderState { get; set; }
        public decimal? totalPrice { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string remark { get; set; }
        public int? score { get; set; }
        public string evaluationContent { get; set; }
        public string insDateTime { get; set; }
        public string shopDateTime { get; set; }
        public string jieshuDateTime { get; set; }
        public string pickUpDateTime { get; set; }
        public string evaluateDateTime { get; set; }
        public string cancelDateTime { get; set; }
    }
}
