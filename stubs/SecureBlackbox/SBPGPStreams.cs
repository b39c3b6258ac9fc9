// A stand-in for the SecureBlackbox PGP library (namespace SBPGPStreams), written for this project on BouncyCastle.
// Only the members the project's code calls.

namespace SBPGPStreams
{
    /// <summary>
    /// How the writer holds the data it signs. The writer here signs in one pass while it writes,
    /// so every method gives the same output.
    /// </summary>
    public enum TSBPGPSignBufferingMethod
    {
        /// <summary>The data is buffered in a temporary stream.</summary>
        sbmTemporaryStream
    }
}
