using System.Collections.Generic;

namespace MelsaVex.Util
{
    /// <summary>
    /// Excel导出配置
    /// </summary>
    public class ExcelConfig
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 是否按内容调整列宽
        /// </summary>
        public bool IsAllSizeColumn { get; set; }
        /// <summary>
        /// 标题字号
        /// </summary>
        public short TitlePoint { get; set; }
        /// <summary>
        /// 标题行高
        /// </summary>
        public int TitleHeight { get; set; }
        /// <summary>
        /// 列头字号
        /// </summary>
        public short HeadPoint { get; set; }
        /// <summary>
        /// 下载文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 导出列（Column为数据列名，ExcelColumn为表头文字）
        /// </summary>
        public List<ColumnModel> ColumnEntity { get; set; }
    }
}
