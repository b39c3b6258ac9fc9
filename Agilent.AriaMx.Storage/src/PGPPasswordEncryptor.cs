/*
 * Turns a password into an armored PGP signature made with the inherited s_keyring, and checks a
 * password later by verifying that signature as a detached signature over the same ASCII bytes.
 * The value that GetPasswordHashValue returns is therefore signature text, not a digest, and
 * VerifyPasswordHashValue expects exactly that text back.
 */
using System;
using System.IO;
using System.Text;
using SBPGP;
using SBUtils;
using SBPGPKeys;
using SBPGPStreams;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Localization;
using System.Security.Cryptography.X509Certificates;

namespace Agilent.AriaMx.Storage
{
    public class PGPPasswordEncryptor : PGPInitBase, IPasswordEncryptor, IDisposable
    {
        private const int BUFFER_SIZE = 1024;
        public PGPPasswordEncryptor()
        {
        }

        #region IPasswordEncryptr Members
        /// <summary>
        /// Function to convert a given string to encrypted hashed string value.
        /// </summary>
        /// <param name="password">Password to be encrypted.</param>
        /// <returns>Encrypted hash value for the given password.</returns>
        public String GetPasswordHashValue(String password)
        {
            String hashValue;
            TElPGPWriter writer = new TElPGPWriter();
            writer.Armor = true;
            writer.HashAlgorithm = 8;
            writer.SigningKeys = s_keyring;
            // The password's ASCII bytes are the signed data, and the same conversion is repeated
            // in VerifyPasswordHashValue so that both sides sign and check identical bytes.
            using (Stream input = new MemoryStream(Encoding.ASCII.GetBytes(password)))
            {
                using (Stream output = new MemoryStream())
                {
                    writer.Sign(input, output, true, 0);
                    output.Position = 0;
                    Byte[] buffer = new Byte[BUFFER_SIZE];
                    // A single Read call returns at most BUFFER_SIZE (1024) bytes, so only that
                    // much of the armored output is returned.
                    int result = output.Read(buffer, 0, BUFFER_SIZE);
                    hashValue = Encoding.ASCII.GetString(buffer, 0, result);
                }
            }

            return hashValue;
        }

        /// <summary>
        /// Function to compare a given raw password with hashed value.
        /// </summary>
        /// <param name="password">raw password to be compared with hashed value.</param>
        /// <param name="hashValue">hashed password to compare with raw value password.</param>
        /// <returns>true, if the passwords are equal; otherwise false.</returns>
        public Boolean VerifyPasswordHashValue(String password, String hashValue)
        {
            // The result stays false unless OnSignatures reports a valid signature, which covers
            // the case where the event never fires.
            Boolean result = false;
            TElPGPReader reader = new TElPGPReader();
            reader.VerifyingKeys = s_keyring;
            reader.OnSignatures += 
                delegate(object sender, TElPGPSignature[] signatures, TSBPGPSignatureValidity[] validities) 
                {
                    // Each signature overwrites the result, so the last one decides; for example,
                    // validities [svValid, svCorrupted] give false. Any validity not listed in the
                    // switch leaves the previous value unchanged.
                    for (int i = 0; i < signatures.Length; ++i) 
                    {
                        switch (validities[i]) 
                        {
                            case TSBPGPSignatureValidity.svValid:
                                {
                                    result = true;
                                    break;
                                }
                            case TSBPGPSignatureValidity.svCorrupted:
                            case TSBPGPSignatureValidity.svUnknownAlgorithm:
                            case TSBPGPSignatureValidity.svNoKey:
                            case TSBPGPSignatureValidity.svUnknown:
                                {
                                    result = false;
                                    break;
                                }
                        }
                    }
                };
            using (Stream input = new MemoryStream(Encoding.ASCII.GetBytes(password)))
            {
                using (Stream sig = new MemoryStream(Encoding.ASCII.GetBytes(hashValue)))
                {
                    // The stored signature text is passed as a detached signature over the
                    // password bytes, matching the signature created by GetPasswordHashValue.
                    reader.VerifyDetached(input, sig, 0, 0);
                }
            }
            return result;
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This does nothing here; it is the virtual hook for subclasses, and Dispose() calls it
        /// with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
