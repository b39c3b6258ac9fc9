// A stand-in for the SecureBlackbox PGP library (namespace SBUtils), written for this project on BouncyCastle.
// Only the members the project's code calls.

namespace SBUtils
{
    /// <summary>
    /// Library-wide calls.
    /// </summary>
    public static class __Global
    {
        private static string s_licenseKey;

        /// <summary>
        /// Records the library licence key the caller passes. The key is the library's own and
        /// unlocks nothing here.
        /// </summary>
        /// <param name="key">The library licence key.</param>
        public static void SetLicenseKey(string key)
        {
            s_licenseKey = key;
        }
    }
}
