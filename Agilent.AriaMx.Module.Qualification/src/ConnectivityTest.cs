/*
 * Runs a connectivity qualification test against one instrument the user picks, then reports pass,
 * fail or abort with a report through TestExecutionCompleted. Execute asks for an instrument
 * through TestInputRequired, and RunTest subscribes to the socket's error and firmware events
 * before StartRun. StartRun requests the firmware version, checks it, and uses the firmware build
 * to choose FTP or TCP. It then makes ten user-list requests, one capture call and ten uploads of
 * a generated file, stopping at the first failure. Every exit from StartRun raises completion,
 * which also signals the wait handle RunTest blocks on; CleanUp closes the wait handles
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Reflection;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Telerik.Reporting;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;

using Agilent.AriaMx.Module.Communication;


namespace Agilent.AriaMx.Module.Qualification
{
    public class ConnectivityTest : ITest, ICleanable, IFilename
    {

        #region Private Data Member

        private IStorage m_storage;
        private IEventAggregator m_eventAggregator;
        private ISocketService m_instSocketService;
        /// <summary>
        /// Gathers one line per test step; GenerateReport uses it as the report's results content.
        /// Nothing here clears it, so a second Execute on the same instance appends to the earlier
        /// lines.
        /// </summary>
        private StringBuilder m_resultsStringBuilder = new StringBuilder();
        /// <summary>
        /// Tri-state outcome: null means aborted, false means failed, true means passed so far. The
        /// socket error handler can also set it to false while a run is in progress.
        /// </summary>
        private bool? m_passed;
        private DateTime m_runDateTime;
        private AutoResetEvent m_waitConnected = new AutoResetEvent(false);
		/// <summary>
		/// TestCompleted sets this and RunTest waits on it. An AutoResetEvent stays signaled until
		/// a wait consumes it, so RunTest's wait returns even when completion was raised before the
		/// wait began.
		/// </summary>
		private AutoResetEvent m_waitEntireTestCompleted = new AutoResetEvent(false);
		private AutoResetEvent m_waitSaveCompleted = new AutoResetEvent(false);
		private string m_instrumentName;
		private string m_serialNumber;
		private bool m_isAborted;
		private StringBuilder m_testStatusStringBuilder = new StringBuilder();
		private InstrumentExplorerEventArgs m_selectedInstrument;
		private BackgroundWorker m_resumeWorker = new BackgroundWorker();
		private string m_errorDesc = String.Empty;
		private string m_firmwareVersion = String.Empty;
		private System.Version m_fwVer;

		#endregion
		
		#region Constructors

		public ConnectivityTest()
        {
			// Storage and the event aggregator come from the Prism service locator, and the socket
			// service comes from InstrumentSocket.GetInstrumentSocket.
			m_storage = ServiceLocator.Current.GetInstance<IStorage>();
			m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            m_instSocketService = InstrumentSocket.GetInstrumentSocket();
        }

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs a connectivity test.
		/// </summary>
		public void Execute()
		{
			// SelectInstrumentToRun returns null when no instrument with an IP address was chosen.
			// That case is handled as an abort, so GenerateReport sees m_isAborted and passes a
			// null report list.
			m_selectedInstrument = SelectInstrumentToRun();

			if(m_selectedInstrument == null)
			{
				m_isAborted = true;
				m_passed = null;
				TestCompleted(LocalizationManager.ConnectivityTestAborted);
				return;
			}

			// Starts the run as passed; each failed step and each instrument error notification
			// later sets this to false.
			m_passed = true;
			m_instrumentName = m_selectedInstrument.Name;
			m_serialNumber = m_selectedInstrument.SerialNumber;
			ReportProgress(String.Format(LocalizationManager.QualificationTestInstrumentNameSerialNumber, m_instrumentName, m_serialNumber));
			RunTest();
		}

		/// <summary>
		/// Aborts the currently running test
		/// </summary>
		public void Abort()
		{

		}

		#endregion
		private void ReportProgress(string message)
		{
			if(TestProgressUpdated != null)
			{
				// A percent of -1 goes with progress messages that carry no percentage.
				TestProgressUpdated(this, new ProgressUpdatedEventArgs(-1, message));
			}
		}

		private void ReportProgress(string message, double percent)
		{
			if(TestProgressUpdated != null)
			{
				TestProgressUpdated(this, new ProgressUpdatedEventArgs(percent, message));
			}
		}

		private void RunTest()
		{
			// Subscribes the firmware handler before StartRun because StartRun reads
			// m_firmwareVersion and m_fwVer right after RequestFirmware.
			InitializeSocket();
			Agilent.AriaMx.Communication.InstrumentState instStatus = StartRun(m_selectedInstrument);

			// StartRun has already raised completion at this point, so the instrument details are
			// sent after the result. This only happens when a firmware response was received.
			if(!String.IsNullOrEmpty(m_firmwareVersion))
			{
				StringBuilder currentInstInfoStringBuilder = new StringBuilder();
				currentInstInfoStringBuilder.AppendFormat("{0}: {1}", LocalizationManager.InstrumentName, m_selectedInstrument.Name);
				currentInstInfoStringBuilder.AppendLine();
				currentInstInfoStringBuilder.AppendFormat("{0} {1}", LocalizationManager.SerialNumber, m_selectedInstrument.SerialNumber);
				currentInstInfoStringBuilder.AppendLine();
				currentInstInfoStringBuilder.AppendFormat("{0} {1}", LocalizationManager.FirmwareVersion, m_firmwareVersion);

				InputRequiredEventArgs inputArgs = new UpdateInstrumentDetailsEventArgs() { InstrumentDetails = currentInstInfoStringBuilder.ToString() };
				TestInputRequired(this, inputArgs);
			}

			// StartRun calls TestCompleted on every return and in its catch block, so the handle
			// is normally signaled already and this wait returns at once.
			m_waitEntireTestCompleted.WaitOne();
		}

		private void TestCompleted(string message)
		{
			if(TestExecutionCompleted != null)
			{
				// GenerateReport runs at completion time, so the report reflects the results lines
				// and m_passed as they stand at that moment.
				TestExecutionCompleted(this, new ExecutionCompletedEventArgs(m_passed, message, GenerateReport()));
			}

			// CleanUp sets the handle to null; this check lets a completion after CleanUp skip the
			// signal without throwing.
			if(m_waitEntireTestCompleted != null)
			{
				m_waitEntireTestCompleted.Set();
			}
		}

		private List<Report> GenerateReport()
		{
			// Check if the test was aborted by the user. If so, return null
			if(m_isAborted) return null;

			// Get the Test Name and Description
			string testName = LocalizationManager.ConnectivityTest;
			
			InstrumentQualificationTestReport testReport = new InstrumentQualificationTestReport();
			testReport.Header =  string.Format("{0} - {1}", LocalizationManager.TestSpecifications, testName);

			StringBuilder testSummaryStringBuilder = new StringBuilder();
			testSummaryStringBuilder.AppendLine(string.Format("{0}: {1}", LocalizationManager.Name, testName));
			testSummaryStringBuilder.AppendLine(string.Format("{0}: {1}", LocalizationManager.Description, LocalizationManager.ConnectivityTestDescription));
			testSummaryStringBuilder.AppendLine(m_testStatusStringBuilder.ToString());
			testSummaryStringBuilder.AppendLine(string.Format(LocalizationManager.InstrumentQualificatonTestInstrumentName, m_instrumentName));
			testSummaryStringBuilder.AppendLine(string.Format(LocalizationManager.InstrumentQualificatonTestInstrumentSerialNumber, m_serialNumber));
			// The run time uses a fixed en-US 12-hour format, for example 03/07/2024 02:05:09 PM,
			// whatever the UI culture is. The user is the current Windows identity.
			testSummaryStringBuilder.AppendLine(string.Format(LocalizationManager.InstrumentQualificationTestRunByUser, WindowsIdentity.GetCurrent().Name, m_runDateTime.ToString("MM/dd/yyyy hh:mm:ss tt", LocalizationManager.EnUSCulture)));
			testReport.Description = testSummaryStringBuilder.ToString();

			testReport.ResultsHeader = LocalizationManager.GetLocalizedString("TestRunResults");
			testReport.ResultsContent = m_resultsStringBuilder.ToString();

			return new List<Report> { testReport };
		}

		/// <summary>
		/// Closes and nulls each wait handle. The null checks make repeated calls harmless.
		/// </summary>
		public void CleanUp()
		{
			if(m_waitConnected != null)
			{
				m_waitConnected.Close();
				m_waitConnected = null;
			}

			if(m_waitEntireTestCompleted != null)
			{
				m_waitEntireTestCompleted.Close();
				m_waitEntireTestCompleted = null;
			}

			if(m_waitSaveCompleted != null)
			{
				m_waitSaveCompleted.Close();
				m_waitSaveCompleted = null;
			}
		}

        private void InitializeSocket()
        {
            // These subscriptions are added on every run and removed in CloseSocket. Without that
            // removal, a later run on the same socket service would call each handler more than
            // once.
            m_instSocketService.InstrumentErrorNotification += InstSocketService_InstrumentErrorNotification;
            m_instSocketService.FirmwareResponse +=  InstSocketService_FirmwareResponse;
        }

        private void CloseSocket()
        {
            m_instSocketService.DisconnectFromSocket(m_selectedInstrument.IPAddress);
            m_instSocketService.InstrumentErrorNotification -= InstSocketService_InstrumentErrorNotification;
            m_instSocketService.FirmwareResponse -= InstSocketService_FirmwareResponse;
        }

        /// <summary>
        /// Any exception inside the try, including an OverflowException from a port outside 0 to
        /// 65535 or a null m_fwVer when no firmware response arrived, ends up in the catch block.
        /// There the test is marked failed and TimedOut is returned. The finally block always
        /// disconnects and unsubscribes, after TestCompleted has already run.
        /// </summary>
        private InstrumentState StartRun(InstrumentExplorerEventArgs instrument)
        {
            try
            {
                m_runDateTime = System.DateTime.Now;
                InstrumentState instStatus = InstrumentState.Error;
                List<UserInfo> instUserList = new List<UserInfo>();
                instStatus = m_instSocketService.RequestFirmware(instrument.IPAddress, Convert.ToUInt16(instrument.PortNumber));
                string fileNamePath = string.Empty;

                // Only InstrumentState.Yes counts as success; any other state fails the test with
                // the firmware-request message.
                if(instStatus != InstrumentState.Yes)
                {
                    m_passed = false;
                    m_resultsStringBuilder.AppendLine(LocalizationManager.RequestFirmwareVersionUnsuccessful);
                    TestCompleted(LocalizationManager.RequestFirmwareVersionUnsuccessful);
                    return InstrumentState.Error;
                }

                // m_firmwareVersion was filled by the firmware handler during RequestFirmware. If
                // no response came, the empty string is recorded here.
                m_resultsStringBuilder.AppendLine(String.Format(LocalizationManager.ConnectivityTestFirmwareVersion, m_firmwareVersion));
                ReportProgress(LocalizationManager.RequestFirmwareVersionSuccessful);

                //verify we are at least tolerant of the firmware version
                if(m_fwVer.Build < ApplicationConfigurations.CompatibleFirmwareVersion)
                {
                    m_passed = false;
                    m_resultsStringBuilder.AppendLine(LocalizationManager.FirmwareVersionNotCompatibleWithSoftwareVersion);
                    TestCompleted(LocalizationManager.FirmwareVersionNotCompatibleWithSoftwareVersion);
                    return InstrumentState.Error;
                }

                //determine which version of the communication protocol it supports. 
                if(m_fwVer.Build < m_instSocketService.TCPFirmwareVersion)//if this is true use FTP
                {
                    // The user-list request is repeated ten times. One failed or empty list ends
                    // the test, so a pass records ten success lines.
                    for(int i = 0; i < 10; i++)
                    {
                        instStatus = m_instSocketService.RequestInstrumentUserListFTP(instrument.IPAddress, out instUserList);

                        if(instStatus != InstrumentState.Yes || instUserList.Count == 0)
                        {
                            m_passed = false;
                            m_resultsStringBuilder.AppendLine(LocalizationManager.RequestFTPFailed);
                            TestCompleted(LocalizationManager.RequestFTPFailed);
                            return InstrumentState.Error;
                        }
                        // Leaves false as false and turns null or true into true. For example, an
                        // error notification received during an earlier step still makes the final
                        // result false.
                        m_passed = m_passed != false;
                        m_resultsStringBuilder.AppendLine(LocalizationManager.RequestFTPSuccessful);
                    }

                    // A failed capture is reported with the upload-failure message.
                    instStatus = m_instSocketService.CaptureMonitorRelease(true, true, false, instrument.IPAddress);

                    if(instStatus != InstrumentState.Yes)
                    {
                        m_passed = false;
                        m_resultsStringBuilder.AppendLine(LocalizationManager.RequestFTPFailedUpload);
                        TestCompleted(LocalizationManager.RequestFTPFailedUpload);
                        return InstrumentState.Error;
                    }

                    //create the file to be used for the upload and the download test
                    fileNamePath = GenerateFile();

                    for(int i = 0; i < 10; i++)
                    {
                        // An empty path means GenerateFile failed and has already raised
                        // completion itself. This branch raises it a second time with the
                        // upload-failure message, while the results line names the file-generation
                        // failure.
                        if(!String.IsNullOrEmpty(fileNamePath))
                        {
                            instStatus = m_instSocketService.RequestUploadFTP(instrument.IPAddress, fileNamePath, "Guest");
                        }
                        else
                        {
                            m_passed = false;
                            m_resultsStringBuilder.AppendLine(LocalizationManager.FailedToGenerateFile);
                            TestCompleted(LocalizationManager.RequestFTPFailedUpload);
                            return InstrumentState.Error;
                        }

                        if(instStatus != InstrumentState.Yes)
                        {
                            m_passed = false;
                            m_resultsStringBuilder.AppendLine(LocalizationManager.RequestFTPFailedUpload);
                            TestCompleted(LocalizationManager.RequestFTPFailedUpload);
                            return InstrumentState.Error;
                        }

                        m_passed = m_passed != false;
                        m_resultsStringBuilder.AppendLine(LocalizationManager.RequestFTPSuccessfulUpload);
                    }
                    TestCompleted(LocalizationManager.RequestFTPSuccessful);
                    // The caller ignores this value; only m_passed and the results lines carry the
                    // outcome.
                    return InstrumentState.Yes;//dumby return value
                }

                //else use TCP
                for(int i = 0; i < 10; i++)
                {
                    instStatus = m_instSocketService.RequestInstrumentUserListTCP(instrument.IPAddress, out instUserList);

                    if(instStatus != InstrumentState.Yes || instUserList.Count == 0)
                    {
                        m_passed = false;
                        m_resultsStringBuilder.AppendLine(LocalizationManager.RequestTCPFailed);
                        TestCompleted(LocalizationManager.RequestTCPFailed);
                        return InstrumentState.Error;
                    }
                    m_passed = m_passed != false;
                    m_resultsStringBuilder.AppendLine(LocalizationManager.RequestTCPSuccessful);
                }

                instStatus = m_instSocketService.CaptureMonitorRelease(true, true, false, instrument.IPAddress);

                if(instStatus != InstrumentState.Yes)
                {
                    m_passed = false;
                    m_resultsStringBuilder.AppendLine(LocalizationManager.RequestTCPFailedUpload);
                    TestCompleted(LocalizationManager.RequestTCPFailedUpload);
                    return InstrumentState.Error;
                }

                //create the file to be used for the upload and the download test
                fileNamePath = GenerateFile();

                for(int i = 0; i < 10; i++)
                {
                    if(!String.IsNullOrEmpty(fileNamePath))
                    {
                        instStatus = m_instSocketService.RequestUploadTCP(instrument.IPAddress, fileNamePath, "Guest");
                    }
                    else
                    {
                        m_passed = false;
                        m_resultsStringBuilder.AppendLine(LocalizationManager.FailedToGenerateFile);
                        TestCompleted(LocalizationManager.RequestTCPFailedUpload);
                        return InstrumentState.Error;
                    }

                    if(instStatus != InstrumentState.Yes)
                    {
                        m_passed = false;
                        m_resultsStringBuilder.AppendLine(LocalizationManager.RequestTCPFailedUpload);
                        TestCompleted(LocalizationManager.RequestTCPFailedUpload);
                        return InstrumentState.Error;
                    }

                    m_passed = m_passed != false;
                    m_resultsStringBuilder.AppendLine(LocalizationManager.RequestTCPSuccessfulUpload);
                }

                TestCompleted(LocalizationManager.RequestTCPSuccessful);
                return InstrumentState.Yes;//dumby return value
            }
            catch(Exception e)
            {
                Logger.Log(e);
                // Sets the active connection to this fixed address before reporting the exception
                // message as the completion message.
                m_instSocketService.ActiveInstrumentConnection = "0.0.0.0";
                m_passed = false;
                TestCompleted(e.Message);
                return InstrumentState.TimedOut;
            }
            finally
            {
                CloseSocket();
            }
        }

		private InstrumentExplorerEventArgs SelectInstrumentToRun()
		{
			// m_isAborted is never reset. Once it is set, later calls end here and raise
			// completion, and Execute then raises completion a second time with the same message.
			if(m_isAborted)
			{
				TestCompleted(LocalizationManager.ConnectivityTestAborted);
				return null;
			}

			if(TestInputRequired != null)
			{
				// The subscriber fills the args in place. A selection counts only when IPAddress
				// is non-empty, and with no subscriber the result is always null.
				InstrumentExplorerEventArgs args = new InstrumentExplorerEventArgs(InstrumentExplorerMode.OperationalTest);
				TestInputRequired(this, args);
				if(!String.IsNullOrEmpty(args.IPAddress))
					return args;
			}

			return null;
		}
		
        #region Instrument Socket
        /// <summary>
        /// Method to handle any Error message received from the instrument
        /// </summary>
        /// <param name="sender">Socket Instance</param>
        /// <param name="e">Error Notification event arguments</param>
        private void InstSocketService_InstrumentErrorNotification(object sender, InstrumentErrorNotificationEventArgs e)
        {
            if (e != null)
            {
                StringBuilder errorList = new StringBuilder();
                // Builds one "code:description," line per reported error. The text goes to
                // m_errorDesc, and the run is marked failed whatever the error codes are.
                for (int i=0;i<e.EquipmentErrorList.Count;i++)
                {

                    errorList.AppendLine(String.Format("{0}:{1},", e.EquipmentErrorList[i].ErrorCode,InstrumentErrorHelper.GetDescription(e.EquipmentErrorList[i].ErrorCode)));
                }
                m_errorDesc = errorList.ToString();
                m_passed = false;
                errorList = null;
            }
            else
            {
                // A null notification also fails the run, and the message is logged.
                m_errorDesc = "Error notification recieved is null";
                Logger.Log(m_errorDesc);
                m_passed = false;
            }
        }
        
        /// <summary>
        /// Method to handle message received to get the instrument firmware version
        /// </summary>
        /// <param name="sender">Socket Instance</param>
        /// <param name="e">Firmware Response event arguments</param>
        private void InstSocketService_FirmwareResponse(object sender, FirmwareResponseEventArgs e)
        {
            if (e != null)
			{
				// Keeps the dotted display string and a parsed Version with the same four parts.
				// The string shows the fields as received, while int.Parse throws on any field
				// that is not numeric.
				m_firmwareVersion = String.Format("{0}.{1}.{2}.{3}", e.MajorVersion, e.MinorVersion,e.YearMonth,e.DayRev);
                m_fwVer = new Version(int.Parse(e.MajorVersion), int.Parse(e.MinorVersion), int.Parse(e.YearMonth), int.Parse(e.DayRev));
            }
            else
            {
                m_errorDesc = "Response recieved is null";
                Logger.Log(m_errorDesc);
                m_passed = false;
            }
        }

		#endregion
		#region Events

		public event EventHandler<ExecutionCompletedEventArgs> TestExecutionCompleted;

		public event EventHandler<ProgressUpdatedEventArgs> TestProgressUpdated;

		public event EventHandler<InputRequiredEventArgs> TestInputRequired;

		public event EventHandler<ProgressPausedEventArgs> TestExecutionPaused;

		#endregion

		#region IFilename member

		public string Filename { get; set; }

		#endregion IFilename member
		
		#region auxillary file creation methods

		/// <summary>
        /// This method generats a file that is used to upload to the instrument
        /// </summary>
        private string GenerateFile()
        {
            // The process id in the folder name keeps concurrent application instances from
            // sharing one file. Within one process, each call overwrites the same temp.txt.
            string processID = Process.GetCurrentProcess().Id.ToString();
            string tempPath = System.IO.Path.GetTempPath() + @"Agilent AriaMx\TempFiles\" + processID;
            string fileNamePath = tempPath + "\\" + "temp.txt";
            try
            {
                // The folder is not created here. If it is missing, the constructor throws
                // DirectoryNotFoundException, which derives from IOException and is handled by the
                // catch below.
                using(StreamWriter sw = new StreamWriter(fileNamePath))
                {
                    // The loop bound is inclusive, so it makes 4097 writes of 8 characters each,
                    // which is 32,776 characters.
                    for(int i = 0; i <= 4096; i++)
                    {
                        sw.Write("12345678");
                    }
                }
            }
            catch(System.IO.IOException)
            {
                // Raises completion here, then returns an empty path so the caller's empty-path
                // check ends the run.
                TestCompleted("Failed to generate file");
                fileNamePath = string.Empty;
            }
            return fileNamePath;
        }

		#endregion
	}

}
