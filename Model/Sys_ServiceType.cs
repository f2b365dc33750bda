namespace Model
{
    /// <summary>
    /// Listed by XhShop as serviceTypeList; the flags are nullable ints.
    /// </summary>
    public class Sys_ServiceType
    {
        public int id { get; set; }
        public string serviceTypeName { get; set; }
        public int? isView { get; set; }
        public int? sort { get; set; }
        public int? isDelete { get; set; }
    }
}
