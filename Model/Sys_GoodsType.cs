namespace Model
{
    /// <summary>
    /// pId is non-nullable, so every type row needs a value; SubTypeResult copies it.
    /// </summary>
    public class Sys_GoodsType
    {
        public int id { get; set; }
        public string goodsTypeName { get; set; }
        public int pId { get; set; }
        public int? goodsTypeLevel { get; set; }
        public int? isView { get; set; }
        public int? sort { get; set; }
        public int? isDelete { get; set; }
    }
}
