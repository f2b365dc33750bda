/*
 * A goods record: an int key id, nullable type, subtype, price, sort and flag columns, text fields
 * for name, description, banner, detail and QR code, and insDateTime stored as a string.
 */
namespace Model
{
    public class Goods_Goods
    {
        public int id { get; set; }
        public int? typeId { get; set; }
        public int? subTypeId { get; set; }
        public string goodsName { get; set; }
        public string description { get; set; }
        public decimal? goodsPrice { get; set; }
        public int? sort { get; set; }
        public int? isShelves { get; set; }
        public int? isDelete { get; set; }
        public string goodsBanner { get; set; }
        public string goodsDetail { get; set; }
        public string qrCode { get; set; }
        public string insDateTime { get; set; }
    }
}
