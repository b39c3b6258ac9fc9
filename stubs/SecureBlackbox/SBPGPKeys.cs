// A stand-in for the SecureBlackbox PGP library (namespace SBPGPKeys), written for this project on BouncyCastle.
// Only the members the project's code calls; the keys are BouncyCastle OpenPGP key rings.

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace SBPGPKeys
{
    /// <summary>
    /// The result of checking one signature.
    /// </summary>
    public enum TSBPGPSignatureValidity
    {
        /// <summary>The signature matches the data and the key.</summary>
        svValid,
        /// <summary>The signature does not match the data.</summary>
        svCorrupted,
        /// <summary>The signature uses an algorithm that cannot be checked.</summary>
        svUnknownAlgorithm,
        /// <summary>The key that made the signature is not in the verifying keyring.</summary>
        svNoKey,
        /// <summary>The signature could not be checked for another reason.</summary>
        svUnknown
    }

    /// <summary>
    /// A secret key: one OpenPGP secret key ring (primary key and subkeys).
    /// </summary>
    public class TElPGPSecretKey
    {
        private readonly PgpSecretKeyRing m_ring;

        internal TElPGPSecretKey(PgpSecretKeyRing ring)
        {
            m_ring = ring;
        }

        /// <summary>
        /// Gets the BouncyCastle key ring.
        /// </summary>
        internal PgpSecretKeyRing Ring
        {
            get { return m_ring; }
        }
    }

    /// <summary>
    /// A signature found while reading, handed to TElPGPReader.OnSignatures.
    /// </summary>
    public class TElPGPSignature
    {
        private readonly PgpSignature m_signature;

        internal TElPGPSignature(PgpSignature signature)
        {
            m_signature = signature;
        }

        /// <summary>
        /// Gets the BouncyCastle signature.
        /// </summary>
        internal PgpSignature Signature
        {
            get { return m_signature; }
        }
    }

    /// <summary>
    /// A set of public key rings and secret keys, given to the writer and the reader.
    /// </summary>
    public class TElPGPKeyring
    {
        /// <summary>The secret keys carry no passphrase.</summary>
        private static readonly char[] s_noPassphrase = new char[0];

        private readonly List<PgpPublicKeyRing> m_publicRings = new List<PgpPublicKeyRing>();
        private readonly List<TElPGPSecretKey> m_secretKeys = new List<TElPGPSecretKey>();

        /// <summary>
        /// Gets the secret keys of the keyring.
        /// </summary>
        public IList<TElPGPSecretKey> SecretKeys
        {
            get { return new ReadOnlyCollection<TElPGPSecretKey>(m_secretKeys); }
        }

        /// <summary>
        /// Loads key rings from a public keyring stream and a secret keyring stream (binary or
        /// armored); a null stream is skipped.
        /// </summary>
        /// <param name="publicKeys">Stream of public key rings.</param>
        /// <param name="secretKeys">Stream of secret key rings.</param>
        /// <param name="clear">True to drop the keys loaded before.</param>
        public void Load(Stream publicKeys, Stream secretKeys, bool clear)
        {
            if (clear)
            {
                m_publicRings.Clear();
                m_secretKeys.Clear();
            }

            if (publicKeys != null)
            {
                PgpPublicKeyRingBundle bundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(publicKeys));
                m_publicRings.AddRange(bundle.GetKeyRings());
            }

            if (secretKeys != null)
            {
                PgpSecretKeyRingBundle bundle = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(secretKeys));
                foreach (PgpSecretKeyRing ring in bundle.GetKeyRings())
                {
                    m_secretKeys.Add(new TElPGPSecretKey(ring));
                }
            }
        }

        /// <summary>
        /// Adds a secret key (with its public part) to the keyring.
        /// </summary>
        /// <param name="key">The secret key.</param>
        public void AddSecretKey(TElPGPSecretKey key)
        {
            m_secretKeys.Add(key);
        }

        /// <summary>
        /// Finds the public key (primary or subkey) with the given key id, or null.
        /// </summary>
        internal PgpPublicKey FindPublicKey(long keyId)
        {
            foreach (PgpPublicKeyRing ring in m_publicRings)
            {
                PgpPublicKey key = ring.GetPublicKey(keyId);
                if (key != null)
                {
                    return key;
                }
            }

            foreach (TElPGPSecretKey secret in m_secretKeys)
            {
                PgpPublicKey key = secret.Ring.GetPublicKey(keyId);
                if (key != null)
                {
                    return key;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the private key with the given key id, or null.
        /// </summary>
        internal PgpPrivateKey FindPrivateKey(long keyId)
        {
            foreach (TElPGPSecretKey secret in m_secretKeys)
            {
                PgpSecretKey key = secret.Ring.GetSecretKey(keyId);
                if (key != null && !key.IsPrivateKeyEmpty)
                {
                    return key.ExtractPrivateKey(s_noPassphrase);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets one encryption key for each key ring: an encryption subkey if there is one, else
        /// the primary key if it can encrypt.
        /// </summary>
        internal List<PgpPublicKey> GetEncryptionKeys()
        {
            List<IEnumerable<PgpPublicKey>> rings = new List<IEnumerable<PgpPublicKey>>();
            foreach (PgpPublicKeyRing ring in m_publicRings)
            {
                rings.Add(ring.GetPublicKeys());
            }

            foreach (TElPGPSecretKey secret in m_secretKeys)
            {
                rings.Add(secret.Ring.GetPublicKeys());
            }

            List<PgpPublicKey> result = new List<PgpPublicKey>();
            HashSet<long> seen = new HashSet<long>();
            foreach (IEnumerable<PgpPublicKey> keys in rings)
            {
                PgpPublicKey chosen = null;
                foreach (PgpPublicKey key in keys)
                {
                    if (key.IsEncryptionKey && (chosen == null || chosen.IsMasterKey))
                    {
                        chosen = key;
                    }
                }

                if (chosen != null && seen.Add(chosen.KeyId))
                {
                    result.Add(chosen);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the signing secret keys: the primary key of each secret key ring that can sign.
        /// </summary>
        internal List<PgpSecretKey> GetSigningKeys()
        {
            List<PgpSecretKey> result = new List<PgpSecretKey>();
            foreach (TElPGPSecretKey secret in m_secretKeys)
            {
                PgpSecretKey key = secret.Ring.GetSecretKey();
                if (key.IsSigningKey && !key.IsPrivateKeyEmpty)
                {
                    result.Add(key);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the private key of a secret key (the keys carry no passphrase).
        /// </summary>
        internal static PgpPrivateKey GetPrivateKey(PgpSecretKey key)
        {
            return key.ExtractPrivateKey(s_noPassphrase);
        }
    }
}
