namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 用户授权 query对象
    /// </summary>
    public class AuthorizationUsersQuery
    {
        /// <summary>
        /// openid
        /// </summary>
        public string openId;

        /// <summary>
        /// 微信头像
        /// </summary>
        public string headPic;
        /// <summary>
        /// 微信手机号
        /// </summary>
        public string phone;
        /// <summary>
        /// 微信昵称
        /// </summary>
        public string nickName;

        /// <summary>
        /// 国家
        /// </summary>
        public string country;

        /// <summary>
        /// 省份
        /// </summary>
        public string prov;
        /// <summary>
        /// 城市
        /// </summary>
        public string city;
    }
}
