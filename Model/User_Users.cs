namespace Model
{
    /// <summary>
    /// Location fields are free text, separate from the address parts in the apply tables.
    /// </summary>
    public class User_Users
    {
        public int id { get; set; }
        public string name { get; set; }
        public string phone { get; set; }
        public string openId { get; set; }
        public string nickName { get; set; }
        public string headPic { get; set; }
        public string country { get; set; }
        public string prov { get; set; }
        public string city { get; set; }
    }
}
