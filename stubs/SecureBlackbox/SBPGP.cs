// A stand-in for the SecureBlackbox PGP library (namespace SBPGP), written for this project on BouncyCastle.
// Only the members the project's code calls; the OpenPGP work is done in SecureBlackbox.PGP.PgpMessage.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SBPGPKeys;
using SBPGPStreams;
using SBStringList;
using SecureBlackbox;
using SecureBlackbox.PGP;

namespace SBPGP
{
    /// <summary>
    /// Asks for the stream that receives the data of one file of a message.
    /// </summary>
    /// <param name="sender">The reader.</param>
    /// <param name="filename">The file name stored in the message.</param>
    /// <param name="timeStamp">The time stored with the file.</param>
    /// <param name="stream">The stream to write to; starts as the reader's OutputStream.</param>
    /// <param name="freeOnExit">Set to true to have the reader close the stream after the file.</param>
    public delegate void TSBPGPCreateOutputStreamEvent(object sender, string filename, DateTime timeStamp, ref Stream stream, ref bool freeOnExit);

    /// <summary>
    /// Reports the signatures of a message and how each checked out.
    /// </summary>
    /// <param name="sender">The reader.</param>
    /// <param name="signatures">The signatures found.</param>
    /// <param name="validities">The validity of each signature, by index.</param>
    public delegate void TSBPGPSignaturesEvent(object sender, TElPGPSignature[] signatures, TSBPGPSignatureValidity[] validities);

    /// <summary>
    /// Writes OpenPGP messages: encrypted to the EncryptingKeys, signed with the SigningKeys,
    /// compressed and armored as set.
    /// </summary>
    public class TElPGPWriter : IDisposable
    {
        private TElPGPKeyring m_encryptingKeys;
        private TElPGPKeyring m_signingKeys;
        private bool m_compress;
        private int m_compressionAlgorithm = 2;
        private int m_compressionLevel = 6;
        private int m_hashAlgorithm = 8;
        private bool m_armor;
        private TSBPGPSignBufferingMethod m_signBufferingMethod;

        /// <summary>
        /// Gets or sets the keys messages are encrypted to (null: not encrypted).
        /// </summary>
        public TElPGPKeyring EncryptingKeys
        {
            get { return m_encryptingKeys; }
            set { m_encryptingKeys = value; }
        }

        /// <summary>
        /// Gets or sets the secret keys messages are signed with (null: not signed).
        /// </summary>
        public TElPGPKeyring SigningKeys
        {
            get { return m_signingKeys; }
            set { m_signingKeys = value; }
        }

        /// <summary>
        /// Gets or sets whether the data is compressed.
        /// </summary>
        public bool Compress
        {
            get { return m_compress; }
            set { m_compress = value; }
        }

        /// <summary>
        /// Gets or sets the OpenPGP compression algorithm (1 ZIP, 2 ZLIB, 3 BZip2).
        /// </summary>
        public int CompressionAlgorithm
        {
            get { return m_compressionAlgorithm; }
            set { m_compressionAlgorithm = value; }
        }

        /// <summary>
        /// Gets or sets the compression level (1 to 9).
        /// </summary>
        public int CompressionLevel
        {
            get { return m_compressionLevel; }
            set { m_compressionLevel = value; }
        }

        /// <summary>
        /// Gets or sets the OpenPGP hash algorithm of signatures (2 SHA-1, 8 SHA-256, 10 SHA-512).
        /// </summary>
        public int HashAlgorithm
        {
            get { return m_hashAlgorithm; }
            set { m_hashAlgorithm = value; }
        }

        /// <summary>
        /// Gets or sets whether the output is ASCII armored.
        /// </summary>
        public bool Armor
        {
            get { return m_armor; }
            set { m_armor = value; }
        }

        /// <summary>
        /// Gets or sets how signed data is buffered (the output is the same for each).
        /// </summary>
        public TSBPGPSignBufferingMethod SignBufferingMethod
        {
            get { return m_signBufferingMethod; }
            set { m_signBufferingMethod = value; }
        }

        /// <summary>
        /// Encrypts the input to the EncryptingKeys (and signs it if SigningKeys is set).
        /// </summary>
        /// <param name="input">The data.</param>
        /// <param name="output">Receives the message.</param>
        /// <param name="count">Number of bytes to read from input; 0 reads to its end.</param>
        public void Encrypt(Stream input, Stream output, int count)
        {
            if (m_encryptingKeys == null)
            {
                throw new InvalidOperationException("No encrypting keys are set.");
            }

            PgpMessage.Write(this, output, new string[] { string.Empty }, new Stream[] { StreamUtil.Limit(input, count) });
        }

        /// <summary>
        /// Signs the input with the SigningKeys.
        /// </summary>
        /// <param name="input">The data.</param>
        /// <param name="output">Receives the signature (detached) or the signed message.</param>
        /// <param name="detached">True to write the signature only.</param>
        /// <param name="count">Number of bytes to read from input; 0 reads to its end.</param>
        public void Sign(Stream input, Stream output, bool detached, int count)
        {
            if (m_signingKeys == null)
            {
                throw new InvalidOperationException("No signing keys are set.");
            }

            if (detached)
            {
                PgpMessage.WriteDetachedSignature(this, output, StreamUtil.Limit(input, count));
            }
            else
            {
                PgpMessage.Write(this, output, new string[] { string.Empty }, new Stream[] { StreamUtil.Limit(input, count) });
            }
        }

        /// <summary>
        /// Signs several files into one message: each file is one signed literal data packet
        /// holding its file name (without folder), read back one by one by TElPGPReader.
        /// </summary>
        /// <param name="fileNames">The names of the files, by index of fileStreams.</param>
        /// <param name="fileStreams">The streams holding the data of the files.</param>
        /// <param name="packageName">The name of the message being written (not stored).</param>
        /// <param name="output">Receives the message.</param>
        public void SignFiles(TElStringList fileNames, ArrayList fileStreams, string packageName, Stream output)
        {
            if (m_signingKeys == null)
            {
                throw new InvalidOperationException("No signing keys are set.");
            }

            List<string> names = new List<string>();
            List<Stream> streams = new List<Stream>();
            for (int i = 0; i < fileNames.Count; i++)
            {
                names.Add(Path.GetFileName(fileNames[i]));
                streams.Add((Stream)fileStreams[i]);
            }

            PgpMessage.Write(this, output, names, streams);
        }

        /// <summary>
        /// Releases the writer (it holds nothing to free).
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads OpenPGP messages: decrypts with the DecryptingKeys, checks signatures with the
    /// VerifyingKeys and reports them through OnSignatures.
    /// </summary>
    public class TElPGPReader : IDisposable
    {
        private TElPGPKeyring m_decryptingKeys;
        private TElPGPKeyring m_verifyingKeys;
        private Stream m_outputStream;

        /// <summary>
        /// Raised for each file of a message, to get the stream it is written to.
        /// </summary>
        public event TSBPGPCreateOutputStreamEvent OnCreateOutputStream;

        /// <summary>
        /// Raised once a message's signatures are checked.
        /// </summary>
        public event TSBPGPSignaturesEvent OnSignatures;

        /// <summary>
        /// Gets or sets the secret keys that decrypt messages.
        /// </summary>
        public TElPGPKeyring DecryptingKeys
        {
            get { return m_decryptingKeys; }
            set { m_decryptingKeys = value; }
        }

        /// <summary>
        /// Gets or sets the keys that signatures are checked with.
        /// </summary>
        public TElPGPKeyring VerifyingKeys
        {
            get { return m_verifyingKeys; }
            set { m_verifyingKeys = value; }
        }

        /// <summary>
        /// Gets or sets the stream the data is written to when OnCreateOutputStream gives no other.
        /// </summary>
        public Stream OutputStream
        {
            get { return m_outputStream; }
            set { m_outputStream = value; }
        }

        /// <summary>
        /// Reads a message: decrypts, decompresses, writes out each file and checks signatures.
        /// A message that cannot be read throws; signature results go to OnSignatures.
        /// </summary>
        /// <param name="input">The message.</param>
        /// <param name="count">Number of bytes to read from input; 0 reads to its end.</param>
        public void DecryptAndVerify(Stream input, int count)
        {
            PgpMessage.Read(this, StreamUtil.Limit(input, count));
        }

        /// <summary>
        /// Checks a detached signature over the data and reports it through OnSignatures.
        /// </summary>
        /// <param name="data">The signed data.</param>
        /// <param name="signature">The signature (binary or armored).</param>
        /// <param name="dataCount">Number of bytes of data; 0 reads to its end.</param>
        /// <param name="signatureCount">Number of bytes of signature; 0 reads to its end.</param>
        public void VerifyDetached(Stream data, Stream signature, int dataCount, int signatureCount)
        {
            PgpMessage.VerifyDetached(this, StreamUtil.Limit(data, dataCount), StreamUtil.Limit(signature, signatureCount));
        }

        /// <summary>
        /// Releases the reader (it holds nothing to free).
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Raises OnCreateOutputStream.
        /// </summary>
        internal void RaiseCreateOutputStream(string filename, DateTime timeStamp, ref Stream stream, ref bool freeOnExit)
        {
            TSBPGPCreateOutputStreamEvent handler = OnCreateOutputStream;
            if (handler != null)
            {
                handler(this, filename, timeStamp, ref stream, ref freeOnExit);
            }
        }

        /// <summary>
        /// Raises OnSignatures.
        /// </summary>
        internal void RaiseSignatures(TElPGPSignature[] signatures, TSBPGPSignatureValidity[] validities)
        {
            TSBPGPSignaturesEvent handler = OnSignatures;
            if (handler != null)
            {
                handler(this, signatures, validities);
            }
        }
    }
}
