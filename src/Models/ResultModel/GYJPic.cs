namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 冠亚季军图片
    /// </summary>
    public class GYJPic
    {
        /// <summary>
        /// The same fields as Sys_BaseSet's three picture columns.
        /// </summary>
        public string guanjunPic { get; set; }
        public string yajunPic { get; set; }
        public string jijunPic { get; set; }
    }
}
