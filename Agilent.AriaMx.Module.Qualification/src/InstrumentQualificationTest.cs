namespace Agilent.AriaMx.Module.Qualification
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;
    using Agilent.AriaMx;
    using Agilent.AriaMx.Communication;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Model.Analysis;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.ModelNew.PlateSetup;
    using Agilent.AriaMx.Module.Communication;
    using Agilent.AriaMx.Storage;
    using Agilent.AriaMx.Util;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.ServiceLocation;
    using Telerik.Reporting;
    
    /// <summary>
    ///  This class implements the QUALIFICATION test which check if the instrument can pass the test.
    /// </summary>
    public class InstrumentQualificationTest : ITest, ICleanable, IFilename
    {
        /// <summary>
        /// This is the PC login name.
        /// </summary>
        private const string AGILENT_SUPPORT = "Agilent-Support";

        /// <summary>
        /// It is used to load experiment file with path
        /// </summary>
        private IStorage m_storage;

        /// <summary>
        /// It is used to publish event
        /// </summary>
        private IEventAggregator m_eventAggregator;

        /// <summary>
        /// This the socket for PC and instrument to communicate
        /// </summary>
        private ISocketService m_instSocketService;

        /// <summary>
        /// This field holds flag value whether test passes or fails
        /// </summary>
        private bool? m_passed;

        /// <summary>
        /// This field holds test execution date time
        /// </summary>
        private DateTime m_runDateTime;

        /// <summary>
        /// This field holds test instrument name
        /// </summary>
        private string m_instrumentName;

        /// <summary>
        /// This field holds test instrument serial number
        /// </summary>
        private string m_serialNumber;

        /// <summary>
        /// This field holds test execution results
        /// </summary>
        private StringBuilder m_resultsStringBuilder = new StringBuilder();

        /// <summary>
        /// This field holds test execution test status
        /// </summary>
        private StringBuilder m_testStatusStringBuilder = new StringBuilder();

        /// <summary>
        /// This field holds the file save path to save the run data
        /// </summary>
        private string m_fileSavePath;

        /// <summary>
        /// This field holds the file name to save the run data
        /// </summary>
        private string m_fileName;

        /// <summary>
        /// This field holds experiment model instance
        /// </summary>
        private MultiPlateRunScreenSetModel m_model;

        /// <summary>
        /// This field holds if the test has been aborted
        /// </summary>
        private bool m_isAborted;

        /// <summary>
        /// This field holds the instrument login user name
        /// </summary>
        private string m_user = AGILENT_SUPPORT;

        /// <summary>
        /// This field holds default processID
        /// </summary>
        private string m_processID;

        /// <summary>
        /// This field holds selected instrument information
        /// </summary>
        private InstrumentExplorerEventArgs m_selectedInstrument;

        /// <summary>
        /// this field holds the value progress
        /// </summary>
        private double m_MaxRemainigTime;

        /// <summary>
        /// this field holds the value percentage
        /// </summary>
        private double m_percent = -1;

        /// <summary>
        /// this field holds the selected folder to save QT
        /// </summary>
        private string m_selectedFolder;

        /// <summary>
        /// This field holds file save completed event
        /// </summary>
        private AutoResetEvent m_waitSaveCompleted = new AutoResetEvent(false);

        /// <summary>
        /// This field holds connect event
        /// </summary>
        private AutoResetEvent m_waitConnected = new AutoResetEvent(false);

        /// <summary>
        /// This field holds test completed event
        /// </summary>
        private AutoResetEvent m_waitEntireTestCompleted = new AutoResetEvent(false);

        /// <summary>
        /// This field holds connection status
        /// </summary>
        private bool m_isConnected;

        /// <summary>
        /// This field holds if it is closing
        /// </summary>
        private bool m_isClosing;

         /// <summary>
        /// this field holds the value whether it is resuming
        /// </summary>
        private bool m_isResuming;

        /// <summary>
        /// This field holds if it is sending QT file
        /// </summary>
        private bool m_isSendingConfig;

        /// <summary>
        /// This field handles the resuming
        /// </summary>
        private BackgroundWorker m_resumeWorker = new BackgroundWorker();

        /// <summary>
        /// this field holds the value error Desc if any
        /// </summary>
        private string m_errorDesc = string.Empty;

        /// <summary>
        /// this field holds the firmware version of instrument
        /// </summary>
        private string m_firmwareVersion = string.Empty;

        /// <summary>
        /// Initializes a new instance of the InstrumentQualificationTest class.
        /// </summary>
        public InstrumentQualificationTest()
        {
            m_storage = ServiceLocator.Current.GetInstance<IStorage>();
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            m_instSocketService = InstrumentSocket.GetInstrumentSocket();
        }

        /// <summary>
        /// Gets or sets report filename
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// This event will be raised when test completes.
        /// </summary>
        public event EventHandler<ExecutionCompletedEventArgs> TestExecutionCompleted;

        /// <summary>
        /// This event will be raised when test completes.
        /// </summary>
        public event EventHandler<ProgressUpdatedEventArgs> TestProgressUpdated;

        /// <summary>
        /// This event will be raised when need input from user.
        /// </summary>
        public event EventHandler<InputRequiredEventArgs> TestInputRequired;

        /// <summary>
        /// This event will be raised when run is paused.
        /// </summary>
        public event EventHandler<ProgressPausedEventArgs> TestExecutionPaused;
        
        /// <summary>
        /// Resume test
        /// </summary>
        public void ResumeTest()
        {
            // ResumeTest can be invoked again from a repeated pause prompt. The flag and the
            // IsBusy check keep a second reconnect from starting while one is running, since
            // RunWorkerAsync throws when the worker is busy.
            if (m_isResuming || m_resumeWorker.IsBusy)
            {
                return;
            }

            m_isResuming = true;
            ReportProgress(string.Format(LocalizationManager.GetLocalizedString("InstrumentQualificatonTestReconnecting"), m_selectedInstrument.Name, m_selectedInstrument.IPAddress), m_percent);
            m_resumeWorker.RunWorkerAsync();
        }

        /// <summary>
        /// handle the worker
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">DoWorkEventArgs</param>
        private void m_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            MonitorRun(m_selectedInstrument);
            // The flag is cleared only after MonitorRun returns, whatever it returns. A failed
            // reconnect therefore allows the user to try again.
            m_isResuming = false;
        }

        /// <summary>
        /// This method is used to execute the test.
        /// </summary>
        public void Execute()
        {
            m_selectedInstrument = SelectInstrumentToRun();

            if (m_selectedInstrument == null)
            {
                // If no instrument is chosen, the test ends as aborted with a null result and no
                // report.
                m_isAborted = true;
                m_passed = null;
                TestCompleted(LocalizationManager.GetLocalizedString("InstrumentQualificatinTestAborted"));
                return;
            }

            // The link is assumed to be up from here on, which is why Abort sends an instrument
            // abort rather than finishing locally.
            m_isConnected = true;
            m_passed = true;
            m_instrumentName = m_selectedInstrument.Name;
            m_serialNumber = m_selectedInstrument.SerialNumber;
            ReportProgress(string.Format(LocalizationManager.GetLocalizedString("QualificationTestInstrumentNameSerialNumber"), m_instrumentName, m_serialNumber));
            ReportProgress(string.Format(LocalizationManager.GetLocalizedString("QualificationTestInstrumentUserSuccessfullyLogin"), m_user));

            m_fileSavePath = CreateQualificationTestExperimentFile();
            if (string.IsNullOrEmpty(m_fileSavePath))
            {
                return;
            }

            RunTest(m_fileSavePath);
        }

        /// <summary>
        /// Abort the current running qualification test.
        /// </summary>
        public void Abort()
        {
            //// if in deliver config, no abort
            if (m_isSendingConfig)
            {
                ReportProgress(LocalizationManager.GetLocalizedString("InstrumentQualificatonSendConfigAbort"));
                return;
            }

            m_isAborted = true;
            m_passed = null;
            if (m_isConnected)
            {
                // TestCompleted is raised before the abort request is sent. The report is null
                // because m_isAborted is already set.
                TestCompleted(LocalizationManager.GetLocalizedString("InstrumentQualificatonTestAborting"));
                m_instSocketService.AbortRun(true);
            }
            else
            {
                HandleExperimentAborted(LocalizationManager.GetLocalizedString("QualificationTestAbortedAtPC"));
            }
        }

        /// <summary>
        /// This method is used to create QT experiment file.
        /// </summary>
        /// <returns>Returns file path</returns>
        private string CreateQualificationTestExperimentFile()
        {
            if (TestInputRequired != null)
            {
                TestInputRequired(this, new ReportFolderEventArgs() { TestInstance = this });
            }

            // Filename is expected to have been set by the ReportFolderEventArgs handler above,
            // which runs synchronously. If it is null, GetDirectoryName returns null and
            // Path.Combine throws.
            m_selectedFolder = Path.GetDirectoryName(Filename);

            //// Create QT file
            m_runDateTime = DateTime.Now;
            // This name sets the file path only. It is replaced a few lines below by the localized
            // name that is published and later used for monitoring and download.
            m_fileName = string.Format("{0}_{1}", LocalizationManager.QualificationTestForFTP, m_runDateTime.ToString("ddMMyyyyHHmmss"));
            StringBuilder tempPath = new StringBuilder();
            tempPath.Append(m_fileName);
            tempPath.Append(StorageData.EXPERIMENT_EXT);
            m_fileSavePath = Path.Combine(m_selectedFolder, tempPath.ToString());
            ReportProgress(LocalizationManager.GetLocalizedString("InitializingQualificationTest"));

            //// Create experiment before test
            m_fileName = string.Format("{0}_{1}", LocalizationManager.GetLocalizedString("QualificationTest"), DateTime.Now.ToString("ddMMyyyyHHmmss"));
            if (m_eventAggregator != null)
            {
                m_eventAggregator.GetEvent<CreateQualificationTestExperimentFileEvent>().Publish(new KeyValuePair<string, string>(m_fileName, m_fileSavePath));
            }

            // The experiment file is assumed to be written synchronously by the subscriber to the
            // published event. An empty return tells Execute to stop without raising completion.
            if (File.Exists(m_fileSavePath))
            {
                return m_fileSavePath;
            }

            return string.Empty;
        }

        /// <summary>
        /// This method is used to report progress
        /// </summary>
        /// <param name="message">This is the message to update status bar.</param>
        private void ReportProgress(string message)
        {
            //// update UI with message. used to localize error message
            if (TestProgressUpdated != null)
            {
                TestProgressUpdated(this, new ProgressUpdatedEventArgs(-1, message));
            }
        }

        /// <summary>
        /// This method is used to report progress
        /// </summary>
        /// <param name="message">This is the message to update status bar.</param>
        /// <param name="percent">This is the percent to update UI.</param>
        private void ReportProgress(string message, double percent)
        {
            //// update UI with the progress
            if (TestProgressUpdated != null)
            {
                TestProgressUpdated(this, new ProgressUpdatedEventArgs(percent, message));
            }
        }

        /// <summary>
        /// This method start the test execution
        /// </summary>
        /// <param name="experimentFilePath">This parameter is used to get the file path of the experiment.
        /// It is used as configuration and send to instrument </param>
        private void RunTest(string experimentFilePath)
        {
            InitializeSocket();
            // This flag makes Abort refuse to act and makes a connection drop only mark the test
            // aborted, both for the whole of StartRun.
            m_isSendingConfig = true;

            //// send experiment to instrument and run
            InstrumentState status = StartRun(m_selectedInstrument, experimentFilePath);
            m_isSendingConfig = false;

            //// delete tempery QT after send to instrument 
            if (File.Exists(m_fileSavePath))
            {
                File.Delete(m_fileSavePath);
            }

            switch (status)
            {
                case InstrumentState.Yes:
                    //// update version
                    if (!string.IsNullOrEmpty(m_firmwareVersion))
                    {
                        StringBuilder description = new StringBuilder();
                        description.AppendFormat("{0}: {1}", LocalizationManager.GetLocalizedString("InstrumentName"), m_selectedInstrument.Name);
                        description.AppendLine();
                        description.AppendFormat("{0} {1}", LocalizationManager.GetLocalizedString("SerialNumber"), m_selectedInstrument.SerialNumber);
                        description.AppendLine();
                        description.AppendFormat("{0} {1}", LocalizationManager.GetLocalizedString("FirmwareVersion"), m_firmwareVersion);
                        // This is called without a null check, so a subscriber to
                        // TestInputRequired must be attached by this point.
                        TestInputRequired(this, new UpdateInstrumentDetailsEventArgs() { InstrumentDetails = description.ToString() });
                    }

                    // This blocks the calling thread until TestCompleted or
                    // HandleExperimentCompleted sets the event. Those run from socket callbacks or
                    // from the resume worker, not from this thread. If CleanUp has already closed
                    // the event and set the field to null, this line throws.
                    m_waitEntireTestCompleted.WaitOne();
                    break;
                case InstrumentState.OpticConfigurationMismatch:
                    m_passed = false;
                    m_resultsStringBuilder.Clear();
                    m_testStatusStringBuilder.Clear();
                    m_testStatusStringBuilder.AppendFormat("{0}, {1}", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"), LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    m_resultsStringBuilder.Append(LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"));
                    m_resultsStringBuilder.AppendLine();
                    m_resultsStringBuilder.Append(LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    TestCompleted(LocalizationManager.GetLocalizedString("FailedValidateOpticalModule"));
                    CloseSocket();
                    break;
                case InstrumentState.PlateTypeMismatch:
                case InstrumentState.Error:
                    m_passed = false;
                    m_resultsStringBuilder.Clear();
                    m_testStatusStringBuilder.Clear();
                    m_resultsStringBuilder.Append(LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"));
                    m_resultsStringBuilder.AppendLine();
                    m_resultsStringBuilder.Append(LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    m_testStatusStringBuilder.AppendFormat("{0}, {1}", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"), LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    TestCompleted(LocalizationManager.GetLocalizedString("FailedConnectingToInstrument"));
                    CloseSocket();
                    break;
                default:
                    m_passed = false;
                    // Other failures, such as a failed login, well type or firmware check, end the
                    // test with no message and empty result text.
                    TestCompleted(string.Empty);
                    CloseSocket();
                    break;
            }

        }

        /// <summary>
        /// This method is called when the test is completed
        /// </summary>
        /// <param name="message">This is the message need to be updated on status bar</param>
        private void TestCompleted(string message)
        {
            if (TestExecutionCompleted != null)
            {
                TestExecutionCompleted(this, new ExecutionCompletedEventArgs(m_passed, message, GenerateReport()));
            }

            if (m_waitEntireTestCompleted != null)
            {
                m_waitEntireTestCompleted.Set();
            }

            //// Clean up after test done. E.g. delete the row added in experiment csv file etc
            ReleaseModel();
        }

        /// <summary>
        /// Generates the report to show the quality checks results
        /// </summary>
        private List<Report> GenerateReport()
        {
            // An aborted test produces no report, so consumers of the completion event must accept
            // a null list.
            if (m_isAborted)
            {
                return null;
            }

            string reportName = LocalizationManager.GetLocalizedString("InstrumentQualificationTest");
            InstrumentQualificationTestReport report = new InstrumentQualificationTestReport();
            report.Header = string.Format("{0} - {1}", LocalizationManager.GetLocalizedString("TestSpecifications"), reportName);

            StringBuilder description = new StringBuilder();
            description.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("Name"), reportName));
            description.AppendLine(string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("Description"), LocalizationManager.GetLocalizedString("InstrumentQualificationTestDescription")));
            description.AppendLine(m_testStatusStringBuilder.ToString());
            description.AppendLine(string.Format(LocalizationManager.GetLocalizedString("InstrumentQualificatonTestInstrumentName"), m_instrumentName));
            description.AppendLine(string.Format(LocalizationManager.GetLocalizedString("InstrumentQualificatonTestInstrumentSerialNumber"), m_serialNumber));
            // The run time is always written in en-US form, whatever the UI culture.
            description.AppendLine(string.Format(LocalizationManager.GetLocalizedString("InstrumentQualificationTestRunByUser"), m_user, m_runDateTime.ToString("MM/dd/yyyy hh:mm:ss tt", LocalizationManager.EnUSCulture)));
            report.Description = description.ToString();
            report.ResultsHeader = LocalizationManager.GetLocalizedString("TestRunResults");
            report.ResultsContent = m_resultsStringBuilder.ToString();
            return new List<Report>() { report };
        }

        /// <summary>
        /// Call experiment analysis method to generate the data for VerifyGoodData method
        /// </summary>
        private void StartAnalysis()
        {
            string percentage = string.Empty;
            m_resultsStringBuilder.Clear();
            m_testStatusStringBuilder.Clear();

            GetModel();

            // The plate analysis is rebuilt from the downloaded experiment, which GetModel reloads
            // from m_fileSavePath.
            m_model.AnalysisModel.PlateAnalysis = PlateAnalysisGenerator.GetPlateAnalysis(m_model[0].CurrentProtocolType, m_model);

            // If the plate has data but no well result, or no standard-curve result of the
            // expected type, m_passed keeps the true set by HandleExperimentCompleted and the
            // results text stays empty.
            if (m_model[0].PlateRunInstrumentData.HaveData)
            {
                var allAnalysisResults = m_model.AnalysisModel.PlateAnalysis.AnalysisResults;

                if (allAnalysisResults.ContainsKey(AnalysisResultType.WellAnalysisResult))
                {
                    var wellAnalysisResult = allAnalysisResults[AnalysisResultType.WellAnalysisResult] as Agilent.AriaMx.Model.Analysis.Results.WellAnalysisResult;

                    if (wellAnalysisResult != null)
                    {
                        wellAnalysisResult.ComputeAnalysisResult(false);
                    }

                    // This indexer has no ContainsKey check of its own. It relies on a
                    // standard-curve result being present whenever a well result is present.
                    var stdCurveAnalysisResult = allAnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as Agilent.AriaMx.Model.Analysis.Results.StandardCurveAnalysisResult;

                    if (stdCurveAnalysisResult != null)
                    {
                        stdCurveAnalysisResult.ComputeAnalysisResult();
                        double dAnalysisPCT = stdCurveAnalysisResult.GetDistinctPercentage(0, true);
                        percentage = Math.Round(dAnalysisPCT * 100, 2).ToString();

                        // The test passes when the distinct percentage is at least 0.985. For
                        // example, 0.9849 is shown as 98.49 and fails, while 0.985 is shown as
                        // 98.5 and passes.
                        if (dAnalysisPCT >= 0.985)
                        {
                            m_passed = true;
                            m_resultsStringBuilder.AppendLine(string.Format(LocalizationManager.GetLocalizedString("QualificationTestResultPassed"), percentage));
                            m_testStatusStringBuilder.AppendLine(LocalizationManager.GetLocalizedString("ExecutedPassed"));
                        }
                        else
                        {
                            m_passed = false;
                            m_resultsStringBuilder.AppendLine(string.Format(LocalizationManager.GetLocalizedString("QualificationTestResultFailed"), percentage));
                            m_testStatusStringBuilder.AppendLine(LocalizationManager.GetLocalizedString("ExecutedFailed"));
                        }
                    }
                }
            }
            else
            {
                m_passed = false;
                m_resultsStringBuilder.AppendLine(LocalizationManager.GetLocalizedString("ResultsFileMissing"));
                m_testStatusStringBuilder.AppendLine(LocalizationManager.GetLocalizedString("ExecutedFailed"));
            }

            TestCompleted(m_resultsStringBuilder.ToString());
        }

        /// <summary>
        /// do some Assay Relevant Clean-ups
        /// </summary>
        private void ReleaseModel()
        {
            var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();

            if (experimentService != null)
            {
                if (experimentService.GetUndoRedoManagers(experimentService.SelectedExperimentKey) != null)
                {
                    foreach (KeyValuePair<string, Agilent.AriaMx.UndoRedo.IActionManager> dicActionManager in experimentService.GetUndoRedoManagers(experimentService.SelectedExperimentKey))
                    {
                        dicActionManager.Value.IsChanged = false;
                    }
                }

                experimentService.ClosingExperimentKey = experimentService.SelectedExperimentKey;
            }

            if (m_model != null)
            {
                m_model.Dispose();
                m_model = null;
            }
        }

        /// <summary>
        /// Clean up the created files.
        /// </summary>
        public void CleanUp()
        {
            // The wait handles are closed and set to null. Later Set calls check for null, but the
            // waits do not.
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
        /// get and validate the experiment model
        /// </summary>
        private void GetModel()
        {
            IStorage storage = ServiceLocator.Current.GetInstance<IStorage>();

            //// this is a temp experiment model
            m_model = storage.Load(m_fileSavePath, StorageOption.Experiment, false, false) as MultiPlateRunScreenSetModel;
        }

        /// <summary>
        /// initialize socket to listen instrument event
        /// </summary>
        private void InitializeSocket()
        {
            m_instSocketService.ConnectStatusChanged += new EventHandler<ConnectStatusEventArgs>(InstSocketService_ConnectStatusChanged);
            m_instSocketService.RunCompleteStatusChanged += new EventHandler<RunCompleteEventArgs>(InstSocketService_RunCompleteStatusChanged);
            m_instSocketService.RuntimeStatusChanged += new EventHandler<RuntimeStatusEventArgs>(InstSocketService_RuntimeStatusChanged);
            m_instSocketService.InstrumentSaveCompletedNotification += new EventHandler<InstrumentSaveCompletedEventArgs>(InstSocketService_InstrumentSaveCompletedNotification);
            m_instSocketService.InstrumentErrorNotification += new EventHandler<InstrumentErrorNotificationEventArgs>(InstSocketService_InstrumentErrorNotification);
            m_instSocketService.FirmwareResponse += new EventHandler<FirmwareResponseEventArgs>(InstSocketService_FirmwareResponse);
            m_resumeWorker.DoWork += new DoWorkEventHandler(m_worker_DoWork);
        }

        /// <summary>
        /// close socket
        /// </summary>
        private void CloseSocket()
        {
            // Setting this flag first makes disconnect events raised by this call skip the
            // lost-connection prompt.
            m_isClosing = true;
            m_instSocketService.DisconnectFromSocket(m_selectedInstrument.IPAddress);
            m_instSocketService.ConnectStatusChanged -= new EventHandler<ConnectStatusEventArgs>(InstSocketService_ConnectStatusChanged);
            m_instSocketService.RunCompleteStatusChanged -= new EventHandler<RunCompleteEventArgs>(InstSocketService_RunCompleteStatusChanged);
            m_instSocketService.RuntimeStatusChanged -= new EventHandler<RuntimeStatusEventArgs>(InstSocketService_RuntimeStatusChanged);
            m_instSocketService.InstrumentSaveCompletedNotification -= new EventHandler<InstrumentSaveCompletedEventArgs>(InstSocketService_InstrumentSaveCompletedNotification);
            m_instSocketService.InstrumentErrorNotification -= new EventHandler<InstrumentErrorNotificationEventArgs>(InstSocketService_InstrumentErrorNotification);
            m_instSocketService.FirmwareResponse -= new EventHandler<FirmwareResponseEventArgs>(InstSocketService_FirmwareResponse);
            // The handlers are detached by new delegate instances. This works because delegates to
            // the same method on the same object are equal.
            m_resumeWorker.DoWork -= new DoWorkEventHandler(m_worker_DoWork);
        }

        /// <summary>
        /// send experiment file to instrument to run it
        /// </summary>
        /// <param name="instrument">our instrument information</param>
        /// <param name="experimentFilePath">experiment file path</param>
        /// <returns>check if it run successfully</returns>
        private InstrumentState StartRun(InstrumentExplorerEventArgs instrument, string experimentFilePath)
        {
            InstrumentState result;
            try
            {
                //// cfr login check
                result = InstrumentState.Pending;
                // The current process ID identifies this PC session to the instrument. It is
                // reused for monitoring and for the download after a reconnect.
                m_processID = Process.GetCurrentProcess().Id.ToString();
                result = m_instSocketService.RequestCFRUserLogin(instrument.IPAddress, m_processID, InstrumentUserLevel.IQT, string.Empty);
                if (result != InstrumentState.Yes)
                {
                    ReportProgress(LocalizationManager.GetLocalizedString("InstrumentQualificatonTestLoginFail"));
                    return result;
                }

                //// check if the instrument has the Dye the Qualification Test needs
                DyeConfigurationStatus dyeConfigStatus = m_instSocketService.RequestDyeConfigurationStatus(instrument.IPAddress);
                // ValidateDyeConfiguration also loads m_model from the temporary experiment as a
                // side effect.
                bool isPassed = ValidateDyeConfiguration(dyeConfigStatus);

                if (!isPassed)
                {
                    result = InstrumentState.OpticConfigurationMismatch;
                    return result;
                }

                ////check the format of this instrument.
                result = m_instSocketService.RequestInstrumetWellsType(instrument.IPAddress);
                if (result != InstrumentState.Yes)
                {
                    return result;
                }

                // A successful request is followed by a FirmwareResponse event, which fills
                // m_firmwareVersion for the instrument-details update in RunTest.
                result = m_instSocketService.RequestFirmware(instrument.IPAddress, Convert.ToUInt16(instrument.PortNumber));
                if (result != InstrumentState.Yes)
                {
                    return result;
                }

                //// start monitoring
                result = m_instSocketService.CaptureMonitorRelease(true, true, false, instrument.IPAddress);

                if (result == InstrumentState.Yes)
                {
                    //// send configuration
                    result = m_instSocketService.SendConfiguration(instrument.IPAddress, "0", PlateBlockType.Block_96Wells, experimentFilePath, AssayStartType.Immediately);
                    if (result == InstrumentState.Yes)
                    {
                        ReportProgress(LocalizationManager.GetLocalizedString("QualificationTestFinishedConfigureAtInstrument"));
                    }
                    else
                    {
                        ReportProgress(LocalizationManager.GetLocalizedString("InstrumentQualificatonSendConfigFail"));
                        return result;
                    }
                }
                else
                {
                    ReportProgress(LocalizationManager.GetLocalizedString("InstrumentQualificatonSendConfigFail"));
                    return result;
                }

                result = InstrumentState.Yes;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                // After any exception the shared socket service's active connection is cleared.
                m_instSocketService.ActiveInstrumentConnection = "0.0.0.0";
                result = InstrumentState.Error;
            }

            return result;
        }

        /// <summary>
        /// monitor the run in case the lose connection between PC and instrument
        /// </summary>
        /// <param name="instrument">our instrument information</param>
        /// <returns>check if it run successfully</returns>
        private InstrumentState MonitorRun(InstrumentExplorerEventArgs instrument)
        {
            InstrumentState result;
            try
            {
                result = InstrumentState.Pending;
                if (!m_isConnected)
                {
                    result = m_instSocketService.ConnectToSocket(m_selectedInstrument.IPAddress, Convert.ToUInt16(m_selectedInstrument.PortNumber), true);
                    // ConnectToSocket only starts the attempt. The connect handler sets this event
                    // when the connected notification for this instrument arrives, and if none
                    // comes within 5 s the reconnect is reported as failed.
                    if (!m_waitConnected.WaitOne(5000, false))
                    {
                        ReportProgress(LocalizationManager.GetLocalizedString("InstrumentQualificatonTestReconnectFail"), m_percent);
                        return InstrumentState.Pending;
                    }
                }

                // There is a fixed one-second pause after the link is restored before the login
                // request is sent again.
                Thread.Sleep(1000);

                //// cfr login
                m_processID = Process.GetCurrentProcess().Id.ToString();
                result = m_instSocketService.RequestCFRUserLogin(instrument.IPAddress, m_processID, InstrumentUserLevel.IQT, string.Empty);
                if (result != InstrumentState.Yes)
                {
                    return result;
                }

                //// start monitoring
                result = m_instSocketService.MonitorIQT(instrument.IPAddress, m_fileName + StorageData.EXPERIMENT_EXT, m_processID);
                switch (result)
                {
                    case InstrumentState.ExperimentCompleted:
                        TestExecutionPaused(this, new ProgressPausedEventArgs(null, false));
                        HandleExperimentCompleted();
                        break;
                    case InstrumentState.Yes:
                        ReportProgress(LocalizationManager.GetLocalizedString("InstrumentQualificatoRemonitorSuccess"), m_percent);
                        TestExecutionPaused(this, new ProgressPausedEventArgs(null, false));
                        break;
                    case InstrumentState.ExperimentFileNotExists:
                        HandleExperimentAborted(LocalizationManager.GetLocalizedString("InstrumentQualificatonOverwritten"));
                        break;
                    default:
                        ReportProgress(LocalizationManager.GetLocalizedString("InstrumentQualificatonTestReconnectFail"));
                        break;
                }

                // Any outcome of MonitorIQT that does not throw is reported to the caller as OK.
                // Only an exception becomes MonitoringError.
                result = InstrumentState.Yes;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                m_instSocketService.ActiveInstrumentConnection = "0.0.0.0";
                result = InstrumentState.Error;
            }

            return result;
        }

        /// <summary>
        /// query from user to select the instrument to run the test
        /// </summary>
        /// <returns>selected instrument</returns>
        private InstrumentExplorerEventArgs SelectInstrumentToRun()
        {
            if (m_isAborted)
            {
                TestCompleted(LocalizationManager.GetLocalizedString("InstrumentQualificatinTestAborted"));
                return null;
            }

            //// Prompt user to select the instrument
            if (TestInputRequired != null)
            {
                InstrumentExplorerEventArgs eventArgs = new InstrumentExplorerEventArgs(InstrumentExplorerMode.OperationalTest);
                this.TestInputRequired(this, eventArgs);

                if (!string.IsNullOrEmpty(eventArgs.IPAddress))
                {
                    return eventArgs;
                }
            }

            return null;
        }

        /// <summary>
        /// check if the selected instrument has the video and excitation dye necessary for the Qualification test
        /// </summary>
        /// <param name="dyeConfigStatus">dye configuration returned from instrument</param>
        /// <returns>return true if the instrument has the Dye. Otherwise return false.</returns>
        private bool ValidateDyeConfiguration(DyeConfigurationStatus dyeConfigStatus)
        {
            //// 1. load the experiment model
            GetModel();

            if (m_model == null)
            {
                return false;
            }

            List<int> lstDyeRequiredIndex = new List<int>();

            //// 3. get the dye required for the experiment
            foreach (IPlateProtocolWell well in m_model[0].PlateSetupScreenModel.PlateProtocol)
            {
                if (well.WellType != null && well.OpticalPathList.OpticalPathCount > 0)
                {
                    for (int i = 0; i < well.OpticalPathList.OpticalPathCount; i++)
                    {
                        if (!string.IsNullOrEmpty(well.OpticalPathList[i].AssignedDyeName) && !lstDyeRequiredIndex.Contains(i))
                        {
                            lstDyeRequiredIndex.Add(i);
                        }
                    }

                    if (lstDyeRequiredIndex.Count == m_model[0].PlateSetupScreenModel.PlateProtocol.OpticalPathCount)
                    {
                        break;
                    }
                }
            }

            //// 5. compare if the dyes required can be found on the instrument, and return the result
            var opticalPathList = m_model[0].PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
            for (var i = 0; i < opticalPathList.Count; i++)
            {
                // The check fails only when a path that is used has a filter module the instrument
                // does not report. Paths that are not used are never checked.
                if (lstDyeRequiredIndex.Contains(i) &&
                    !dyeConfigStatus.Dyes.Contains((int)opticalPathList[i].FilterSet.ModuleNumber))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// download QT from instrument after verified PC could not monitor the run
        /// </summary>
        /// <param name="ipAddress">instrument IP address</param>
        /// <param name="username">login user name</param>
        /// <param name="savePath">Save full path</param>
        /// <param name="filename">iqt file name</param>
        /// <returns>return saving file status</returns>
        private InstrumentState DownloadIQTFromInstrument(string ipAddress, string username, string savePath, string filename)
        {
            //// we need filelocation directory
            FileInfo fileInfo = new FileInfo(savePath);

            //// wait for file save completed
            if (m_waitSaveCompleted.WaitOne(100000, false))
            {
                return m_instSocketService.DownloadIQTFromInstrument(ipAddress, username, fileInfo.DirectoryName + "\\", filename);
            }

            return InstrumentState.DownloadFileNotExists;
        }

        /// <summary>
        /// handle experiment complete status.
        /// </summary>
        private void HandleExperimentCompleted()
        {
            // The process ID is passed as the user name because it is the identity given at the
            // CFR login.
            InstrumentState ret = DownloadIQTFromInstrument(m_selectedInstrument.IPAddress, m_processID, m_fileSavePath, m_fileName);

            if (ret == InstrumentState.Yes)
            {
                m_passed = true;
                ReportProgress(string.Format(LocalizationManager.GetLocalizedString("FinishedRunningQualificationTest"), m_fileName, m_fileSavePath));
                StartAnalysis();
            }
            else
            {
                m_passed = false;
                m_testStatusStringBuilder.Clear();
                m_resultsStringBuilder.Clear();
                m_testStatusStringBuilder.AppendFormat("{0}, {1}", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"), LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"));
                m_resultsStringBuilder.AppendLine();
                m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                TestCompleted(LocalizationManager.GetLocalizedString("InstrumentQualificatonFailtoDownload"));
            }

            // TestCompleted has already set this event on both branches above. Setting it again
            // does no harm on an auto-reset event.
            if (m_waitEntireTestCompleted != null)
            {
                m_waitEntireTestCompleted.Set();
            }

            CloseSocket();
        }

        /// <summary>
        /// handle experiment abort
        /// </summary>
        /// <param name="msg">abort message</param>
        private void HandleExperimentAborted(string msg)
        {
            m_passed = false;
            CloseSocket();
            TestExecutionPaused(this, new ProgressPausedEventArgs(null, false));
            TestCompleted(msg);
        }

        /// <summary>
        /// this funtion is hitted when runtime status changes
        /// </summary>
        /// <param name="sender">the socket event</param>
        /// <param name="e">RuntimeStatus eventargs</param>
        private void InstSocketService_RuntimeStatusChanged(object sender, RuntimeStatusEventArgs e)
        {
            if (m_isClosing)
            {
                return;
            }

            switch (e.RuntimeStatus.ExperimentStatus.CurrentExperimentRunStatus)
            {
                case ExperimentRunStatus.RunInProgress:
                    //// first progress message
                    if (m_MaxRemainigTime == 0)
                    {
                        m_MaxRemainigTime = e.RuntimeStatus.RemainingRunTime;
                    }

                    // Progress is the share of the first reported remaining time that has elapsed:
                    // a first value of 3600 s and a current value of 900 s give (3600 - 900) /
                    // 3600 * 100 = 75. If the first value is 0, every later event finds the
                    // maximum still 0 and takes it again, and the division by zero yields NaN
                    // rather than throwing, because these are doubles.
                    m_percent = ((m_MaxRemainigTime - e.RuntimeStatus.RemainingRunTime) / m_MaxRemainigTime) * 100;
                    ReportProgress(string.Empty, m_percent);
                    break;
                case ExperimentRunStatus.PreRunWaiting:
                    //// first progress message
                    if (m_MaxRemainigTime == 0)
                    {
                        m_MaxRemainigTime = e.RuntimeStatus.RemainingRunTime;
                        ReportProgress(LocalizationManager.GetLocalizedString("StartQualificationTestAtInstrument"));
                    }

                    // This is the same percentage as in the in-progress case. It is normally 0
                    // while the start wait still reports the full remaining time.
                    m_percent = ((m_MaxRemainigTime - e.RuntimeStatus.RemainingRunTime) / m_MaxRemainigTime) * 100;
                    ReportProgress(string.Empty, m_percent);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// handle run complete status
        /// </summary>
        /// <param name="sender">Instrument socket</param>
        /// <param name="e">RunCompleteEventArgs</param>
        private void InstSocketService_RunCompleteStatusChanged(object sender, RunCompleteEventArgs e)
        {
            m_testStatusStringBuilder.Clear();
            m_resultsStringBuilder.Clear();

            switch (e.Status)
            {
                case InstrumentState.ExperimentCompleted:
                    HandleExperimentCompleted();
                    break;
                case InstrumentState.ExperimentAbortedFromInstrument:
                    m_passed = false;
                    m_testStatusStringBuilder.AppendFormat("{0}, {1}", 
                        LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"), 
                        LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"));
                    m_resultsStringBuilder.AppendLine();
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    TestCompleted(LocalizationManager.GetLocalizedString("QualificationTestAbortedAtInstrument"));
                    CloseSocket();
                    break;
                case InstrumentState.ExperimentAbortedFromPC:
                    m_passed = false;
                    m_testStatusStringBuilder.Append(LocalizationManager.GetLocalizedString("ExecutedFailed"));
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"));
                    m_resultsStringBuilder.AppendLine();
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    TestCompleted(LocalizationManager.GetLocalizedString("QualificationTestAbortedAtPC"));
                    CloseSocket();
                    break;
                case InstrumentState.ExperimentCancelPrimeFromPC:
                case InstrumentState.ExperimentCancelPrimeFromInstrument:
                    // A cancel is reported like an abort: the pass flag is null and, because
                    // m_isAborted is set, GenerateReport returns no report.
                    m_passed = null;
                    m_isAborted = true;
                    m_testStatusStringBuilder.AppendFormat("{0}, {1}", 
                        LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"), 
                        LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"));
                    m_resultsStringBuilder.AppendLine();
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    TestCompleted(LocalizationManager.GetLocalizedString("QualificationTestCancelByUser"));
                    CloseSocket();
                    break;
                case InstrumentState.ExperimentStopByError:
                    m_passed = false;
                    m_testStatusStringBuilder.Append(LocalizationManager.GetLocalizedString("ExecutedFailed"));
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("InstrumentQualificationResultUnableToExecute"));
                    m_resultsStringBuilder.AppendLine();
                    m_resultsStringBuilder.AppendFormat("{0}.", LocalizationManager.GetLocalizedString("QualificationUIResultFailed"));
                    TestCompleted(string.Format(LocalizationManager.GetLocalizedString("ErrorDetectedAtInstrument"), m_errorDesc));
                    CloseSocket();
                    break;
                // Statuses not listed here leave the result text cleared but the test still open.
                default:
                    break;
            }
        }

        /// <summary>
        /// update socket connection if it is successful or lost
        /// </summary>
        /// <param name="sender">Instrument socket</param>
        /// <param name="e">ConnectStatusEventArgs</param>
        private void InstSocketService_ConnectStatusChanged(object sender, ConnectStatusEventArgs e)
        {
            // The socket service is shared, so connect events for other instruments are ignored.
            // This handler can only be attached after Execute has set the selected instrument.
            if (e.ServerIPAddress != m_selectedInstrument.IPAddress)
            {
                return;
            }

            if (e.Connected)
            {
                m_isConnected = true;
                m_waitConnected.Set();
            }
            else
            {
                // A drop while the configuration is being sent only marks the test as aborted. The
                // pending StartRun call reports its own failure, and RunTest then finishes the
                // test, so no pause prompt is raised here.
                if (m_isSendingConfig)
                {
                    m_isAborted = true;
                    m_passed = null;
                    m_isConnected = false;
                    return;
                }

                // Drops caused by this class closing the link, or that arrive during a resume
                // attempt, must not raise a second pause prompt. Otherwise the lost connection is
                // reported and the user is offered ResumeTest to reconnect.
                if (!m_isClosing && !m_isResuming)
                {
                    m_isConnected = false;
                    ReportProgress(LocalizationManager.GetLocalizedString("QualificationTestLostConnection"), m_percent);
                    if (TestExecutionPaused != null)
                    {
                        TestExecutionPaused(this, new ProgressPausedEventArgs(ResumeTest, true));
                    }
                }
            }
        }

        /// <summary>
        /// when instrument complete the save file
        /// </summary>
        /// <param name="sender">Instrument socket</param>
        /// <param name="e">InstrumentSaveCompletedEventArgs</param>
        private void InstSocketService_InstrumentSaveCompletedNotification(object sender, InstrumentSaveCompletedEventArgs e)
        {
            m_waitSaveCompleted.Set();
        }

        /// <summary>
        /// handle error notification from the instrument
        /// </summary>
        /// <param name="sender">Instrument socket</param>
        /// <param name="e">InstrumentErrorNotificationEventArgs</param>
        private void InstSocketService_InstrumentErrorNotification(object sender, InstrumentErrorNotificationEventArgs e)
        {
            // Setting this flag stops the progress handler. The codes are gathered so that the
            // ErrorDetected or ThermalCriticalError completion message can show them as
            // "code:description," pairs.
            m_isClosing = true;

            for (int i = 0; i < e.EquipmentErrorList.Count; i++)
            {
                // Descriptions are appended and never cleared, so errors from earlier
                // notifications stay in the text.
                m_errorDesc += string.Format("{0}:{1},", e.EquipmentErrorList[i].ErrorCode, InstrumentErrorHelper.GetDescription(e.EquipmentErrorList[i].ErrorCode));
            }

            m_passed = false;
        }

        /// <summary>
        /// this is instrument firmware version
        /// </summary>
        /// <param name="sender">service</param>
        /// <param name="e">event args</param>
        private void InstSocketService_FirmwareResponse(object sender, FirmwareResponseEventArgs e)
        {
            m_firmwareVersion = string.Format("{0}.{1}.{2}.{3}", e.MajorVersion, e.MinorVersion, e.YearMonth, e.DayRev);
        }
    }
}
