/*
 * An exception type whose two constructors only forward nothing or a message to Exception.
 */
using System;

namespace Agilent.AriaMx.Util
{
    public class DoesNotExecuteException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DoesNotExecuteException()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message</param>
        public DoesNotExecuteException(string message)
            : base(message)
        {
        }
    }
}
