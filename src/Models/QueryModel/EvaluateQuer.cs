namespace quaveria.Models.QueryModel
{
    /// <summary>
    /// 评价Query对象
    /// </summary>
    public class EvaluateQuer
    {
        /// <summary>
        /// Non-nullable, so a missing value binds as 0.
        /// </summary>
        public int userId { get; set; }
        public int id { get; set; }
        public int? score { get; set; }
        public string evaluationContent { get; set; }
    }
}
