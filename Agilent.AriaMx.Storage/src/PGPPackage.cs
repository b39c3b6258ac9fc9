using System;
using System.IO;
using System.Collections;
using System.Linq;
using Agilent.AriaMx.Storage;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using SBPGP;
using SBUtils;
using SBPGPKeys;
using SBPGPStreams;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Localization;
using SBStringList;

namespace Agilent.AriaMx.Storage
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IPackage))]
    public class PGPPackage : PGPInitBase, IPackage
    {
        private TElPGPWriter m_pgpWriter;
        private TElPGPReader m_pgpReader;
        private TElPGPKeyring m_secKeyring;
        private string m_tmpDescDir;
        private char[] m_invalidFileChars;

        public PGPPackage()
        {
            m_invalidFileChars = Path.GetInvalidFileNameChars();
            m_secKeyring = new TElPGPKeyring();
            m_secKeyring.AddSecretKey(s_keyring.SecretKeys[0]);
        }

        public void Encrypt(ref Stream inputStream, ref Stream outputStream)
        {
            TElPGPWriter wtr = new TElPGPWriter();
            wtr.EncryptingKeys = m_secKeyring;
            wtr.Encrypt(inputStream, outputStream, 0);
            wtr.Dispose();
        }

        public void Decrypt(ref Stream inputStream, ref Stream outputStream)
        {
            TElPGPReader rdr = new TElPGPReader();
            rdr.DecryptingKeys = m_secKeyring;
            rdr.OutputStream = outputStream;
            rdr.DecryptAndVerify(inputStream, 0);
            rdr.Dispose();
        }

        /// <summary>
        /// To pack all the if-in given directory to the package using PGP within the binary.
        /// </summary>
        /// <param name="sourceDirectory">Directory contains all the files.</param>
        /// <param name="packageName">Path and File Name of the package.</param>
        public void Pack(String sourceDirectory, String packageName, Boolean signPackage)
        {
            Pack(sourceDirectory,packageName);
        }

        #region IPackage Members
        /// <summary>
        /// To pack all the if-in given directory to the package using PGP within the binary.
        /// </summary>
        /// <param name="sourceDirectory">Directory contains all the files.</param>
        /// <param name="packageName">Path and File Name of the package.</param>
        public void Pack(String sourceDirectory, String packageName, string contentType, Boolean signPackage)
        {
            Pack(sourceDirectory, packageName, signPackage);
        }

        public void Pack(String sourceDirectory, String packageName)
        {
            m_pgpWriter = new TElPGPWriter();

            m_pgpWriter.Compress = true;
            m_pgpWriter.CompressionAlgorithm = 2;
            m_pgpWriter.CompressionLevel = 9;
            m_pgpWriter.SigningKeys = m_secKeyring;
            m_pgpWriter.SignBufferingMethod = TSBPGPSignBufferingMethod.sbmTemporaryStream;

            TElStringList fileNames = new TElStringList();
            ArrayList fileStreams = new ArrayList();
            DirectoryInfo dirInfo = new DirectoryInfo(sourceDirectory);
            foreach (FileInfo fi in dirInfo.GetFiles())
            {
                fileNames.Add(fi.FullName);
                fileStreams.Add(new FileStream(fi.FullName, FileMode.Open));
            }

            Stream outStream = new FileStream(packageName, FileMode.Create);
            m_pgpWriter.SignFiles(fileNames, fileStreams, packageName, outStream);
            foreach (FileStream fs in fileStreams)
            {
                fs.Close();
                fs.Dispose();
            }
            fileStreams.Clear();
            fileNames.Clear();
            outStream.Close();
            outStream.Dispose();
            m_pgpWriter.Dispose();
        }

        void PGPReader_OnCreateOutputStream(object sender, string filename, DateTime timeStamp, ref Stream stream, ref bool freeOnExit)
        {
            foreach (char c in m_invalidFileChars)
            {
                if (filename.Contains(c))
                {
                    filename = filename.Replace(c.ToString(), String.Empty);
                }
            }
            stream = new FileStream(Path.Combine(m_tmpDescDir,filename), FileMode.Create);
            freeOnExit = true;
        }

        /// <summary>
        /// Unpack to a temporary directory and return the path to the files.
        /// </summary>
        /// <param name="packageName">Name of the package with path.</param>
        /// <returns>Return the path to temporary folder where it unpacked.</returns>
        public String Unpack(String packageName, Boolean verifySign)
        {
            String tmpPath = Path.Combine(Path.GetTempPath(), LocalizationManager.Title, Process.GetCurrentProcess().Id.ToString(), Path.GetFileName(packageName));
            if (Directory.Exists(tmpPath))
            {
                Directory.Delete(tmpPath, true);
            }
            Directory.CreateDirectory(tmpPath);
            Unpack(packageName, tmpPath, verifySign);
            return tmpPath;
        }

        /// <summary>
        /// Unpack all the content of the given package to the given directory.
        /// </summary>
        /// <param name="packageName">Name of the package with path.</param>
        /// <param name="outputDirectory">Directory where the files to be unpacked to.</param>
        /// <param name="verifySign">True to refuse, before anything is unpacked, a package whose files are not each signed with a valid signature.</param>
        public void Unpack(String packageName, String outputDirectory, Boolean verifySign)
        {
            if (verifySign)
            {
                int fileCount = 0;
                int signatureCount = 0;
                bool signaturesValid = true;
                TElPGPReader rdr = new TElPGPReader();
                rdr.VerifyingKeys = s_keyring;
                rdr.OnCreateOutputStream += delegate { fileCount++; };
                rdr.OnSignatures += delegate(object sender, TElPGPSignature[] signatures, TSBPGPSignatureValidity[] validities)
                {
                    signatureCount += validities.Length;
                    signaturesValid &= validities.All(v => v == TSBPGPSignatureValidity.svValid);
                };
                using (FileStream inStr = new FileStream(packageName, FileMode.Open, FileAccess.Read))
                {
                    rdr.DecryptAndVerify(inStr, 0);
                }
                rdr.Dispose();
                if (!signaturesValid || signatureCount < fileCount)
                {
                    throw new FileLoadException(LocalizationManager.GetLocalizedString("SignatureVerificationError"));
                }
            }
            Unpack(packageName, outputDirectory);
        }

        /// <summary>
        /// Unpack all the content of the given package to the given directory.
        /// </summary>
        /// <param name="packageName">Name of the package with path.</param>
        /// <param name="outputDirectory">Directory where the files to be unpacked to.</param>
        public void Unpack(String packageName, String outputDirectory)
        {
            String outputDir = outputDirectory;
            m_tmpDescDir = outputDirectory;
            m_pgpReader = new TElPGPReader();
            m_pgpReader.OnCreateOutputStream += PGPReader_OnCreateOutputStream;
            m_pgpReader.VerifyingKeys = s_keyring;
            FileStream inStr = new FileStream(packageName, FileMode.Open, FileAccess.Read);
            m_pgpReader.DecryptAndVerify(inStr, 0);
            inStr.Close();
            inStr.Dispose();
            inStr = null;
            //Check if the package contains antoher package (like save experiment)
            String [] spmFile = Directory.GetFiles(m_tmpDescDir);
            foreach (String sourceFile in spmFile)
            {
                if (Path.GetExtension(sourceFile) == ".SPM" || Path.GetExtension(sourceFile) == string.Empty)
                {
                    String folderName = Path.GetFileNameWithoutExtension(sourceFile);

                    if (Path.GetExtension(sourceFile) == string.Empty) 
                    {
                        folderName = folderName.Substring(0, System.Math.Min(30, folderName.Length));
                    }

                    m_tmpDescDir = Path.Combine(outputDir, folderName);
                    if (Directory.Exists(m_tmpDescDir))
                    {
                        Directory.Delete(m_tmpDescDir, true);
                    }
                    Directory.CreateDirectory(m_tmpDescDir);
                    inStr = new FileStream(sourceFile, FileMode.Open);
                    m_pgpReader.DecryptAndVerify(inStr, 0);
                    inStr.Close();
                    inStr.Dispose();
                    inStr = null;
                }
            }
            m_pgpReader.OnCreateOutputStream -= PGPReader_OnCreateOutputStream;
            m_pgpReader.Dispose();
            m_pgpReader = null;
        }

        /// <summary>
        /// To decrypt and verify the file format of given package.
        /// </summary>
        /// <param name="packageName">Path and File Name of the package.</param>
        public void ValidateFileFormat(String packageName)
        {
            m_pgpReader = new TElPGPReader();
            m_pgpReader.VerifyingKeys = s_keyring;
            using (FileStream inStr = new FileStream(packageName, FileMode.Open, FileAccess.Read))
            {
                m_pgpReader.DecryptAndVerify(inStr, 0);
                inStr.Close();
            }
            m_pgpReader.Dispose();
        }
        #endregion
    }
}
