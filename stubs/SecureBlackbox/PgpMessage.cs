// A stand-in for the SecureBlackbox PGP library (namespace SecureBlackbox.PGP), written for this project on BouncyCastle.
// Internal: the OpenPGP messages the writer makes and the reader takes apart.
//
// Message layout (RFC 4880 packets, the outer ones only when set):
//   [ASCII armor] [public-key encrypted session keys + integrity-protected encrypted data]
//     [compressed data]
//       for each file: one-pass signature per signing key, literal data (file name, time, bytes),
//                      signatures in the reverse order of the one-pass signatures
// A single stream is one such file with an empty name; unsigned messages have literal data only.
// A detached signature is the signature packets alone.

using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;
using SBPGP;
using SBPGPKeys;

namespace SecureBlackbox.PGP
{
    /// <summary>
    /// Writes and reads the OpenPGP messages of TElPGPWriter and TElPGPReader.
    /// </summary>
    internal static class PgpMessage
    {
        private const int BUFFER_SIZE = 1 << 16;

        /// <summary>
        /// Writes a message holding the given files.
        /// </summary>
        internal static void Write(TElPGPWriter writer, Stream output, IList<string> names, IList<Stream> inputs)
        {
            Stream armored = null;
            if (writer.Armor)
            {
                armored = new ArmoredOutputStream(output);
            }

            Stream encrypted = null;
            if (writer.EncryptingKeys != null)
            {
                List<PgpPublicKey> keys = writer.EncryptingKeys.GetEncryptionKeys();
                if (keys.Count == 0)
                {
                    throw new PgpException("The encrypting keyring holds no encryption key.");
                }

                PgpEncryptedDataGenerator generator = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, true, new SecureRandom());
                foreach (PgpPublicKey key in keys)
                {
                    generator.AddMethod(key);
                }

                encrypted = generator.Open(armored ?? output, new byte[BUFFER_SIZE]);
            }

            Stream compressed = null;
            if (writer.Compress)
            {
                PgpCompressedDataGenerator generator = new PgpCompressedDataGenerator((CompressionAlgorithmTag)writer.CompressionAlgorithm, writer.CompressionLevel);
                compressed = generator.Open(encrypted ?? armored ?? output, new byte[BUFFER_SIZE]);
            }

            Stream content = compressed ?? encrypted ?? armored ?? output;
            List<PgpSecretKey> signingKeys = writer.SigningKeys != null ? writer.SigningKeys.GetSigningKeys() : new List<PgpSecretKey>();
            if (writer.SigningKeys != null && signingKeys.Count == 0)
            {
                throw new PgpException("The signing keyring holds no signing key.");
            }

            for (int i = 0; i < inputs.Count; i++)
            {
                List<PgpSignatureGenerator> signers = CreateSigners(signingKeys, writer.HashAlgorithm);
                for (int j = 0; j < signers.Count; j++)
                {
                    signers[j].GenerateOnePassVersion(j < signers.Count - 1).Encode(content);
                }

                PgpLiteralDataGenerator literalGenerator = new PgpLiteralDataGenerator();
                using (Stream literal = literalGenerator.Open(content, PgpLiteralData.Binary, names[i], DateTime.UtcNow, new byte[BUFFER_SIZE]))
                {
                    Copy(inputs[i], literal, signers);
                }

                for (int j = signers.Count - 1; j >= 0; j--)
                {
                    signers[j].Generate().Encode(content);
                }
            }

            // Closing the generator streams ends their packets; the output itself stays open.
            Close(compressed);
            Close(encrypted);
            Close(armored);
        }

        /// <summary>
        /// Writes the signatures of the signing keys over the input.
        /// </summary>
        internal static void WriteDetachedSignature(TElPGPWriter writer, Stream output, Stream input)
        {
            List<PgpSignatureGenerator> signers = CreateSigners(writer.SigningKeys.GetSigningKeys(), writer.HashAlgorithm);
            if (signers.Count == 0)
            {
                throw new PgpException("The signing keyring holds no signing key.");
            }

            Copy(input, null, signers);
            Stream armored = writer.Armor ? new ArmoredOutputStream(output) : null;
            foreach (PgpSignatureGenerator signer in signers)
            {
                signer.Generate().Encode(armored ?? output);
            }

            Close(armored);
        }

        /// <summary>
        /// Reads a message, writes its files out and reports its signatures.
        /// </summary>
        internal static void Read(TElPGPReader reader, Stream input)
        {
            List<TElPGPSignature> signatures = new List<TElPGPSignature>();
            List<TSBPGPSignatureValidity> validities = new List<TSBPGPSignatureValidity>();
            if (ReadObjects(reader, new PgpObjectFactory(PgpUtilities.GetDecoderStream(input)), signatures, validities) == 0)
            {
                throw new PgpException("The stream holds no OpenPGP message.");
            }

            if (signatures.Count > 0)
            {
                reader.RaiseSignatures(signatures.ToArray(), validities.ToArray());
            }
        }

        /// <summary>
        /// Checks a detached signature over the data and reports it.
        /// </summary>
        internal static void VerifyDetached(TElPGPReader reader, Stream data, Stream signature)
        {
            PgpObjectFactory factory = new PgpObjectFactory(PgpUtilities.GetDecoderStream(signature));
            PgpObject obj = factory.NextPgpObject();
            PgpCompressedData compressedData = obj as PgpCompressedData;
            if (compressedData != null)
            {
                factory = new PgpObjectFactory(compressedData.GetDataStream());
                obj = factory.NextPgpObject();
            }

            PgpSignatureList list = obj as PgpSignatureList;
            if (list == null)
            {
                throw new PgpException("The signature stream holds no signature.");
            }

            int count = list.Count;
            TElPGPSignature[] signatures = new TElPGPSignature[count];
            TSBPGPSignatureValidity[] validities = new TSBPGPSignatureValidity[count];
            List<PgpSignature> checking = new List<PgpSignature>();
            for (int i = 0; i < count; i++)
            {
                signatures[i] = new TElPGPSignature(list[i]);
                validities[i] = InitVerify(reader.VerifyingKeys, list[i].KeyId, list[i].InitVerify);
                if (validities[i] == TSBPGPSignatureValidity.svUnknown)
                {
                    checking.Add(list[i]);
                }
            }

            byte[] buffer = new byte[BUFFER_SIZE];
            int n;
            while ((n = data.Read(buffer, 0, buffer.Length)) > 0)
            {
                foreach (PgpSignature sig in checking)
                {
                    sig.Update(buffer, 0, n);
                }
            }

            for (int i = 0; i < count; i++)
            {
                if (validities[i] == TSBPGPSignatureValidity.svUnknown)
                {
                    validities[i] = list[i].Verify() ? TSBPGPSignatureValidity.svValid : TSBPGPSignatureValidity.svCorrupted;
                }
            }

            reader.RaiseSignatures(signatures, validities);
        }

        /// <summary>
        /// Reads the packets of one level of a message and gives their number.
        /// </summary>
        private static int ReadObjects(TElPGPReader reader, PgpObjectFactory factory, List<TElPGPSignature> signatures, List<TSBPGPSignatureValidity> validities)
        {
            PgpOnePassSignatureList onePassList = null;
            TSBPGPSignatureValidity[] onePassStates = null;
            PgpObject obj;
            int count = 0;
            while ((obj = factory.NextPgpObject()) != null)
            {
                count++;
                if (obj is PgpMarker)
                {
                    continue;
                }

                PgpEncryptedDataList encryptedList = obj as PgpEncryptedDataList;
                PgpCompressedData compressedData = obj as PgpCompressedData;
                PgpLiteralData literalData = obj as PgpLiteralData;
                PgpSignatureList signatureList = obj as PgpSignatureList;
                if (encryptedList != null)
                {
                    ReadEncrypted(reader, encryptedList, signatures, validities);
                }
                else if (compressedData != null)
                {
                    ReadObjects(reader, new PgpObjectFactory(compressedData.GetDataStream()), signatures, validities);
                }
                else if (obj is PgpOnePassSignatureList)
                {
                    onePassList = (PgpOnePassSignatureList)obj;
                    onePassStates = new TSBPGPSignatureValidity[onePassList.Count];
                    for (int i = 0; i < onePassList.Count; i++)
                    {
                        onePassStates[i] = InitVerify(reader.VerifyingKeys, onePassList[i].KeyId, onePassList[i].InitVerify);
                    }
                }
                else if (literalData != null)
                {
                    ReadLiteral(reader, literalData, onePassList, onePassStates);
                }
                else if (signatureList != null && onePassList != null)
                {
                    bool[] used = new bool[onePassList.Count];
                    for (int i = 0; i < signatureList.Count; i++)
                    {
                        PgpSignature sig = signatureList[i];
                        TSBPGPSignatureValidity validity = TSBPGPSignatureValidity.svNoKey;
                        for (int j = 0; j < onePassList.Count; j++)
                        {
                            if (!used[j] && onePassList[j].KeyId == sig.KeyId)
                            {
                                used[j] = true;
                                validity = onePassStates[j];
                                if (validity == TSBPGPSignatureValidity.svUnknown)
                                {
                                    validity = onePassList[j].Verify(sig) ? TSBPGPSignatureValidity.svValid : TSBPGPSignatureValidity.svCorrupted;
                                }

                                break;
                            }
                        }

                        signatures.Add(new TElPGPSignature(sig));
                        validities.Add(validity);
                    }

                    onePassList = null;
                    onePassStates = null;
                }
                else if (signatureList == null)
                {
                    throw new PgpException("Unexpected packet in the message: " + obj.GetType().Name);
                }
            }

            return count;
        }

        /// <summary>
        /// Decrypts encrypted data with a decrypting key, reads what it holds and checks its integrity.
        /// </summary>
        private static void ReadEncrypted(TElPGPReader reader, PgpEncryptedDataList encryptedList, List<TElPGPSignature> signatures, List<TSBPGPSignatureValidity> validities)
        {
            foreach (PgpEncryptedData data in encryptedList.GetEncryptedDataObjects())
            {
                PgpPublicKeyEncryptedData keyData = data as PgpPublicKeyEncryptedData;
                if (keyData == null || reader.DecryptingKeys == null)
                {
                    continue;
                }

                PgpPrivateKey privateKey = reader.DecryptingKeys.FindPrivateKey(keyData.KeyId);
                if (privateKey == null)
                {
                    continue;
                }

                ReadObjects(reader, new PgpObjectFactory(keyData.GetDataStream(privateKey)), signatures, validities);
                if (keyData.IsIntegrityProtected() && !keyData.Verify())
                {
                    throw new PgpException("The message failed its integrity check.");
                }

                return;
            }

            throw new PgpException("No decrypting key for the message.");
        }

        /// <summary>
        /// Writes one file of a message to its output stream while the one-pass signatures hash it.
        /// </summary>
        private static void ReadLiteral(TElPGPReader reader, PgpLiteralData literalData, PgpOnePassSignatureList onePassList, TSBPGPSignatureValidity[] onePassStates)
        {
            Stream output = reader.OutputStream;
            bool freeOnExit = false;
            reader.RaiseCreateOutputStream(literalData.FileName, literalData.ModificationTime, ref output, ref freeOnExit);
            try
            {
                Stream data = literalData.GetInputStream();
                byte[] buffer = new byte[BUFFER_SIZE];
                int n;
                while ((n = data.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (onePassList != null)
                    {
                        for (int i = 0; i < onePassList.Count; i++)
                        {
                            if (onePassStates[i] == TSBPGPSignatureValidity.svUnknown)
                            {
                                onePassList[i].Update(buffer, 0, n);
                            }
                        }
                    }

                    if (output != null)
                    {
                        output.Write(buffer, 0, n);
                    }
                }
            }
            finally
            {
                if (freeOnExit && output != null)
                {
                    output.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up the key of a signature and starts checking: svUnknown while the check goes on,
        /// else svNoKey or svUnknownAlgorithm.
        /// </summary>
        private static TSBPGPSignatureValidity InitVerify(TElPGPKeyring keys, long keyId, Action<PgpPublicKey> initVerify)
        {
            PgpPublicKey key = keys != null ? keys.FindPublicKey(keyId) : null;
            if (key == null)
            {
                return TSBPGPSignatureValidity.svNoKey;
            }

            try
            {
                initVerify(key);
            }
            catch (PgpException)
            {
                return TSBPGPSignatureValidity.svUnknownAlgorithm;
            }

            return TSBPGPSignatureValidity.svUnknown;
        }

        /// <summary>
        /// Makes a signature generator for each signing key.
        /// </summary>
        private static List<PgpSignatureGenerator> CreateSigners(List<PgpSecretKey> keys, int hashAlgorithm)
        {
            List<PgpSignatureGenerator> signers = new List<PgpSignatureGenerator>();
            foreach (PgpSecretKey key in keys)
            {
                PgpSignatureGenerator signer = new PgpSignatureGenerator(key.PublicKey.Algorithm, (HashAlgorithmTag)hashAlgorithm);
                signer.InitSign(PgpSignature.BinaryDocument, TElPGPKeyring.GetPrivateKey(key));
                signers.Add(signer);
            }

            return signers;
        }

        /// <summary>
        /// Copies the input to the output (if any) and hashes it into the signers.
        /// </summary>
        private static void Copy(Stream input, Stream output, List<PgpSignatureGenerator> signers)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            int n;
            while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                foreach (PgpSignatureGenerator signer in signers)
                {
                    signer.Update(buffer, 0, n);
                }

                if (output != null)
                {
                    output.Write(buffer, 0, n);
                }
            }
        }

        /// <summary>
        /// Closes a generator stream, if there is one.
        /// </summary>
        private static void Close(Stream stream)
        {
            if (stream != null)
            {
                stream.Close();
            }
        }
    }
}
