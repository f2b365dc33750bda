namespace Model
{
    /// <summary>
    /// Maps to table Sys_BrandPromotion; insDateTime is text.
    /// </summary>
    public class Sys_BrandPromotion
    {
        public int id { get; set; }
        public string title { get; set; }
        public string pics1 { get; set; }
        public string pics2 { get; set; }
        public string video { get; set; }
        public string insDateTime { get; set; }
    }
}
