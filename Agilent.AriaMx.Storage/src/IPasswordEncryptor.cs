/*
 * Disposable contract for hashing a password and verifying it against a stored hash.
 */
using System;

namespace Agilent.AriaMx.Storage
{
    public interface IPasswordEncryptor : IDisposable
    {
        string GetPasswordHashValue(string password);
        bool VerifyPasswordHashValue(string password, string hashValue);
    }
}
