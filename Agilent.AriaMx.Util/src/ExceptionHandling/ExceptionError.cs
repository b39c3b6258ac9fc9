using System;

namespace Agilent.AriaMx.ExceptionHandling
{
    /// <summary>
    /// Wraps an exception so it can travel through the IApplicationError path and be written to the
    /// event log.
    /// </summary>
    public class ExceptionError : IApplicationError
    {
        /// <summary>
        /// Exception
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exception"></param>
        public ExceptionError(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>
        /// Overriden ToString to give exception error description
        /// </summary>
        /// <returns>Error description</returns>
        public override string ToString()
        {
            // Throws NullReferenceException when Exception is null.
            return Exception.ToString();
        }
    }
}
