namespace Model
{
    /// <summary>
    /// SetLog builds a new row and reads only operatorId from the one passed in.
    /// </summary>
    public class Sys_OperLog
    {
        public int id { get; set; }
        public int operatorId { get; set; }
        public string page { get; set; }
        public string tableName { get; set; }
        public string pageName { get; set; }
        public string operatorDateTime { get; set; }
        /// <summary>
        /// Nullable here, though SetLog always sets it.
        /// </summary>
        public int? type { get; set; }
    }
}
