/*
 * Builds and reads System.IO.Packaging archives. Pack copies each listed file into a compressed
 * part, links it with a package-level relationship and can then sign every non-relationship part
 * and every package relationship with a certificate loaded from an embedded resource.
 * UnpackProject opens a project package and reads SchemaNumber.xml first. It can then verify
 * signatures, and it writes the remaining non-.rels parts into the temporary folder that
 * StorageManager derives from the package path. Each extracted .SPM part is then opened as a
 * package of its own and expanded into a sibling folder, while the IPackage overloads feed a
 * directory's files into Pack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using System.Xml;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Storage
{
    // ReSharper disable once InconsistentNaming
    public class PackageHandler : IPackage
    {
        #region Constants
        /// <summary>
        /// Relationship type string given to the package-level relationship created for each packed
        /// file.
        /// </summary>
        private const string RELATIONSHIP_TYPE = "PackageRelationshipType";
        /// <summary>
        /// Percent-encoded forms that FormatPackagePartUri turns back into literal characters, so
        /// "/Run%201%5BA%5D.xml" becomes "Run 1[A].xml".
        /// </summary>
        private const string URL_SPACE = "%20";
        private const string URL_OPEN_SQUARE_BRACKET = "%5B";
        private const string URL_CLOSE_SQUARE_BRACKET = "%5D";
        private const string SPACE = " ";
        private const string OPEN_SQUARE_BRACKET = "[";
        private const string CLOSE_SQUARE_BRACKET = "]";
        private const string STROKE = "/";
        /// <summary>
        /// Name of the manifest resource whose bytes SignPackage imports as the signing
        /// certificate.
        /// </summary>
        private const string STRONG_KEY_NAME = "Agilent.AriaMx.Storage.AgiSign.pfx";
        /// <summary>
        /// Parts with this extension are relationship parts; the unpack loops skip them instead of
        /// writing them to disk.
        /// </summary>
        private const string RELATIONSHIP_FILE_EXTENSION = ".rels";
        /// <summary>
        /// Compared case-insensitively in UnpackProject to pick out extracted parts that are
        /// themselves packages to expand.
        /// </summary>
        private const string EXPERIMENT_FILE_EXTENSION = ".SPM";
        #endregion

        #region Packaging
        /// <summary>
        /// Packages the files for a 'project' or 'experiment' and signs the package
        /// </summary>
        /// <param name="fileList">List of files</param>
        /// <param name="packageFilePath">Location to package the files into</param>
        /// <param name="fileContentType">Content type of the package</param>
        /// <param name="signPackage">True to sign the package</param>
        public static void Pack(string[] fileList, string packageFilePath, string fileContentType, bool signPackage)
        {
            // Validate required properties.
            if (null == fileList || fileList.Length == 0 || string.IsNullOrEmpty(packageFilePath))
            {
                // Returns without creating a package file when the list or the target path is
                // missing or empty.
                return;
            }

            // Create the Package.
            Package package = Package.Open(packageFilePath, FileMode.Create);
            // These locals are reassigned for each file; nothing carries over between iterations.
            FileInfo sampleFileInfo = null;
            string strSampleFileUri = null;
            Uri uriSampleFile = null;
            PackagePart partSampleFile = null;

            try
            {
                foreach (var sampleFile in fileList)
                {
                    // Null entries are skipped. Two files with the same folder name and file name
                    // map to the same part URI, and CreatePart throws when that part already
                    // exists.
                    if (sampleFile != null)
                    {
                        sampleFileInfo = new FileInfo(sampleFile);
                        // The part name is built only from the file's immediate folder name and
                        // its file name, so the rest of the source path never appears in the
                        // package.
                        strSampleFileUri = string.Format(@"..\..\..\..\..\{0}\{1}", sampleFileInfo.Directory.Name, Path.GetFileName(sampleFile));
                        uriSampleFile = PackUriHelper.CreatePartUri(new Uri(strSampleFileUri, UriKind.Relative));

                        // Every part gets the single content type passed by the caller, whatever
                        // the file holds.
                        partSampleFile = package.CreatePart(uriSampleFile, fileContentType, CompressionOption.Maximum);
                        // CopyStream closes both the source file and the part stream, so each
                        // part's data is written out before the next file is read.
                        using (var source = new FileStream(sampleFile, FileMode.Open, FileAccess.Read))
                            CopyStream(source, partSampleFile.GetStream());

                        // Add Sample File Relationship to the package.
                        package.CreateRelationship(partSampleFile.Uri, TargetMode.Internal, RELATIONSHIP_TYPE);
                    }
                }

                // If the sign flag is on, Sign the package.
                if (signPackage)
                {
                    // Signing runs only after all parts and relationships exist and before the
                    // package closes, so the signature covers every file added above.
                    SignPackage(package);
                }
            }
            finally
            {
                package.Close();
            }
        }

        public void Encrypt(ref Stream inputStream, ref Stream outputStream)
        {
        }

        public void Decrypt(ref Stream inputStream, ref Stream outputStream)
        {

        }
        #endregion

        #region Unpacking
        /// <summary>
        /// Unpacks the project package and the experiment packages it contains
        /// </summary>
        /// <param name="packageFilePath">folder path to be unpacked</param>
        /// <param name="verifyXmlSign">whether to verify the sign of package</param>
        public static void Unpack(string packageFilePath, bool verifyXmlSign)
        {
            // Goes straight to UnpackProject; there is no separate path for packages other than
            // projects.
            UnpackProject(packageFilePath, verifyXmlSign);
        }

        /// <summary>
        /// Verifies, when asked, and unpacks a project package into its temporary folder, then unpacks the contained experiments
        /// </summary>
        /// <param name="packageFilePath">Path of the project package</param>
        /// <param name="verifyXmlSign">whether to verify the sign of package</param>
        public static void UnpackProject(string packageFilePath, bool verifyXmlSign)
        {
            // fix package file itself read only issue
            bool readOnlyPackage = File.GetAttributes(packageFilePath).HasFlag(FileAttributes.ReadOnly);
            // Open Project package;
            Package projectPackage;
            try
            {
                // A read-only file is opened with read access and read sharing, because opening it
                // for writing would fail.
                projectPackage = readOnlyPackage ? Package.Open(packageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read) : Package.Open(packageFilePath, FileMode.Open);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Only occurs when unpackaging a locked project file.
                Logger.Log(ex);
                // For a locked package, a copy is made under the system temp path in a folder
                // named by LocalizationManager.Title, overwriting any earlier copy. From here on
                // packageFilePath points at the copy, so the temporary folder below is derived
                // from the copy's path.
                string newPackageFilePath = Path.Combine(Path.GetTempPath(), LocalizationManager.Title, Path.GetFileName(packageFilePath));
                File.Copy(packageFilePath, newPackageFilePath, true);
                packageFilePath = newPackageFilePath;
                projectPackage = readOnlyPackage ? Package.Open(packageFilePath, FileMode.Open, FileAccess.Read) : Package.Open(packageFilePath, FileMode.Open);
            }
            catch (OverflowException ex)
            {
                // The busy cursor override is cleared before the localized FileLoadException is
                // thrown, so the caller's UI is not left showing it.
                Logger.Log(ex);
                Mouse.OverrideCursor = null;
                throw new FileLoadException(string.Format(LocalizationManager.GetLocalizedString("InvalidPackageError"), packageFilePath, packageFilePath));
            }

            PackagePartCollection projectPackageParts = projectPackage.GetParts();
            var packageCollection = new List<string>(); //Used to store Identified Experiment in project to unpack
            string projectFolder = null, projectFileName = null;

            // Decoded part names are built once, in the order GetParts enumerates them; both loops
            // below index this list with count, so they depend on enumerating the parts in that
            // same order.
            var actualPackageFileUris = new List<string>();
            foreach (var packagePart in projectPackageParts)
            {
                actualPackageFileUris.Add(FormatPackagePartUri(packagePart.Uri.OriginalString));
            }
            
            /****************************************************
             Read SchemaNumber.xml
            ****************************************************/
            int count = 0;
            foreach (PackagePart packagePart in projectPackageParts)
            {
                // Recomputed on each pass because projectFolder is overwritten with a file path
                // once the schema part is found.
                projectFolder = StorageManager.GetTempFolderPath(packageFilePath);

                if (!Directory.Exists(projectFolder) && (!String.IsNullOrEmpty(projectFolder)))
                    Directory.CreateDirectory(projectFolder);

                // count advances for every part, matched or not, so it stays aligned with
                // actualPackageFileUris.
                projectFileName = Path.GetFileName(actualPackageFileUris[count++]);                
                if (!string.IsNullOrEmpty(projectFileName) && projectFileName.Equals("SchemaNumber.xml") && projectFileName.Equals("SchemaNumber.xml"))
                {
                    projectFolder = Path.Combine(projectFolder, projectFileName);
                    // The schema part is first written to disk and then reopened from there for
                    // deserialization.
                    using (Stream target = new FileStream(projectFolder, FileMode.Create))
                        CopyStream(packagePart.GetStream(), target);
                    // prepare general setting values
                    try
                    {
                        using (FileStream fileStream = new FileStream(projectFolder, FileMode.Open))
                        {
                            // A document containing a DTD makes the reader throw, and with no
                            // resolver no external resources are fetched.
                            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                            using (XmlReader xmlReader = XmlReader.Create(fileStream, readerSettings))
                            {
                                System.Xml.Serialization.XmlSerializer reader;
                                reader = new System.Xml.Serialization.XmlSerializer(typeof(GeneralSetting));
                                GeneralSetting generalSetting = (GeneralSetting)reader.Deserialize(xmlReader);
                            }
                            fileStream.Close();
                            // The break ends the search after the first SchemaNumber.xml. A
                            // deserialization failure is logged and also ends the search, and
                            // unpacking carries on.
                            break;
                        }
                    }
                    catch(Exception ex)
                    {
                        Logger.Log(ex);
                        break;
                    }
                }
            }
            /****************************************************/

            if (verifyXmlSign)
                VerifyPackage(projectPackage); // verify signature of project file package

            /****************************************************
            Unpack Files
            ****************************************************/
            string projectFileExtension = null;
            // Reset so the second pass reads the decoded-name list from its start, in step with
            // the part enumeration.
            count = 0;
            foreach (PackagePart packagePart in projectPackageParts)
            {
                projectFolder = StorageManager.GetTempFolderPath(packageFilePath); // get the path for temporary folder.

                if (!Directory.Exists(projectFolder))
                    Directory.CreateDirectory(projectFolder);

                projectFileName = Path.GetFileName(actualPackageFileUris[count]);
                projectFileExtension = Path.GetExtension(actualPackageFileUris[count++]);

                // Relationship parts and the schema file, which has already been handled, are not
                // extracted again.
                if (projectFileExtension != RELATIONSHIP_FILE_EXTENSION && !projectFileName.Equals("SchemaNumber.xml"))
                {
                    projectFolder = Path.Combine(projectFolder, projectFileName);
                    // Only the file name is kept, so parts with the same name in different package
                    // folders overwrite one another in the temporary folder.
                    using (Stream target = new FileStream(projectFolder, FileMode.Create))
                        CopyStream(packagePart.GetStream(), target);
                    // unpack experiment in project
                    if (string.Compare(Path.GetExtension(projectFolder), EXPERIMENT_FILE_EXTENSION, true) == 0)
                    {
                        // Nested experiment packages are only collected here and opened after the
                        // project package is closed.
                        packageCollection.Add(projectFolder);
                    }
                }
            }

            // The project package is closed before any experiment is opened, so no project package
            // handle is held during extraction.
            projectPackage.Close();

            foreach (var package in packageCollection)
            {
                // Each experiment is expanded with the same verification flag as the project.
                UnpackExperiment(package, verifyXmlSign);
            }
        }

        /// <summary>
        /// unpack experiment packge
        /// </summary>
        /// <param name="expFilePath"></param>
        /// <param name="verifyXmlSign"></param>
        private static void UnpackExperiment(string expFilePath, bool verifyXmlSign)
        {
            // Opened for read-write, so an extracted experiment file that is read-only or locked
            // makes this call throw.
            Package experimentPackage = Package.Open(expFilePath, FileMode.Open);
            string expFolder = null, expFileName = null;

            try
            {
                PackagePartCollection expPackageParts = experimentPackage.GetParts();

                // Extract experiment
                foreach (PackagePart expPackagePart in expPackageParts)
                {
                    expFileName = FormatPackagePartUri(expPackagePart.Uri.OriginalString);
                    // The target folder sits next to the experiment file and takes its name
                    // without the extension, so temp\Exp1.SPM expands into temp\Exp1.
                    expFolder = Path.Combine(Path.GetDirectoryName(expFilePath), Path.GetFileNameWithoutExtension(expFilePath));
                    if (!Directory.Exists(expFolder))
                        Directory.CreateDirectory(expFolder);

                    if (Path.GetExtension(expFileName) != RELATIONSHIP_FILE_EXTENSION)
                    {
                        // As in the project loop, only the file name is kept, and parts with the
                        // same name overwrite one another.
                        expFolder = Path.Combine(expFolder, Path.GetFileName(expFileName));
                        using (Stream target = new FileStream(expFolder, FileMode.Create))
                            CopyStream(expPackagePart.GetStream(), target);
                    }
                }
            }
            finally
            {
                // Closed in finally so an exception during extraction does not leave the
                // experiment package open.
                experimentPackage.Close();
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Copy stream to from source to target.
        /// </summary>
        /// <param name="source">The source to copy the stream from.</param>
        /// <param name="target">The target to copy the stream to.</param>
        private static void CopyStream(Stream source, Stream target)
        {
            // The caller hands over ownership of both streams; closing the target here is what
            // flushes a written part or file.
            source.CopyTo(target);
            source.Close();
            target.Close();
        }

        /// <summary>
        /// Use this to Format Package Part Uri from OriginalString to Uri
        /// </summary>
        /// <param name="uri">Uri string to be formated</param>
        /// <returns>Re-formatted Uri</returns>
        private static string FormatPackagePartUri(string uri)
        {
            // A leading slash is removed so the result reads as a relative path under the output
            // folder.
            if (uri.StartsWith(STROKE))
            {
                uri = uri.Substring(1);
            }

            // Only the three escapes shown are decoded; any other percent-encoded character stays
            // encoded in the file name.
            if (uri.Contains(URL_SPACE))
            {
                uri = uri.Replace(URL_SPACE, SPACE);
            }

            if (uri.Contains(URL_OPEN_SQUARE_BRACKET))
            {
                uri = uri.Replace(URL_OPEN_SQUARE_BRACKET, OPEN_SQUARE_BRACKET);
            }

            if (uri.Contains(URL_CLOSE_SQUARE_BRACKET))
            {
                uri = uri.Replace(URL_CLOSE_SQUARE_BRACKET, CLOSE_SQUARE_BRACKET);
            }

            return uri;
        }

        /// <summary>
        /// Signs the project file package
        /// </summary>
        /// <param name="packageToSign">The package to be signed</param>
        private static void SignPackage(Package packageToSign)
        {
            // The certificate is filled from the embedded resource bytes by Import below; the
            // executing assembly is the one searched for the resource.
            var strongCertificate = new X509Certificate2();
            var assembly = Assembly.GetExecutingAssembly();

            byte[] keyBytes;

            using (Stream stream = assembly.GetManifestResourceStream(STRONG_KEY_NAME))
            {
                keyBytes = GetBytes(stream);
                stream.Close();
            }

            // DefaultKeySet leaves the choice of key store to the platform default instead of
            // forcing the user or machine store.
            strongCertificate.Import(keyBytes, string.Empty, X509KeyStorageFlags.DefaultKeySet);

            var signatureManager = new PackageDigitalSignatureManager(packageToSign);
            // The certificate travels inside the signature part, so a package can be verified
            // without access to the signer's certificate store.
            signatureManager.CertificateOption = CertificateEmbeddingOption.InSignaturePart;

            // Signing the package requires collecting all unsigned parts
            var toBeSignedParts = new List<Uri>();
            // Relationship parts are left out of the part list; the package relationships are
            // covered through the selectors built next.
            foreach (var curPart in packageToSign.GetParts())
            {
                if (!PackUriHelper.IsRelationshipPartUri(curPart.Uri))
                {
                    toBeSignedParts.Add(curPart.Uri);
                }
            }

            var relationSelectors = new List<PackageRelationshipSelector>();
            foreach (PackageRelationship relation in packageToSign.GetRelationships())
            {
                // Each package-level relationship is selected by its Id, so the signature covers
                // the links to every packed file.
                relationSelectors.Add(new PackageRelationshipSelector(relation.SourceUri, PackageRelationshipSelectorType.Id, relation.Id));
            }

            // Any existing signatures are removed first, so signing again replaces them rather
            // than adding another.
            signatureManager.RemoveAllSignatures();
            signatureManager.Sign(toBeSignedParts,
                strongCertificate,
                relationSelectors);
        }

        /// <summary>
        /// verify method is added to validate the signature of the package 
        /// before unpacking
        /// </summary>
        /// <param name="packageToVerify"></param>
        private static void VerifyPackage(Package packageToVerify)
        {
            var signatureManager = new PackageDigitalSignatureManager(packageToVerify);

            // With false, every signature is checked instead of stopping at the first failure. An
            // unsigned package does not return Success, so it is rejected here too.
            VerifyResult verifyResult = signatureManager.VerifySignatures(false);
            if (verifyResult != VerifyResult.Success)
            {
                throw new FileLoadException(LocalizationManager.GetLocalizedString("SignatureVerificationError"));
            }
        }
        /// <summary>
        /// Gets bytes from the key
        /// </summary>
        /// <param name="stream">stream of the key</param>
        /// <returns>Key in bytes</returns>
        internal static byte[] GetBytes(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // The whole stream is buffered in memory and returned as one array; the caller
                // still owns and closes the source stream.
                return ms.ToArray();
            }
        }
        #endregion

        #region IPackage
        public void Pack(string sourceDirectory, string packageName)
        {
            // The default overload always signs and uses the zip content type.
            Pack(sourceDirectory, packageName, true);
        }

        public void Pack(string sourceDirectory, string packageName, bool signPackage)
        {
            Pack(sourceDirectory, packageName, @"application/zip", signPackage);
        }

        public void Pack(string sourceDirectory, string packageName, string contentType, bool signPackage)
        {
            // Only files directly inside the directory are packed; subfolders are not searched.
            Pack(Directory.GetFiles(sourceDirectory), packageName, contentType,  signPackage);
        }

        public void Unpack(string packageName, string outputDirectory)
        {

        }

        /// <summary>
        /// Validates the package format (ZIP)
        /// </summary>
        /// <param name="packageFileFullPath">Path to the ZIP</param>
        public void ValidateFileFormat(string packageFileFullPath)
        {
            // The file counts as valid if it can be opened as a package; any failure other than
            // UnauthorizedAccessException propagates to the caller.
            FileInfo info = new FileInfo(packageFileFullPath);
            
            // To validate the file, open it and close it. Exceptions thrown if not ZIP
            Package package = null;
            // The read-only attribute chooses read access with read sharing, as in UnpackProject.
            bool isReadOnly = info.Attributes.HasFlag(FileAttributes.ReadOnly);
            bool copyFile = false;
            try
            {
                package = isReadOnly ? Package.Open(packageFileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read) : Package.Open(packageFileFullPath, FileMode.Open);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Only occurs when unpackaging a locked project file for upgrading.
                Logger.Log(ex);
                string newPackageFilePath = Path.Combine(Path.GetTempPath(), LocalizationManager.Title, Path.GetFileName(packageFileFullPath));
                File.Copy(packageFileFullPath, newPackageFilePath, true);
                packageFileFullPath = newPackageFilePath;
                // Marks the path as a temporary copy so the finally block deletes it and leaves no
                // stray file behind.
                copyFile = true;
                package = isReadOnly ? Package.Open(packageFileFullPath, FileMode.Open, FileAccess.Read) : Package.Open(packageFileFullPath, FileMode.Open);
            }
            finally
            {
                if (package != null)
                {
                    package.Close();
                }

                // We made a copy of a locked file, cleanup it up so we don't have a new file
                if (copyFile)
                {
                    // packageFileFullPath points at the temp copy at this point, never at the
                    // caller's original file.
                    File.Delete(packageFileFullPath);
                }
            }
        }

        public void Unpack(string packageName, string outputDirectory, bool verifySign)
        {

        }

        string IPackage.Unpack(string packageName, bool verifySign)
        {
            return string.Empty;
        }
        #endregion
    }
}
