using System.IO;
using System.Security.Cryptography;

namespace Agilent.AriaMx.Storage
{
    /// <summary>
    /// Interface indicating the packaging methods.
    /// </summary>
    public interface IPackage
    {
        /// <summary>
        /// packages the specified source directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="packageName">Package name.</param>
        void Pack(string sourceDirectory, string packageName);

        /// <summary>
        /// packages the specified source directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="packageName">Package name.</param>
        /// <param name="signPackage">if set to <c>true</c> [sign package].</param>
        void Pack(string sourceDirectory, string packageName, bool signPackage);

        /// <summary>
        /// packages the specified source directory.
        /// </summary>
        /// <param name="sourceDirectory">The source directory.</param>
        /// <param name="packageName">Package name.</param>
        /// <param name="contentType">Content type of the package.</param>
        /// <param name="signPackage">if set to <c>true</c> [sign package].</param>
        void Pack(string sourceDirectory, string packageName, string contentType, bool signPackage);

        /// <summary>
        /// unpacks the  specified package.
        /// </summary>
        /// <param name="packageName">Package name.</param>
        /// <param name="outputDirectory">The output directory.</param>
        void Unpack(string packageName, string outputDirectory);

        /// <summary>
        /// unpacks the  specified package.
        /// </summary>
        /// <param name="packageName">Package name.</param>
        /// <param name="verifySign">if set to <c>true</c> [verify sign].</param>
        string Unpack(string packageName, bool verifySign);

        /// <summary>
        /// unpacks the  specified package.
        /// </summary>
        /// <param name="packageName">Package name.</param>
        /// <param name="outputDirectory">The output directory.</param>
        /// <param name="verifySign">if set to <c>true</c> [verify sign].</param>
        void Unpack(string packageName, string outputDirectory, bool verifySign);

        /// <summary>
        /// Validates the file format.
        /// </summary>
        /// <param name="packageName">Name of the package.</param>
        void ValidateFileFormat(string packageName);

        /// <summary>
        /// Encryptes the specified input stream and writes the encrypted data to the output stream.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="outputStream">The output stream.</param>
        void Encrypt(ref Stream inputStream, ref Stream outputStream);

        /// <summary>
        /// Decrypts the specified input stream and writes the decrypted data to the output stream.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="outputStream">The output stream.</param>
        void Decrypt(ref Stream inputStream, ref Stream outputStream);
    }
}
