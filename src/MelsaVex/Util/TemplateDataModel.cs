namespace MelsaVex.Util
{
    /// <summary>
    /// Position and text of one value written into a spreadsheet template.
    /// </summary>
    public class TemplateDataModel
    {
        /// <summary>
        /// 插入的位置行
        /// </summary>
        public int row { get; set; }

        /// <summary>
        /// 插入的位置列
        /// </summary>
        public int cell { get; set; }

        /// <summary>
        /// 插入的值
        /// </summary>
        public string value { get; set; }
    }
}
