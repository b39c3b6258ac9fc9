/*
 * Runs a set of qualification tests on a BackgroundWorker thread and reports their progress,
 * status text, input requests and final outcome through events. StartExecution merges the
 * instrument and non-instrument lists into one list ordered by test Id, then starts the worker.
 * DoWork walks that list: each test without a batch class is created by type name and run on its
 * own, and each run of consecutive batch tests is handed to one batch object. Test and batch
 * callbacks on the worker thread are passed to the starting thread through ReportProgress, except
 * pause notifications, which go straight out. When the worker finishes, RunWorkerCompleted works
 * out the overall result and raises ActionCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using Telerik.Reporting;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Communication;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// With the NonShared creation policy, each MEF import gets its own instance, so each importer
    /// has a separate worker, test list and running state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class TestManager
    {
        /// <summary>
        /// Fires when the test manager has completed an action such as start or stop(abort) executing tests.
        /// </summary>
        public event EventHandler<ActionCompletedEventArgs> ActionCompleted;

        /// <summary>
        /// Fires when the status of the test manager is updated.
        /// </summary>
        public event EventHandler<StatusUpdatedEventArgs> StatusUpdated;

        /// <summary>
        /// Fires when the test manager has made progress in an action such as executing tests.
        /// </summary>
        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        /// <summary>
        /// Fires when a test has requested input from a user.
        /// </summary>
        public event EventHandler<InputRequiredEventArgs> InputRequired;

        /// <summary>
        /// Fires when a test has paused for input from a user.
        /// </summary>
        public event EventHandler<ProgressPausedEventArgs> ProgressPaused;

        //Fields
        private BackgroundWorker m_backgroundTestExecuter;
        /// <summary>
        /// The caller's lists are kept so their statuses can be set to pending at start and to
        /// aborted when a run fails or stops.
        /// </summary>
        private List<TestDetails> m_instrumentTests;
        private List<TestDetails> m_nonInstrumentTests;
        /// <summary>
        /// Holds the tests of both lists keyed by Id; its order is the execution order and its
        /// count is the divisor for overall progress.
        /// </summary>
        private SortedList<string, TestDetails> m_allSortedTests;
        private InstrumentDetails m_instrumentDetails;
        /// <summary>
        /// Guards StartExecution and StopExecution. It is set when a run starts and cleared only at
        /// the end of RunWorkerCompleted.
        /// </summary>
        private Boolean m_isRunning;
        /// <summary>
        /// Set only while a single test is running; UpdateProgress and the completion handler read
        /// it and do nothing useful without it.
        /// </summary>
        private TestDetails m_executingTestDetail;
        private ITest m_executingTest;
        /// <summary>
        /// Percent done, from 0 to 100, of the current single test. The progress handler rejects
        /// values outside that range.
        /// </summary>
        private Double m_executingTestPercentCompleted;
        /// <summary>
        /// Holds the first test of the running batch group, whose BatchClassName chose the batch
        /// class.
        /// </summary>
        private TestDetails m_executingTestBatchDetail;
        private ITestBatch m_executingTestBatch;
        private Double m_executingTestBatchPercentCompleted;
        /// <summary>
        /// Set by StopExecution on the caller's thread and read by the worker before each test.
        /// </summary>
        private Boolean m_isAbortRequested;
        /// <summary>
        /// Lets the worker block after an input request until the starting thread has raised
        /// InputRequired.
        /// </summary>
        private AutoResetEvent m_inputRequiredAutoResetEvent;
        /// <summary>
        /// Collects report lists that tests send through ReportProgress. All of them go out with a
        /// completed StartAction.
        /// </summary>
        private List<Telerik.Reporting.Report> m_reports;

        /// <summary>
        /// Informs whether test are currently being run for the instrument or not.
        /// </summary>
        public Boolean IsRunning
        {
            get
            {
                return m_isRunning;
            }
            set
            {
                m_isRunning = value;
            }
        }

        /// <summary>
        /// Indicates the test that is currently executing.
        /// </summary>
        public ITest ExecutingTest
        {
            get
            {
                ITest test;
                // StopExecution reads this field on the caller's thread while the worker assigns
                // it, so both accessors take the same lock.
                lock (m_executingTestLockObject)
                {
                    test = m_executingTest;
                }
                return test;
            }
            set
            {
                lock (m_executingTestLockObject)
                {
                    m_executingTest = value;
                }
            }
        }

        /// <summary>
        /// Indicates the test batch that is currently executing.
        /// </summary>
        public ITestBatch ExecutingTestBatch
        {
            get
            {
                ITestBatch testBatch;
                lock (m_executingTestBatchLockObject)
                {
                    testBatch = m_executingTestBatch;
                }
                return testBatch;
            }
            set
            {
                lock (m_executingTestBatchLockObject)
                {
                    m_executingTestBatch = value;
                }
            }
        }

        /// <summary>
        /// Indicates if the test execution is requested to be aborted
        /// </summary>
        private Boolean IsAbortRequested
        {
            get
            {
                Boolean value;
                // The flag is shared between StopExecution and the worker loop, so every read and
                // write is locked.
                lock (m_isAbortRequestedLockObject)
                {
                    value = m_isAbortRequested;
                }
                return value;
            }
            set
            {
                lock (m_isAbortRequestedLockObject)
                {
                    m_isAbortRequested = value;
                }
            }
        }

        //Synchronization objects
        private Object m_executingTestLockObject = new Object();
        /// <summary>
        /// Each lock object guards only the field named after it.
        /// </summary>
        private Object m_executingTestBatchLockObject = new Object();
        private Object m_isAbortRequestedLockObject = new Object();

        /// <summary>
        /// Constructor
        /// </summary>
        public TestManager()
        {
            InitializeFields();
            InitializeBackgroundExecuter();
        }

        /// <summary>
        /// Initializes the fields.
        /// </summary>
        private void InitializeFields()
        {
            // Starts unsignaled, so the first WaitOne blocks until the starting thread calls Set.
            m_inputRequiredAutoResetEvent = new AutoResetEvent(false);
            m_reports = new List<Telerik.Reporting.Report>();
        }

        /// <summary>
        /// Initializes the background worker object.
        /// </summary>
        private void InitializeBackgroundExecuter()
        {
            m_backgroundTestExecuter = new BackgroundWorker();

            // Cancellation is enabled on the worker, but stopping goes through IsAbortRequested
            // and the tests' own Abort methods; CancelAsync is never called here.
            m_backgroundTestExecuter.WorkerSupportsCancellation = true;
            // Needed because ReportProgress is the only channel from the worker to the starting
            // thread. Without it, ReportProgress throws InvalidOperationException.
            m_backgroundTestExecuter.WorkerReportsProgress = true;
            m_backgroundTestExecuter.DoWork += BackgroundTestExecuter_DoWork;
            m_backgroundTestExecuter.ProgressChanged += BackgroundTestExecuter_ProgressChanged;
            m_backgroundTestExecuter.RunWorkerCompleted += BackgroundTestExecuter_RunWorkerCompleted;
        }

        /// <summary>
        /// Starts executing tests related to the specified set of test IDs and instrument details.
        /// </summary>
        public void StartExecution(List<TestDetails> instrumentTests, List<TestDetails> nonInstrumentTests, InstrumentDetails instrumentDetails)
        {
            // A call made while a run is in progress is ignored, and no event is raised.
            if (IsRunning)
            {
                return;
            }

            //Construct details for tests not in sorted order
            m_instrumentTests = instrumentTests;
            m_nonInstrumentTests = nonInstrumentTests;

            //Combine instrument and non instrument tests and order them in execution order
            m_allSortedTests = new SortedList<string, TestDetails>();
            // SortedList.Add throws ArgumentException if an Id is repeated in either list. That
            // happens before IsRunning is set, so the exception reaches the caller. With the
            // default string comparer, Id "T10" runs before "T2".
            foreach (TestDetails testDetails in m_instrumentTests)
            {
                m_allSortedTests.Add(testDetails.Id, testDetails);
            }
            foreach (TestDetails testDetails in m_nonInstrumentTests)
            {
                m_allSortedTests.Add(testDetails.Id, testDetails);
            }

            m_instrumentDetails = instrumentDetails;
            // Reports from an earlier run are dropped, so the completion event carries only this
            // run's reports.
            m_reports.Clear();

            try
            {
                // Set before the worker starts, so a second StartExecution is refused and
                // StopExecution is honoured at once.
                IsRunning = true;
                TestDetails.SetAllTestsStatusToPending(m_instrumentTests);
                TestDetails.SetAllTestsStatusToPending(m_nonInstrumentTests);
                // Returns at once; ExecuteTests runs in DoWork on a pool thread. RunWorkerAsync
                // throws InvalidOperationException if the worker is still busy, and that ends in
                // the catch below.
                m_backgroundTestExecuter.RunWorkerAsync();
            }
            catch (Exception exception)
            {
                // Start failed: every test still pending becomes aborted, and a StartAction with
                // result false reports the error.
                TestDetails.SetAllTestsPendingStatusToAborted(m_instrumentTests);
                TestDetails.SetAllTestsPendingStatusToAborted(m_nonInstrumentTests);
                Logger.Log(exception);
                RaiseActionCompleted(ActionType.StartAction, LocalizationManager.QualificationErrorTestsExecutionError, false);
            }
        }

        /// <summary>
        /// Stops executing tests.
        /// </summary>
        public void StopExecution()
        {
            if (IsRunning == false)
            {
                return;
            }

            // The flag stops the loop from starting another test. The Abort calls below ask
            // whatever is running now to end early. RunWorkerCompleted then reports a StopAction.
            IsAbortRequested = true;

            if (ExecutingTest != null)
            {
                ExecutingTest.Abort();
            }

            if (ExecutingTestBatch != null)
            {
                ExecutingTestBatch.AbortBatch();
            }
        }

        /// <summary>
        /// Executes the specified set of tests.
        /// </summary>
        /// <param name="tests">List of tests to be executed in given sequence.</param>
        private void ExecuteTests(List<TestDetails> tests)
        {
            if ((tests == null) || (tests.Count == 0))
            {
                throw new ArgumentException("Tests are zero or null", "tests");
            }

            // Consecutive tests with a BatchClassName are collected and run together. For the
            // sequence A, B(batch), C(batch), D, the steps are: A alone, then B and C as one batch
            // when D is reached, then D.
            Boolean isBatchOngoing = false;
            List<TestDetails> batchTests = new List<TestDetails>();

            foreach (TestDetails test in tests)
            {
                if (IsAbortRequested)
                {
                    break;
                }

                if (String.IsNullOrEmpty(test.BatchClassName))
                {
                    if (isBatchOngoing)
                    {
                        // A test without a batch class ends the current group, so the collected
                        // group runs first to keep Id order.
                        ExecuteTestBatch(batchTests);
                        batchTests = new List<TestDetails>();
                    }

                    ExecuteTest(test);
                    isBatchOngoing= false;
                }
                else
                {
                    batchTests.Add(test);
                    isBatchOngoing = true;
                }
            }

            // A group that reaches the end of the list has not been flushed yet and runs here.
            if (isBatchOngoing)
            {
                ExecuteTestBatch(batchTests);
            }
        }

        /// <summary>
        /// Executes a specific test and handles the statuses.
        /// </summary>
        /// <param name="tests">test to execute.</param>
        private void ExecuteTest(TestDetails test)
        {
            if (test == null)
            {
                throw new ArgumentNullException("tests");
            }

            string testClassName = test.ClassName;
            string testDisplayName = test.DisplayName;
            m_executingTestDetail = test;
            // InProgress is set before the first progress update, so listeners see the new status
            // together with the new position.
            m_executingTestDetail.Status = TestStatus.InProgress;
            UpdateProgress();
            // Invoke is synchronous and at Background priority. The worker waits until the
            // dispatcher has handled its higher-priority work, so the status change can render
            // before the test starts.
            UpdateUI();

            m_executingTestPercentCompleted = 0;
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateProgress);

            try
            {
                ITest executingTest = null;
                try
                {
                    // With a null assembly name, the type is looked up in the executing assembly
                    // by its full name. A load failure, or a type that is not an ITest, leaves
                    // null.
                    executingTest = Activator.CreateInstance(null, testClassName).Unwrap() as ITest;
                }
                catch
                {
                    executingTest = null;
                }

                // A test that cannot be created is marked aborted, a status message names it, and
                // the method returns without running anything.
                if (executingTest == null)
                {
                    m_executingTestDetail.Status = TestStatus.Aborted;
                    m_executingTestDetail = null;
                    m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, String.Format("{0}: \"{1}\"",
                        LocalizationManager.QualificationErrorCouldNotFindTestError, testDisplayName));
                    return;
                }

                // Published through the locked property so StopExecution can call Abort while
                // Execute is running.
                ExecutingTest = executingTest;

                // Handlers are attached before Execute, because the test raises progress, input
                // and completion events during the call.
                ExecutingTest.TestInputRequired += ExecutingTest_TestInputRequired;
                ExecutingTest.TestProgressUpdated += ExecutingTest_TestProgressUpdated;
                ExecutingTest.TestExecutionCompleted += ExecutingTest_TestExecutionCompleted;
                ExecutingTest.TestExecutionPaused += ExecutingTest_TestExecutionPaused;

                // Execute runs synchronously on the worker thread. Input requests made inside it
                // block here until the starting thread releases the wait handle.
                ExecutingTest.Execute();

                // Handlers are detached so the finished test object can no longer reach this
                // manager's state.
                ExecutingTest.TestInputRequired -= ExecutingTest_TestInputRequired;
                ExecutingTest.TestProgressUpdated -= ExecutingTest_TestProgressUpdated;
                ExecutingTest.TestExecutionCompleted -= ExecutingTest_TestExecutionCompleted;
                ExecutingTest.TestExecutionPaused -= ExecutingTest_TestExecutionPaused;

                // CleanUp is called while the reference is still set; only then is the
                // executing-test slot cleared for StopExecution.
                ExecutingTest.CleanUp();
                UpdateUI();
                ExecutingTest = null;
            }
            catch (Exception exception)
            {
                // On an exception the error is logged and a status message sent. The test detail
                // keeps whatever status its handlers had set.
                ExecutingTest.TestInputRequired -= ExecutingTest_TestInputRequired;
                ExecutingTest.TestProgressUpdated -= ExecutingTest_TestProgressUpdated;
                ExecutingTest.TestExecutionCompleted -= ExecutingTest_TestExecutionCompleted;

                ExecutingTest.CleanUp();
                ExecutingTest = null;
                Logger.Log(exception);
                m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, String.Format("{0}: \"{1}\"",
                    LocalizationManager.QualificationErrorTestExecutionError, testDisplayName));
            }

            // Clearing these makes UpdateProgress a no-op until the next single test starts.
            m_executingTestDetail = null;
            m_executingTestPercentCompleted = 0;
        }

        /// <summary>
        /// Executes a specific set of tests using a batch test algorothm and handles the statuses.
        /// </summary>
        /// <param name="tests">set of tests in a batch to execute.</param>
        private void ExecuteTestBatch(List<TestDetails> tests)
        {
            if ((tests == null) || (tests.Count == 0))
            {
                throw new ArgumentException("Tests are zero or null", "tests");
            }

            // All tests of the group go to one instance of the class named by the first test. The
            // first test also serves as the batch's detail.
            string batchClassName = tests[0].BatchClassName;
            m_executingTestBatchDetail = tests[0];
            m_executingTestBatchPercentCompleted = 0;
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateProgress);

            try
            {
                ITestBatch executingTestBatch = null;
                try
                {
                    executingTestBatch = Activator.CreateInstance(null, batchClassName).Unwrap() as ITestBatch;
                }
                catch
                {
                    executingTestBatch = null;
                }

                if (executingTestBatch == null)
                {
                    // The batch object could not be created, so every still-pending test in the
                    // group is marked aborted.
                    TestDetails.SetAllTestsPendingStatusToAborted(tests);
                    m_executingTestBatchDetail = null;
                    m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, String.Format("{0}: \"{1}\"",
                        LocalizationManager.QualificationErrorCouldNotFindTestBatchError, batchClassName));
                    return;
                }

                ExecutingTestBatch = executingTestBatch;

                // Input requests from a batch use the same blocking handshake as single tests.
                ExecutingTestBatch.TestBatchInputRequired += ExecutingTest_TestInputRequired;
                ExecutingTestBatch.TestBatchProgressUpdated += ExecutingTestBatch_TestProgressUpdated;
                ExecutingTestBatch.TestBatchExecutionCompleted += ExecutingTestBatch_TestExecutionCompleted;
                ExecutingTestBatch.TestBatchProgressPaused += ExecutingTestBatch_TestBatchProgressPaused;

                // ExecuteBatch runs synchronously on the worker. This method sets the group's
                // statuses only when creation fails.
                ExecutingTestBatch.ExecuteBatch(tests);

                ExecutingTestBatch.TestBatchInputRequired -= ExecutingTest_TestInputRequired;
                ExecutingTestBatch.TestBatchProgressUpdated -= ExecutingTestBatch_TestProgressUpdated;
                ExecutingTestBatch.TestBatchExecutionCompleted -= ExecutingTestBatch_TestExecutionCompleted;
                ExecutingTestBatch.TestBatchProgressPaused -= ExecutingTestBatch_TestBatchProgressPaused;
                ExecutingTestBatch = null;
            }
            catch (Exception exception)
            {
                ExecutingTestBatch.TestBatchInputRequired -= ExecutingTest_TestInputRequired;
                ExecutingTestBatch.TestBatchProgressUpdated -= ExecutingTestBatch_TestProgressUpdated;
                ExecutingTestBatch.TestBatchExecutionCompleted -= ExecutingTestBatch_TestExecutionCompleted;
                ExecutingTestBatch = null;
                Logger.Log(exception);
                m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, String.Format("{0}: \"{1}\"",
                    LocalizationManager.QualificationErrorTestBatchExecutionError, batchClassName));
            }

            // Reset so the next group starts from zero.
            m_executingTestBatchDetail = null;
            m_executingTestBatchPercentCompleted = 0;
        }

        /// <summary>
        /// Sets the test status based on the value of the result argument.
        /// </summary>
        /// <param name="result">Indicates the result ot the test execution</param>
        private void SetExecutingTestStatusOnCompletion(Boolean? result)
        {
            // The nullable result maps to statuses: null means aborted, true means passed, false
            // means completed with error.
            if (result == null)
            {
                m_executingTestDetail.Status = TestStatus.Aborted;
            }
            else if ((Boolean)result == true)
            {
                m_executingTestDetail.Status = TestStatus.CompletedPassed;
            }
            else
            {
                m_executingTestDetail.Status = TestStatus.CompletedWithError;
            }
        }

        /// <summary>
        /// Updates the total progress of the entire executed tests.
        /// </summary>
        private void UpdateProgress()
        {
            // Returns unless a single test is running, so batch groups do not move the overall bar
            // through this method.
            if (m_executingTestDetail == null)
            {
                return;
            }

            // Example with 4 tests, the third running at 50%: (3 − 1) / 4 = 0.5 finished, plus (1
            // / 4) × 0.5 = 0.125 in progress, giving 62.5. IndexOfValue uses the default equality
            // for TestDetails.
            Double totalIndex = m_allSortedTests.Count;
            const Boolean stepPerTest = true;
            Double testIndex = m_allSortedTests.IndexOfValue(m_executingTestDetail) + 1;

            if (stepPerTest)
            {
                // Compute how much has been completed by finished tests
                Double stepsCompleted = (testIndex - 1) / totalIndex;

                // Add how much in progress has been completed
                Double inTestCompleted = m_executingTestDetail == null ? m_executingTestBatchPercentCompleted : m_executingTestPercentCompleted;
                Double inTestStepCompleted;
                // A percent outside 0 to 100 adds no partial step, so the bar stays at the start
                // of the current test.
                if ((inTestCompleted >= 0) && (inTestCompleted <= 100))
                {
                    inTestStepCompleted = (1 / totalIndex) * (inTestCompleted / 100);
                }
                else
                {
                    inTestStepCompleted = 0;
                }

                stepsCompleted += inTestStepCompleted;
                stepsCompleted *= 100;
                RaiseProgressUpdated(stepsCompleted, null);
            }
        }

        /// <summary>
        /// Update the ui.
        /// </summary>
        private void UpdateUI()
        {
            // Queues an empty action at Background priority and waits for it. That gives the
            // dispatcher a chance to process pending rendering first.
            Application.Current.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Raises the StatusUpdated event.
        /// </summary>
        private void RaiseStatusUpdated(String message)
        {
            // Each Raise method invokes its subscribers synchronously, on whichever thread calls
            // it.
            if (StatusUpdated != null)
            {
                StatusUpdated(this, new StatusUpdatedEventArgs(message));
            }
        }

        /// <summary>
        /// Raises the ProgressUpdated event.
        /// </summary>
        private void RaiseProgressUpdated(Double percentCompleted, string message)
        {
            if (ProgressUpdated != null)
            {
                ProgressUpdated(this, new ProgressUpdatedEventArgs(percentCompleted, message));
            }
        }

        /// <summary>
        /// Raises the ProgressPaused event.
        /// </summary>
        private void RaiseProgressPaused(ProgressPausedEventArgs eventArgs)
        {
            if (ProgressPaused != null)
            {
                ProgressPaused(this, eventArgs);
            }
        }

        /// <summary>
        /// Raises the InputRequired event.
        /// </summary>
        private void RaiseInputRequired(InputRequiredEventArgs e)
        {
            if (InputRequired != null)
            {
                InputRequired(this, e);
            }
        }

        /// <summary>
        /// Raises the ActionCompleted event.
        /// </summary>
        private void RaiseActionCompleted(ActionType actionType, String message, Boolean? result = null, List<Telerik.Reporting.Report> reports = null)
        {
            // A StopAction or a failed start passes no reports, so the reports argument defaults
            // to null.
            if (ActionCompleted != null)
            {
                ActionCompleted(this, new ActionCompletedEventArgs(actionType, message, result, reports));
            }
        }

        /// <summary>
        /// Clean up before unloading module.
        /// </summary>
        public void CleanUp()
        {
            if (m_inputRequiredAutoResetEvent != null)
            {
                // Disposing the wait handle releases its OS handle.
                m_inputRequiredAutoResetEvent.Dispose();
            }

            if (m_backgroundTestExecuter != null)
            {
                // Detaching the handlers keeps the worker from calling back into this instance.
                m_backgroundTestExecuter.DoWork -= BackgroundTestExecuter_DoWork;
                m_backgroundTestExecuter.ProgressChanged -= BackgroundTestExecuter_ProgressChanged;
                m_backgroundTestExecuter.RunWorkerCompleted -= BackgroundTestExecuter_RunWorkerCompleted;

                m_backgroundTestExecuter = null;
            }
        }

        /// <summary>
        /// Executes all tests in a background thread.
        /// </summary>
        private void BackgroundTestExecuter_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs every test in key order, consecutive batch tests as one batch, and checks the
            // abort flag before each one.
            if (m_allSortedTests.Count > 0)
            {
                // ToList copies the values in key order before the loop starts. An exception
                // thrown here is caught by the worker and reaches RunWorkerCompleted as e.Error.
                ExecuteTests(m_allSortedTests.Values.ToList());
            }
        }

        /// <summary>
        /// Reports progress of a currently executing test.
        /// </summary>
        private void BackgroundTestExecuter_ProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries an ExecutingTestStatus code, not a percent. What happens
            // next depends on the type of UserState, and a single report can take more than one of
            // these branches.
            if (e.UserState is List<Telerik.Reporting.Report>)
            {
                List<Telerik.Reporting.Report> results = e.UserState as List<Telerik.Reporting.Report>;

                if (results != null)
                {
                    m_reports.AddRange(results);
                }
            }

            if (e.UserState is InputRequiredEventArgs)
            {
                RaiseInputRequired(e.UserState as InputRequiredEventArgs);
                // InputRequired subscribers run synchronously. Only after they return does Set
                // release the worker blocked in WaitOne, and the AutoResetEvent then resets
                // itself.
                m_inputRequiredAutoResetEvent.Set();
            }

            // Overall progress is recomputed here, on the thread that called RunWorkerAsync.
            if (e.ProgressPercentage == (Int32)ExecutingTestStatus.UpdateProgress)
            {
                UpdateProgress();
            }

            // Any non-empty string becomes a status update. That includes the message sent with a
            // completion's UpdateProgress report.
            String message = e.UserState as String;
            if (String.IsNullOrEmpty(message) == false)
            {
                RaiseStatusUpdated(message);
            }
        }

        /// <summary>
        /// Indicates that the execution of all tests has completed.
        /// </summary>
        private void BackgroundTestExecuter_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
            String message = null;
            Boolean? result;

            // All passed gives true, all aborted gives null, and any mix gives false. For example,
            // Passed plus Aborted gives false. An empty test list gives true, because the
            // all-passed check comes first.
            if (e.Error == null)
            {
                // Determine overall success from success from all tests
                Boolean allSucceeded = true;
                Boolean allAborted = true;
                foreach (KeyValuePair<string, TestDetails> test in m_allSortedTests)
                {
                    if (test.Value.Status != TestStatus.CompletedPassed)
                    {
                        allSucceeded = false;
                    }
                    if (test.Value.Status != TestStatus.Aborted)
                    {
                        allAborted = false;
                    }
                }

                if (allSucceeded)
                {
                    result = true;
                }
                else if (allAborted)
                {
                    result = null;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                // A worker exception is logged and handled as an abort.
                Logger.Log(e.Error);
                message = LocalizationManager.QualificationErrorTestsExecutionError;
                result = null;
                IsAbortRequested = true;
            }

            // Both a stop request and a fully aborted run end with a StopAction. Any test still
            // pending is marked aborted, and the flag is cleared for the next run.
            if (IsAbortRequested || (result == null))
            {
                message = LocalizationManager.QualificationMessageExecutionAborted;
                TestDetails.SetAllTestsPendingStatusToAborted(m_instrumentTests);
                TestDetails.SetAllTestsPendingStatusToAborted(m_nonInstrumentTests);
                RaiseActionCompleted(ActionType.StopAction, message);
                IsAbortRequested = false;
            }
            else
            {
                //Raise action completed event.
                RaiseActionCompleted(ActionType.StartAction, message, result, m_reports);
            }

            // Cleared last, so ActionCompleted handlers still see IsRunning true, and a
            // StartExecution from inside them is ignored.
            IsRunning = false;
        }

        /// <summary>
        /// Hanldes input required event by a currently executing test.
        /// </summary>
        private void ExecutingTest_TestInputRequired(Object sender, InputRequiredEventArgs e)
        {
            // Sends the request to the starting thread, then blocks the worker, and the test with
            // it, until the handler there calls Set.
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.InputRequired, e);
            m_inputRequiredAutoResetEvent.WaitOne();
        }

        /// <summary>
        /// Handles progress event by a currently executing test.
        /// </summary>
        private void ExecutingTest_TestProgressUpdated(Object sender, ProgressUpdatedEventArgs e)
        {
            //We want to ignore percent values less than zero.
            if ((e.PercentCompleted >= 0) && (e.PercentCompleted <= 100))
            {
                // Stored before the report, so UpdateProgress on the other thread reads the new
                // value.
                m_executingTestPercentCompleted = e.PercentCompleted;
                m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateProgress);
            }

            // The message is always sent; null or empty messages are dropped in the
            // ProgressChanged handler.
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, e.Message);
        }

        /// <summary>
        /// Handles on execution completed event by a currently executing test.
        /// </summary>
        private void ExecutingTest_TestExecutionCompleted(Object sender, ExecutionCompletedEventArgs e)
        {
            // Status is set from IsPassed, and the percent jumps to 100 so the bar reaches the end
            // of this test's step.
            SetExecutingTestStatusOnCompletion(e.IsPassed);
            m_executingTestPercentCompleted = 100;

            //Send completion status
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateProgress, e.Message);
            // A report list in UserState is added to m_reports by the ProgressChanged handler,
            // whatever the status code.
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, e.Reports);

        }

        /// <summary>
        /// Handles progress paused event by a currently executing test.
        /// </summary>
        private void ExecutingTest_TestExecutionPaused(Object sender, ProgressPausedEventArgs e)
        {
            // Passed straight to subscribers on the thread the test raises it on, not through
            // ReportProgress.
            RaiseProgressPaused(e);
        }

        /// <summary>
        /// Handles input required event by a currently executing test batch.
        /// </summary>
        private void ExecutingTestBatch_TestInputRequired(Object sender, InputRequiredEventArgs e)
        {
            // Uses the same blocking handshake as ExecutingTest_TestInputRequired.
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.InputRequired, e);
            m_inputRequiredAutoResetEvent.WaitOne();
        }

        /// <summary>
        /// Handles progress event by a currently executing test bacth.
        /// </summary>
        private void ExecutingTestBatch_TestProgressUpdated(Object sender, ProgressUpdatedEventArgs e)
        {
            //We want to ignore percent values less than zero.
            if ((e.PercentCompleted >= 0) && (e.PercentCompleted <= 100))
            {
                // Only this field changes. UpdateProgress returns early while no single test is
                // set, so the overall bar does not move.
                m_executingTestBatchPercentCompleted = e.PercentCompleted;
                m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateProgress);
            }

            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, e.Message);
        }

        /// <summary>
        /// Handles on execution completed event by a currently executing test.
        /// </summary>
        private void ExecutingTestBatch_TestExecutionCompleted(Object sender, ExecutionCompletedEventArgs e)
        {
            // Only the batch percent and the report messages change here. Statuses of the batch's
            // tests are not set in this handler.
            m_executingTestBatchPercentCompleted = 100;

            //Send completion status
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateProgress, e.Message);
            m_backgroundTestExecuter.ReportProgress((Int32)ExecutingTestStatus.UpdateStatus, e.Reports);
        }

        /// <summary>
        /// Handles progress paused event by a currently executing test bact.
        /// </summary>
        private void ExecutingTestBatch_TestBatchProgressPaused(Object sender, ProgressPausedEventArgs e)
        {
            // Like single-test pauses, batch pauses go out directly, not through the worker's
            // progress channel.
            RaiseProgressPaused(e);
        }
    }
}
