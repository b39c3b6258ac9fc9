// A stand-in for the SecureBlackbox PGP library (namespace SecureBlackbox), written for this project on BouncyCastle.
// Internal stream helpers of the stand-in.

using System.IO;

namespace SecureBlackbox
{
    /// <summary>
    /// Stream helpers of the writer and the reader.
    /// </summary>
    internal static class StreamUtil
    {
        /// <summary>
        /// Gives the first count bytes of a stream, or the stream itself when count is 0 or less.
        /// </summary>
        internal static Stream Limit(Stream input, int count)
        {
            if (count <= 0)
            {
                return input;
            }

            byte[] data = new byte[count];
            int read = 0;
            int n;
            while (read < count && (n = input.Read(data, read, count - read)) > 0)
            {
                read += n;
            }

            return new MemoryStream(data, 0, read, false);
        }
    }
}
