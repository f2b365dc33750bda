using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 结算
    /// </summary>
    public class SettlementRangeResult
    {
        public List<Settlement> settlementList { get; set; }
        public Sys_Shop shop { get; set; }
        /// <summary>
        /// One name and phone for the whole settlement, not per line.
        /// </summary>
        public string name { get; set; }
        public string phone { get; set; }
    }
}
