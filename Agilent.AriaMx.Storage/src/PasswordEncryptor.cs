/*
 * Hashes passwords as SHA-256 over their UTF-8 bytes and represents the hash as Base64 text.
 * Verification recomputes that text and compares it with the stored string. Both methods reuse one
 * hash instance, which is released through Dispose.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Agilent.AriaMx.Storage
{
    public class PasswordEncryptor : IPasswordEncryptor, IDisposable
    {
        /// <summary>
        /// Both methods share this instance, and HashAlgorithm is not thread-safe, so calls on one
        /// object must not run concurrently. It cannot be used after Dispose.
        /// </summary>
        private readonly HashAlgorithm r_hash;

        public PasswordEncryptor()
        {
            r_hash = new SHA256Managed();
        }

        /// <summary>
        /// Gets the encrypted hash value of a password
        /// </summary>
        /// <param name="password">Password that will be hashed</param>
        /// <returns>Password encrypted in hash string</returns>
        public string GetPasswordHashValue(string password)
        {
            // A null password makes GetBytes throw ArgumentNullException. The result is always 44
            // Base64 characters, because SHA-256 yields 32 bytes.
            var passwordValue = Encoding.UTF8.GetBytes(password);
            var passwordHasValue = r_hash.ComputeHash(passwordValue);
            return Convert.ToBase64String(passwordHasValue);
        }

        /// <summary>
        /// Checks a password against a hash to verify whether that password matches the hash
        /// </summary>
        /// <param name="password">Password that needs to be verified</param>
        /// <param name="hashValue">Hash value to be compared</param>
        /// <returns>Whether hashed password matches the hash input</returns>
        public bool VerifyPasswordHashValue(string password, string hashValue)
        {
            var passwordValue = Encoding.UTF8.GetBytes(password);
            var passwordHasValue = r_hash.ComputeHash(passwordValue);
            var hashString = Convert.ToBase64String(passwordHasValue);

            // Ordinal, case-sensitive comparison, so a stored hash that differs only in case or
            // whitespace does not match; a null hashValue returns false.
            return hashString.Equals(hashValue);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This class has no finalizer, so only Dispose() calls this, always with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                r_hash.Dispose();
            }
        }

        #endregion
    }
}
