using System;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Plain holder for one log entry. Timestamp may be null.
    /// </summary>
    public class LogResult
    {
        /// <summary>
        /// Full Name of the User.
        /// </summary>
        public string UserFullName { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        public string Username { get; set; }

        public DateTime? Timestamp { get; set; }

        public string Description { get; set; }
    }
}
