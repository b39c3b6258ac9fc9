/*
 * Checks the access-control list of the default saved-experiments folder and reports whether its
 * rules grant write, read and delete rights. Execute runs the check on the calling thread; each
 * path, whether pass, fail, exception or Abort, ends in TestCompleted. TestCompleted raises
 * TestExecutionCompleted with the pass state and a single-page report, then signals the event
 * RunTest waits on. The result text builds up in m_resultsStringBuilder while the rules are
 * scanned, and GenerateReport reads it afterwards. CleanUp closes the wait handles, so it belongs
 * after execution has finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Agilent.AriaMx.Storage;
using System.IO;
using Telerik.Reporting;
using System.Windows;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Qualification test that inspects folder permissions on the PC and sends no commands to an
    /// instrument.
    /// </summary>
    public class PermissionsTest : ITest, ICleanable, IFilename
    {
        private IStorage m_storage;
        private IEventAggregator m_eventAggregator;
        private ISocketService m_instSocketService;

        /// <summary>
        /// Collects one localized line per rule and right examined; it becomes the report's results
        /// content.
        /// </summary>
        private StringBuilder m_resultsStringBuilder = new StringBuilder();
        private AutoResetEvent m_waitConnected = new AutoResetEvent(false);
        /// <summary>
        /// Signalled by TestCompleted and awaited at the end of RunTest; being auto-reset, a Set
        /// that comes before the wait is kept until that wait consumes it.
        /// </summary>
        private AutoResetEvent m_waitEntireTestCompleted = new AutoResetEvent(false);
        private AutoResetEvent m_waitSaveCompleted = new AutoResetEvent(false);
        private StringBuilder m_testStatusStringBuilder = new StringBuilder();
        private BackgroundWorker m_resumeWorker = new BackgroundWorker();
        
        private string m_errorDesc = String.Empty;
        private string m_firmwareVersion = String.Empty;

        /// <summary>
        /// True or false once the check finishes; null after Abort.
        /// </summary>
        private Boolean? m_passed;
        private Boolean m_isAborted;

        #region Events

        public event EventHandler<ExecutionCompletedEventArgs> TestExecutionCompleted;
        public event EventHandler<ProgressUpdatedEventArgs> TestProgressUpdated;
        public event EventHandler<InputRequiredEventArgs> TestInputRequired;
        public event EventHandler<ProgressPausedEventArgs> TestExecutionPaused;

        #endregion

        #region Instance Methods

        /// <summary>
        /// Resolves storage and the event aggregator through the service locator and takes the
        /// shared instrument socket.
        /// </summary>
        public PermissionsTest()
        {
            m_storage = ServiceLocator.Current.GetInstance<IStorage>();
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            m_instSocketService = InstrumentSocket.GetInstrumentSocket();
        }

        /// <summary>
        /// Runs synchronously, so the caller's thread is blocked until RunTest returns.
        /// </summary>
        public void Execute()
        {
            RunTest();
        }

        /// <summary>
        ///  Because this test does not run on an instrument, aborting it simply
        ///  marks it as aborted and sends the TestExecutionCompleted signal.
        /// </summary>
        public void Abort()
        {   
            m_isAborted = true;
            m_passed = null;
            TestCompleted(LocalizationManager.GetLocalizedString("QualificationTestAbortedAtPC"));
        }

        /// <summary>
        /// Passes -1 in place of a percentage for messages without progress, and does nothing when
        /// no handler is attached.
        /// </summary>
        private void ReportProgress(string message)
        {
            if (TestProgressUpdated != null)
            {
                TestProgressUpdated(this, new ProgressUpdatedEventArgs(-1, message));
            }
        }

        private void ReportProgress(string message, double percent)
        {
            if (TestProgressUpdated != null)
            {
                TestProgressUpdated(this, new ProgressUpdatedEventArgs(percent, message));
            }
        }

        /// <summary>
        ///  Run through the permission test.
        /// </summary>
        private void RunTest()
        {
            // eJustowner is set by any rule that denies write, read and delete; bDeny is set by
            // any rule that allows all three.
            bool eJustowner = false;
            bool bJustWeb = false;
            bool bDeny = false;
            string directory = ApplicationConfigurations.DEFAULT_SAVED_EXPERIMENTS_FILE_LOCATION;

            try
            {
                // Throws DirectoryNotFoundException when the folder is missing, which the first
                // catch turns into a failed result.
                DirectorySecurity ds = Directory.GetAccessControl(directory);
                // Includes both explicit and inherited rules, with identities given as security
                // identifiers.
                AuthorizationRuleCollection Rules = ds.GetAccessRules(true, true, typeof(SecurityIdentifier));

                ReportProgress(LocalizationManager.PerformingPermissionCheck);

                foreach (FileSystemAccessRule Rule in Rules)
                {
                    // FileSystemRights.Write is a combination of flags, so the mask must contain
                    // every one of them; a ReadAndExecute-only rule fails here and is skipped
                    // after one line.
                    if ((FileSystemRights.Write & Rule.FileSystemRights)
                        != FileSystemRights.Write)
                    {
                        //no write permissions
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.NoWritePermission, directory));
                        continue;
                    }

                    // write permission
                    if (Rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                    {
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.AllowWrite, directory));
                    }
                    else
                    {
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.DenyWrite, directory));
                    }
                    
                    // Reached only by rules holding all write flags. Read is also a composite, so
                    // partial read rights count as none.
                    if ((FileSystemRights.Read & Rule.FileSystemRights)
                        != FileSystemRights.Read)
                    {
                        //no read permissions
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.NoReadPermission, directory));
                        continue;
                    }

                    //read permission
                    if (Rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                    {
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.AllowRead, directory));
                    }
                    else
                    {
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.DenyRead, directory));
                    }

                    // Need to check that we have delete permission as well
                    if ((FileSystemRights.Delete & Rule.FileSystemRights)
                        != FileSystemRights.Delete)
                    {
                        //no delete permissions
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.NoDeletePermission, directory));
                        // A rule without delete rights records its line and adds to neither flag.
                        continue;                        
                    }
                    else if (Rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow)
                    {
                        //delete permission
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.AllowDelete, directory));
                        // Only a rule that reaches this point holds write, read and delete
                        // together; a Modify or FullControl Allow rule, for example, sets this
                        // flag.
                        bDeny = true;
                    }
                    else
                    {
                        m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.DenyDelete, directory));
                        // One Deny rule carrying all three rights fails the whole test, whatever
                        // Allow rules exist.
                        eJustowner = true;
                    }
                    
                }

                // we need delete allowed and never denied for permission
                m_passed = (bDeny && !eJustowner);

                // Example: one Allow Modify rule and no full Deny rule gives true && !false, so
                // the test passes; a folder with no rules gives false.
                if (m_passed == true)
                {
                    m_passed = true;
                    m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.SufficientAccessPermissions, directory));
                }
                else
                {
                    m_passed = false;
                    m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.InsufficientAccessPermissions, directory));
                    ReportProgress(String.Format(LocalizationManager.InsufficientAccessPermissions, directory));
                }

                // Raises completion before RunTest waits, so the later WaitOne returns at once.
                TestCompleted(LocalizationManager.CompletedPermissionChecking);
            }
            catch (DirectoryNotFoundException dne)
            {
                // Tells the user to set up the default experiment folder and logs the full
                // exception.
                m_resultsStringBuilder.AppendLine(LocalizationManager.SetupDefaultExperimentFolder);
                Logger.Log(dne.ToString());
                m_passed = false;
                TestCompleted(LocalizationManager.FailedToFindDefaultExperimentFolder);
            }
            catch (Exception ex)
            {
                m_resultsStringBuilder.AppendLine(LocalizationManager.UnexpectedErrorOnPermissionCheck);
                Logger.Log(ex.ToString());
                m_passed = false;
                TestCompleted(LocalizationManager.FailedPermissionCheck);
            }

            // Blocks until TestCompleted has signalled, either from the paths above or from Abort
            // on another thread.
            m_waitEntireTestCompleted.WaitOne();
        }

        /// <summary>
        /// The report is built while the event is raised, so the result text must be complete
        /// before this call.
        /// </summary>
        private void TestCompleted(String message)
        {
            if (TestExecutionCompleted != null)
            {
                TestExecutionCompleted(this, new ExecutionCompletedEventArgs(m_passed, message, GenerateReport()));
            }

            // Tell the test runner the entire test is complete
            if (m_waitEntireTestCompleted != null)
            {
                // The null check matters because CleanUp nulls this handle; after cleanup no
                // signal is sent.
                m_waitEntireTestCompleted.Set();
            }
        }

        /// <summary>
        /// Builds a one-element report list from the localized test name, the description and the
        /// accumulated results.
        /// </summary>
        private List<Report> GenerateReport()
        {
            // An aborted test returns no report, so completion carries a null list.
            if (m_isAborted)
            {
                return null;
            }

            // Generate specific report
            string testName = LocalizationManager.PermissionsTest; 
                
            InstrumentQualificationTestReport report = new InstrumentQualificationTestReport();

            // Header reads as the localized specification label and the test name joined by " - ".
            report.Header = String.Format("{0} - {1}", LocalizationManager.TestSpecifications, testName);

            StringBuilder descriptionSb = new StringBuilder();
            descriptionSb.AppendLine(String.Format("{0}: {1}", LocalizationManager.Name, testName));
            descriptionSb.AppendLine(String.Format("{0}: {1}", LocalizationManager.Description, LocalizationManager.PermissionsTestDescription));
            // Appends the status text on its own line beneath the name and description.
            descriptionSb.AppendLine(m_testStatusStringBuilder.ToString());
            report.Description = descriptionSb.ToString();
            report.ResultsHeader = LocalizationManager.TestRunResults;
            report.ResultsContent = m_resultsStringBuilder.ToString();

            return new List<Report> { report };
        }

        /// <summary>
        /// Closes each wait handle once and sets it to null, so a second call does nothing.
        /// </summary>
        public void CleanUp()
        {
            if (m_waitConnected != null)
            {
                m_waitConnected.Close();
                m_waitConnected = null;
            }

            if (m_waitEntireTestCompleted != null)
            {
                m_waitEntireTestCompleted.Close();
                m_waitEntireTestCompleted = null;
            }

            if (m_waitSaveCompleted != null)
            {
                m_waitSaveCompleted.Close();
                m_waitSaveCompleted = null;
            }
        }

        /// <summary>
        /// Holds a file name set by the caller; the test itself neither reads nor assigns it.
        /// </summary>
        public string Filename { get; set; }

        #endregion
    }
}
