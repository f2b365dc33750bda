namespace Model
{
    public class Sys_OperLogDtl
    {
        public int id { get; set; }
        /// <summary>
        /// Set only after the parent Sys_OperLog row is saved and has its id.
        /// </summary>
        public int operLogId { get; set; }
        public string fieldName { get; set; }
        public string oldValue { get; set; }
        public string newValue { get; set; }
    }
}
