using System;

namespace Common.API
{
    /// <summary>Sign token of a staff member, kept in HttpRuntime.Cache under the staff id.</summary>
    public class Token
    {
        public Guid SignToken { get; set; }
    }
}
