using Agilent.AriaMx.Infrastructure;
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// action type.
    /// </summary>
    public enum ActionType
    {        
        /// <summary>
        /// starting action.
        /// </summary>
        StartAction,

        /// <summary>
        /// stopping action.
        /// </summary>
        StopAction,
    }

    /// <summary>
    /// a file name attribute.
    /// </summary>
    public interface IFilename
    {
        /// <summary>
        /// Gets or sets the full file name.
        /// </summary>
        string Filename { get; set; }
    }

    /// <summary>
    /// interface for qualification tests.
    /// </summary>
    public interface ITest : ICleanable
    {
        /// <summary>
        /// occurs when completed.
        /// </summary>
        event EventHandler<ExecutionCompletedEventArgs> TestExecutionCompleted;

        /// <summary>
        /// Occurs when execution is paused.
        /// </summary>
        event EventHandler<ProgressPausedEventArgs> TestExecutionPaused;

        /// <summary>
        /// occurs when progress changed.
        /// </summary>
        event EventHandler<ProgressUpdatedEventArgs> TestProgressUpdated;

        /// <summary>
        /// occurs when additional input from user is required.
        /// </summary>
        event EventHandler<InputRequiredEventArgs> TestInputRequired;

        /// <summary>
        /// executes the test.
        /// </summary>
        void Execute();

        /// <summary>
        /// Aborts the test execution.
        /// </summary>
        void Abort();
    }

    /// <summary>
    /// interface for a batch of tests.
    /// </summary>
    public interface ITestBatch
    {
        /// <summary>
        /// occurs when completed.
        /// </summary>
        event EventHandler<ExecutionCompletedEventArgs> TestBatchExecutionCompleted;

        /// <summary>
        /// occurs when progress changed.
        /// </summary>
        event EventHandler<ProgressUpdatedEventArgs> TestBatchProgressUpdated;

        /// <summary>
        /// occurs when additional input from user is required.
        /// </summary>
        event EventHandler<InputRequiredEventArgs> TestBatchInputRequired;

        /// <summary>
        /// occurs when progress is paused.
        /// </summary>
        event EventHandler<ProgressPausedEventArgs> TestBatchProgressPaused;

        /// <summary>
        /// Executes a batch of tests.
        /// </summary>
        /// <param name="tests">tests to execute.</param>
        void ExecuteBatch(List<TestDetails> tests);

        /// <summary>
        /// Aborts the test in progress.
        /// </summary>
        void AbortBatch();
    }

    /// <summary>
    /// What a progress report of the test manager's worker carries; sent in place of a percentage.
    /// </summary>
    public enum ExecutingTestStatus
    {
        /// <summary>
        /// the progress of the executing test changed.
        /// </summary>
        UpdateProgress,

        /// <summary>
        /// a status message or the test reports.
        /// </summary>
        UpdateStatus,

        /// <summary>
        /// the executing test needs input from the user.
        /// </summary>
        InputRequired,
    }

    /// <summary>
    /// Qualification type.
    /// </summary>
    public enum QualificationType
    {
        /// <summary>
        /// installation qualification.
        /// </summary>
        InstallationQualification,

        /// <summary>
        /// operational qualification.
        /// </summary>
        OperationalQualification,

        /// <summary>
        /// performance qualification.
        /// </summary>
        PerformanceQualification
    }

    /// <summary>
    /// input requirements of a test.
    /// </summary>
    public enum TestInputType
    {
        /// <summary>
        /// not required.
        /// </summary>
        NotRequired,

        /// <summary>
        /// instrument inputs.
        /// </summary>
        Instrument,

        /// <summary>
        /// software inputs.
        /// </summary>
        Software,
    }

    /// <summary>
    /// status of a test.
    /// </summary>
    public enum TestStatus
    {
        /// <summary>
        /// completed with passed result.
        /// </summary>
        CompletedPassed,

        /// <summary>
        /// completed with error.
        /// </summary>
        CompletedWithError,

        /// <summary>
        /// aborted.
        /// </summary>
        Aborted,

        /// <summary>
        /// in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// pending.
        /// </summary>
        Pending,

        /// <summary>
        /// not selected.
        /// </summary>
        NotSelected,

        /// <summary>
        /// selected.
        /// </summary>
        Selected,
    }
}
