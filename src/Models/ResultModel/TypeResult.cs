using System.Collections.Generic;
using Model;

namespace quaveria.Models.ResultModel
{
    /// <summary>
    /// 一级分类
    /// </summary>
    public class TypeResult
    {
        public int id { get; set; }
        public string goodsTypeName { get; set; }
        /// <summary>
        /// Only one level of nesting; SubTypeResult has no child list.
        /// </summary>
        public List<SubTypeResult> subGoodsTypeList { get; set; }
    }
}
