using System;
using System.Drawing;
using NPOI.OpenXmlFormats.Dml.Spreadsheet;
using NPOI.SS.UserModel;

namespace MelsaVex.Util
{
    /// <summary>
    /// 列信息
    /// </summary>
    public class ColumnModel
    {
        /// <summary>
        /// 显示列名
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// Excel列名（A,B,C....)
        /// </summary>
        public string ExcelColumn { get; set; }

        /// <summary>
        /// 列宽度
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 字体颜色(颜色枚举)
        /// </summary>
        public System.Drawing.Color ForeColor { get; set; }

        /// <summary>
        /// 单元格背景色(颜色枚举)
        /// </summary>
        public System.Drawing.Color Background { get; set; }

        /// <summary>
        /// 字体
        /// </summary>
        public string Font { get; set; }

        /// <summary>
        /// 字号
        /// </summary>
        public System.Int16 Point { get; set; }

        /// <summary>
        /// 对齐方式  right居右,center居中，left居左
        /// </summary>
        public string Alignment { get; set; }

    }
}
