namespace Model
{
    /// <summary>
    /// Coordinates are stored as text and must be parsed before any numeric use. ShopKM, XhShop and
    /// the index results all extend or list this type.
    /// </summary>
    public class Sys_Shop
    {
        public int id { get; set; }
        public string shopName { get; set; }
        public string phone { get; set; }
        public string tel { get; set; }
        public string businessDateTime { get; set; }
        public string prov { get; set; }
        public string city { get; set; }
        public string area { get; set; }
        public string address { get; set; }
        public string longitude { get; set; }
        public string latitude { get; set; }
        public int? isService { get; set; }
        public int? isView { get; set; }
        public string password { get; set; }
        public string logo { get; set; }
        public string shopBanner { get; set; }
        public string shopDetail { get; set; }
        public int? isDelete { get; set; }
        public string insDateTime { get; set; }
        public int? sort { get; set; }
    }
}
