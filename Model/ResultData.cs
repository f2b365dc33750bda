using System.Collections.Generic;

namespace Model
{
    /// <summary>
    /// Plain response envelopes; these have no DbSet in the context.
    /// </summary>
    public class ResultData
    {
        public int statusCode { get; set; }
        public string info { get; set; }
    }

    public class ResultObj<T>
    {
        public int statusCode { get; set; }
        public string info { get; set; }
        public T body { get; set; }
    }

    public class ResultList<T>
    {
        public int statusCode { get; set; }
        public string info { get; set; }
        public List<T> body { get; set; }
    }
}
