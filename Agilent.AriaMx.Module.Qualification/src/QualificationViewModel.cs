/*
 * Drives the qualification tab. It loads one list of qualification tests per qualification type
 * from an embedded XML resource, lets the user pick a type through three mutually exclusive radio
 * properties and tick individual tests, and runs the ticked tests through an imported TestManager.
 * One Start/Stop command covers start, stop and reset, and which one it does follows the
 * IsReset/IsRunning state: reset, then running, then finished until reset again. TestManager
 * events feed the status text, progress, input dialogs and the final result. On completion the
 * returned Telerik reports are bound into one PDF on a BackgroundWorker and written to
 * ReportFileName, with a retry through UI-thread dialogs if writing fails. Dialogs are reached
 * only through delegate properties set by the view, so each helper does nothing, or returns null
 * or false, when its delegate is unset.
 */
namespace Agilent.AriaMx.Module.Qualification
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Linq;
    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.Module.Login;
    using Agilent.AriaMx.Storage;
    using Agilent.AriaMx.Util;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Win32;
    using Telerik.Reporting;

    /// <summary>
    /// Provides the overall binding logic and code for the "Qualification" tab items of the AriaMx
    /// UI which includes actions for the various Qualification tests.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class QualificationViewModel : NotificationObject
    {
        #region Constants

        /// <summary>
        /// Name of the embedded resource read by LoadTestDetails. It is looked up as the assembly
        /// name, then ".Resources.", then this file name.
        /// </summary>
        private const string TESTSXML_FILENAME = "Tests.xml";
        private const string REPORT_FILENAME_PREFIX = "Qualification";

        /* XML Format */
        private const string ELEMENT_NAME__QUALIFICATION_DETAILS = "QualificationDetails";
        /// <summary>
        /// The constants below describe the test XML. A QualificationDetails root holds
        /// QualificationType children, each with a Type attribute (one of the three values below)
        /// and a show-login attribute. Each of those contains Test elements, or TestBatch elements
        /// that carry a ClassName attribute and hold Test elements of their own. The child elements
        /// of each Test are named by the TEST__ constants.
        /// </summary>
        private const string ELEMENT_NAME__QUALIFICATION_TYPE = "QualificationType";
        private const string ATTRIBUTE_NAME__QUALIFICATION_TYPE__TYPE = "Type";
        private const string ATTRIBUTE_NAME__QUALIFICATION_TYPE__SHOW_LOGIN = "ShowAgilentLogin";
        private const string ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__IQ = "IQ";
        private const string ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__OQ = "OQ";
        private const string ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__PQ = "PQ";
        private const string ELEMENT_NAME__TEST = "Test";
        private const string ELEMENT_NAME__TEST__ID = "Id";
        private const string ELEMENT_NAME__TEST__CLASS_NAME = "ClassName";
        private const string ELEMENT_NAME__TEST__DISPLAY_NAME = "DisplayName";
        private const string ELEMENT_NAME__TEST__IS_INSTRUMENT_TEST = "IsInstrumentTest";
        private const string ELEMENT_NAME__TEST__DESCRIPTION = "Description";
        private const string ELEMENT_NAME__TEST__ESTIMATED_TIME = "EstimatedTime";
        private const string ELEMENT_NAME__TEST__ORDER_NO = "OrderNo";
        private const string ELEMENT_NAME__TEST__INPUT_TYPE = "InputType";
        private const string ELEMENT_NAME__TEST_BATCH = "TestBatch";
        private const string ATTRIBUTE_NAME__TEST_BATCH__CLASS_NAME = "ClassName";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Localized suffix appended to the rounded percentage in UpdatePercentCompletedString.
        /// </summary>
        private string m_percentageCompletedString = LocalizationManager.QualificationUIPercentCompleted;

        /// <summary>
        /// Path the current run's report is written to. ReportFileName exposes it, and assignments
        /// made from outside UpdateReportFileName are also copied into the per-type user names
        /// below.
        /// </summary>
        private string m_reportFileName;
        /// <summary>
        /// Last file name set while each qualification type was selected. Null means none yet, and
        /// UpdateReportFileName then generates a timestamped name instead.
        /// </summary>
        private string m_userReportFileNameIq;
        private string m_userReportFileNameOq;
        private string m_userReportFileNamePq;
        /// <summary>
        /// Path the PDF was actually written to by SaveReport, or null when the user abandoned the
        /// save. OnOpenReport opens this path, and RunWorkerCompleted uses it to tell success from
        /// cancellation.
        /// </summary>
        private string m_savedReportFileName;
        /// <summary>
        /// Set while UpdateReportFileName assigns ReportFileName, so the setter does not record a
        /// restored or generated name as the user's own choice.
        /// </summary>
        private bool m_updatingReportFileName;

        /// <summary>
        /// Radio state for the three qualification types. The setters answer a request for false by
        /// restoring true, and choosing one type gives the other two the negated value.
        /// </summary>
        private bool? m_isIqChecked;
        private bool? m_isOqChecked;
        private bool? m_isPqChecked;
        /// <summary>
        /// Tri-state select-all flag: true when every listed test is checked, false when none is,
        /// and null when the checks are mixed.
        /// </summary>
        private bool? m_isAllSelected;
        /// <summary>
        /// Re-entrancy guards. The first keeps IsAllSelected from pushing a recomputed value back
        /// onto the tests. The second keeps each test's change from recomputing IsAllSelected while
        /// all tests are being set at once.
        /// </summary>
        private bool m_isUpdatingAllSelected;
        private bool m_isUpdatingAllTestsIsChecked;

        /// <summary>
        /// Sum of the EstimatedTime values of the checked tests, in seconds.
        /// </summary>
        private int m_estimatedTime;
        private string m_estimatedTimeString;
        private Visibility m_estimatedTimeVisibility;

        /// <summary>
        /// The list bound to the view. It refers to one of the three per-type lists below rather
        /// than to a copy, so ticking a test changes that type's own list.
        /// </summary>
        private ObservableCollection<TestDetails> m_testDetails;
        private ObservableCollection<TestDetails> m_testDetailsIq;
        private ObservableCollection<TestDetails> m_testDetailsOq;
        private ObservableCollection<TestDetails> m_testDetailsPq;
        private TestDetails m_selectedTest;
        /// <summary>
        /// The IsRunning and IsReset setters clear each other, so both are never true together.
        /// When both are false a run has finished, and the Start/Stop button acts as Reset.
        /// </summary>
        private bool m_isRunning;
        private bool m_isReset;
        private bool m_isGeneratingReport;
        private bool m_isCheckEnabled;
        private string m_startStopString;
        private bool m_isStartStopEnabled;

        private Visibility m_instrumentNameVisibility;
        private Visibility m_resumeVisibility;
        private string m_status;

        private Visibility m_progressAreaVisibility;
        private double m_percentCompleted;
        private string m_percentCompletedString;

        private Visibility m_resultAreaVisibility;
        private string m_resultString;
        private bool m_isOpenReportEnabled;

        /// <summary>
        /// Per-type flags read from the XML. When a flag is false, selecting that type skips the
        /// login dialog.
        /// </summary>
        private bool m_showLoginIq;
        private bool m_showLoginOq;
        private bool m_showLoginPq;

        private TestManager m_testManager;
        /// <summary>
        /// Result of the last run, taken from ActionCompleted: true means passed, false means
        /// failed, and null is shown as aborted.
        /// </summary>
        private bool? m_testResult;
        /// <summary>
        /// Resume callback handed over by ProgressPaused and invoked by ResumeCommand.
        /// </summary>
        private Action m_resumeTest;
        /// <summary>
        /// Instrument text received through UpdateInstrumentDetailsEventArgs. It is printed on the
        /// cover page of OQ and PQ reports.
        /// </summary>
        private string m_instrumentDetails;
        /// <summary>
        /// When true, TrySaveFile uses FileMode.Create and OnStart skips the overwrite question.
        /// When false, an existing file makes the save fail and prompt the user. OnReset clears it.
        /// </summary>
        private bool m_canOverwriteReportFile;

        /// <summary>
        /// Renders and saves the PDF off the UI thread. It is created once in InitializeFields and
        /// reused for every run.
        /// </summary>
        private BackgroundWorker m_backgroundReportGenerator;

        #endregion Fields

        #region Public properties

        /// <summary>
        /// Gets or sets the file name that shall be used to save the qualification report.
        /// </summary>
        public string ReportFileName
        {
            get
            {
                return m_reportFileName;
            }
            set
            {
                // Assigning the path already held counts as consent to overwrite. This happens
                // when a dialog writes back the same file, or when UpdateReportFileName restores
                // an unchanged user name.
                if (value == m_reportFileName)
                {
                    m_canOverwriteReportFile = true;
                }

                m_reportFileName = value;
                RaisePropertyChanged("ReportFileName");

                // Only changes made from outside UpdateReportFileName are remembered as the user's
                // name for the current type.
                if (!m_updatingReportFileName)
                {
                    UpdateUserReportFileName();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the installation qualification (IQ) is checked.
        /// </summary>
        public bool? IsIqChecked
        {
            get
            {
                return m_isIqChecked;
            }
            set
            {
                if (value == m_isIqChecked)
                {
                    return;
                }

                // Selecting a type may require a login. If ShowLoginDialog returns false, the
                // stored value and the other two types are left as they were.
                if (value == true)
                {
                    if (!ShowLoginDialog(QualificationType.InstallationQualification))
                    {
                        return;
                    }
                }
                else if (value == false)
                {
                    // A radio button cannot be cleared directly. A request for false is answered
                    // by keeping true and raising the change so the control re-reads it. A type
                    // only becomes false when another type is chosen.
                    m_isIqChecked = true;
                    RaisePropertyChanged("IsIqChecked");
                    return;
                }

                // Need to change the selection of the other radio buttons
                m_isIqChecked = value;
                // The other two types get the negated value, so true here makes them false.
                m_isPqChecked = !value;
                m_isOqChecked = !value;

                RaisePropertyChanged("IsIqChecked");

                // Switching type swaps the bound test list, then refreshes the totals, the
                // select-all state and the report file name for the new type.
                UpdateTestDetails();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the operational qualification (OQ) is checked.
        /// </summary>
        public bool? IsOqChecked
        {
            get
            {
                return m_isOqChecked;
            }
            set
            {
                if (value == m_isOqChecked)
                {
                    return;
                }

                // Same rule as IsIqChecked: switching to operational qualification may need a
                // successful login first.
                if (value == true)
                {
                    if (!ShowLoginDialog(QualificationType.OperationalQualification))
                    {
                        return;
                    }
                }
                else if (value == false)
                {
                    m_isOqChecked = true;
                    RaisePropertyChanged("IsOqChecked");
                    return;
                }

                // Need to change the selection of the other radio buttons
                m_isPqChecked = !value;
                m_isIqChecked = !value;
                m_isOqChecked = value;

                RaisePropertyChanged("IsOqChecked");

                UpdateTestDetails();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the performance qualification (PQ) is checked.
        /// </summary>
        public bool? IsPqChecked
        {
            get
            {
                return m_isPqChecked;
            }
            set
            {
                if (value == m_isPqChecked)
                {
                    return;
                }

                // Same rule as IsIqChecked, applied to the performance qualification login flag.
                if (value == true)
                {
                    if (!ShowLoginDialog(QualificationType.PerformanceQualification))
                    {
                        return;
                    }
                }
                else if (value == false)
                {
                    m_isPqChecked = true;
                    RaisePropertyChanged("IsPqChecked");
                    return;
                }

                // Need to change the selection of the other radio buttons
                m_isPqChecked = value;
                m_isOqChecked = !value;
                m_isIqChecked = !value;

                RaisePropertyChanged("IsPqChecked");

                UpdateTestDetails();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all tests are checked.
        /// </summary>
        public bool? IsAllSelected
        {
            get
            {
                return m_isAllSelected;
            }
            set
            {
                if (value == m_isAllSelected)
                {
                    return;
                }

                m_isAllSelected = value;
                RaisePropertyChanged("IsAllSelected");

                // A value computed by UpdateIsAllSelected must not be written back to the tests.
                // Only a change from outside reaches every test.
                if (!m_isUpdatingAllSelected)
                {
                    UpdateAllTestsCheckedStatus();
                }
            }
        }

        /// <summary>
        /// Gets or sets the estimated time in seconds for the selected tests.
        /// </summary>
        public int EstimatedTime
        {
            get
            {
                return m_estimatedTime;
            }
            set
            {
                if (value == m_estimatedTime)
                {
                    return;
                }

                m_estimatedTime = value;
                // The display string is refreshed before notification, so listeners of
                // EstimatedTime already see the matching text.
                UpdateEstimatedTimeString();
                RaisePropertyChanged("EstimatedTime");
            }
        }

        /// <summary>
        /// Gets or sets the display string of the estimated time.
        /// </summary>
        public string EstimatedTimeString
        {
            get
            {
                return m_estimatedTimeString;
            }
            set
            {
                if (value == m_estimatedTimeString)
                {
                    return;
                }

                m_estimatedTimeString = value;
                RaisePropertyChanged("EstimatedTimeString");
            }
        }

        /// <summary>
        /// Gets or sets the Estimated Time visibility.
        /// </summary>
        public Visibility EstimatedTimeVisibility
        {
            get
            {
                return m_estimatedTimeVisibility;
            }
            set
            {
                if (value == m_estimatedTimeVisibility)
                {
                    return;
                }

                m_estimatedTimeVisibility = value;
                RaisePropertyChanged("EstimatedTimeVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the test details list.
        /// </summary>
        public ObservableCollection<TestDetails> TestDetails
        {
            get
            {
                return m_testDetails;
            }
            set
            {
                if (value == m_testDetails)
                {
                    return;
                }

                m_testDetails = value;
                RaisePropertyChanged("TestDetails");
            }
        }

        /// <summary>
        /// Gets or sets the TestDetails object which is currently selected.
        /// </summary>
        public TestDetails SelectedTest
        {
            get
            {
                return m_selectedTest;
            }
            set
            {
                if (value == m_selectedTest)
                {
                    return;
                }

                m_selectedTest = value;
                RaisePropertyChanged("SelectedTest");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the test is running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return m_isRunning;
            }
            set
            {
                if (value == m_isRunning)
                {
                    return;
                }

                m_isRunning = value;
                RaisePropertyChanged("IsRunning");

                // Starting a run leaves the reset state. The IsReset setter does the reverse, and
                // the equality checks stop the two setters from calling each other endlessly.
                if (value)
                {
                    IsReset = false;
                }

                // Each state change recomputes the button label, whether the button is enabled,
                // which of the result and progress areas is visible, whether checkboxes can be
                // used, and whether the estimate is shown.
                UpdateStartStopString();
                UpdateIsStartStopEnabled();
                UpdateResultAndProgressAreaVisibility();
                UpdateIsCheckEnabled();
                UpdateEstimatedTimeVisibility();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view is in the reset state (page refreshed).
        /// </summary>
        public bool IsReset
        {
            get
            {
                return m_isReset;
            }
            set
            {
                if (value == m_isReset)
                {
                    return;
                }

                m_isReset = value;
                RaisePropertyChanged("IsReset");

                // Entering the reset state ends any running state.
                if (value)
                {
                    IsRunning = false;
                }

                UpdateStartStopString();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the report is being generated.
        /// </summary>
        public bool IsGeneratingReport
        {
            get
            {
                return m_isGeneratingReport;
            }
            set
            {
                if (value == m_isGeneratingReport)
                {
                    return;
                }

                m_isGeneratingReport = value;
                RaisePropertyChanged("IsGeneratingReport");

                // While the PDF is being built, UpdateIsStartStopEnabled disables the Start/Stop
                // button.
                UpdateStartStopString();
                UpdateIsStartStopEnabled();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the test checkbox is enabled.
        /// </summary>
        public bool IsCheckEnabled
        {
            get
            {
                return m_isCheckEnabled;
            }
            set
            {
                if (value == m_isCheckEnabled)
                {
                    return;
                }

                m_isCheckEnabled = value;
                RaisePropertyChanged("IsCheckEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the Start/Stop Button string.
        /// </summary>
        public string StartStopString
        {
            get
            {
                return m_startStopString;
            }
            set
            {
                if (value == m_startStopString)
                {
                    return;
                }

                m_startStopString = value;
                RaisePropertyChanged("StartStopString");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Start/Stop button is enabled.
        /// </summary>
        public bool IsStartStopEnabled
        {
            get
            {
                return m_isStartStopEnabled;
            }
            set
            {
                if (value == m_isStartStopEnabled)
                {
                    return;
                }

                m_isStartStopEnabled = value;
                RaisePropertyChanged("IsStartStopEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the instrument name visibility.
        /// </summary>
        public Visibility InstrumentNameVisibility
        {
            get
            {
                return m_instrumentNameVisibility;
            }
            set
            {
                if (value == m_instrumentNameVisibility)
                {
                    return;
                }

                m_instrumentNameVisibility = value;
                RaisePropertyChanged("InstrumentNameVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the Resume button visibility.
        /// </summary>
        public Visibility ResumeVisibility
        {
            get
            {
                return m_resumeVisibility;
            }
            set
            {
                if (value == m_resumeVisibility)
                {
                    return;
                }

                m_resumeVisibility = value;
                RaisePropertyChanged("ResumeVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the run status.
        /// </summary>
        public string Status
        {
            get
            {
                return m_status;
            }
            set
            {
                // There is no equality check here. UpdateStatus appends to this text, and OnReset
                // clears it to an empty string.
                m_status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Gets or sets result area visibility.
        /// </summary>
        public Visibility ResultAreaVisibility
        {
            get
            {
                return m_resultAreaVisibility;
            }
            set
            {
                if (value == m_resultAreaVisibility)
                {
                    return;
                }

                m_resultAreaVisibility = value;
                RaisePropertyChanged("ResultAreaVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the test result string.
        /// </summary>
        public string ResultString
        {
            get
            {
                return m_resultString;
            }
            set
            {
                if (value == m_resultString)
                {
                    return;
                }

                m_resultString = value;
                RaisePropertyChanged("ResultString");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the report open is enabled.
        /// </summary>
        public bool IsOpenReportEnabled
        {
            get
            {
                return m_isOpenReportEnabled;
            }
            set
            {
                if (value == m_isOpenReportEnabled)
                {
                    return;
                }

                m_isOpenReportEnabled = value;
                RaisePropertyChanged("IsOpenReportEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the progress area visibility.
        /// </summary>
        public Visibility ProgressAreaVisibility
        {
            get
            {
                return m_progressAreaVisibility;
            }
            set
            {
                if (value == m_progressAreaVisibility)
                {
                    return;
                }

                m_progressAreaVisibility = value;
                RaisePropertyChanged("ProgressAreaVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the percentage of test completed.
        /// </summary>
        public double PercentCompleted
        {
            get
            {
                return m_percentCompleted;
            }
            set
            {
                if (value == m_percentCompleted)
                {
                    return;
                }

                m_percentCompleted = value;
                // Example: 42.7 becomes "43" followed by the localized suffix.
                UpdatePercentCompletedString();
                RaisePropertyChanged("PercentCompleted");
            }
        }

        /// <summary>
        /// Gets or sets the string representing the percentage of test completed.
        /// </summary>
        public string PercentCompletedString
        {
            get
            {
                return m_percentCompletedString;
            }
            set
            {
                if (value == m_percentCompletedString)
                {
                    return;
                }

                m_percentCompletedString = value;
                RaisePropertyChanged("PercentCompletedString");
            }
        }

        /// <summary>
        /// Gets or sets the command executed to start or stop the qualification tests.
        /// </summary>
        public ICommand StartStopCommand { get; set; }

        /// <summary>
        /// Gets or sets the command executed to save the report.
        /// </summary>
        public ICommand SaveReportCommand { get; set; }

        /// <summary>
        /// Gets or sets the command executed to resume the test.
        /// </summary>
        public ICommand ResumeCommand { get; set; }

        /// <summary>
        /// Gets or sets the action executed to show the file save dialog for report file name.
        /// </summary>
        public Action ShowFileSaveDialogForReportFileNameAction { get; set; }

        /// <summary>
        /// Gets or sets the action executed to show error message.
        /// </summary>
        public Action<string> ShowErrorMessageAction { get; set; }

        /// <summary>
        /// Gets or sets the function executed to show message.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }

        /// <summary>
        /// Gets or sets the function executed to show input dialog.
        /// </summary>
        public Action<Window> ShowInputDialogAction { get; set; }

        /// <summary>
        /// Gets or sets the function executed to show file dialog.
        /// </summary>
        public Func<string> ShowFileDialogAction { get; set; }

        /// <summary>
        /// Gets or sets the function executed to show login dialog.
        /// </summary>
        public Func<object, bool> ShowLoginFunc { get; set; }

        #endregion Public properties

        #region Imported properties

        /// <summary>
        /// Gets or sets the test manager.
        /// </summary>
        [Import]
        private TestManager TestManager
        {
            get
            {
                return m_testManager;
            }
            set
            {
                if (value == m_testManager)
                {
                    return;
                }

                // Handlers are attached whenever a new manager is assigned, and Dispose detaches
                // them. MEF sets property imports after the constructor has run, so the
                // constructor and the methods it calls do not touch TestManager.
                m_testManager = value;
                TestManager.ActionCompleted += TestManager_ActionCompleted;
                TestManager.StatusUpdated += TestManager_StatusUpdated;
                TestManager.ProgressUpdated += TestManager_ProgressUpdated;
                TestManager.InputRequired += TestManager_InputRequired;
                TestManager.ProgressPaused += TestManager_ProgressPaused;
            }
        }

        [Import]
        private IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Cast to IExtendedExperimentService in GenerateCoverPage to read the current user name in
        /// compliance mode.
        /// </summary>
        [Import]
        private IExperimentService ExperimentService { get; set; }

        /// <summary>
        /// Used by TestManager_InputRequired to let the user pick an instrument. The selected
        /// values are then copied back into the event arguments.
        /// </summary>
        [Import]
        private IInstrumentExplorerDialog InstrumentExplorerDialog { get; set; }

        #endregion Imported properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the QualificationViewModel class.
        /// </summary>
        public QualificationViewModel()
        {
            // InitializeFields selects IQ, and UpdateTestDetails relies on that to bind the IQ
            // list. LoadTestDetails must run before UpdateTestDetails, because the follow-up
            // methods iterate the bound list.
            InitializeFields();
            InitializeCommands();
            LoadTestDetails();

            // The fields were set directly, without the setters and their side effects. These
            // calls bring every derived display property into line with the initial reset state.
            UpdateTestDetails();
            UpdateEstimatedTimeString();
            UpdateStartStopString();
            UpdateResultAndProgressAreaVisibility();
            UpdateIsCheckEnabled();
            UpdateResultString();
            UpdateEstimatedTimeVisibility();
        }

        #endregion Constructors

        #region Initialization

        /// <summary>
        /// Initializes the fields.
        /// </summary>
        private void InitializeFields()
        {
            // IQ is the default type, and the view starts in the reset state with the instrument
            // name and Resume button hidden.
            m_isIqChecked = true;
            m_isOqChecked = false;
            m_isPqChecked = false;

            m_isReset = true;
            m_isRunning = false;
            m_instrumentNameVisibility = Visibility.Hidden;
            m_resumeVisibility = Visibility.Hidden;

            InitializeBackgroundReportGenerator();

            // With IQ selected and no user name stored yet, this generates a timestamped IQ file
            // name.
            UpdateReportFileName();
        }

        /// <summary>
        /// Initialize the commands.
        /// </summary>
        private void InitializeCommands()
        {
            StartStopCommand = new DelegateCommand(OnStartStopTest);
            ResumeCommand = new DelegateCommand(OnResumeTest);
            // SaveReportCommand opens the PDF that was already saved; it does not save anything.
            SaveReportCommand = new DelegateCommand(OnOpenReport);
        }

        /// <summary>
        /// Initializes the background report generator.
        /// </summary>
        private void InitializeBackgroundReportGenerator()
        {
            m_backgroundReportGenerator = new BackgroundWorker();
            m_backgroundReportGenerator.WorkerReportsProgress = true;
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised through the
            // synchronization context captured when RunWorkerAsync is called, so it reaches the UI
            // thread when the worker is started from there.
            m_backgroundReportGenerator.DoWork += BackgroundReportGenerator_DoWork;
            m_backgroundReportGenerator.RunWorkerCompleted += BackgroundReportGenerator_RunWorkerCompleted;
        }

        /// <summary>
        /// Loads the qualification tests from xml file for all qualification types.
        /// </summary>
        private void LoadTestDetails()
        {
            try
            {
                string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                string resourcePath = assemblyName + ".Resources." + TESTSXML_FILENAME;
                XDocument xDocument;

                // GetManifestResourceStream returns null when no resource has that name, and that
                // case is turned into an exception here.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                {
                    if (stream == null)
                    {
                        throw new Exception("Resource not found.");
                    }

                    // The text is decoded as UTF-16 (Encoding.Unicode). A byte order mark in the
                    // stream still wins, because this StreamReader constructor detects byte order
                    // marks.
                    using (var reader = new StreamReader(stream, Encoding.Unicode))
                    {
                        xDocument = XDocument.Load(reader);
                    }
                }

                XElement qualificationDetailsRootElement = xDocument.Element(ELEMENT_NAME__QUALIFICATION_DETAILS);

                if (qualificationDetailsRootElement == null)
                {
                    string message = "\"" + ELEMENT_NAME__QUALIFICATION_DETAILS + "\" Root Element not found.";
                    throw new Exception(message);
                }

                // Iterate for each test element
                foreach (XElement element in qualificationDetailsRootElement.Elements())
                {
                    // Only QualificationType children are read; any other element under the root
                    // is ignored. A type that appears twice replaces the list loaded for it
                    // earlier.
                    if (element.Name == ELEMENT_NAME__QUALIFICATION_TYPE)
                    {
                        ParseQualificationTypeElement(element);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged, including a missing resource, malformed XML or a bad
                // attribute. Lists not yet loaded stay null, and types parsed before the failure
                // keep their lists.
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Parses the qualification type element and loads the appropriate tests.
        /// </summary>
        /// <param name="element">
        /// The qualification type element.
        /// </param>
        private void ParseQualificationTypeElement(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Get the type of qualification
            XAttribute typeAttribute = element.Attribute(ATTRIBUTE_NAME__QUALIFICATION_TYPE__TYPE);

            if (typeAttribute == null)
            {
                throw new Exception("Type attribute not found.");
            }

            string typeAttributeValue = typeAttribute.Value;

            // Type must match one of the three values exactly, case included.
            if (typeAttributeValue != ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__IQ &&
                typeAttributeValue != ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__OQ &&
                typeAttributeValue != ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__PQ)
            {
                throw new Exception("Type attribute has invalid value.");
            }

            switch (typeAttributeValue)
            {
                case ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__IQ:
                    m_testDetailsIq = ParseAndLoadTests(element);
                    // A show-login value that does not parse as a boolean leaves the flag false,
                    // because TryParse writes false on failure. No login is then asked for that
                    // type.
                    bool.TryParse(element.Attribute(ATTRIBUTE_NAME__QUALIFICATION_TYPE__SHOW_LOGIN).Value, out m_showLoginIq);
                    break;

                case ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__OQ:
                    m_testDetailsOq = ParseAndLoadTests(element);
                    bool.TryParse(element.Attribute(ATTRIBUTE_NAME__QUALIFICATION_TYPE__SHOW_LOGIN).Value, out m_showLoginOq);
                    break;

                case ATTRIBUTE_VALUE__QUALIFICATION_TYPE__TYPE__PQ:
                    m_testDetailsPq = ParseAndLoadTests(element);
                    bool.TryParse(element.Attribute(ATTRIBUTE_NAME__QUALIFICATION_TYPE__SHOW_LOGIN).Value, out m_showLoginPq);
                    break;

                default:
                    throw new Exception("Unusual control flow encountered.");
            }
        }

        /// <summary>
        /// Parses and loads the test details for the specified parent element.
        /// </summary>
        /// <param name="containerElement">
        /// The container element which has the test as its child element.
        /// </param>
        /// <returns>
        /// The loaded test details.
        /// </returns>
        private ObservableCollection<TestDetails> ParseAndLoadTests(XElement containerElement)
        {
            // Tests are added in document order, and OrderNo is only stored, not used for sorting.
            ObservableCollection<TestDetails> testDetails = new ObservableCollection<TestDetails>();

            // Iterate for each test element
            foreach (XElement element in containerElement.Elements())
            {
                if (element.Name == ELEMENT_NAME__TEST)
                {
                    // These defaults survive only when the matching child element is absent. A
                    // child that is present but cannot be parsed gives 0, false or the enum's zero
                    // value instead, because TryParse overwrites its out argument on failure.
                    string id = null;
                    string className = null;
                    string displayName = null;
                    bool isInstrumentTest = false;
                    string description = null;
                    int estimatedTime = -1;
                    int orderNo = -1;
                    TestInputType requiresInput = TestInputType.NotRequired;

                    // Iterate for each element in the test details
                    foreach (XElement subElement in element.Elements())
                    {
                        // Unknown child elements are ignored, and a repeated child overwrites the
                        // earlier value.
                        if (subElement.Name == ELEMENT_NAME__TEST__ID)
                        {
                            id = CleanValue(subElement.Value);
                        }
                        else if (subElement.Name == ELEMENT_NAME__TEST__CLASS_NAME)
                        {
                            className = CleanValue(subElement.Value);
                        }
                        else if (subElement.Name == ELEMENT_NAME__TEST__DISPLAY_NAME)
                        {
                            displayName = CleanValue(subElement.Value);
                        }
                        else if (subElement.Name == ELEMENT_NAME__TEST__IS_INSTRUMENT_TEST)
                        {
                            bool.TryParse(CleanValue(subElement.Value), out isInstrumentTest);
                        }
                        else if (subElement.Name == ELEMENT_NAME__TEST__DESCRIPTION)
                        {
                            description = CleanValue(subElement.Value);
                        }
                        else if (subElement.Name == ELEMENT_NAME__TEST__ESTIMATED_TIME)
                        {
                            int.TryParse(CleanValue(subElement.Value), out estimatedTime);
                        }
                        else if (subElement.Name == ELEMENT_NAME__TEST__ORDER_NO)
                        {
                            int.TryParse(CleanValue(subElement.Value), out orderNo);
                        }
                        else if (subElement.Name == ELEMENT_NAME__TEST__INPUT_TYPE)
                        {
                            // Enum.TryParse here is case-sensitive and also accepts numeric
                            // strings.
                            Enum.TryParse(CleanValue(subElement.Value), out requiresInput);
                        }
                    }

                    // Every loaded test starts ticked with Selected status. BatchClassName stays
                    // null unless the caller finds the test inside a TestBatch.
                    TestDetails test = new TestDetails
                    {
                        Id = id,
                        ClassName = className,
                        BatchClassName = null,
                        DisplayName = displayName,
                        IsInstrumentTest = isInstrumentTest,
                        Description = description,
                        EstimatedTime = estimatedTime,
                        OrderNo = orderNo,
                        RequiresInput = requiresInput,
                        Status = TestStatus.Selected,
                        IsChecked = true
                    };

                    // The handler keeps the totals, the Start/Stop state and the select-all box in
                    // step with every checkbox change.
                    test.PropertyChanged += Test_PropertyChanged;
                    testDetails.Add(test);
                }
                else if (element.Name == ELEMENT_NAME__TEST_BATCH)
                {
                    // Get the batch class name
                    XAttribute classNameAttribute = element.Attribute(ATTRIBUTE_NAME__TEST_BATCH__CLASS_NAME);

                    // A TestBatch without a ClassName aborts the whole load, which LoadTestDetails
                    // then only logs.
                    if (classNameAttribute == null)
                    {
                        throw new Exception("ClassName attribute not found.");
                    }

                    string testBatchClassName = classNameAttribute.Value;

                    // Batches are parsed recursively, and their tests are flattened into this list
                    // in document order. With nested batches, the outermost batch's ClassName is
                    // written last, so that is the one each test keeps.
                    ObservableCollection<TestDetails> testDetailsFromBatch = ParseAndLoadTests(element);
                    foreach (TestDetails testDetailInBatch in testDetailsFromBatch)
                    {
                        testDetailInBatch.BatchClassName = testBatchClassName;
                        testDetails.Add(testDetailInBatch);
                    }
                }
            }

            return testDetails;
        }

        /// <summary>
        /// Cleans a string from an XML file.
        /// </summary>
        /// <param name="value">
        /// String to be cleaned.
        /// </param>
        /// <returns>
        /// The cleaned string.
        /// </returns>
        private string CleanValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Example: "\n    Block test\n  " becomes "Block test". Line feeds anywhere in the
            // text are removed first, and then the surrounding whitespace, including carriage
            // returns, is trimmed.
            string cleanedValue = value
                .Replace("\n", string.Empty)
                .Trim();

            return cleanedValue;
        }

        #endregion Initialization

        #region General Methods

        /// <summary>
        /// Generates a new report file name using the date and time.
        /// </summary>
        /// <returns>
        /// A string containing the new report file name.
        /// </returns>
        private string GenerateNewReportFileName()
        {
            StringBuilder builder = new StringBuilder();

            // The report goes into a fixed subfolder of the all-users Documents folder. That
            // folder is not created here, and OnStart refuses to start if it is missing.
            builder.Append(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            builder.Append(@"\");
            builder.Append("Agilent Aria");
            builder.Append(@"\");

            // The prefix is the localized short form of the selected type, followed by the
            // localized short form of "qualification". With no type selected, only the latter is
            // used.
            if (IsIqChecked == true)
            {
                builder.Append(LocalizationManager.QualificationUIInstallationShort);
                builder.Append(LocalizationManager.QualificationUIQualificationShort);
            }
            else if (IsOqChecked == true)
            {
                builder.Append(LocalizationManager.QualificationUIOperationalShort);
                builder.Append(LocalizationManager.QualificationUIQualificationShort);
            }
            else if (IsPqChecked == true)
            {
                builder.Append(LocalizationManager.QualificationUIPerformanceShort);
                builder.Append(LocalizationManager.QualificationUIQualificationShort);
            }
            else
            {
                builder.Append(LocalizationManager.QualificationUIQualificationShort);
            }

            builder.Append("_");

            // The time stamp layout is MM-dd-yyyy_HH-mm-ss on the local clock. For example, a run
            // created at 14:05:09 gives a name ending in _14-05-09.pdf.
            builder.Append(DateTime.Now.Month.ToString("00"));
            builder.Append("-");
            builder.Append(DateTime.Now.Day.ToString("00"));
            builder.Append("-");

            builder.Append(DateTime.Now.Year.ToString("0000"));
            builder.Append("_");
            builder.Append(DateTime.Now.Hour.ToString("00"));
            builder.Append("-");
            builder.Append(DateTime.Now.Minute.ToString("00"));
            builder.Append("-");
            builder.Append(DateTime.Now.Second.ToString("00"));

            builder.Append(".pdf");

            return builder.ToString();
        }

        /// <summary>
        /// Updates the report file name based on the currently selected mode.
        /// </summary>
        private void UpdateReportFileName()
        {
            // The guard keeps the setter from copying the restored or generated name into the
            // current type's user name.
            m_updatingReportFileName = true;

            if (m_isIqChecked == true)
            {
                // A name set earlier for this type is restored. Otherwise a fresh timestamped name
                // is generated on every call, for example on each Reset.
                if (m_userReportFileNameIq != null)
                {
                    ReportFileName = m_userReportFileNameIq;
                }
                else
                {
                    ReportFileName = GenerateNewReportFileName();
                }
            }
            else if (m_isOqChecked == true)
            {
                if (m_userReportFileNameOq != null)
                {
                    ReportFileName = m_userReportFileNameOq;
                }
                else
                {
                    ReportFileName = GenerateNewReportFileName();
                }
            }
            else if (m_isPqChecked == true)
            {
                if (m_userReportFileNamePq != null)
                {
                    ReportFileName = m_userReportFileNamePq;
                }
                else
                {
                    ReportFileName = GenerateNewReportFileName();
                }
            }
            m_updatingReportFileName = false;
        }

        /// <summary>
        /// Updates the user defined report file name variable which is used to store the file name
        /// when the user changes mode.
        /// </summary>
        private void UpdateUserReportFileName()
        {
            // Called from the ReportFileName setter for changes not made by UpdateReportFileName.
            // The name is filed under whichever type is currently selected.
            if (m_isIqChecked == true)
            {
                m_userReportFileNameIq = ReportFileName;
            }
            else if (m_isOqChecked == true)
            {
                m_userReportFileNameOq = ReportFileName;
            }
            else if (m_isPqChecked == true)
            {
                m_userReportFileNamePq = ReportFileName;
            }
        }

        /// <summary>
        /// Updates the test details based on the currently selected mode.
        /// </summary>
        private void UpdateTestDetails()
        {
            if (IsIqChecked == true)
            {
                TestDetails = m_testDetailsIq;
            }
            else if (IsOqChecked == true)
            {
                TestDetails = m_testDetailsOq;
            }
            else if (IsPqChecked == true)
            {
                // A PQ list that failed to load is replaced by an empty list, so the methods that
                // follow have a list to iterate.
                TestDetails = m_testDetailsPq ?? new ObservableCollection<TestDetails>();
            }

            // These run after TestDetails is reassigned, because each of them reads m_testDetails.
            UpdateIsStartStopEnabled();
            UpdateEstimatedTime();
            UpdateEstimatedTimeVisibility();
            UpdateIsAllSelected();
            UpdateReportFileName();
        }

        /// <summary>
        /// Checks / unchecks all the tests depending on the value of the variable SelectAll.
        /// </summary>
        private void UpdateAllTestsCheckedStatus()
        {
            // Without this guard, each test's change event would call UpdateIsAllSelected. After
            // the first test changed, that would set m_isAllSelected to null (mixed), and the
            // remaining tests would then be assigned null.
            m_isUpdatingAllTestsIsChecked = true;

            // An indeterminate value (null) leaves the tests untouched.
            if (m_isAllSelected == true || m_isAllSelected == false)
            {
                foreach (TestDetails testDetails in m_testDetails)
                {
                    testDetails.IsChecked = m_isAllSelected;
                }
            }

            m_isUpdatingAllTestsIsChecked = false;
        }

        /// <summary>
        /// Updates the variable SelectAll depending on the currently checked tests.
        /// </summary>
        private void UpdateIsAllSelected()
        {
            // The guard keeps the IsAllSelected setter from applying the computed value back to
            // every test.
            m_isUpdatingAllSelected = true;

            bool? isAllTestsSelected;

            bool isAllChecked = true;
            foreach (TestDetails testDetails in m_testDetails)
            {
                if (testDetails.IsChecked == false)
                {
                    isAllChecked = false;
                }
            }

            bool isAllUnchecked = true;
            foreach (TestDetails testDetails in m_testDetails)
            {
                if (testDetails.IsChecked == true)
                {
                    isAllUnchecked = false;
                }
            }

            // Example: checks of [true, false, true] are neither all checked nor all unchecked, so
            // the result is null. An empty list counts as all checked and gives true. A null
            // IsChecked is ignored by both loops, so [true, null] gives true.
            if (isAllChecked)
            {
                isAllTestsSelected = true;
            }
            else if (isAllUnchecked)
            {
                isAllTestsSelected = false;
            }
            else
            {
                isAllTestsSelected = null;
            }

            IsAllSelected = isAllTestsSelected;
            m_isUpdatingAllSelected = false;
        }

        /// <summary>
        /// Updates the value of estimated time depending on the selected tests.
        /// </summary>
        private void UpdateEstimatedTime()
        {
            int time = 0;
            foreach (TestDetails testDetails in m_testDetails)
            {
                // Only tests whose IsChecked is exactly true are added to the total.
                if (testDetails.IsChecked == true)
                {
                    time += testDetails.EstimatedTime;
                }
            }

            EstimatedTime = time;
        }

        /// <summary>
        /// Updates estimated time string.
        /// </summary>
        private void UpdateEstimatedTimeString()
        {
            StringBuilder builder = new StringBuilder();

            int estimatedTimeInSeconds = this.EstimatedTime;
            // Example: 3725 seconds gives a TimeSpan of 1 h 2 min 5 s, shown as "01:02:05".
            var timeSpan = new TimeSpan(0, 0, estimatedTimeInSeconds);

            builder.Append(timeSpan.Hours.ToString("00"));
            builder.Append(":");
            builder.Append(timeSpan.Minutes.ToString("00"));
            builder.Append(":");
            builder.Append(timeSpan.Seconds.ToString("00"));
            builder.Append("");

            EstimatedTimeString = builder.ToString();
        }

        /// <summary>
        /// Updates the estimated time visibility.
        /// </summary>
        private void UpdateEstimatedTimeVisibility()
        {
            // The estimate is shown only in the reset state, before a run. It is hidden while
            // running and after a run has finished.
            if (IsReset)
            {
                EstimatedTimeVisibility = Visibility.Visible;
            }
            else if (IsRunning)
            {
                EstimatedTimeVisibility = Visibility.Hidden;
            }
            else
            {
                EstimatedTimeVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Updates the start stop string.
        /// </summary>
        private void UpdateStartStopString()
        {
            // The label follows the same three states that OnStartStopTest dispatches on: reset
            // gives Start, running gives Stop, and a finished run gives Reset.
            if (IsReset)
            {
                StartStopString = LocalizationManager.QualificationUIStart;
            }
            else if (IsRunning)
            {
                StartStopString = LocalizationManager.QualificationUIStop;
            }
            else
            {
                StartStopString = LocalizationManager.Reset;
            }
        }

        /// <summary>
        /// Updates is start stop button enabled.
        /// </summary>
        private void UpdateIsStartStopEnabled()
        {
            if (IsReset)
            {
                bool isEnabled = false;
                foreach (TestDetails testDetails in m_testDetails)
                {
                    if (testDetails.IsChecked == true)
                    {
                        isEnabled = true;
                        break;
                    }
                }

                IsStartStopEnabled = isEnabled;
            }

            // During an IQ run the button is disabled, so an IQ run cannot be stopped from here.
            // In every other case the button is enabled unless a report is being generated.
            if (IsIqChecked == true && IsRunning)
            {
                IsStartStopEnabled = false;
            }
            else
            {
                IsStartStopEnabled = !IsGeneratingReport;
            }
        }

        /// <summary>
        /// Updates result area and progress area visibility.
        /// </summary>
        private void UpdateResultAndProgressAreaVisibility()
        {
            if (IsRunning)
            {
                ResultAreaVisibility = Visibility.Hidden;
                ProgressAreaVisibility = Visibility.Visible;
                // Progress restarts at 0 for each run. Going through the PercentCompleted setter
                // also refreshes the percentage text.
                PercentCompleted = 0;
            }
            else
            {
                ResultAreaVisibility = Visibility.Visible;
                ProgressAreaVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Updates is check enabled.
        /// </summary>
        private void UpdateIsCheckEnabled()
        {
            // Tests cannot be ticked or unticked while a run is in progress.
            if (IsRunning)
            {
                IsCheckEnabled = false;
            }
            else
            {
                IsCheckEnabled = true;
            }
        }

        /// <summary>
        /// Updates the percent completed string.
        /// </summary>
        private void UpdatePercentCompletedString()
        {
            // "##0" rounds to a whole number and always prints at least one digit, so 0.4 gives
            // "0" and 99.6 gives "100".
            string progress = PercentCompleted.ToString("##0");
            PercentCompletedString = progress + m_percentageCompletedString;
        }

        /// <summary>
        /// Updates the result string.
        /// </summary>
        private void UpdateResultString()
        {
            // The reset state takes priority over any stored result. After a run, a null
            // m_testResult is shown as aborted.
            if (m_isReset)
            {
                ResultString = LocalizationManager.QualificationUIResultNotAvailable;
            }
            else if (m_testResult == true)
            {
                ResultString = LocalizationManager.QualificationUIResultPassed;
            }
            else if (m_testResult == false)
            {
                ResultString = LocalizationManager.QualificationUIResultFailed;
            }
            else
            {
                ResultString = LocalizationManager.QualificationUIResultAborted;
            }
        }

        private void UpdateStatus(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // Messages build up one per line, and null or empty messages add nothing.
            Status = Status + message + Environment.NewLine;
        }

        #endregion General Methods

        #region Action Methods

        /// <summary>
        /// Called when the command for stating or stopping the test is executed.
        /// </summary>
        private void OnStartStopTest()
        {
            // One command covers three actions. It uses the same state checks as
            // UpdateStartStopString, so the action matches the label.
            if (m_isReset)
            {
                OnStart();
            }
            else if (m_isRunning)
            {
                OnStop();
            }
            else
            {
                OnReset();
            }
        }

        /// <summary>
        /// Called when the command for resuming the test is executed.
        /// </summary>
        private void OnResumeTest()
        {
            // Does nothing until ProgressPaused has supplied a resume action. The action stays
            // stored and can be invoked again.
            if (m_resumeTest != null)
            {
                m_resumeTest();
            }
        }

        /// <summary>
        /// Called when the command for starting the tests is executed.
        /// </summary>
        private void OnStart()
        {
            // Checks run in this order: at least one ticked test, an existing target folder, then
            // permission to overwrite an existing file. Any failure returns before TestManager is
            // touched.
            if (GetSelectedTestsCount() == 0)
            {
                return;
            }

            // Only the folder is checked here; the file itself is written later by SaveReport.
            if (!Directory.Exists(Path.GetDirectoryName(ReportFileName)))
            {
                ShowErrorMessage(LocalizationManager.GetLocalizedString("QualificationErrorInvalidReportLocation"));
                return;
            }

            if (File.Exists(ReportFileName) && !m_canOverwriteReportFile)
            {
                // Without a message-box delegate, ShowMessageBox returns null, and that is treated
                // like Cancel.
                var dialogResult = ShowMessageBox(
                    string.Format(LocalizationManager.GetLocalizedString("QualificationQuestionOverwrite"), ReportFileName),
                    LocalizationManager.GetLocalizedString("Error"),
                    MessageBoxCustomButton.OKCancel,
                    MessageBoxCustomIcon.Error);

                if (dialogResult == MessageBoxCustomResult.OK)
                {
                    // Consent is remembered, so TrySaveFile opens the file with FileMode.Create.
                    // OnReset clears it again.
                    m_canOverwriteReportFile = true;
                }
                else
                {
                    return;
                }
            }

            List<TestDetails> instrumentTests;
            List<TestDetails> nonInstrumentTests;
            // Ticked tests are split by IsInstrumentTest. Each list keeps the order the tests have
            // in TestDetails.
            GetSelectedInstrumentAndNonInstrumentTests(out instrumentTests, out nonInstrumentTests);

            if (instrumentTests.Count > 0)
            {
                ShowInstrumentConnectionDialog();
            }

            TestManager.StartExecution(instrumentTests, nonInstrumentTests, null);

            // IsRunning is set after StartExecution returns. The state change disables the
            // checkboxes, shows the progress area and turns the label into Stop.
            IsRunning = true;
        }

        /// <summary>
        /// Called when the command for stopping the tests is executed.
        /// </summary>
        private void OnStop()
        {
            // Stopping needs confirmation. The run only ends when TestManager raises
            // ActionCompleted, so IsRunning is not changed here.
            var dialogResult = ShowMessageBox(
                LocalizationManager.GetLocalizedString("QualificationQuestionStopTest"),
                LocalizationManager.GetLocalizedString("QualificationQuestionStopTestTitle"),
                MessageBoxCustomButton.OKCancel,
                MessageBoxCustomIcon.Question);

            if (dialogResult == MessageBoxCustomResult.OK)
            {
                // If the manager is no longer running, the user is told instead that the run
                // cannot be stopped.
                if (TestManager.IsRunning)
                {
                    TestManager.StopExecution();
                }
                else
                {
                    ShowMessageBox(
                        LocalizationManager.GetLocalizedString("QualificationMessageUnableToStop"),
                        LocalizationManager.GetLocalizedString("QualificationMessageUnableToStopTitle"),
                        MessageBoxCustomButton.OK,
                        MessageBoxCustomIcon.Information);
                }
            }
        }

        /// <summary>
        /// Called when the command for resetting the tests is executed.
        /// </summary>
        private void OnReset()
        {
            // Setting IsReset also clears IsRunning. Setting IsAllSelected to true then ticks
            // every test in the current list, but only if it was not already true, because the
            // setter ignores an unchanged value.
            IsReset = true;
            IsAllSelected = true;
            IsOpenReportEnabled = false;

            // The statuses of all three lists are reset, not only the list on display, so
            // switching type after a reset shows no results from the earlier run.
            Agilent.AriaMx.Module.Qualification.TestDetails.SetAllCheckedTestsStatusToSelectedAndUncheckedToNotSelected(m_testDetailsIq);
            Agilent.AriaMx.Module.Qualification.TestDetails.SetAllCheckedTestsStatusToSelectedAndUncheckedToNotSelected(m_testDetailsOq);
            Agilent.AriaMx.Module.Qualification.TestDetails.SetAllCheckedTestsStatusToSelectedAndUncheckedToNotSelected(m_testDetailsPq);

            // The report name is recomputed before the overwrite flag is cleared. Restoring an
            // unchanged user name through the ReportFileName setter sets the flag, and clearing it
            // afterwards makes the next run ask again before overwriting.
            UpdateReportFileName();
            m_canOverwriteReportFile = false;

            UpdateResultString();
            UpdateEstimatedTimeVisibility();
            ResumeVisibility = Visibility.Hidden;
            Status = string.Empty;
        }

        /// <summary>
        /// Called when the command for opening the report is executed.
        /// </summary>
        private void OnOpenReport()
        {
            // Opens the path recorded by the last SaveReport, which is null if that save was
            // abandoned.
            OpenFileWithDefaultApplication(m_savedReportFileName);
        }

        #endregion Action Methods

        #region Helper Methods

        /// <summary>
        /// Gets the total count of selected tests.
        /// </summary>
        /// <returns>
        /// The number of selected tests.
        /// </returns>
        private int GetSelectedTestsCount()
        {
            int count = 0;
            foreach (TestDetails testDetails in m_testDetails)
            {
                // Counts only the tests in the bound list whose IsChecked is exactly true.
                if (testDetails.IsChecked == true)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Gets the instrument and non-instrument tests that are selected in the UI.
        /// </summary>
        /// <param name="instrumentTests">
        /// The instrument tests.
        /// </param>
        /// <param name="nonInstrumentTests">
        /// The non-instrument tests.
        /// </param>
        private void GetSelectedInstrumentAndNonInstrumentTests(out List<TestDetails> instrumentTests, out List<TestDetails> nonInstrumentTests)
        {
            // Both lists are always new and non-null, and either may be empty.
            instrumentTests = new List<TestDetails>();
            nonInstrumentTests = new List<TestDetails>();

            foreach (TestDetails testDetails in m_testDetails)
            {
                if (testDetails.IsChecked == true)
                {
                    if (testDetails.IsInstrumentTest)
                    {
                        instrumentTests.Add(testDetails);
                    }
                    else
                    {
                        nonInstrumentTests.Add(testDetails);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the file save dialog to set the report file name.
        /// </summary>
        private void ShowFileSaveDialogForReportFileName()
        {
            // SaveReport reads ReportFileName right after this call, so the chosen path reaches it
            // only if the view's action writes it into that property.
            if (ShowFileSaveDialogForReportFileNameAction != null)
            {
                ShowFileSaveDialogForReportFileNameAction();
            }
        }

        /// <summary>
        /// Shows the error message.
        /// </summary>
        /// <param name="message">
        /// Value of the message to display.
        /// </param>
        private void ShowErrorMessage(string message)
        {
            if (ShowErrorMessageAction != null)
            {
                ShowErrorMessageAction(message);
            }
        }

        /// <summary>
        /// Shows a message with the specified message and parameters.
        /// </summary>
        /// <param name="message">The message value.</param>
        /// <param name="caption">The caption to be shown.</param>
        /// <param name="buttons">The User response result.</param>
        /// <param name="icon">Value of the icon.</param>
        /// <returns>The user response result.</returns>
        private MessageBoxCustomResult? ShowMessageBox(string message, string caption, MessageBoxCustomButton buttons, MessageBoxCustomIcon icon)
        {
            // Returns null when no delegate is set. Callers compare the result with OK, so null
            // acts as a refusal.
            if (ShowMessageBoxFunc != null)
            {
                return ShowMessageBoxFunc(message, caption, buttons, icon);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shows the Window specified.
        /// </summary>
        /// <param name="window">
        /// Window to be shown.
        /// </param>
        private void ShowInputDialog(Window window)
        {
            if (ShowInputDialogAction != null)
            {
                ShowInputDialogAction(window);
            }
        }

        /// <summary>
        /// Shows the file dialog to select a file and returns the file name.
        /// </summary>
        /// <returns>
        /// The file name selected in the file dialog.
        /// </returns>
        private string ShowFileDialog()
        {
            // Returns null when no delegate is set. TestManager_InputRequired passes the result
            // straight to the test's Filename.
            if (ShowFileDialogAction != null)
            {
                return ShowFileDialogAction();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shows the login dialog when enabling the various modes of QualificationType.
        /// </summary>
        /// <param name="requestFrom">
        /// The QualificationType which requests the login dialog.
        /// </param>
        /// <returns>
        /// True if the user is authenticated/current user is authorized to change the qualification mode.
        /// </returns>
        private bool ShowLoginDialog(QualificationType requestFrom)
        {
            // Without a login delegate, every type change is refused, even for types that need no
            // login, because this check comes first.
            bool showLogin = true;
            if (ShowLoginFunc == null)
            {
                return false;
            }

            // IQ/OQ/PQ might or might not require authentication based on the 
            // "ShowAgilentLogin" attribute of each QualificationType element in the
            // Tests.xml file. 
            if (requestFrom == QualificationType.InstallationQualification)
            {
                if (m_showLoginIq)
                {
                    showLogin = true;
                }
                else
                {
                    return true;
                }
            }
            else if (requestFrom == QualificationType.OperationalQualification)
            {
                if (m_showLoginOq)
                {
                    showLogin = true;
                }
                else
                {
                    return true;
                }
            }
            else if (requestFrom == QualificationType.PerformanceQualification)
            {
                if (m_showLoginPq)
                {
                    showLogin = true;
                }
                else
                {
                    return true;
                }
            }

            // A QualificationType outside the three handled values falls through with showLogin
            // still true, so it also asks for a login.
            if (showLogin)
            {
                // A LoginViewModel is resolved from the service locator for each request and
                // handed to the view's delegate. Its boolean result decides whether the type
                // switch goes ahead.
                LoginViewModel loginViewModel = ServiceLocator.Current.GetInstance<LoginViewModel>();
                return ShowLoginFunc(loginViewModel);
            }
            else
                return false;
        }

        private void ShowInstrumentConnectionDialog()
        {
        }
      #endregion Helper Methods

        #region Report Methods

        /// <summary>
        /// Starts the report creation process. The reports are generated and saved on a background thread.
        /// </summary>
        /// <param name="reports">
        /// The reports used to generate the final report.
        /// </param>
        private void StartReportCreation(List<Report> reports)
        {
            // No reports means no PDF. The run ends at once, with the open-report button disabled
            // and the view moved to its finished state.
            if (reports == null || reports.Count == 0)
            {
                IsOpenReportEnabled = false;
                IsGeneratingReport = false;
                IsRunning = false;

                return;
            }

            try
            {
                IsGeneratingReport = true;
                UpdateStatus(LocalizationManager.QualificationMessageSavingReport);
                // RunWorkerAsync throws InvalidOperationException if the worker is still busy with
                // an earlier report. That and any other start failure end the run with an error
                // message.
                m_backgroundReportGenerator.RunWorkerAsync(reports);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                UpdateStatus(LocalizationManager.QualificationErrorSavingReportError);
                ShowErrorMessage(LocalizationManager.QualificationErrorSavingReportError);
                IsOpenReportEnabled = false;
                IsGeneratingReport = false;
                IsRunning = false;
            }
        }

        /// <summary>
        /// Generates and saves the report.
        /// </summary>
        /// <param name="reports">
        /// The reports used to generate the final report.
        /// </param>
        private void GenerateAndSaveReport(List<Report> reports)
        {
            // Runs inside DoWork on the worker thread. The book is the cover page followed by one
            // page per test report, the last of which carries the signature footer, and SaveReport
            // writes it to the current ReportFileName.
            ReportBook finalReport = new ReportBook();

            MasterPage coverPage = GenerateCoverPage();
            finalReport.Reports.Add(coverPage);

            if (reports.Count > 0)
            {
                MasterPage[] testPages = GenerateTestPages(reports);
                finalReport.Reports.AddRange(testPages);
            }
            else
            {
                MasterPage signaturePage = GenerateSignaturePage();
                finalReport.Reports.Add(signaturePage);
            }

            SaveReport(finalReport, ReportFileName);
        }

        /// <summary>
        /// Generates the pages that are common to the final report.
        /// </summary>
        /// <returns>
        /// A master report containing the pages that are common to the final report.
        /// </returns>
        private MasterPage GenerateMasterPage()
        {
            return new MasterPage
            {
                fileNameTextBox = { Value = ReportFileName },

                validationStateTextBox =
                {
                    Value =
                        LocalizationManager.GetLocalizedString(
                            "QualificationReportValidationState") +
                        " " + ResultString
                },

                createdDateTextBox =
                {
                    Value =
                        DateTime.Now.ToString("dd MMM yyyy  HH:mm:ss",
                                              LocalizationManager.EnUSCulture)
                },

                softwareVersionTextBox =
                {
                    Value = string.Format("{0} {1}.{2}", LocalizationManager.GetLocalizedString("ApplicationName"),
                                          ApplicationConfigurations.SoftwareVersion.ProductMajorPart.ToString(),
                                          ApplicationConfigurations.SoftwareVersion.ProductMinorPart.ToString())
                },

                copyrightTextBox =
                {
                    Value =
                        LocalizationManager.GetLocalizedString(
                            "ApplicationCopyRightLabel")
                }
            };
        }

        /// <summary>
        /// Generates the cover page for the final report.
        /// </summary>
        /// <returns>
        /// A report containing the cover page.
        /// </returns>
        private MasterPage GenerateCoverPage()
        {
            MasterPage master = GenerateMasterPage();

            SubReport overallDetailPage = new SubReport();

            CoverPage coverPage = new CoverPage();

            // The three checks are separate ifs, and the label stays empty when no type is true.
            string qualificationString = string.Empty;
            if (IsIqChecked == true)
            {
                qualificationString = LocalizationManager.QualificationUIInstallation + " " + LocalizationManager.QualificationUIQualification;
            }

            if (IsOqChecked == true)
            {
                qualificationString = LocalizationManager.QualificationUIOperational + " " + LocalizationManager.QualificationUIQualification;
            }

            if (IsPqChecked == true)
            {
                qualificationString = LocalizationManager.QualificationUIPerformance + " " + LocalizationManager.QualificationUIQualification;
            }

            coverPage.qualificationTextBox.Value = qualificationString;

            // Software Version
            StringBuilder softwareDetails = new StringBuilder();
            // Software details are built as "label<TAB>value" lines: the version, then standard or
            // compliance mode, then the license.
            string softwareNameLabel = LocalizationManager.GetLocalizedString("QualificationReportVersion") + " ";
            string softwareName = string.Format("{0} {1}.{2}", LocalizationManager.GetLocalizedString("ApplicationName"),
                                                         ApplicationConfigurations.SoftwareVersion.ProductMajorPart.ToString(),
                                                         ApplicationConfigurations.SoftwareVersion.ProductMinorPart.ToString());

            softwareDetails.Append(softwareNameLabel);
            softwareDetails.Append("\t");
            softwareDetails.Append(softwareName);
            softwareDetails.Append(Environment.NewLine);

            // Standard/ CFR Mode
            string cfrSelectedLabel = LocalizationManager.GetLocalizedString("QualificationReportCFRMode");
            string cfrSelected = string.Format(" {0}", ApplicationConfigurations.InComplianceMode == true ? LocalizationManager.GetLocalizedString("QualificationAppTypeCFR") : LocalizationManager.GetLocalizedString("Standard"));

            softwareDetails.Append(cfrSelectedLabel);
            softwareDetails.Append("\t");
            softwareDetails.Append(cfrSelected);
            softwareDetails.Append(Environment.NewLine);

            // License Code
            string licenseLabel = LocalizationManager.GetLocalizedString("QualificationReportLicense");

            // In compliance mode, the license line shows the host ID from
            // ApplicationConfigurations. Otherwise it shows a localized standard-license text.
            string licenseNumber =
                string.Format(
                    " {0}",
                    ApplicationConfigurations.InComplianceMode ?
                    ApplicationConfigurations.HostID :
                    LocalizationManager.GetLocalizedString("QualificationStandardLicense"));

            softwareDetails.Append(licenseLabel);
            softwareDetails.Append("\t");
            softwareDetails.Append(licenseNumber);
            softwareDetails.Append(Environment.NewLine);

            coverPage.softwareDetailsContentTextBox.Value = softwareDetails.ToString();

            // The IQ report has no instrument section. For OQ and PQ, the text last received
            // through UpdateInstrumentDetailsEventArgs is printed.
            if (m_isIqChecked == true)
            {
                coverPage.instrumentInformationHeaderTextBox.Visible = false;
                coverPage.instrumentInformationTextBox.Visible = false;
            }
            else
            {
                coverPage.instrumentInformationTextBox.Value = m_instrumentDetails;
            }

            // User Details
            StringBuilder userDetails = new StringBuilder();
            // The user name appears only in compliance mode, read from the extended experiment
            // service. In standard mode the user section is hidden and its value is an empty
            // string.
            if (ApplicationConfigurations.InComplianceMode)
            {
                IExtendedExperimentService svc = ExperimentService as IExtendedExperimentService;

                string userNameLabel = LocalizationManager.GetLocalizedString("QualificationReportUserName") + " ";
                string userName = svc.CurrentUserDetails.UserName;

                userDetails.Append(userNameLabel);
                userDetails.Append("\t");
                userDetails.Append(userName);
            }
            else
            {
                coverPage.userDetailsHeaderTextBox.Visible = false;
                coverPage.userDetailsContentTextBox.Visible = false;
            }
            coverPage.userDetailsContentTextBox.Value = userDetails.ToString();

            // Overall Result
            coverPage.overallResultContentTextBox.Value = ResultString;

            // Prepare the table with each test
            var tableData = new DataTable("qualficationTable");
            tableData.Columns.Add("name");
            tableData.Columns.Add("description");
            tableData.Columns.Add("status");

            // One row is added per test in the bound list, ticked or not, holding its display
            // name, description and status text.
            foreach (TestDetails testDetails in m_testDetails)
            {
                var tableRow = tableData.NewRow();
                tableRow.ItemArray = new object[] { testDetails.DisplayName, testDetails.Description, testDetails.StatusString };
                tableData.Rows.Add(tableRow);
            }

            coverPage.qualificationNameTableColumnHeader.Value = LocalizationManager.GetLocalizedString("QualificationReportTableQualificationName");
            // The description header uses the element-name constant "Description" as its
            // localization key.
            coverPage.qualificationDescriptionTableColumnHeader.Value = LocalizationManager.GetLocalizedString(ELEMENT_NAME__TEST__DESCRIPTION);
            coverPage.qualificationStatusTableColumnHeader.Value = LocalizationManager.GetLocalizedString("Status");

            coverPage.qualificationTable.DataSource = tableData;

            overallDetailPage.ReportSource = coverPage;

            master.detail.Items.Add(overallDetailPage);

            return master;
        }

        /// <summary>
        /// Generates the signature page for the final report.
        /// </summary>
        /// <returns>
        /// A report containing the signature page.
        /// </returns>
        private MasterPage GenerateSignaturePage()
        {
            // Builds a master page whose body is just the signature page.
            MasterPage master = GenerateMasterPage();

            var signaturePage = new SubReport();

            var report = new SignaturePage();
            signaturePage.ReportSource = report;

            master.detail.Items.Add(signaturePage);

            return master;
        }

        /// <summary>
        /// Generates the list of pages which have the details of the tests.
        /// </summary>
        /// <param name="reports">
        /// The report created by various report creators.
        /// </param>
        /// <returns>
        /// A list of reports containing the details of the individual tests.
        /// </returns>
        private MasterPage[] GenerateTestPages(List<Report> reports)
        {
            // Example with 3 reports: the loop fills indices 0 and 1, and index 2 gets the last
            // report plus the signature page docked at the bottom of its report footer. At least
            // one report is needed, because reports[Count - 1] is read unconditionally.
            MasterPage[] testPages = new MasterPage[reports.Count];

            for (int i = 0; i < reports.Count - 1; i++)
            {
                var master = GenerateMasterPage();

                var testDetailsReport = new SubReport();
                testDetailsReport.ReportSource = reports[i];

                master.detail.Items.Add(testDetailsReport);

                testPages[i] = master;
            }

            // We need to add a footer on the last test detail page
            MasterPage lastPage = GenerateMasterPage();

            SubReport testDetailsReportInLastPage = new SubReport();
            Report testReportInLastPage = reports[reports.Count - 1];
            testDetailsReportInLastPage.ReportSource = testReportInLastPage;
            lastPage.detail.Items.Add(testDetailsReportInLastPage);

            SubReport footerInLastPage = new SubReport();
            SignaturePage signaturePage = new SignaturePage();
            footerInLastPage.ReportSource = signaturePage;
            footerInLastPage.Docking = DockingStyle.Bottom;
            lastPage.reportFooterSection.Items.Add(footerInLastPage);

            testPages[testPages.Length - 1] = lastPage;

            return testPages;
        }

        /// <summary>
        /// Saves the specified report book to the specified location.
        /// </summary>
        /// <param name="reportBook">
        /// The report book to be saved.
        /// </param>
        /// <param name="fileName">
        /// The location where the report book should be saved.
        /// </param>
        private void SaveReport(ReportBook reportBook, string fileName)
        {
            Telerik.Reporting.Processing.ReportProcessor processor = new Telerik.Reporting.Processing.ReportProcessor();
            Hashtable parameters = new Hashtable();
            // Rendering happens once, and only the write is retried, so choosing a new path does
            // not render the report again.
            Telerik.Reporting.Processing.RenderingResult result = processor.RenderReport("PDF", reportBook, parameters);

            bool saved = false;

            while (!saved)
            {
                saved = TrySaveFile(result.DocumentBytes, fileName);

                if (saved == false)
                {
                    MessageBoxCustomResult? dialogResult = null;

                    // SaveReport runs on the worker thread, so the dialog goes through the
                    // application dispatcher. Dispatcher.Invoke blocks this thread until the user
                    // answers.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        dialogResult = ShowMessageBox(
                            LocalizationManager.GetLocalizedString("QualificationErrorReportCannotBeSaved"),
                            LocalizationManager.GetLocalizedString("QualificationErrorSavingReportError"),
                            MessageBoxCustomButton.OKCancel,
                            MessageBoxCustomIcon.Error);
                    }), null);

                    if (dialogResult == MessageBoxCustomResult.OK)
                    {
                        // The loop then retries with whatever ReportFileName holds after the save
                        // dialog.
                        Application.Current.Dispatcher.Invoke(new Action(() => { ShowFileSaveDialogForReportFileName(); }), null);
                        fileName = ReportFileName;
                    }
                    else
                    {
                        // Cancel, or a missing message-box delegate, abandons the save. The null
                        // m_savedReportFileName then tells RunWorkerCompleted that nothing was
                        // saved.
                        fileName = null;
                        break;
                    }
                }
            }

            m_savedReportFileName = fileName;
        }

        /// <summary>
        /// Tries to save the file.
        /// </summary>
        /// <param name="bytes">
        /// The bytes to be saved.
        /// </param>
        /// <param name="fileName">
        /// The file name/path to be used.
        /// </param>
        /// <returns>
        /// True if the file saving was successful.
        /// </returns>
        private bool TrySaveFile(byte[] bytes, string fileName)
        {
            try
            {
                // Without overwrite consent, FileMode.CreateNew turns an existing file into an
                // IOException, so the save fails and SaveReport asks the user. With consent,
                // FileMode.Create truncates the existing file.
                FileMode fileMode = m_canOverwriteReportFile == true ? FileMode.Create : FileMode.CreateNew;
                using (FileStream stream = new FileStream(fileName, fileMode))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private string GetNewFileNameIfFileExist(string fileName)
        {
            string newFileFullPath = fileName;

            string directoryPath = Path.GetDirectoryName(fileName);
            string file = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName);
            uint i = 1;

            while (File.Exists(newFileFullPath))
            {
                newFileFullPath = directoryPath + Path.DirectorySeparatorChar + file + (i == 0 ? string.Empty : " - " + i) + extension;
                i++;

                if (i == uint.MaxValue)
                {
                    throw new Exception("Error saving files after several retries.");
                }
            }

            return newFileFullPath;
        }

        /// <summary>
        /// Opens the specified file with default application.
        /// </summary>
        /// <param name="fileName">
        /// The file to be opened.
        /// </param>
        private void OpenFileWithDefaultApplication(string fileName)
        {
            try
            {
                // With a registered extension, the file is opened through the shell in its default
                // application. Otherwise Windows' Open With dialog is shown through rundll32.
                if (IsFileExtensionAssociated(Path.GetExtension(fileName)))
                {
                    Process.Start(fileName);
                }
                else
                {
                    // Just opens the "Open With" window
                    Process.Start("rundll32.exe", string.Format("shell32.dll,OpenAs_RunDLL {0}", fileName));
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                ShowErrorMessage(LocalizationManager.FailedToOpenPDFFile);
            }
            catch (System.IO.FileNotFoundException)
            {
                ShowErrorMessage(LocalizationManager.GetLocalizedString("FileNotFoundError"));
            }
        }

        public bool IsFileExtensionAssociated(string extension)
        {
            // Only checks that a key named after the extension, such as ".pdf", exists under
            // HKEY_CLASSES_ROOT.
            return Registry.ClassesRoot.OpenSubKey(extension, false) != null;
        }

        /// <summary>
        /// This method is called when view model is closing.
        /// </summary>
        public void Dispose()
        {
            // Detaches the handlers attached in InitializeBackgroundReportGenerator and in the
            // TestManager setter, then lets the manager clean up. TestManager must have been
            // imported by then.
            m_backgroundReportGenerator.DoWork -= BackgroundReportGenerator_DoWork;
            m_backgroundReportGenerator.RunWorkerCompleted -= BackgroundReportGenerator_RunWorkerCompleted;

            TestManager.ActionCompleted -= TestManager_ActionCompleted;
            TestManager.StatusUpdated -= TestManager_StatusUpdated;
            TestManager.ProgressUpdated -= TestManager_ProgressUpdated;
            TestManager.InputRequired -= TestManager_InputRequired;
            TestManager.ProgressPaused -= TestManager_ProgressPaused;
            TestManager.CleanUp();
        }

        #endregion Report Methods

        #region Event Handlers

        /// <summary>
        /// Called when any of the test's properties changes.
        /// </summary>
        /// <param name="sender">
        /// Object representing the source of the event.
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        private void Test_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes matter. The totals and button state update on each one, but
            // the select-all box is skipped during a bulk change, because IsAllSelected already
            // holds the value being applied.
            if (e.PropertyName == "IsChecked")
            {
                UpdateIsStartStopEnabled();
                UpdateEstimatedTime();
                UpdateEstimatedTimeVisibility();

                if (!m_isUpdatingAllTestsIsChecked)
                {
                    UpdateIsAllSelected();
                }
            }
        }

        /// <summary>
        /// Called when the TestManager has an input requirement.
        /// </summary>
        private void TestManager_InputRequired(object sender, InputRequiredEventArgs e)
        {
            // TestManager asks for input through typed event arguments. This handler answers by
            // writing into the test instance or into the arguments themselves.
            FileDialogEventArgs fileDialogEventArgs = e as FileDialogEventArgs;

            if (fileDialogEventArgs != null)
            {
                IFilename testInstance = fileDialogEventArgs.TestInstance;

                if (testInstance != null)
                {
                    // A cancelled file dialog, or a missing delegate, yields null, and that null
                    // is still assigned to Filename.
                    string fileName = ShowFileDialog();
                    testInstance.Filename = fileName;
                }
                else
                {
                    ShowErrorMessage(LocalizationManager.QualificationErrorTestInputDialogError);
                }
            }
            else if (e is ReportFolderEventArgs)
            {
                ReportFolderEventArgs reportFolderArgs = e as ReportFolderEventArgs;
                IFilename testInstance = reportFolderArgs.TestInstance;

                if (testInstance != null)
                {
                    // The test receives the full report file path.
                    testInstance.Filename = ReportFileName;
                }
            }
            else if (e is InstrumentExplorerEventArgs)
            {
                InstrumentExplorerEventArgs instrumentExplorerEventArgs = e as InstrumentExplorerEventArgs;
                // The dialog is shown through ShowInputDialog. The selected address, name, port
                // and serial number are then copied into the arguments.
                InstrumentExplorerDialog.Mode = instrumentExplorerEventArgs.Mode;
                ShowInputDialog(InstrumentExplorerDialog.GetWindow());

                instrumentExplorerEventArgs.IPAddress = InstrumentExplorerDialog.SelectedInstrumentIPAddress;
                instrumentExplorerEventArgs.Name = InstrumentExplorerDialog.SelectedInstrumentName;
                instrumentExplorerEventArgs.PortNumber = InstrumentExplorerDialog.SelectedInstrumentPortNumber;
                instrumentExplorerEventArgs.SerialNumber = InstrumentExplorerDialog.SelectedInstrumentSerialNumber;
            }
            else if (e is UpdateInstrumentDetailsEventArgs)
            {
                UpdateInstrumentDetailsEventArgs updateInstrumentDetailsEventArgs = e as UpdateInstrumentDetailsEventArgs;
                // Kept for the report's cover page.
                m_instrumentDetails = updateInstrumentDetailsEventArgs.InstrumentDetails;
            }
            else
            {
                Window window;

                try
                {
                    // Any other request names a window type. It is loaded from the given assembly
                    // or, with no assembly name, through Activator.CreateInstance(null, className)
                    // from the calling assembly, and then given the supplied DataContext.
                    if (!string.IsNullOrEmpty(e.AssemblyName))
                    {
                        Assembly assemblyToLoad = Assembly.Load(e.AssemblyName);
                        Type typeToCreate = assemblyToLoad.GetType(e.ClassName);

                        window = Activator.CreateInstance(typeToCreate) as Window;
                    }
                    else
                    {
                        window = Activator.CreateInstance(null, e.ClassName).Unwrap() as Window;
                    }

                    if (e.DataContext != null)
                    {
                        window.DataContext = e.DataContext;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);

                    // The full exception text is shown, and then the generic input-dialog error as
                    // well, because window is null.
                    ShowErrorMessage(ex.ToString());
                    window = null;
                }

                if (window != null)
                {
                    ShowInputDialog(window);
                }
                else
                {
                    ShowErrorMessage(LocalizationManager.QualificationErrorTestInputDialogError);
                }
            }
        }

        /// <summary>
        /// Called when the TestManager's status is updated.
        /// </summary>
        private void TestManager_StatusUpdated(object sender, StatusUpdatedEventArgs e)
        {
            // Appends the manager's message to the status log.
            UpdateStatus(e.Message);
        }

        /// <summary>
        /// Called when the TestManager's progress is updated.
        /// </summary>
        private void TestManager_ProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            // The value goes through the PercentCompleted setter, which refreshes the percentage
            // text.
            PercentCompleted = e.PercentCompleted;
        }

        /// <summary>
        /// Called when the TestManager has completed its execution.
        /// </summary>
        private void TestManager_ActionCompleted(object sender, ActionCompletedEventArgs e)
        {
            // Order matters: the result string is set before report creation, because the report
            // pages print ResultString. IsRunning stays true until the report work finishes or
            // StartReportCreation ends the run.
            m_testResult = e.Result;
            UpdateResultString();
            UpdateStatus(e.Message);

            StartReportCreation(e.Reports);
        }

        private void TestManager_ProgressPaused(object sender, ProgressPausedEventArgs e)
        {
            // The stored action is replaced on every pause, and the Resume button is shown only
            // when the arguments ask for it.
            m_resumeTest = e.ResumeAction;
            if (e.ShowResumeButton)
            {
                ResumeVisibility = Visibility.Visible;
            }
            else
            {
                ResumeVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Generates the final report with all information of each test.
        /// </summary>
        private void BackgroundReportGenerator_DoWork(object sender, DoWorkEventArgs e)
        {
            var reports = e.Argument as List<Report>;

            // An empty or null list raises ArgumentException. BackgroundWorker captures it into
            // e.Error for RunWorkerCompleted instead of letting it escape the worker thread.
            if (reports != null && reports.Count > 0)
            {
                GenerateAndSaveReport(reports);
            }
            else
            {
                throw new ArgumentException("Report list is empty or null.", "e.Argument");
            }
        }

        /// <summary>
        /// Is invoked after the "background report generator" work is completed.
        /// </summary>
        private void BackgroundReportGenerator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Three outcomes are handled: an exception while rendering or saving, a saved file, or
            // a save the user abandoned, where m_savedReportFileName is null.
            if (e.Error != null)
            {
                Logger.Log(e.Error);
                UpdateStatus(LocalizationManager.QualificationErrorSavingReportError);
                ShowErrorMessage(LocalizationManager.QualificationErrorSavingReportError);
                this.IsOpenReportEnabled = false;
            }
            else if (m_savedReportFileName != null)
            {
                this.IsOpenReportEnabled = true;
                UpdateStatus(LocalizationManager.QualificationMessageReportSaved);
            }
            else
            {
                this.IsOpenReportEnabled = false;
                UpdateStatus(LocalizationManager.QualificationErrorSavingReportError);
            }

            // Clearing IsGeneratingReport and IsRunning last moves the view into its finished
            // state, where the button reads Reset and is enabled again.
            IsGeneratingReport = false;
            IsRunning = false;
        }

        #endregion Event Handlers
    }
}
