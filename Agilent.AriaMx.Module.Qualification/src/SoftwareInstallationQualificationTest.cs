/*
 * Checks an installation against an XML manifest that sits next to the entry assembly. Execute
 * first verifies the manifest's single RSA XML signature using a key embedded as a resource. It
 * then loads the manifest, validates the root element and its Version attribute, and walks the
 * DirectoryVerification and FileVerification elements. A directory verification resolves its path
 * against its parent and runs its existence check, and only when that passes does it recurse into
 * its file and nested directory entries. A file verification runs existence, version and MD5
 * checksum checks in manifest order. Each verification appends to a shared result list and reports
 * a message, while each executed check advances a percentage, and NotifyCompleted turns the list
 * into a pass, fail or aborted outcome with a report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.AriaMx.Infrastructure;
using Telerik.Reporting;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using Agilent.AriaMx.Localization;
using System.Diagnostics;
using System.Reflection;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Per-run state (result list, counters, abort flags) is not reset by Execute or CleanUp, so a
    /// second Execute on the same instance adds to the first run's results and counters.
    /// </summary>
    internal class SoftwareInstallationQualificationTest : ITest, ICleanable
    {
        #region Constructor
        public SoftwareInstallationQualificationTest()
        {
            // Created once per instance; VerifyDirectory and VerifyFile append to it, and
            // NotifyCompleted and GenerateReport read it.
            VerificationResults = new List<VerificationResult>();
        }

        #region Private Members

        private bool m_isAbortRequested;
        private readonly object m_isAbortRequestedLockObject = new object();
        /// <summary>
        /// The lock serializes reads and writes of the flag, so a request set by Abort is seen by
        /// the verification loops, which poll it between elements.
        /// </summary>
        private bool IsAbortRequested
        {
            get
            {
                lock (m_isAbortRequestedLockObject)
                {
                    return m_isAbortRequested;
                }
            }
            set
            {
                lock (m_isAbortRequestedLockObject)
                {                
                    m_isAbortRequested = value;
                }
            }
        }

        /// <summary>
        /// Set only by the verification code once it observes IsAbortRequested; it makes
        /// VerifyDirectory and VerifyFile return without recording a result, and NotifyCompleted
        /// reports a null outcome when it is set.
        /// </summary>
        private bool m_isAborted;
        private List<VerificationResult> m_verificationResults;
        
        /// <summary>
        /// No code here assigns CheckResult.CheckType, so every CheckResult carries the default
        /// value, DirectoryExistanceCheck; the lookup in VerifyDirectory depends on that default.
        /// </summary>
        private enum CheckType
        {
            DirectoryExistanceCheck,
            FileExistanceCheck,
            FileVersionCheck,
            FileChecksumCheck,
            RegistryKeyExistanceCheck,
            RegistryNameExistanceCheck,
            RegistryValueKindCheck,
            RegistryValueCheck,
        }

        private enum VerificationType
        {
            FileVerification,
            DirectoryVerification,
            RegistryVerification,
        }

        /// <summary>
        /// Denominator for CalculatePercentCompleted, counted once from the manifest before any
        /// check runs.
        /// </summary>
        private int m_totalChecks;
        private int m_totalExecutedChecks;
        /// <summary>
        /// Set when signature verification, root lookup or the version match fails; GenerateReport
        /// shows it when no verification result was recorded.
        /// </summary>
        private string m_verificationErrorMessage;
        #endregion /Private Members

        #region Private Properties

        private List<VerificationResult> VerificationResults
        {
            get { return m_verificationResults; }
            set { m_verificationResults = value; }
        }

        /// <summary>
        /// One instance per DirectoryVerification or FileVerification element; Result holds the
        /// full multi-line message that GenerateReport copies into the report verbatim.
        /// </summary>
        private class VerificationResult
        {
            public bool IsPassed { get; private set; }
            public string Result { get; private set; }
            public VerificationType VerificationType { get; private set; }
            public List<CheckResult> CheckResults { get; private set; }

            public VerificationResult(bool isPassed, string result, VerificationType verificationType)
            {
                IsPassed = isPassed;
                Result = result;
                VerificationType = verificationType;
                CheckResults = new List<CheckResult>();
            }
        }

        private class CheckResult
        {
            public bool IsPassed { get; set; }
            public string Result { get; set; }
            public CheckType CheckType { get; set; }

            /// <summary>
            /// Linear scan that returns the first result whose CheckType matches, or null when none
            /// match or the sequence is empty; a null sequence throws ArgumentException.
            /// </summary>
            public static CheckResult GetFirstResultByType(IEnumerable<CheckResult> results, CheckType type)
            {
                if (results == null)
                {
                    throw new ArgumentException("List or results cannot be null.", "results");
                }
               
                foreach (var result in results)
                {
                    if(result.CheckType == type)
                    {
                        return result;
                    }
                }
                return null;
            }
        }

        #endregion /Private Properties

        #endregion /Constructor

        #region ITest Members

        public event EventHandler<ExecutionCompletedEventArgs> TestExecutionCompleted;
        public event EventHandler<ProgressUpdatedEventArgs> TestProgressUpdated;
        public event EventHandler<InputRequiredEventArgs> TestInputRequired;
        public event EventHandler<ProgressPausedEventArgs> TestExecutionPaused;

        /// <summary>
        /// Runs synchronously on the caller's thread; completion is raised after RunVerification
        /// returns, including on its early error returns, which then give a failed outcome because
        /// no verification was recorded.
        /// </summary>
        public void Execute()
        {
            RunVerification();
            NotifyCompleted();
        }

        /// <summary>
        /// Only requests the stop; the running loops notice it at their next poll, so a check
        /// already in progress finishes first.
        /// </summary>
        public void Abort()
        {
            IsAbortRequested = true;
        }
        #endregion /ITest Members

        #region Private Methods
        /// <summary>
        /// Order matters: the signature is verified before the manifest content is trusted, then
        /// the root name and version are validated, and only then are the top-level verifications
        /// walked.
        /// </summary>
        private void RunVerification()
        {
            string path;
            string documentPath;
            FileStream fileStream = null;

            XDocument document;
            XElement rootElement;
            XAttribute versionAttribute;

            try
            {
                // The entry assembly's folder is the base for every relative directory path in the
                // manifest.
                path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                documentPath = path + "\\" + INPUT_FILENAME;
                bool valid = false;
                try
                {
                    // Any exception here, such as a missing manifest file, a missing key resource,
                    // or zero or several Signature elements, is reported as "unable to verify",
                    // while a false return means the signature does not match.
                    valid = VerifyXML(documentPath);
                }
                catch 
                {
                    m_verificationErrorMessage = LocalizationManager.SoftwareInstallationQualificationTestXmlVerificationUnable;
                    ReportProgress(-1d, m_verificationErrorMessage);
                    return;
                }
                if(!valid)
                {
                    m_verificationErrorMessage = LocalizationManager.SoftwareInstallationQualificationTestXmlVerificationFailed;
                    ReportProgress(-1d, m_verificationErrorMessage);
                    return;
                }

                // The manifest is opened a second time for parsing once its signature has checked
                // out.
                using (fileStream = new FileStream(documentPath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(fileStream, System.Text.Encoding.Unicode))
                    {
                        document = XDocument.Load(fileStream);
                    }
                }
            }
            catch(Exception ex)
            {
                string message = LocalizationManager.GetLocalizedString("SoftwareInstallationQualificationTestErrorLoadingInputXML") + Environment.NewLine + ex.Message;
                ReportProgress(-1d, message);
                return;
            }

            // XDocument.Element returns the root only when its name matches, so a manifest with a
            // different root element ends the run here.
            rootElement = document.Element(ELEMENT_NAME__IQT_ROOT);
            if (rootElement == null)
            {
                string message = "\"" + ELEMENT_NAME__IQT_ROOT + "\"" + LocalizationManager.SoftwareInstallationQualificationTestXmlParsingRootElementNotFound;
                m_verificationErrorMessage = message;
                ReportProgress(-1d, message);
                return;
            }

            versionAttribute = rootElement.Attribute(ELEMENT_ATTRIBUTE_NAME__IQT_ROOT__XML_VERSION);
            if (versionAttribute == null || versionAttribute.Value != ELEMENT_ATTRIBUTE_VALUE__IQT_ROOT__XML_VERSION_FIRST)
            {
                string message = LocalizationManager.SoftwareInstallationQualificationTestXmlParsingXmlVersionMismatch;
                m_verificationErrorMessage = message;
                ReportProgress(-1d, message);
                return;
            }



            // Counts every descendant whose name ends in "Check", including elements this code
            // never runs and checks skipped after a failed existence check, so the final
            // percentage can stay below 100. For example, one DirectoryExistanceCheck plus a
            // FileVerification with FileExistanceCheck and FileChecksumCheck gives 3.
            m_totalChecks = rootElement.Descendants().Where(e => e.Name.ToString().EndsWith("Check")).Count();

            // Only DirectoryVerification and FileVerification children are acted on; other
            // top-level elements, such as the Signature, are skipped.
            foreach (var childElement in rootElement.Elements())
            {
                if (childElement.Name == ELEMENT_NAME__DIRECTORY_VERIFICATION)
                {
                    VerifyDirectory(childElement, path);
                }
                else if (childElement.Name == ELEMENT_NAME__FILE_VERIFICATION)
                {
                    VerifyFile(childElement, path);
                }

                // Polled after each top-level element, so an abort raised inside a nested
                // verification also ends this loop.
                if (IsAbortRequested)
                {
                    m_isAborted = true;
                    break;
                }
            }

            // MESSAGE_ABORTED is a fixed string, unlike the localized messages reported elsewhere.
            if (m_isAborted)
            {
                ReportProgress(-1d, MESSAGE_ABORTED);
            }
        }

        /// <summary>
        /// Recursive: nested DirectoryVerification elements are resolved against this element's
        /// full path, so "bin" inside "app" under base B becomes B\app\bin.
        /// </summary>
        private void VerifyDirectory(XElement element, string path)
        {
            var checkResults = new List<CheckResult>();
            VerificationResult verificationResult;
            string fullPath = string.Empty;
            string relativePath = string.Empty;

            // Every DirectoryVerification must carry a Path attribute; an empty value means the
            // parent path itself.
            relativePath = element.Attribute(ELEMENT_ATTRIBUTE_NAME__DIRECTORY_VERIFICATION__RELATIVE_PATH).Value;
            if (relativePath.Length == 0)
            {
                fullPath = path;
            }
            else
            {
                fullPath = path + "\\" + relativePath;
            }

            // The first pass over the children runs only DirectoryExistanceCheck elements and
            // stops at the first failure; file and directory children are handled in later passes.
            foreach (var childElement in element.Elements())
            {
                if (IsAbortRequested)
                {
                    m_isAborted = true;
                    break;
                }

                if (childElement.Name == ELEMENT_NAME__DIRECTORY_EXISTANCE_CHECK)
                {
                    CheckResult checkResult;
                    DirectoryExistanceCheck(fullPath, out checkResult);
                    checkResults.Add(checkResult);
                    // Progress advances only for checks that actually ran.
                    CalculatePercentCompleted();
                    if (!checkResult.IsPassed)
                    {
                        break;
                    }
                }
            }

            // An abort during the checks leaves no result for this directory in
            // VerificationResults.
            if (m_isAborted)
            {
                return;
            }

            // A directory with no existence check has an empty result list and counts as passed.
            bool verificationPassed = true;
            foreach (var checkResult in checkResults)
            {
                if(!checkResult.IsPassed)
                {
                    verificationPassed = false;
                    break;
                }
            }

            string message = string.Empty;
            if (verificationPassed)
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestDirectoryVerificationPassed + " " + fullPath;
            }
            else
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestDirectoryVerificationFailed + " " + fullPath;
            }
            // The message lists only the failed checks, each on its own indented line under the
            // pass or fail headline.
            foreach (var checkResult in checkResults)
            {
                if (!checkResult.IsPassed)
                {
                    message += Environment.NewLine + "    " + checkResult.Result;
                }
            }

            verificationResult = new VerificationResult(verificationPassed, message, VerificationType.DirectoryVerification);
            verificationResult.CheckResults.AddRange(checkResults);

            // The result is recorded before the children are visited, so a directory's entry comes
            // before those of its files and subdirectories.
            VerificationResults.Add(verificationResult);
            ReportProgress(-1d, message);

            // A failed existence check skips every child verification, and their checks are never
            // counted as executed. When no existence check ran, the lookup returns null and the
            // children are still visited.
            CheckResult directoryExistanceCheckResult = CheckResult.GetFirstResultByType(checkResults, CheckType.DirectoryExistanceCheck);
            if(directoryExistanceCheckResult != null && !directoryExistanceCheckResult.IsPassed)
            {
                return;
            }

            // All file children are verified before any nested directory, whatever their order in
            // the manifest.
            foreach (var childElement in element.Elements())
            {
                if (IsAbortRequested)
                {
                    m_isAborted = true;
                    break;
                }

                if (childElement.Name == ELEMENT_NAME__FILE_VERIFICATION)
                {
                    VerifyFile(childElement, fullPath);
                }
            }

            //Now verify any nested directories
            foreach (var childElement in element.Elements())
            {
                if (IsAbortRequested)
                {
                    m_isAborted = true;
                    break;
                }

                if (childElement.Name == ELEMENT_NAME__DIRECTORY_VERIFICATION)
                {
                    VerifyDirectory(childElement, fullPath);
                }
            }
        }

        /// <summary>
        /// The path argument is only used when the element sits inside a DirectoryVerification.
        /// </summary>
        private void VerifyFile(XElement element, string path)
        {
            var checkResults = new List<CheckResult>();
            VerificationResult verificationResult;
            string fullFilePath = string.Empty;
            string relativeFilePath = string.Empty;
            var parent = element.Parent;
            
            relativeFilePath = element.Attribute(ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__RELATIVE_FILE_NAME).Value;
            // A top-level FileName is used unchanged, so a relative value resolves against the
            // process's current directory rather than the entry assembly folder.
            if (parent.Name == ELEMENT_NAME__IQT_ROOT)
            {
                fullFilePath = relativeFilePath;
            }
            else if (parent.Name == ELEMENT_NAME__DIRECTORY_VERIFICATION)
            {
                fullFilePath = path + "\\" + relativeFilePath;
            }
            
            foreach (var childElement in element.Elements())
            {
                if (IsAbortRequested)
                {
                    m_isAborted = true;
                    break;
                }

                // Checks run in manifest order; a failed existence check stops the checks after
                // it, so it only guards the checks that follow it.
                if (childElement.Name == ELEMENT_NAME__FILE_EXISTANCE_CHECK)
                {
                    CheckResult checkResult;
                    FileExistanceCheck(fullFilePath, out checkResult);
                    checkResults.Add(checkResult);
                    CalculatePercentCompleted();
                    if (!checkResult.IsPassed)
                    {
                        break;
                    }
                }
                else if (childElement.Name == ELEMENT_NAME__FILE_VERSION_CHECK)
                {
                    // The expected version comes from the FileVerification element itself, while
                    // the comparison mode comes from the FileVersionCheck child.
                    string version = (string)element.Attribute(ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__VERSION);
                    string versionAllowed = (string)childElement.Attribute(ELEMENT_ATTRIBUTE_NAME__FILE_VERSION_CHECK__VERSION_ALLOWED);
                    // A missing attribute becomes a failed result without touching the file, and
                    // still counts as an executed check for progress.
                    if (version == null)
                    {
                        var errorMessage = LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckFailed
                            + Environment.NewLine + LocalizationManager.SoftwareInstallationQualificationTestXmlAttributeNotFound + " " + ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__VERSION;
                        CheckResult errorResult = new CheckResult { IsPassed = false, Result = errorMessage };
                        checkResults.Add(errorResult);
                    }
                    else if (versionAllowed == null)
                    {
                        var errorMessage = LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckFailed
                            + Environment.NewLine + LocalizationManager.SoftwareInstallationQualificationTestXmlAttributeNotFound + " " + ELEMENT_ATTRIBUTE_NAME__FILE_VERSION_CHECK__VERSION_ALLOWED;
                        CheckResult errorResult = new CheckResult { IsPassed = false, Result = errorMessage };
                        checkResults.Add(errorResult);
                    }
                    else
                    {
                        CheckResult checkResult;
                        FileVersionCheck(fullFilePath, version, versionAllowed, out checkResult);
                        checkResults.Add(checkResult);
                    }
                    CalculatePercentCompleted();
                }
                else if (childElement.Name == ELEMENT_NAME__FILE_CHECKSUM_CHECK)
                {
                    // The expected checksum is also an attribute of the FileVerification element,
                    // not of the check element.
                    string checksum = (string)element.Attribute(ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__CHECKSUM);
                    if (checksum == null)
                    {
                        var errorMessage = LocalizationManager.SoftwareInstallationQualificationTestFileChecksumCheckFailed
                            + Environment.NewLine + LocalizationManager.SoftwareInstallationQualificationTestXmlAttributeNotFound + " " + ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__CHECKSUM;
                        CheckResult errorResult = new CheckResult { IsPassed = false, Result = errorMessage };
                        checkResults.Add(errorResult);
                    }
                    else
                    {
                        CheckResult checkResult;
                        FileChecksumCheck(fullFilePath, checksum, out checkResult);
                        checkResults.Add(checkResult);
                    }
                    CalculatePercentCompleted();
                }
            }

            // As in VerifyDirectory, an abort leaves no result for this file.
            if (m_isAborted)
            {
                return;
            }

            bool verificationPassed = true;
            foreach (var checkResult in checkResults)
            {
                if (!checkResult.IsPassed)
                {
                    verificationPassed = false;
                    break;
                }
            }

            string message = string.Empty;
            if (verificationPassed)
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestFileVerificationPassed + " " + fullFilePath;
            }
            else
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestFileVerificationFailed + " " + fullFilePath;
            }
            foreach (var checkResult in checkResults)
            {
                if (!checkResult.IsPassed)
                {
                    message += Environment.NewLine + "    " + checkResult.Result;
                }  
            }
            
            verificationResult = new VerificationResult(verificationPassed, message, VerificationType.FileVerification);
            verificationResult.CheckResults.AddRange(checkResults);
            VerificationResults.Add(verificationResult);
            ReportProgress(-1d, message);
        }
        
        /// <summary>
        /// Directory.Exists returns false rather than throwing for paths that are invalid,
        /// inaccessible or name a file.
        /// </summary>
        private void DirectoryExistanceCheck(string path, out CheckResult checkResult)
        {
            string message = string.Empty;
            if (Directory.Exists(path))
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestDirectoryExistanceCheckPassed;
                checkResult = new CheckResult{IsPassed = true, Result = message};
            }
            else
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestDirectoryExistanceCheckFailed;
                checkResult = new CheckResult{IsPassed = false, Result = message};
            }
        }

        /// <summary>
        /// Only the failure message includes the path; the passing message is the bare localized
        /// text.
        /// </summary>
        private void FileExistanceCheck(string fileName, out CheckResult checkResult)
        {
            checkResult = new CheckResult();
            string message = null;
            if (File.Exists(fileName))
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestFileExistanceCheckPassed;
                checkResult.IsPassed = true;
                checkResult.Result = message;
            }
            else
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestFileExistanceCheckFailed + " " + fileName;
                checkResult.IsPassed = false;
                checkResult.Result = message;
            }
        }

        private void FileChecksumCheck(string fileName, string checksum, out CheckResult checkResult)
        {
            string message = null;
            string checksumFound = string.Empty;
            try
            {
                // CalculateChecksum throws for a missing or unreadable file; the exception is
                // logged and becomes a failed "error" result, not a mismatch.
                checksumFound = CalculateChecksum(fileName);
            }
            catch (Exception ex)
            {
                LogException(ex);
                message = LocalizationManager.SoftwareInstallationQualificationTestFileChecksumCheckError;
                checkResult = new CheckResult { IsPassed = false, Result = message };
                return;
            }

            // Ordinal, case-sensitive comparison: the computed value is lowercase hex, so a
            // manifest checksum written in uppercase is reported as a mismatch.
            if (string.Equals(checksumFound, checksum))
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestFileChecksumCheckValid;
                checkResult = new CheckResult { IsPassed = true, Result = message };
                return;
            }
            
            message = LocalizationManager.SoftwareInstallationQualificationTestFileChecksumCheckMismatch + " " + LocalizationManager.SoftwareInstallationQualificationTestExpectedIs + " " + checksum + " " + LocalizationManager.SoftwareInstallationQualificationTestFoundIs + " " + checksumFound;
            checkResult = new CheckResult { IsPassed = false, Result = message };
            
        }

        /// <summary>
        /// The comparison mode comes from versionAllowed: "Lesser" and "Greater" compare parsed
        /// Version values, and any other value falls back to exact string equality.
        /// </summary>
        private void FileVersionCheck(string fileName, string version, string versionAllowed, out CheckResult checkResult)
        {
            string message;
            string versionFound;
            Version expectedVersion = null;
            Version foundVersion = null;
            try
            {
                // GetVersionInfo throws when the file does not exist, which yields a failed
                // "error" result.
                versionFound = FindFileVersion(fileName);
            }
            catch(Exception ex)
            {                
                LogException(ex);
                message = LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckError;
                checkResult = new CheckResult { IsPassed = false, Result = message };
                return;
            }

            //Convert strings to Version type so we can do comparison later
            try { expectedVersion = new Version(version); }
            catch { };
            
            try { foundVersion = new Version(versionFound); }
            catch { };

            bool valid = false;
            if (expectedVersion != null && foundVersion != null && versionAllowed == ELEMENT_ATTRIBUTE_VALUE__FILE_VERIFICATION__VERSION_LESSER)
            {
                if (foundVersion <= expectedVersion)
                {
                    valid = true;
                }
            }
            else if (expectedVersion != null && foundVersion != null && versionAllowed == ELEMENT_ATTRIBUTE_VALUE__FILE_VERIFICATION__VERSION_GREATER)
            {
                if (foundVersion >= expectedVersion)
                {
                    valid = true;
                }
            }
            else
            {
                if (versionFound == version)
                {
                    valid = true;
                }
            }

            // The explanation follows the requested mode even when a parse failure forced the
            // string comparison.
            string expectedVersionInformation;
            if (versionAllowed == ELEMENT_ATTRIBUTE_VALUE__FILE_VERIFICATION__VERSION_LESSER)
            {
                expectedVersionInformation = LocalizationManager.SoftwareInstallationQualificationTestFoundIs + " " + versionFound + " " + LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckExpectedLesserOrEqual + " " + version;
            }
            else if (versionAllowed == ELEMENT_ATTRIBUTE_VALUE__FILE_VERIFICATION__VERSION_GREATER)
            {
                expectedVersionInformation = LocalizationManager.SoftwareInstallationQualificationTestFoundIs + " " + versionFound + " " + LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckExpectedGreaterOrEqual + " " + version;
            }
            else
            {
                expectedVersionInformation = LocalizationManager.SoftwareInstallationQualificationTestFoundIs + " " + versionFound + " " + LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckExpectedEqual + " " + version;
            }
            
            if (valid)
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckValid;
            }
            else
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestFileVersionCheckInvalid + " " + expectedVersionInformation;
            }
            checkResult = new CheckResult {IsPassed = valid, Result = message};
        }

        /// <summary>
        /// For example, with m_totalChecks at 3, the second executed check reports 2 / 3 * 100,
        /// which is about 66.7.
        /// </summary>
        private void CalculatePercentCompleted()
        {
            m_totalExecutedChecks++;
            double percentCompleted = ((double)m_totalExecutedChecks / m_totalChecks) * 100;
            ReportProgress(percentCompleted, null);
        }

        /// <summary>
        /// Callers pass -1 with a text message and a real percentage with a null message, so
        /// subscribers receive either a message update or a progress update.
        /// </summary>
        private void ReportProgress(double percentCompleted, string message)
        {
            if (TestProgressUpdated != null)
            {
                TestProgressUpdated(this, new ProgressUpdatedEventArgs(percentCompleted, message));
            }
        }

        #region INotifyTestStatus notification
        private void RaiseTestExecutionCompleted(bool? isPassed, string message, List<Report> reports)
        {
            if (TestExecutionCompleted != null)
            {
                TestExecutionCompleted(this, new ExecutionCompletedEventArgs(isPassed, message, reports));
            }
        }

        private void RaiseTestInputRequired(InputRequiredEventArgs e)
        {
            if (TestInputRequired != null)
            {
                TestInputRequired(this, e);
            }
        }

        #endregion /INotifyTestStatus notification

        /// <summary>
        /// An abort gives a null outcome and no report. Otherwise the run passes only when at least
        /// one verification was recorded and all of them passed.
        /// </summary>
        private void NotifyCompleted()
        {
            string message;
            bool? ret;
            List<Report> reports;
            if (m_isAborted)
            {
                message = LocalizationManager.SoftwareInstallationQualificationTestAborted;
                ret = null;
                reports = null;
            }
            else
            {
                bool passed = true;
                // An empty list means the run ended early, for example on a signature failure, or
                // the manifest held no verifications, and both count as a failure.
                if (VerificationResults.Count > 0)
                {
                    foreach (var verificationResult in VerificationResults)
                    {
                        if (!verificationResult.IsPassed)
                        {
                            passed = false;
                            break;
                        }
                    }
                }
                else
                {
                    passed = false;
                }
                
                if (passed)
                {
                    message = LocalizationManager.SoftwareInstallationQualificationTestPassed;
                }
                else
                {
                    message = LocalizationManager.SoftwareInstallationQualificationTestFailed;
                }

                ret = passed;
                reports = GenerateReport(ret);
            }

            RaiseTestExecutionCompleted(ret, message, reports);
        }

        /// <summary>
        /// A null result yields the aborted text. The content sections are filled from
        /// VerificationResults, or with m_verificationErrorMessage when the list is empty.
        /// </summary>
        public List<Report> GenerateReport(bool? result)
        {
            var reports = new List<Report>();
            var siqtReport = new SoftwareInstallationQualificationTestReport();
            reports.Add(siqtReport);
            string resultMessage;
            if (result == true)
            {
                resultMessage = LocalizationManager.GetLocalizedString("SoftwareInstallationQualificationTestPassed");
            }
            else if (result == false)
            {
                resultMessage = LocalizationManager.GetLocalizedString("SoftwareInstallationQualificationTestFailed");
            }
            else
            {
                resultMessage = LocalizationManager.GetLocalizedString("SoftwareInstallationQualificationTestAborted");
            }
            siqtReport.resultTextBox.Value = resultMessage;

            // Results are grouped by type, keeping their recorded order within each group; a
            // header is set only when its group is non-empty.
            if (VerificationResults.Count > 0)
            {
                //Generate section for directory verification results
                var directoryResultsContent = new System.Text.StringBuilder();
                directoryResultsContent.Clear();
                bool directoryVerificationsFound = false;
                foreach (var result1 in VerificationResults)
                {
                    if (result1.VerificationType == VerificationType.DirectoryVerification)
                    {
                        directoryVerificationsFound = true;
                        directoryResultsContent.Append(result1.Result);
                        directoryResultsContent.Append(Environment.NewLine);
                    }
                }
                if (directoryVerificationsFound)
                {
                    siqtReport.directoryVerificationHeaderTextBox.Value = LocalizationManager.GetLocalizedString("SoftwareInstallationQualificationTestDirectoryVerifications") + ":";
                }
                siqtReport.directoryVerificationContentTextBox.Value = directoryResultsContent.ToString();

                //Generate section for file verification results
                var fileResultsContext = new System.Text.StringBuilder();
                fileResultsContext.Clear();
                bool fileVerificationsFound = false;
                foreach (var result1 in VerificationResults)
                {
                    if (result1.VerificationType == VerificationType.FileVerification)
                    {
                        fileVerificationsFound = true;
                        fileResultsContext.Append(result1.Result);
                        fileResultsContext.Append(Environment.NewLine);
                    }
                }
                if (fileVerificationsFound)
                {
                    siqtReport.fileVerificationHeaderTextBox.Value = LocalizationManager.GetLocalizedString("SoftwareInstallationQualificationTestFileVerifications") + ":";
                }
                siqtReport.fileVerificationContentTextBox.Value = fileResultsContext.ToString();
            }
            else
            {
                // Early failures are shown in the directory content box because no verification
                // sections exist.
                siqtReport.directoryVerificationContentTextBox.Value = m_verificationErrorMessage;
            }
            return reports;
        }

        private void Pause()
        {
            TestExecutionPaused(this, new ProgressPausedEventArgs(null, false));
        }
        #endregion /Private Methods

        #region File checksum method

        /// <summary>
        /// Calculates an MD5 checksum of the input file. This is used to ensure file
        /// integrity.
        /// </summary>
        /// <param name="fileName">Path for the file to check.</param>
        /// <returns>The checksum of the file represented as a hexadecimal string.</returns>
        public static string CalculateChecksum(string fileName)
        {
            try
            {
                string retVal = null;
                // MD5 over the whole file, read through a buffered stream.
                using (HashAlgorithm crc = new MD5CryptoServiceProvider())
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                using (var buffStream = new BufferedStream(fileStream))
                {
                    var byteArray = crc.ComputeHash(buffStream);

                    // Each byte becomes two lowercase hex digits, giving a 32-character string.
                    retVal = string.Concat(byteArray.Select(b => b.ToString("x2")));
                }

                return retVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion /File checksum method

        #region File versioning method

        /// <summary>
        /// Reads the file version of the input file.
        /// </summary>
        /// <param name="fileName">Path for the file.</param>
        /// <returns>The file version of the file.</returns>
        public static string FindFileVersion(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Filename cannot be null or empty.", "fileName");
            }

            // FileVersion is read from the file's version resource and can be null when the file
            // has none.
            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(fileName);

            return myFileVersionInfo.FileVersion;
        }

        #endregion /File versioning method

        #region Create Signature within an XML File
        /// <summary>
        /// Signs an XML file with the embedded key and writes the signature into the file.
        /// </summary>
        /// <param name="fileName">Fully qualified path. Signed files must be stored on the local computer. 
        /// Do not use a relative path or a Uniform Naming Convention (UNC) path.</param>
        /// <returns>True if the file was signed.</returns>
        public static bool SignXML(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Filename is empty.", "fileName");
            }

            try
            {
                const string keyName = "xmlkey.xml";
                // The resource name is the assembly name, a dot and "xmlkey.xml".
                var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

                string keyValue;
                FileStream fileStream;
                StreamReader reader;

                // The RSA key is read from an embedded resource named after the assembly. The key
                // shipped holds only the public half, so it verifies but cannot sign.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName + "." + keyName))
                {
                    using (reader = new StreamReader(stream, System.Text.Encoding.Unicode))
                    {
                        keyValue = reader.ReadToEnd();
                    }
                }
                var xmlDocument = new XmlDocument();
                // Whitespace is part of the signed content, so it must be kept exactly for a later
                // verification to reproduce the digest.
                xmlDocument.PreserveWhitespace = true;
                // With no resolver, the loader does not fetch external resources that the document
                // refers to.
                xmlDocument.XmlResolver = null;
                using (fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (reader = new StreamReader(fileStream, System.Text.Encoding.Unicode))
                    {
                        xmlDocument.Load(reader);
                    }
                }

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(keyValue);
                    SignXmlDocument(xmlDocument, rsa);
                }
                // The signed document is written back over the same file in UTF-16, matching the
                // encoding used to read it.
                using (fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Write))
                {
                    using (var writer = new StreamWriter(fileStream, System.Text.Encoding.Unicode))
                    {
                        xmlDocument.Save(writer);
                    }
                }
                return true;
            }
            catch
            {
                throw;
            }
        }
        #endregion /Create Signature within an XML File

        #region Verify Signature Throughout an XML File
        /// <summary>
        /// Verifies the signature of an XML file and returns the result.
        /// </summary>
        /// <param name="fileName">Fully qualified path. Signed files must be stored on the local computer. 
        /// Do not use a relative path or a Uniform Naming Convention (UNC) path.</param>
        /// <returns>True if the signature is verified; otherwise, false.</returns>
        public static bool VerifyXML(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Filename is empty.", "fileName");
            }

            try
            {
                const string keyName = "xmlkey.xml";
                var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

                string keyValue;
                FileStream fileStream;
                StreamReader reader;
                bool valid;

                // The key is read exactly as in SignXML, so a file verifies only against the key
                // embedded in this assembly.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName + "." + keyName))
                {
                    using (reader = new StreamReader(stream, System.Text.Encoding.Unicode))
                    {
                        keyValue = reader.ReadToEnd();
                    }
                }

                var xmlDocument = new XmlDocument();
                // Whitespace must match what was signed, or CheckSignature fails.
                xmlDocument.PreserveWhitespace = true;
                xmlDocument.XmlResolver = null;
                using (fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    using (reader = new StreamReader(fileStream, System.Text.Encoding.Unicode))
                    {
                        xmlDocument.Load(reader);
                    }
                }

                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(keyValue);
                    valid = VerifyXmlDocument(xmlDocument, rsa);
                }
                return valid;
            }
            catch
            {
                throw;
            }
        }


        #region XML signing and verification methods
        /// <summary>
        /// An empty reference URI covers the whole document. The enveloped-signature transform
        /// removes the Signature element from the digest, so appending it under the root afterwards
        /// leaves the digest valid.
        /// </summary>
        private static void SignXmlDocument(XmlDocument xmlDoc, RSA Key)
        {
            if (xmlDoc == null)
            {
                throw new ArgumentException("xmlDoc");
            }

            if (Key == null)
            {
                throw new ArgumentException("Key");
            }

            // Create SignedXml instance   
            var signedXml = new SignedXml(xmlDoc);
            // Add signing key   
            signedXml.SigningKey = Key;
            var reference = new Reference();
            reference.Uri = "";
            var transform = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(transform);
            signedXml.AddReference(reference);
            // Calculate signature   
            signedXml.ComputeSignature();
            // Get signature  
            var xmlDigitalSignature = signedXml.GetXml();
            // Append the signature to the document element.  
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
        }

        /// <summary>
        /// Exactly one Signature element must exist anywhere in the document; none or several throw
        /// CryptographicException, which RunVerification reports as "unable to verify".
        /// </summary>
        private static bool VerifyXmlDocument(XmlDocument Doc, RSA Key)
        {
            if (Doc == null)
            {
                throw new ArgumentException("Doc");
            }
            if (Key == null)
            {
                throw new ArgumentException("Key");
            }
            var signedXml = new SignedXml(Doc);
            var nodeList = Doc.GetElementsByTagName(ELEMENT_NAME__SIGNATURE);
            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }
            if (nodeList.Count >= 2)
            {
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }
            signedXml.LoadXml((XmlElement)nodeList[0]);
            // CheckSignature validates both the reference digest and the signature value against
            // the given public key.
            return signedXml.CheckSignature(Key);
        }
        #endregion /XML signing and verification methods
        #endregion /Verify Signature Throughout an XML File

        #region utilities

        #region EventLog
        private static void LogException(Exception ex)
        {
            Agilent.AriaMx.Util.Logger.Log(ex);
        }
        #endregion EventLog
        #endregion /utilities

        #region ICleanable Members

        /// <summary>
        /// Does nothing, so results and counters stay on the instance.
        /// </summary>
        public void CleanUp()
        {
        }

        #endregion /ICleanable Members

        #region Public Constants
        /// <summary>
        /// Looked up in the entry assembly's folder.
        /// </summary>
        public const string INPUT_FILENAME = "Agilent.AriaMx.SoftwareInstallationQualificationTest.xml";
        public const string KEY_FILE_NAME = "xmlkey.xml";
        /// <summary>
        /// Matched by local tag name anywhere in the document during verification.
        /// </summary>
        public const string ELEMENT_NAME__SIGNATURE = "Signature";

        public const string ELEMENT_NAME__IQT_ROOT = "SoftwareInstallationQualificationTest";
        public const string ELEMENT_ATTRIBUTE_NAME__IQT_ROOT__PRODUCT_NAME = "ProductName";
        public const string ELEMENT_ATTRIBUTE_NAME__IQT_ROOT__PRODUCT_VERSION = "ProductVersion";
        public const string ELEMENT_ATTRIBUTE_NAME__IQT_ROOT__XML_VERSION = "Version";
        /// <summary>
        /// The only root Version value RunVerification accepts.
        /// </summary>
        public const string ELEMENT_ATTRIBUTE_VALUE__IQT_ROOT__XML_VERSION_FIRST = "1.0.0.0";

        public const string ELEMENT_NAME__DIRECTORY_VERIFICATION = "DirectoryVerification";
        public const string ELEMENT_ATTRIBUTE_NAME__DIRECTORY_VERIFICATION__RELATIVE_PATH = "Path";

        public const string ELEMENT_NAME__DIRECTORY_EXISTANCE_CHECK = "DirectoryExistanceCheck";
        public const string ELEMENT_NAME__DIRECTORY_ATTRIBUTE_CHECK = "DirectoryAttributeCheck";

        public const string ELEMENT_NAME__FILE_VERIFICATION = "FileVerification";
        public const string ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__RELATIVE_FILE_NAME = "FileName";
        public const string ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__VERSION = "Version";
        /// <summary>
        /// Any VersionAllowed value other than Lesser or Greater gets the exact comparison, so this
        /// value behaves the same as an unknown one.
        /// </summary>
        public const string ELEMENT_ATTRIBUTE_VALUE__FILE_VERIFICATION__VERSION_EXACT = "Exact";
        public const string ELEMENT_ATTRIBUTE_VALUE__FILE_VERIFICATION__VERSION_LESSER = "Lesser";
        public const string ELEMENT_ATTRIBUTE_VALUE__FILE_VERIFICATION__VERSION_GREATER = "Greater";
        public const string ELEMENT_ATTRIBUTE_NAME__FILE_VERIFICATION__CHECKSUM = "Checksum";

        public const string ELEMENT_NAME__FILE_EXISTANCE_CHECK = "FileExistanceCheck";
        public const string ELEMENT_NAME__FILE_VERSION_CHECK = "FileVersionCheck";
        public const string ELEMENT_ATTRIBUTE_NAME__FILE_VERSION_CHECK__VERSION_ALLOWED = "VersionAllowed";
        public const string ELEMENT_NAME__FILE_CHECKSUM_CHECK = "FileChecksumCheck";

        public const string ELEMENT_NAME__REGISTRY_VERIFICATION = "RegistryVerification";
        public const string ELEMENT_ATTRIBUTE_NAME__REGISTRY_VERIFICATION__KEY = "Key";
        public const string ELEMENT_ATTRIBUTE_NAME__REGISTRY_VERIFICATION__NAME = "Name";
        public const string ELEMENT_ATTRIBUTE_NAME__REGISTRY_VERIFICATION__KIND = "Kind";

        public const string ELEMENT_NAME__REGISTRY_KEY_EXISTANCE_CHECK = "RegistryKeyExistanceCheck";
        public const string ELEMENT_NAME__REGISTRY_NAME_EXISTANCE_CHECK = "RegistryNameExistanceCheck";
        public const string ELEMENT_NAME__REGISTRY_VALUE_KIND_CHECK = "RegistryValueKindCheck";
        public const string ELEMENT_NAME__REGISTRY_VALUE_CHECK = "RegistryValueCheck";
        public const string ELEMENT_NAME__REGISTRY_VALUE_CHECK__VALUE = "Value";

        public const string MESSAGE_ABORTED = "Software Intallation Verification Test is aborted.";
        #endregion /Public Constants
    }

    
}
