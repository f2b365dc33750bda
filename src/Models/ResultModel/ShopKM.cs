using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 门店及距离
    /// </summary>
    public class ShopKM : Sys_Shop
    {
        /// <summary>
        /// Nullable, so a shop may carry no distance.
        /// </summary>
        public double? distance_km { get; set; }
    }
}
