/*
 * An exception type that keeps the base Exception constructors and adds two more that build the
 * message with string.Format from a format string and arguments. The Serializable attribute and
 * the protected constructor let instances be serialized and restored.
 */
using System;

namespace Agilent.AriaMx.Infrastructure
{
    [Serializable]
    public class RdmlValidationFailedExeption : Exception
    {
        public RdmlValidationFailedExeption() { }

        public RdmlValidationFailedExeption(string message)
            : base(message) { }

        /// <summary>
        /// string.Format throws FormatException if the format refers to more arguments than args
        /// holds.
        /// </summary>
        public RdmlValidationFailedExeption(string format, params object[] args)
            : base(string.Format(format, args)) { }

        public RdmlValidationFailedExeption(string message, Exception innerException)
            : base(message, innerException) { }

        public RdmlValidationFailedExeption(string format, Exception innerException, params object[] args)
            : base(string.Format(format, args), innerException) { }

        protected RdmlValidationFailedExeption(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
