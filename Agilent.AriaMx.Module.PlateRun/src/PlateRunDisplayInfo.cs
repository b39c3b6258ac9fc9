/*
 * Tracks one experiment's run on a connected instrument for the UI. It turns socket service events
 * into a PlateRunState, warm-up progress, and remaining and elapsed seconds, and it drives start,
 * pause, resume, abort, release and the post-run download and auto-save. Runtime statuses from the
 * socket are queued and then drained by a polling thread, which updates the state and re-raises
 * CurrentRunStatusChanged. A run-complete event starts a BackgroundWorker that downloads the
 * experiment info, saves it through the event aggregator and waits on two AutoResetEvents; it then
 * raises RunStatusChanged and returns to Idle. CleanUp ends the object by dropping every
 * subscription and the socket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Agilent.AriaMx.Communication;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Events;
using System.Linq.Expressions;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Module.ThermalProfile;
using Application = System.Windows.Application;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Reporting = Agilent.AriaMx.Infrastructure.ReportServices;
using System.Xml.Serialization;
using System.IO;

namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// Property changes are raised from whichever thread sets them, including the polling thread
    /// and the run-complete worker. CleanUp is the ICleanable end of the object; after it runs, the
    /// warm-up setters throw.
    /// </summary>
    public class PlateRunDisplayInfo : Microsoft.Practices.Prism.ViewModel.NotificationObject, ICleanable
    {
        #region Member Variables

        /// <summary>
        /// Comes from the model's InstrumentConnector in the constructor and is set to null by
        /// UnsubscribeEvents. Most public methods dereference it unchecked, so they need a model
        /// with a connector and must run before UnsubscribeEvents.
        /// </summary>
        private ISocketService m_instSocketService = null;
        private SinglePlateRunScreenSetModel m_plateRunScreenSetModel = null;

        /// <summary>
        /// Serves only for change detection in the EstimatedRunTime setter, because the getter
        /// recomputes the value on every read.
        /// </summary>
        private TimeSpan m_estimatedRunTime = new TimeSpan();
        private bool m_isWarmup = false;
        private int m_warmupStatus = 0;
        private bool m_isDisposed = false;
        /// <summary>
        /// Static, so a single pause flag is shared by every instance in the process. A pause seen
        /// by one instance's worker changes how the next status is read by all the others.
        /// </summary>
        private static bool m_isPaused = false;
        private bool m_isRunAbortd = false;
        /// <summary>
        /// Seconds, copied from each matching runtime status and reset to 0 when the run completes.
        /// </summary>
        private int m_timeRemaining;
        /// <summary>
        /// Seconds; the setter mirrors it into PlateRunInstrumentData.ExperimentElapsedTime.
        /// </summary>
        private int m_elapsedTime;
        // Without an instrument the plate stays as it was made: not started.
        private PlateRunState m_plateRunState = PlateRunState.NotStarted;
        /// <summary>
        /// Runs the single-pass DoWork overload of WorkerThread_CheckError. Its completion handler
        /// starts it again while the queue still holds events.
        /// </summary>
        private BackgroundWorker m_workerThread;
        private string m_experimentKey;
        private IExperimentsContainer m_experimentContainer;
        private IEventAggregator m_eventAggregator;
        private IExperimentService m_experimentService;
        /// <summary>
        /// The polling thread, created lazily by the first matching runtime status. It keeps
        /// looping while this field is non-null; the run-complete worker and ReleaseMonitor abort
        /// it and set the field back to null.
        /// </summary>
        private Thread m_runtimeStatusThread;
        /// <summary>
        /// Set by StartRun, CaptureMonitorInstrument and UpdateMonitorStartRunStatus. When true,
        /// CanAutoSave allows an auto-save whatever the discard flag or run status.
        /// </summary>
        private bool m_isSimulation = false;
        private SubscriptionToken m_saveExperimentSuccessToken;
        /// <summary>
        /// Address of the instrument whose auto-save is pending. It is set on the UI thread just
        /// before SaveExperimentEvent is published and cleared by the save-success handler, which
        /// ignores saves while it is empty.
        /// </summary>
        private string m_activeInstrument;
        /// <summary>
        /// Save outcome passed from the save-success handler to AutoSaveCurrentExperiment: Yes on
        /// success and No otherwise.
        /// </summary>
        private InstrumentState m_currentState;
        /// <summary>
        /// Set by the save-success handler. AutoSaveCurrentExperiment waits on it with no timeout,
        /// and because it auto-resets, each Set releases exactly one wait.
        /// </summary>
        private AutoResetEvent m_waitSaveExperimentSucessEvent;
        /// <summary>
        /// Set when the instrument reports that its save completed, or when the socket for
        /// m_activeInstrument disconnects. DownloadExperimentInfo waits on it for up to 120 s, and
        /// a Set that arrives before the wait stays signalled until that wait consumes it.
        /// </summary>
        private AutoResetEvent m_waitSaveExperimentSucessAtInstrument;
        /// <summary>
        /// Statuses waiting for the polling thread. Every enqueue, dequeue and clear locks on this
        /// queue object itself.
        /// </summary>
        private Queue<RuntimeStatusEventArgs> m_instrumentRuntimeStatusEventQueue = new Queue<RuntimeStatusEventArgs>();
        #endregion Member Variables

        #region Public Events
        /// <summary>
        /// Current Run Status Changed Event
        /// </summary>
        public event EventHandler<RuntimeStatusEventArgs> CurrentRunStatusChanged;

        /// <summary>
        /// RunStatusChanged Event
        /// </summary>
        public event EventHandler<RunStatusChangedEventArgs> RunStatusChanged;
        #endregion Public Events

        #region Contructors

        /// <summary>
        /// Subscribes to the socket events before working out the state. If the instrument is
        /// already running this experiment's key, the object starts in Started, with warm-up taken
        /// from the socket. If it is running another key, the object starts Disabled. If the
        /// instrument is Not_Ready, it starts Idle (ready to run).
        /// </summary>
        public PlateRunDisplayInfo(SinglePlateRunScreenSetModel currentModel, 
            string experimentKey,
            IExperimentsContainer experimentContainer, 
            IEventAggregator eventAggregator,
            IExperimentService experimentService)
        {
            // SubscribeEvent dereferences m_eventAggregator straight away, so eventAggregator must
            // not be null. The other arguments are stored as given.
            m_plateRunScreenSetModel = currentModel;
            m_experimentKey = experimentKey;
            m_experimentContainer = experimentContainer;
            m_eventAggregator = eventAggregator;
            m_experimentService = experimentService;
            // Both events start unsignalled, so the first wait on either blocks until a matching
            // Set.
            m_waitSaveExperimentSucessEvent = new AutoResetEvent(false);
            m_waitSaveExperimentSucessAtInstrument = new AutoResetEvent(false);
            SubscribeEvent();
            // In the constructor this field is always still null, so the worker is always created
            // here. Its DoWork is the single-pass overload of WorkerThread_CheckError.
            if (m_workerThread == null)
            {
                m_workerThread = new BackgroundWorker();
                m_workerThread.DoWork += new DoWorkEventHandler(WorkerThread_CheckError);
                m_workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_workerThread_RunWorkerCompleted);
            }

            // With a null model the socket stays null, the state stays NotStarted and both times
            // stay zero.
            if (m_plateRunScreenSetModel != null)
            {
                m_instSocketService = m_plateRunScreenSetModel.InstrumentConnector;
                if (m_instSocketService != null)
                {
                    // These four socket events stay hooked for the life of the object.
                    // RuntimeStatusChanged is hooked separately, and only while a run of this
                    // experiment is being followed. UnsubscribeEvents removes all five.
                    m_instSocketService.RunCompleteStatusChanged += new EventHandler<RunCompleteEventArgs>(InstSocketService_RunCompleteStatusChanged);
                    m_instSocketService.StartRunExperimentNotification += new EventHandler<RunExperimentEventArgs>(InstSocketService_StartRunExperimentNotification);
                    m_instSocketService.InstrumentSaveCompletedNotification += new EventHandler<InstrumentSaveCompletedEventArgs>(InstSocketService_InstrumentSaveCompletedNotification);
                    m_instSocketService.ConnectStatusChanged += new EventHandler<ConnectStatusEventArgs>(m_instSocketService_ConnectStatusChanged);

                    // The mapping is as follows. If IsRunning is anything but No and the key
                    // matches, the state becomes Started, with warm-up taken from PreRunWaiting
                    // and WarmupProgress. If the key differs, it becomes NotReadyToRun. If
                    // IsRunning is No, it becomes Idle. Entering Started also stamps
                    // ExperimentRunTime with the current time.
                    if (m_instSocketService.IsRunning != InstrumentState.No)
                    {
                        if (m_instSocketService.CurrentRunningExperimentKey == experimentKey)
                        {
                            CurrentPlateRunState = PlateRunState.Started;
                            if (m_instSocketService.PreRunWaiting)
                            {
                                IsWarmUp = true;
                                WarmupStatus = Convert.ToInt32(m_instSocketService.WarmupProgress);
                            }
                            else
                            {
                                IsWarmUp = false;
                                WarmupStatus = 0;
                            }
                            
                            // This object is joining a run of its own key that is already in
                            // progress, so statuses for it start filling the queue at once.
                            SubscribeInstrumentSocketRuntimeStatusChangedEvent();
                        }
                        else
                            CurrentPlateRunState = PlateRunState.NotReadyToRun;
                    }
                    else
                        CurrentPlateRunState = PlateRunState.Idle;
                }

                // This runs after the state is known, because the instrument's estimate is used
                // only in Started and the thermal profile estimate otherwise.
                EstimatedRunTime = GetEstimatedRunTime();
                ElapsedTime = GetElapsedTime();
            }
        }

       
        #endregion Contructors

        #region Public Properties
        /// <summary>
        /// Gets instrument socket
        /// </summary>
        internal ISocketService SocketService
        {
            get { return m_instSocketService; }
        }

        /// <summary>
        /// Check instrument dye configuration has software configuration
        /// </summary>
        public DyeConfigurationStatus InstrumentDyeConfigurationStatus { get; set; }

        /// <summary>
        /// Gets or set the Plate run states
        /// </summary>
        public PlateRunState CurrentPlateRunState
        {
            get
            {
                return m_plateRunState;
            }
            set
            {
                // Assigning the current value does nothing: no timestamp, no message update and no
                // notification.
                if(m_plateRunState == value)
                    return;
                // The run time is stamped on entering Started, or on leaving QueuedForRun for any
                // state. For example, QueuedForRun to Idle stamps it, but Idle to Paused does not.
                // The model is dereferenced without a check, so this path needs a model.
                if (value == PlateRunState.Started || m_plateRunState == PlateRunState.QueuedForRun)
                    m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentRunTime = DateTime.Now;
                m_plateRunState = value;
                // The message is recomputed before the notification, so bindings read the new text
                // together with the new state. PlateRunStateMessage raises no notification of its
                // own.
                SetPlateRunStateMessage();
                RaisePropertyChanged(() => this.CurrentPlateRunState);
            }
        }

        public string PlateRunStateMessage { get; set; }
        /// <summary>
        /// Gets or sets run progress bar status
        /// </summary>
        public bool IsWarmUp
        {
            get 
            {
                return m_isWarmup; 
            }
            set 
            {
                // The dispose check comes before the equality test, so after CleanUp this throws
                // ObjectDisposedException even when the value would not change. The run-complete
                // worker and ReleaseMonitor both set this property.
                CheckForObjectDispose();
                if (m_isWarmup == value)
                    return;

                m_isWarmup = value;

                RaisePropertyChanged(() => this.IsWarmUp);
                if(m_eventAggregator != null)
                {
                    // The key published is the experiment service's RunningExperimentKey, not this
                    // object's key. m_experimentService must therefore be non-null whenever the
                    // aggregator is.
                    m_eventAggregator.GetEvent<WarmUpStatusChangedEvent>().Publish(new KeyValuePair<string, bool>(m_experimentService.RunningExperimentKey, IsWarmUp));
                }
            }
        }

        /// <summary>
        /// Gets or sets if run aborted
        /// </summary>
        public bool IsRunAborted
        {
            get
            {
                return m_isRunAbortd;
            }
            set
            {
                if (m_isRunAbortd == value)
                    return;

                m_isRunAbortd = value;

                RaisePropertyChanged(() => this.IsRunAborted);
            }
        }

        /// <summary>
        /// Gets or sets run progress bar status
        /// </summary>
        public int WarmupStatus
        {
            get { return m_warmupStatus; }
            set
            {
                // Like IsWarmUp, this throws after CleanUp even for an unchanged value.
                CheckForObjectDispose();
                if (m_warmupStatus == value)
                    return;

                m_warmupStatus = value;

                RaisePropertyChanged(() => this.WarmupStatus);
            }
        }

        /// <summary>
        /// Gets or sets remaining time
        /// </summary>
        public int TimeRemaining
        {
            get
            {
                return m_timeRemaining;
            }
            set
            {
                if (m_timeRemaining == value)
                    return;
                m_timeRemaining = value;
                RaisePropertyChanged(() => this.TimeRemaining);
            }
        }

        /// <summary>
        /// Gets or sets estimated run time
        /// </summary>
        public TimeSpan EstimatedRunTime
        {
            get
            {
                // Reads always recompute, so the result can differ from the value last set. The
                // setter only decides whether a change notification is raised.
                return GetEstimatedRunTime();
            }
            set
            {
                if (m_estimatedRunTime == value) 
                    return;

                m_estimatedRunTime = value;

                RaisePropertyChanged(() => this.EstimatedRunTime);
            }
        }

        /// <summary>
        /// Gets or sets elapsed time
        /// </summary>
        public int ElapsedTime
        {
            get
            {
                return m_elapsedTime;
            }
            set
            {
                if (m_elapsedTime == value)
                    return;

                m_elapsedTime = value;
                // Keeps the instrument data's elapsed time in step. It is skipped when the model
                // or its instrument data is null, for example after CleanUp.
                if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null)
                {
                    m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentElapsedTime = ElapsedTime;
                }
                RaisePropertyChanged(() => this.ElapsedTime);
            }
        }

        /// <summary>
        /// Set to empty at the start of each ValidateDyeConfiguration, and set to the filter name
        /// when two used optic paths share a module number.
        /// </summary>
        public string DuplicateFilterSet { get; set; }

        /// <summary>
        /// True only when SyncDyeConfiguration found an instrument module number that is missing
        /// from the protocol's filter sets.
        /// </summary>
        public bool FilterSetNotUpdated { get;  set; }


        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Runs on a temporary BackgroundWorker when the instrument reports run complete. The order
        /// of steps is: tell the UI the run stopped, stop runtime status handling, download the
        /// experiment info if needed, auto-save, delete the experiment on the instrument and
        /// disconnect, raise RunStatusChanged, then reset to Idle.
        /// </summary>
        private void WorkerThreadRunComplete_DoWork(object sender, DoWorkEventArgs arg)
        {
            // The state is captured before anything changes it, so RunStatusChanged below depends
            // on the state when the run ended, not on the Idle set at the end.
            PlateRunState prs = this.CurrentPlateRunState;
            RunCompleteEventArgs args = (RunCompleteEventArgs)arg.Argument;
            // Dispatcher.Invoke blocks until the UI thread has run this. Data of a plate that was
            // only queued is marked not to be saved, and then listeners learn that the run
            // stopped.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                string selectedExpkey = m_experimentService.RunningExperimentKey;
                if (this.CurrentPlateRunState == PlateRunState.QueuedForRun)
                    this.m_plateRunScreenSetModel.PlateRunInstrumentData.SaveData = false;
                m_eventAggregator.GetEvent<ExperimentRunStopEvent>().Publish(new KeyValuePair<string, PlateRunState>(selectedExpkey, PlateRunState.Completed));
            }));
            // lock(this) serialises this sequence with any other code that locks the same
            // instance, such as a second run-complete worker.
            lock (this)
            {
                m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_experimentKey, WaitingMode.WaitProcessing));
                // The queued statuses are dropped and the runtime handler is removed, so no more
                // statuses of this run get queued.
                lock (m_instrumentRuntimeStatusEventQueue)
                    m_instrumentRuntimeStatusEventQueue.Clear();
                UnsubcribeInstrumentSocketRuntimeStatusChangedEvent();
                // If CleanUp has already run, this throws and ends the worker before any download
                // or save.
                IsWarmUp = false;
                InstrumentState status = args.Status;
                RunStatus runStatus = GetRunStatus(status);
                string processId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
                // The temp folder path ends in the current process id, so separate processes never
                // share ExperimentInfo.xml. DownloadExperimentInfo deletes that whole folder after
                // reading the file.
                string tempFolderPath = System.IO.Path.GetTempPath() + @"Agilent AriaMx\TempFiles\" + processId + @"\";
                string fileName = "ExperimentInfo.xml";
                string fullpath = Path.Combine(tempFolderPath, fileName);
                // A failed download or a failed auto-save replaces the run status with
                // FailToDownload. Every branch disconnects the socket, except when no download is
                // made and the connection is already lost.
                if (IsDownloadExperimentInfo(args.Status, args.IPAddress, args.DiscardData))
                {
                    // Listeners see WaitSaving only when a download is attempted; otherwise the
                    // status stays at WaitProcessing.
                    m_eventAggregator.GetEvent<SavingStatusChangedEvent>().Publish(new KeyValuePair<string, WaitingMode>(m_experimentKey, WaitingMode.WaitSaving));
                    InstrumentState downloadstatus = DownloadExperimentInfo(args.IPAddress, fullpath);
                    if (downloadstatus == InstrumentState.Yes)
                    {
                        // After a successful download, saving depends on CanAutoSave. Without a
                        // save the socket is only disconnected, and the experiment stays on the
                        // instrument.
                        if (CanAutoSave(args.DiscardData, m_isSimulation, runStatus))
                        {
                            downloadstatus = AutoSaveCurrentExperiment(args.IPAddress);
                            if (downloadstatus == InstrumentState.Yes)
                            {
                                // Only a successful save leads to deleting the experiment on the
                                // instrument, and even then only when configuration allows it.
                                DeleteCurrentExperiment(args.IPAddress);
                                m_instSocketService.DisconnectFromSocket(args.IPAddress);
                            }
                            else
                            {
                                runStatus = RunStatus.FailToDownload;
                                m_instSocketService.DisconnectFromSocket(args.IPAddress);
                            }
                        }
                        else
                        {
                            m_instSocketService.DisconnectFromSocket(args.IPAddress);
                        }
                    }
                    else
                    {
                        runStatus = RunStatus.FailToDownload;
                        m_instSocketService.DisconnectFromSocket(args.IPAddress);
                    }
                }
                else
                {
                    // GetRunStatus maps only TimedOut and LostConnection to ConnectionLost, so
                    // those two are the only end states that skip this disconnect.
                    if (runStatus != RunStatus.ConnectionLost)
                    {
                        m_instSocketService.DisconnectFromSocket(args.IPAddress);
                    }
                }
                // Raised only if the plate was QueuedForRun, Paused or Started when this worker
                // began. A plate that was already Idle or NotReadyToRun gets no event.
                if (IsExperimentRunningOrHolding(prs))
                    RunStatusChanged(this, new RunStatusChangedEventArgs(runStatus,args.DiscardData,args.IPAddress));
                // Idle is set after the event, so handlers still see the old state. TimeRemaining
                // is zeroed and the polling thread is aborted and forgotten, so the next run's
                // first status creates a fresh thread.
                CurrentPlateRunState = PlateRunState.Idle;
                TimeRemaining = 0;
                if (m_runtimeStatusThread != null)
                {
                    m_runtimeStatusThread.Abort();
                    m_runtimeStatusThread = null;
                }
            }
        }
        /// <summary>
        /// Maps the instrument's end state to a RunStatus, and any state not listed, such as
        /// ExperimentCompleted, gives RunComplete. For example, ExperimentStopByError gives
        /// CancelPrimeByError, and No gives FailToDownload.
        /// </summary>
        private RunStatus GetRunStatus(InstrumentState state)
        {
            RunStatus runStatus = RunStatus.RunComplete;
            if (state == InstrumentState.TimedOut || state == InstrumentState.LostConnection)
                runStatus = RunStatus.ConnectionLost;
            else if (state == InstrumentState.ExperimentAbortedFromInstrument)
                runStatus = RunStatus.RunAbortedFromInstrument;
            else if (state == InstrumentState.ExperimentAbortedFromPC)
                runStatus = RunStatus.RunAbortedFromPC;
            else if (state == InstrumentState.ExperimentCancelPrimeFromInstrument)
                runStatus = RunStatus.CancelPrimeAtInstrument;
            else if (state == InstrumentState.ExperimentStopByError)
                runStatus = RunStatus.CancelPrimeByError;
            else if (state == InstrumentState.No)
                runStatus = RunStatus.FailToDownload;
            else if (state == InstrumentState.Error)
                runStatus = RunStatus.RunError;
            else if (state == InstrumentState.ExperimentCancelPrimeFromPC)
                runStatus = RunStatus.CancelPrimeAtPC;
            return runStatus;
        }

        /// <summary>
        /// Statuses for other experiments are ignored. A fresh BackgroundWorker runs the post-run
        /// sequence off the socket's event thread, because that sequence can block for up to 120 s
        /// on the download wait and without limit on the save wait.
        /// </summary>
        private void InstSocketService_RunCompleteStatusChanged(object sender, RunCompleteEventArgs e)
        {
            if (m_instSocketService.CurrentRunningExperimentKey == m_experimentKey)
            {
                BackgroundWorker tempWorker = new BackgroundWorker();
                tempWorker.DoWork += new DoWorkEventHandler(WorkerThreadRunComplete_DoWork);
                tempWorker.RunWorkerAsync(e);
            }
        }

        /// <summary>
        /// The order of checks matters. Simulation returns true before the guest and discard
        /// checks, so a simulated run auto-saves even with discardData set. Otherwise an experiment
        /// primed by a guest, as recorded by UpdateExperimentOwner, or discarded data blocks the
        /// save. After that, only RunComplete and the two abort statuses allow it; RunError, for
        /// example, gives false.
        /// </summary>
        private bool CanAutoSave(bool discardData, bool isSmulation, RunStatus runStatus)
        {
            if (isSmulation)
                return true;

            bool IsIQPrime = m_experimentService.IsExperimentPrimedByGuest.ContainsKey(m_experimentKey) && m_experimentService.IsExperimentPrimedByGuest[m_experimentKey];
            if (IsIQPrime)
                return false;

            if (discardData)
                return false;

            if (runStatus == RunStatus.RunComplete || runStatus == RunStatus.RunAbortedFromInstrument || runStatus == RunStatus.RunAbortedFromPC)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Body of the polling thread, which drains the whole queue every 250 ms. It stops when
        /// CleanUp sets m_isDisposed, when m_runtimeStatusThread is set to null, or when the socket
        /// has been unsubscribed.
        /// </summary>
        private void WorkerThread_CheckError()
        {
            while (!m_isDisposed && m_runtimeStatusThread != null)
            {
                Thread.Sleep(250);
                // The queue is a plain Queue<T>, filled from the socket event thread and drained
                // here, under a lock on the queue.
                RuntimeStatusEventArgs currentRunningInstrumentRuntimeStatus;
                while (TryDequeueRuntimeStatus(out currentRunningInstrumentRuntimeStatus))
                {
                    // UnsubscribeEvents nulls the socket, and returning here ends the thread.
                    if (m_instSocketService == null)
                        return;
                    // A status event received while still in Idle or Download, and not yet
                    // reporting Running, moves the state to Started. The estimate is then
                    // refreshed, because it depends on the Started state.
                    if ((CurrentPlateRunState == PlateRunState.Idle || CurrentPlateRunState == PlateRunState.QueuedForRun)
                        && m_instSocketService.RuntimeMessageStatus.RuntimeStatus.ExperimentStatus.CurrentExperimentRunStatus != ExperimentRunStatus.RunInProgress)
                    {
                        CurrentPlateRunState = PlateRunState.Started;
                        EstimatedRunTime = GetEstimatedRunTime();
                    }
                    else if (currentRunningInstrumentRuntimeStatus != null && currentRunningInstrumentRuntimeStatus.RuntimeStatus.ExperimentStatus.IsRunPaused)
                    {
                        CurrentPlateRunState = PlateRunState.Paused;
                    }

                    // Warm-up always follows the socket's current PreRunWaiting and
                    // WarmupProgress, not the dequeued item. The Idle/QueuedForRun check above
                    // also reads the socket's latest status, while the pause checks read the
                    // dequeued item.
                    if (m_instSocketService.PreRunWaiting)
                    {
                        IsWarmUp = true;
                        WarmupStatus = Convert.ToInt32(m_instSocketService.WarmupProgress);
                    }
                    else
                    {
                        IsWarmUp = false;
                        WarmupStatus = 0;
                    }
                    // m_isPaused remembers the last pause edge across items. An item reporting
                    // paused while the flag is clear sets Paused. An item reporting not paused
                    // while the flag is set clears it and leaves Paused. Because the flag is
                    // static, another instance may already have set it.
                    if (m_isPaused == false)
                    {
                        if (currentRunningInstrumentRuntimeStatus != null && currentRunningInstrumentRuntimeStatus.RuntimeStatus.ExperimentStatus.IsRunPaused)
                        {
                            m_isPaused = true;
                            CurrentPlateRunState = PlateRunState.Paused;
                        }
                    }
                    else
                    {
                        if (currentRunningInstrumentRuntimeStatus != null && !currentRunningInstrumentRuntimeStatus.RuntimeStatus.ExperimentStatus.IsRunPaused)
                        {
                            m_isPaused = false;
                            if (m_instSocketService.RuntimeMessageStatus.RuntimeStatus.ExperimentStatus.CurrentExperimentRunStatus != ExperimentRunStatus.RunInProgress)
                            {
                                CurrentPlateRunState = PlateRunState.Started;
                            }
                            else
                            {
                                // On resume, the state goes back to Started if the instrument does
                                // not report Running, and to Idle if it does.
                                CurrentPlateRunState = PlateRunState.Idle;
                            }
                        }
                    }
                    // Raised on the polling thread for every dequeued item after the state
                    // updates, so handlers that touch the UI must marshal to it themselves.
                    if (CurrentRunStatusChanged != null)
                        CurrentRunStatusChanged(this, currentRunningInstrumentRuntimeStatus);
                }
            }
        }

        /// <summary>
        /// Single-pass form run by m_workerThread. It drains what is queued once, with no sleep,
        /// and then applies the same per-item steps as the polling loop.
        /// </summary>
        private void WorkerThread_CheckError(object sender, DoWorkEventArgs arg)
        {
            if (m_isDisposed)
                return;

            RuntimeStatusEventArgs currentRunningInstrumentRuntimeStatus;
            while (TryDequeueRuntimeStatus(out currentRunningInstrumentRuntimeStatus))
            {
                if (m_instSocketService == null)
                    return;
                // While the state is Resumed, the pass stops: the item just dequeued is dropped
                // and the rest stay queued. m_workerThread_RunWorkerCompleted then starts another
                // pass if any items remain.
                if (CurrentPlateRunState == PlateRunState.Resumed)
                    return;
                if ((CurrentPlateRunState == PlateRunState.Idle || CurrentPlateRunState == PlateRunState.QueuedForRun)
                    && m_instSocketService.RuntimeMessageStatus.RuntimeStatus.ExperimentStatus.CurrentExperimentRunStatus != ExperimentRunStatus.RunInProgress)
                {
                    CurrentPlateRunState = PlateRunState.Started;
                    EstimatedRunTime = GetEstimatedRunTime();
                }
                else if (currentRunningInstrumentRuntimeStatus != null && currentRunningInstrumentRuntimeStatus.RuntimeStatus.ExperimentStatus.IsRunPaused)
                {
                    CurrentPlateRunState = PlateRunState.Paused;
                }

                if (m_instSocketService.PreRunWaiting)
                {
                    IsWarmUp = true;
                    WarmupStatus = Convert.ToInt32(m_instSocketService.WarmupProgress);
                }
                else
                {
                    IsWarmUp = false;
                    WarmupStatus = 0;
                }
                if (m_isPaused == false)
                {
                    if (currentRunningInstrumentRuntimeStatus != null && currentRunningInstrumentRuntimeStatus.RuntimeStatus.ExperimentStatus.IsRunPaused)
                    {
                        m_isPaused = true;
                        CurrentPlateRunState = PlateRunState.Paused;
                    }
                }
                else
                {
                    if (currentRunningInstrumentRuntimeStatus != null && !currentRunningInstrumentRuntimeStatus.RuntimeStatus.ExperimentStatus.IsRunPaused)
                    {
                        m_isPaused = false;
                        if (m_instSocketService.RuntimeMessageStatus.RuntimeStatus.ExperimentStatus.CurrentExperimentRunStatus != ExperimentRunStatus.RunInProgress)
                        {
                            CurrentPlateRunState = PlateRunState.Started;
                        }
                        else
                        {
                            CurrentPlateRunState = PlateRunState.Idle;
                        }
                    }
                }
                if (CurrentRunStatusChanged != null)
                    CurrentRunStatusChanged(this, currentRunningInstrumentRuntimeStatus);
            }
        }

        /// <summary>
        /// The emptiness check and the dequeue happen under one lock, so a concurrent enqueue or
        /// clear cannot slip between them. On an empty queue it returns false and item is null.
        /// </summary>
        private bool TryDequeueRuntimeStatus(out RuntimeStatusEventArgs item)
        {
            lock (m_instrumentRuntimeStatusEventQueue)
            {
                bool hasItem = m_instrumentRuntimeStatusEventQueue.Count > 0;
                item = hasItem ? m_instrumentRuntimeStatusEventQueue.Dequeue() : null;
                return hasItem;
            }
        }

        /// <summary>
        /// Starts another pass while events remain, unless CleanUp has already run.
        /// </summary>
        private void m_workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_isDisposed)
                return;

            if (m_instrumentRuntimeStatusEventQueue.Count > 0)
                m_workerThread.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the socket's event thread for every status.
        /// </summary>
        private void InstSocketService_RuntimeStatusChanged(object sender, RuntimeStatusEventArgs e)
        {
            if (m_instSocketService.CurrentRunningExperimentKey == m_experimentKey)
            {
                TimeRemaining = e.RuntimeStatus.RemainingRunTime;
                // When the experiment info holds both a start and an end time, elapsed comes from
                // those. Otherwise it is the estimate minus the remaining time: for example, 3600
                // s estimated and 2700 s remaining gives 900 s.
                if (m_plateRunScreenSetModel.ExperimentInfo.Experiment.EndTime != string.Empty && m_plateRunScreenSetModel.ExperimentInfo.Experiment.StartTime != string.Empty)
                {
                    ElapsedTime = GetElapsedTime();
                }
                else
                    ElapsedTime = (int)this.EstimatedRunTime.TotalSeconds - e.RuntimeStatus.RemainingRunTime;
                // The item is queued after the times are set. The polling thread starts lazily on
                // the first item, and the field is assigned before Start, so the thread's loop
                // condition already sees it as non-null.
                lock (m_instrumentRuntimeStatusEventQueue)
                    m_instrumentRuntimeStatusEventQueue.Enqueue(e);
                if (m_runtimeStatusThread == null)
                {
                    m_runtimeStatusThread = new Thread(WorkerThread_CheckError);
                    m_runtimeStatusThread.Name = "PlateRunDisplayInfo.WorkerThread_CheckError();";
                    m_runtimeStatusThread.Start();
                }
            }
        }

        /// <summary>
        /// Detaches a finished worker's handlers and disposes it. The sender must be a
        /// BackgroundWorker, or the as-cast yields null.
        /// </summary>
        private void TempWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker tempWorker = sender as BackgroundWorker;
            tempWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(TempWorker_Completed);
            tempWorker.DoWork -= new DoWorkEventHandler(WorkerThread_CheckError);
            tempWorker.Dispose();
        }

        /// <summary>
        /// Another experiment starting on the instrument marks this plate NotReadyToRun. A
        /// notification for this plate's own key changes nothing.
        /// </summary>
        private void InstSocketService_StartRunExperimentNotification(object sender, RunExperimentEventArgs e)
        {
            if (e.ExperimentKey != m_experimentKey)
            {
                CurrentPlateRunState = PlateRunState.NotReadyToRun;
            }
        }

        /// <summary>
        /// Only a disconnect of the instrument being auto-saved counts. It releases the download
        /// wait so that wait does not sit out the full 120 s.
        /// </summary>
        private void m_instSocketService_ConnectStatusChanged(object sender, ConnectStatusEventArgs e)
        {
            if (e.ServerIPAddress == m_activeInstrument && e.Connected == false)
            {
                m_waitSaveExperimentSucessAtInstrument.Set();
            }
        }

        /// <summary>
        /// Any save-completed notification releases the download wait, whichever instrument or
        /// experiment it came from.
        /// </summary>
        private void InstSocketService_InstrumentSaveCompletedNotification(object sender, InstrumentSaveCompletedEventArgs e)
        {
            m_waitSaveExperimentSucessAtInstrument.Set();
        }
        /// <summary>
        /// Handlers are removed first, so no new statuses or saves arrive. Then the model is
        /// dropped and the disposed flag set, which stops the polling loop and makes the warm-up
        /// setters throw. The wait handles are nulled, so DownloadExperimentInfo afterwards returns
        /// No without waiting and AutoSaveCurrentExperiment skips its wait.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribeEvents();
            m_plateRunScreenSetModel = null;

            m_isDisposed = true;

            if (m_waitSaveExperimentSucessEvent != null)
            {
                m_waitSaveExperimentSucessEvent.Dispose();
                m_waitSaveExperimentSucessEvent = null;
            }
            if (m_waitSaveExperimentSucessAtInstrument != null)
            {
                m_waitSaveExperimentSucessAtInstrument.Dispose();
                m_waitSaveExperimentSucessAtInstrument = null;
            }
        }

        /// <summary>
        /// Monitors the instrument selected
        /// </summary>      
        /// <returns>InstrumentState - The monitoring instrument status</returns>
        public InstrumentState CaptureMonitorInstrument(bool isCapture, bool isMonitor, string serverIPAddress)
        {
            // The simulation flag comes from the currently monitored address, not from
            // serverIPAddress. The third argument is false here, whereas ReleaseMonitor and
            // ReleaseCaptureAndMonitor pass true.
            m_isSimulation = m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(this.GetCurrentMonitoredInstrumentIPAddress());
            return m_instSocketService.CaptureMonitorRelease(isCapture, isMonitor, false, serverIPAddress);
        }

        /// <summary>
        /// Initializes the run for the instrument selected
        /// </summary>      
        /// <returns>bool - True if the run was initialized</returns>
        public bool InitializeRun()
        {
            // A run can be set up only from Idle. Previous run data is reset before the
            // protocol is sent to the connector.
            if (m_plateRunState == PlateRunState.Idle)
            {
                IsRunAborted = false;
                m_plateRunScreenSetModel.PlateRunInstrumentData.ResetRunData();
                m_plateRunScreenSetModel.InstrumentConnector.Initialize(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol, false);
                return true;
            }
            // In any state other than Idle, the run data and the connector are left untouched.
            return false;
        }

        /// <summary>
        /// Requests the post run file status at the instrument
        /// </summary>      
        /// <returns>InstrumentState - The monitoring instrument status</returns>
        public InstrumentState IsPostRunExperimentFileExistsAtInstrument(string instrumentIPAddress)
        {
            return m_instSocketService.RequestPostRunFile(instrumentIPAddress);
        }
        /// <summary>
        /// Synchronizes dye configuration for instrument selected
        /// </summary>      
        /// <returns>InstrumentState - The monitoring instrument status</returns>
        public InstrumentState SyncDyeConfiguration(string instrumentIPAddress)
        {
            // Both outputs are reset first, so a caller never sees a leftover from an earlier
            // check. If no entry other than -1 is present, including an empty list, the result is
            // TimedOut; for example, Dyes [-1,-1,-1,-1]. A module missing from the protocol's
            // filter sets sets FilterSetNotUpdated and gives OpticConfigurationMismatch. A
            // duplicate or missing used dye gives the same mismatch without the flag.
            FilterSetNotUpdated = false;
            InstrumentDyeConfigurationStatus = null;
            InstrumentDyeConfigurationStatus = m_instSocketService.RequestDyeConfigurationStatus(instrumentIPAddress);

            if(InstrumentDyeConfigurationStatus.Dyes.FindAll(n=> n != -1).Count == 0)
            {
                Logger.Log(instrumentIPAddress + " - SyncDyeConfiguration : Get dye config response timeout"); 
                return InstrumentState.TimedOut;
            }

            if (IsFilterSetExistsInDyeConfiguration(InstrumentDyeConfigurationStatus.Dyes) == false)
            {
                FilterSetNotUpdated = true;
                return InstrumentState.OpticConfigurationMismatch;
            }
            if (ValidateDyeConfiguration(InstrumentDyeConfigurationStatus) == false)
                return InstrumentState.OpticConfigurationMismatch;
            return InstrumentState.Yes;
        }
        /// <summary>
        /// Start Run for instrument selected
        /// </summary>      
        /// <returns>InstrumentState - The monitoring instrument status</returns>
        public InstrumentState StartRun(string instrumentIPAddress, bool isEmptyPlate)
        {
            // The simulation path starts at once and reports Yes with the state Started. The real
            // path returns No for an empty address, then checks the block type, captures and
            // monitors, waits for the saved file and sends the configuration. Success gives
            // QueuedForRun and Loading rather than Yes.
            try
            {
                bool errorSendingConfiguration = false;
                InstrumentState status = InstrumentState.No;
                if (m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(instrumentIPAddress))
                {
                    m_plateRunScreenSetModel.InstrumentConnector.StartRun(m_experimentKey, GetPlateBlockType(m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCount));
                    m_isSimulation = true;
                    // The simulator reports RunInProgress from its first status, which never moves the state to Started.
                    SetCurrentPlateRunState(PlateRunState.Started);
                }
                else
                {
                    if (string.IsNullOrEmpty(instrumentIPAddress))
                        return status;
                    m_isSimulation = false;
                    PlateBlockType plateBlockType = GetPlateBlockType(m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCount);
                    status = m_instSocketService.CheckPlateBlockType(plateBlockType, instrumentIPAddress);
                    if (status != InstrumentState.Yes)
                    {
                        Logger.Log(instrumentIPAddress + " - StartRun : CheckPlateBlockType returned " + status.ToString());
                        return status;
                    }
                    // A start event is published here, and every later exit from the real path
                    // publishes a matching stop event, with the error flag set on failure.
                    PublishStartStopSendConfigurationEvent(instrumentIPAddress, true, false);
                    status = CaptureMonitorInstrument(true, true, instrumentIPAddress);
                    if (status != InstrumentState.Yes)
                    {
                        PublishStartStopSendConfigurationEvent(instrumentIPAddress, false, true);

                        Logger.Log(instrumentIPAddress + " - StartRun : CaptureMonitorInstrument returned " + status.ToString());
                        return status;
                    }
                    string experimentName;
                    // Waits up to 30 s for the experiment to be saved. When it returns true,
                    // SavedFileName holds this key.
                    if (IsExperimentFileExists() == true)
                    {
                        experimentName = m_experimentService.SavedFileName[m_experimentKey];
                        // Unless the state is already Started, the estimate sent here comes from
                        // the thermal profile.
                        status = m_instSocketService.SendConfiguration(instrumentIPAddress, m_experimentKey, plateBlockType, experimentName, (int)EstimatedRunTime.TotalSeconds  );
                        if (status != InstrumentState.Yes)
                        {
                            errorSendingConfiguration = true;
                            // A failed send is reported as LostConnection when the socket is no
                            // longer connected, and otherwise with the send's own status.
                            if (m_instSocketService.IsConnected(instrumentIPAddress) != InstrumentState.Yes)
                            {
                                status = InstrumentState.LostConnection;
                            }
                        }

                        if(status == InstrumentState.Yes)
                        {
                            errorSendingConfiguration = false;
                            SetCurrentPlateRunState(PlateRunState.QueuedForRun);

                            // Records whether the prime user is a guest, which CanAutoSave later
                            // reads. A timed-out lookup counts as a guest.
                            UpdateExperimentOwner(IsPrimeUserIsGuest(instrumentIPAddress));
                            status = InstrumentState.Loading;
                        }
                    }
                    else
                    {
                        errorSendingConfiguration = true;
                        // Without a saved file nothing is sent. Capture and monitor are released,
                        // but the socket stays connected.
                        ReleaseCaptureAndMonitor(instrumentIPAddress, false);
                        PublishStartStopSendConfigurationEvent(instrumentIPAddress, false, errorSendingConfiguration);
                        return InstrumentState.CouldnotCreateExperimentFile;
                    }
                    PublishStartStopSendConfigurationEvent(instrumentIPAddress, false, errorSendingConfiguration);
                    return status;
                }

                return InstrumentState.Yes;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                m_instSocketService.ActiveInstrumentConnection = "0.0.0.0";
                PublishStartStopSendConfigurationEvent(instrumentIPAddress, false, true);
                return InstrumentState.Exception;
            }
        }

        public void TransferPostRunPendingFIle(string instrumentIPAddress)
        {
            // The storage is resolved through ServiceLocator. With no download path, nothing is
            // requested.
            string downloadPath = ServiceLocator.Current.GetInstance<IStorage>().GetExperimentDownloadFilePath();
            if (!String.IsNullOrEmpty(downloadPath))
                m_instSocketService.TransferPostRunPendingFile(instrumentIPAddress,downloadPath);
        }

        /// <summary>
        /// The parameter hides the property of the same name. Each call adds another
        /// RuntimeStatusChanged handler, so calling it while already subscribed makes every status
        /// queue twice. Each removal takes away only one handler.
        /// </summary>
        public void PlateRunStarted(PlateRunState CurrentPlateRunState)
        {          
            if (CurrentPlateRunState == PlateRunState.Started || CurrentPlateRunState == PlateRunState.QueuedForRun)
            {
                SubscribeInstrumentSocketRuntimeStatusChangedEvent();
            }
        }

        public bool InstSocketServiceIsRunning()
        {
            return this.m_instSocketService.IsRunning == InstrumentState.Yes;
        }

        public bool CurrentPlateRunStateIsStarted()
        {
            return this.CurrentPlateRunState == PlateRunState.Started;
        }

        public bool CurrentPlateRunStateIsPaused()
        {
            return this.CurrentPlateRunState == PlateRunState.Paused;
        }

        /// <summary>
        /// Pause Run for the instrument selected
        /// </summary>  
        /// <returns>InstrumentState - The monitoring instrument status</returns>
        public InstrumentState statePauseRun()
        {
            return m_instSocketService.PauseRun();
        }

        /// <summary>
        /// Resume Run for the instrument selected
        /// </summary>  
        /// <returns>InstrumentState - The monitoring instrument status</returns>
        public InstrumentState stateResumeRun()
        {
            return m_instSocketService.ResumeRun();
        }

        public InstrumentState RequestUserLogin(string ipAddress, string userName, string password)
        {
            return m_instSocketService.RequestUserLogin(ipAddress, userName, password);
        }

        /// <summary>
        /// Abort Run for the instrument selected
        /// </summary>
        public void AbortRun(bool isChecked)
        {
            // The elapsed time is copied into the instrument data before the abort request. With
            // isChecked, the run data is also reset after the abort has been sent.
            m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentElapsedTime = ElapsedTime;
            m_instSocketService.AbortRun(isChecked);
            if (isChecked)
            {
                DiscardInstrumentData();
            }
        }

        /// <summary>
        /// Discard instrument data
        /// </summary> 
        public void DiscardInstrumentData()
        {
            if (m_plateRunScreenSetModel != null && m_plateRunScreenSetModel.PlateRunInstrumentData != null)
            {
                m_plateRunScreenSetModel.PlateRunInstrumentData.ResetRunData();
            }
        }

        /// <summary>
        /// Set the current plate run state
        /// </summary>
        public void SetCurrentPlateRunState(PlateRunState state)
        {
            CurrentPlateRunState = state;
        }

        /// <summary>
        /// Releases the monitor
        /// </summary>
        /// <returns>InstrumentState- The monitoring instrument status</returns>
        public InstrumentState ReleaseMonitor(string instrumentIPAddress,bool isDisconnectSocket)
        {
            if (instrumentIPAddress != "0.0.0.0")
            {
                if (m_instSocketService.IsMonitored(instrumentIPAddress) == InstrumentState.Yes)
                {
                    // Releases monitoring only, since capture is false. The release result is
                    // returned even though the local state is reset either way.
                    InstrumentState state = m_instSocketService.CaptureMonitorRelease(false, true, true, instrumentIPAddress);
                    if (isDisconnectSocket)
                    {
                        m_instSocketService.DisconnectFromSocket(instrumentIPAddress);
                    }
                    SetCurrentPlateRunState(PlateRunState.Idle);
                    IsWarmUp = false;
                    UnsubcribeInstrumentSocketRuntimeStatusChangedEvent();
                    if (m_runtimeStatusThread != null)
                    {
                        m_runtimeStatusThread.Abort();
                        m_runtimeStatusThread = null;
                    }
                    return state;
                }
                else
                {
                    SetCurrentPlateRunState(PlateRunState.Idle);
                    IsWarmUp = false;
                    return InstrumentState.Yes;
                }
            }
            else
            {
                SetCurrentPlateRunState(PlateRunState.Idle);
                IsWarmUp = false;
                return InstrumentState.Yes;
            }
        }

        public void ReleaseCaptureAndMonitor(string instrumentIPAddress, bool isDisconnectSocket)
        {
            // Releases both capture and monitor. The release result is discarded, and the local
            // run state is not changed.
            m_instSocketService.CaptureMonitorRelease(true, true, true, instrumentIPAddress);
            if (isDisconnectSocket)
            {
                m_instSocketService.DisconnectFromSocket(instrumentIPAddress);
            }
        }

        public string GetPrimedUserInfo(string instrumentIPAddress, out UserInfo primedUserInfo)
        {
            primedUserInfo = new UserInfo();
            string instrumentName = m_instSocketService.GetInstrumentName(instrumentIPAddress);
            // The out value is whatever the socket returns. An empty return string means success;
            // otherwise the method returns a localized message naming the instrument, when the
            // call returns No or the user name is empty.
            InstrumentState status = m_instSocketService.GetInstrumentPrimedUserInfo(instrumentIPAddress, out primedUserInfo);
            if (status == InstrumentState.No || primedUserInfo.UserName == string.Empty)
            {
                return string.Format((LocalizationManager.GetLocalizedString("FailedToRetrievePrimedUserInfo")), instrumentName);
            }
            return string.Empty;
        }

        public string GetLoggedInUserInfo(string instrumentIPAddress, out UserInfo loggedInUserInfo)
        {
            loggedInUserInfo = new UserInfo();
            string instrumentName = m_instSocketService.GetInstrumentName(instrumentIPAddress);
            // Same contract as GetPrimedUserInfo, but for the user logged in on the instrument.
            InstrumentState status = m_instSocketService.GetInstrumentLoggedInUserInfo(instrumentIPAddress, out loggedInUserInfo);
            if (status == InstrumentState.No || loggedInUserInfo.UserName == String.Empty)
            {
                return string.Format((LocalizationManager.GetLocalizedString("FailedToRetrieveLoggedInUserInfo")), instrumentName);
            }

            return string.Empty;

        }

        public bool IsUserLoggedIn(string instrumentIPAddress)
        {
            return m_instSocketService.IsUserLoggedIn(instrumentIPAddress);
        }

        public string GetInstrumentName(string instrumentIPAddress)
        {
            return m_instSocketService.GetInstrumentName(instrumentIPAddress);
        }

        public string GetCurrentMonitoredInstrumentIPAddress()
        {
            return m_instSocketService.ActiveInstrumentConnection;
        }

        public InstrumentState UpdateMonitorStartRunStatus()
        {
            // The result of the dye configuration request is discarded. The socket is told this
            // key and block type, the state becomes QueuedForRun, guest ownership and the
            // simulation flag are recorded, and the method always returns Loading.
            m_instSocketService.RequestDyeConfigurationStatus(this.GetCurrentMonitoredInstrumentIPAddress());
            PlateBlockType plateBlockType = GetPlateBlockType(m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCount);
            m_instSocketService.UpdateMonitorRunStatus(m_experimentKey, plateBlockType);            
            SetCurrentPlateRunState(PlateRunState.QueuedForRun);

            UpdateExperimentOwner(IsPrimeUserIsGuest(this.GetCurrentMonitoredInstrumentIPAddress()));            
            m_isSimulation = m_plateRunScreenSetModel.InstrumentConnector.IsInstrumentInSimulationMode(this.GetCurrentMonitoredInstrumentIPAddress());

            return InstrumentState.Loading;
        }

        public InstrumentState CheckExperimentFileExistanceAtInstrument(string ipAddress, string experimentFileName)
        {
            return m_instSocketService.CheckExperimentFileNameExistanceAtInstrumnet(ipAddress, experimentFileName);
        }
        #endregion Public Methods

        #region Private Methods

        private void DeleteCurrentExperiment(string instrumentIPAddress)
        {
            // Completed experiments stay on the instrument when the configuration says to keep
            // them.
            if (ApplicationConfigurations.KeepCompletedExperimentOnInstrument == false)
                m_instSocketService.DeleteCurrentExperiment(instrumentIPAddress);
        }

        private void SubscribeEvent()
        {
            // Reacts only while an auto-save is pending, that is, while m_activeInstrument is set.
            // A success for the running key deletes the experiment, disconnects and posts a
            // completion notification. Any other result counts as failure and only disconnects. In
            // both cases the pending address is cleared and the waiting auto-save is released.
            m_saveExperimentSuccessToken = m_eventAggregator.GetEvent<SaveExperimentSucccessEvent>().Subscribe((experimentInfo) =>
            {
                if (m_instSocketService == null || string.IsNullOrEmpty(m_activeInstrument))
                    return;
                if (m_experimentService.IsExperimentSuccesfullySaved && experimentInfo.Key == m_experimentService.RunningExperimentKey)
                {
                    m_currentState = InstrumentState.Yes;
                    DeleteCurrentExperiment(m_activeInstrument);
                    m_instSocketService.DisconnectFromSocket(m_activeInstrument);
                    m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(m_plateRunScreenSetModel.Name + " " + LocalizationManager.GetLocalizedString("NotificationMsg_RunCompleted"), NotificationType.Information, false));
                }
                else
                {
                    m_currentState = InstrumentState.No;
                    if (string.IsNullOrEmpty(m_activeInstrument) == false)
                    {
                        m_instSocketService.DisconnectFromSocket(m_activeInstrument);
                    }
                }
                m_activeInstrument = string.Empty;
                m_waitSaveExperimentSucessEvent.Set();
            });
        }
        private void CheckForObjectDispose()
        {
            // Guards the warm-up setters once CleanUp has run.
            if (m_isDisposed)
                throw new ObjectDisposedException(LocalizationManager.GetLocalizedString("IllegalCallAMethodOnDisposedObject"));
        }

        /// <summary>
        /// First pass: gather the optic path indices that carry an assigned dye name in any well
        /// that has a well type, stopping early once every protocol optic path is used. Second
        /// pass: for each non-null default dye, fail if another dye with the same module number is
        /// also used, naming the filter in DuplicateFilterSet. Also fail if a used dye's module is
        /// absent from the instrument's Dyes. For example, paths 0 and 2 used, dye 2 on module 3,
        /// and Dyes [1,2,4,5] gives false.
        /// </summary>
        private bool ValidateDyeConfiguration(DyeConfigurationStatus dyeConfigurationStatus)
        {
            DuplicateFilterSet = string.Empty;
            List<int> wellOpticpathUsedIndex = new List<int>();
            for (int i = 0; i < m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ElementCount; i++)
            {
                // Check empty well (WellType == null)                 
                if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[i].WellType != null &&
                    m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[i].OpticalPathList.OpticalPathCount > 0)
                {                    
                    for (int j = 0; j < m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[i].OpticalPathList.OpticalPathCount; j++)
                    {
                        // On first navigation, OpticPathCount is 4 but AssignedDye is null for some optic path.                        
                        if (!String.IsNullOrEmpty(m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol[i].OpticalPathList[j].AssignedDyeName) && !wellOpticpathUsedIndex.Contains(j))
                        {
                            wellOpticpathUsedIndex.Add(j);
                        }
                    }
                    // If all dyes are assigned, we don't need to check for next wells
                    if (wellOpticpathUsedIndex.Count == m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.OpticalPathCount)
                    {
                        break;
                    }
                }
            }
            // Index i of the default dye list is compared with the optic path indices j gathered
            // from the wells, so the two lists share positions.
            var protocolDyeList = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
            for (int i = 0; i < protocolDyeList.Count; i++)
            {
                if (protocolDyeList[i] == null) continue;
                int duplicateIndex = this.FindDuplicateFilterSet(i);
                if (duplicateIndex != -1)
                {
                    if (wellOpticpathUsedIndex.Contains(duplicateIndex) && wellOpticpathUsedIndex.Contains(i))
                    {
                        DuplicateFilterSet = protocolDyeList[i].FilterSet.FilterName;
                        return false;
                    }
                }

                if (wellOpticpathUsedIndex.Contains(i) && !dyeConfigurationStatus.Dyes.Contains((int)protocolDyeList[i].FilterSet.ModuleNumber))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first other non-null entry with the same module number, or -1 if there is
        /// none. For example, modules [1,2,1,4] with dyeIndex 2 gives 0. The entry at dyeIndex
        /// itself must be non-null.
        /// </summary>
        private int FindDuplicateFilterSet(int dyeIndex)
        {
            IList<DyeInfo> defaultOpticalPathList = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
            decimal moduleNumber = defaultOpticalPathList[dyeIndex].FilterSet.ModuleNumber;

            for (int i = 0; i < defaultOpticalPathList.Count; i++)
            {
                if (i != dyeIndex && defaultOpticalPathList[i] != null)
                {
                    if (defaultOpticalPathList[i].FilterSet.ModuleNumber == moduleNumber)
                        return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Only entries of 0 are skipped. Every other module number, -1 included, must match a
        /// filter set of the protocol's dye configuration. An empty list gives true.
        /// </summary>
        private bool IsFilterSetExistsInDyeConfiguration(List<int> instrumentFilterSetList)
        {
            foreach (int filterNumber in instrumentFilterSetList)
            {
                if (filterNumber == 0)
                    continue;
                if (m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.AriaMxDyeConfiguration.Filtersets.Any(f => f.ModuleNumber == filterNumber) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Maps each default dye index to the position of its module number in the instrument's
        /// Dyes, or to itself when the module is absent. For example, modules [1,2,3,4] against
        /// Dyes [2,1,3,5] gives 0→1, 1→0, 2→2 and 3→3.
        /// </summary>
        private Dictionary<int, int> MapFilterSetSequence(DyeConfigurationStatus dyeConfigurationStatus)
        {
            Dictionary<int, int> sequenceMapping = new Dictionary<int, int>();
            var currentDyes = m_plateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.DefaultOpticalPathList;
            for (int dyeIndex = 0; dyeIndex < currentDyes.Count; dyeIndex++)
            {
                if (dyeConfigurationStatus.Dyes.Contains((int)currentDyes[dyeIndex].FilterSet.ModuleNumber))
                    sequenceMapping.Add(dyeIndex, dyeConfigurationStatus.Dyes.IndexOf((int)currentDyes[dyeIndex].FilterSet.ModuleNumber));
                else
                    sequenceMapping.Add(dyeIndex, dyeIndex);
            }
            return sequenceMapping;
        }
        /// <summary>
        /// Without a socket, the estimate is zero. In Started, the instrument's estimate is used
        /// when it is positive. In every other state the thermal profile calculator is used; for
        /// example, Idle with an instrument estimate of 3600 still gives the calculated time.
        /// </summary>
        private TimeSpan GetEstimatedRunTime()
        {
            if (m_instSocketService != null)
            {
                AssayRunTimeCalculator assayRunTimeCalc = new AssayRunTimeCalculator(m_plateRunScreenSetModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol);
                TimeSpan timespan;
                // If instrument error sent estimated run time as 0
                if (m_instSocketService.EstimatedRunTime <= 0 && (m_plateRunState == PlateRunState.Started))
                    timespan = TimeSpan.FromSeconds(assayRunTimeCalc.GetAssayRunTime());
                else
                    timespan = (m_plateRunState == PlateRunState.Started) ? TimeSpan.FromSeconds(m_instSocketService.EstimatedRunTime) : TimeSpan.FromSeconds(assayRunTimeCalc.GetAssayRunTime());
                return timespan;
            }
            return new TimeSpan(0, 0, 0);
        }
        /// <summary>
        /// Whole seconds between the experiment info's start and end times; for example, 10:00:00
        /// to 10:45:30 gives 2730. Returns 0 when either time is DateTime.MinValue.
        /// </summary>
        public int GetElapsedTime()
        {
            DateTime start = m_plateRunScreenSetModel.ExperimentInfo.Experiment.GetStartTime();
            DateTime end = m_plateRunScreenSetModel.ExperimentInfo.Experiment.GetEndTime();
            if (start != DateTime.MinValue && end != DateTime.MinValue)
                return (int)(end - start).TotalSeconds;
            return 0;
        }
        private void UnsubcribeInstrumentSocketRuntimeStatusChangedEvent()
        {
            // Removes one subscription of the handler, and the socket must not be null.
            m_instSocketService.RuntimeStatusChanged -= new EventHandler<RuntimeStatusEventArgs>(InstSocketService_RuntimeStatusChanged);
        }

        private void SubscribeInstrumentSocketRuntimeStatusChangedEvent()
        {
            m_instSocketService.RuntimeStatusChanged += new EventHandler<RuntimeStatusEventArgs>(InstSocketService_RuntimeStatusChanged);
        }

        private PlateBlockType GetPlateBlockType(int totalWells)
        {
            // 384 wells selects the 384 block. Any other count, such as 48, selects the 96 block.
            if (totalWells == 384)
                return PlateBlockType.Block_384Wells;
            return PlateBlockType.Block_96Wells;
        }

        /// <summary>
        /// Only NotReadyToRun and QualificationTest (another run active) produce a message. It names the
        /// plate of the other run when that run is a known multi-plate experiment.
        /// </summary>
        private void SetPlateRunStateMessage()
        {
            
            PlateRunStateMessage = string.Empty;
            if (m_instSocketService == null)
                return;

            if (m_plateRunState == PlateRunState.NotReadyToRun || m_plateRunState == PlateRunState.QualificationTest)
            {
                if (String.IsNullOrEmpty(m_instSocketService.CurrentRunningExperimentKey))
                {
                    PlateRunStateMessage = LocalizationManager.GetLocalizedString("InstrumentNotReadyToRun");
                }
                else
                {
                    // The running experiment may not be multi-plate. Only a
                    // MultiPlateRunScreenSetModel produces the named message, which uses its first
                    // plate's name.
                    MultiPlateRunScreenSetModel multiPlateRun = m_experimentContainer.GetExperiment(m_instSocketService.CurrentRunningExperimentKey) as MultiPlateRunScreenSetModel;

                    if (multiPlateRun != null)
                    {
                        PlateRunStateMessage = string.Format(LocalizationManager.GetLocalizedString("RestrictedOnlyOneRunPerAppMessage"), multiPlateRun[0].Name);
                    }
                    else
                        PlateRunStateMessage = LocalizationManager.GetLocalizedString("InstrumentNotReadyToRun");
                }
            }
        }

        private void PublishStartStopSendConfigurationEvent(string instrumentIPAddress, bool isStartSendConfiguration, bool isErrorSendingConfiguration)
        {
            // Sends the experiment key together with the address and the start and error flags.
            // Nothing is sent when there is no aggregator.
            if (m_eventAggregator != null)
            {
                SendConfigInfo configInfo = new SendConfigInfo();
                configInfo.InstrumentIPAddress = instrumentIPAddress;
                configInfo.IsStartSendConfiguration = isStartSendConfiguration;
                configInfo.ErrorSendConfiguration = isErrorSendingConfiguration;
                m_eventAggregator.GetEvent<StartStopSendConfigurationEvent>().Publish(new KeyValuePair<string, SendConfigInfo>(m_experimentKey, configInfo));
            }
        }

        /// <summary>
        /// Check plate start or pause or resume state
        /// </summary>
        /// <returns>bool - True else false</returns>
        private bool IsExperimentRunningOrHolding(PlateRunState currentPlateRunState)
        {
            return (currentPlateRunState == PlateRunState.QueuedForRun
                || currentPlateRunState == PlateRunState.Paused
                || currentPlateRunState == PlateRunState.Started);
        }

        private bool IsExperimentFileExists()
        {
            // Polls every 10 ms, blocking the caller, until the service holds a saved file name
            // for this key and no save is in progress, for at most about 30 s. For example, a save
            // that finishes after 12 s returns true at that point, while one that never finishes
            // returns false after 30 s.
            bool isInProgress = false, isFileExist = false, isTimeOut = false;
            DateTime startTime = DateTime.Now;
            while (true)
            {
                if (m_experimentService.IsInProgressSavingExperiment.ContainsKey(m_experimentKey))
                    isInProgress = m_experimentService.IsInProgressSavingExperiment[m_experimentKey];
                if (m_experimentService.SavedFileName.ContainsKey(m_experimentKey) && !isInProgress)
                {
                    isFileExist = true;
                    break;
                }
                if (IsTimeOut(startTime, 30000))
                    isTimeOut = true;
                Thread.Sleep(10);
                if (isTimeOut)
                    break;
            }
            return isFileExist;
        }

        private bool IsTimeOut(DateTime startTime, int timeOutDuration)
        {
            // True once at least timeOutDuration milliseconds have passed since startTime.
            return (DateTime.Now - startTime).TotalMilliseconds >= timeOutDuration;
        }

        private void UpdateExperimentOwner(bool isPrimedByGuest)
        {
            // Adds or overwrites this key's guest flag, which CanAutoSave reads. Does nothing when
            // there is no service or no key.
            if (m_experimentService == null || string.IsNullOrEmpty(m_experimentKey))
                return;

            if (m_experimentService.IsExperimentPrimedByGuest.ContainsKey(m_experimentKey))
            {
                m_experimentService.IsExperimentPrimedByGuest[m_experimentKey] = isPrimedByGuest;
            }
            else
            {
                m_experimentService.IsExperimentPrimedByGuest.Add(m_experimentKey, isPrimedByGuest);
            }
        }

        private bool IsPrimeUserIsGuest(string instrumentIPAddres)
        {
            // Asks for the primed user first and falls back to the logged-in user when that fails.
            // A timeout on the fallback counts as a guest, so auto-save is then refused. For
            // example, a primed lookup of No followed by a logged-in lookup of TimedOut gives
            // true.
            UserInfo userInfo;
            InstrumentState status = m_instSocketService.GetInstrumentPrimedUserInfo(instrumentIPAddres, out userInfo);
            if (status != InstrumentState.Yes)
                status = m_instSocketService.GetInstrumentLoggedInUserInfo(instrumentIPAddres, out userInfo);
            if (status == InstrumentState.TimedOut)
                return true;
            return userInfo.UserLevel == InstrumentUserLevel.Guest;
        }

        private InstrumentState AutoSaveCurrentExperiment(string ipAddress)
        {
            // Without run data there is nothing to save, and the caller carries on as if the save
            // succeeded. Otherwise the running experiment must be a MultiPlateRunScreenSetModel
            // and the service an IExtendedExperimentService, or the casts throw.
            if (!m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                return InstrumentState.Yes;

            IExtendedExperimentService extendedExpService = (IExtendedExperimentService)m_experimentService;
            string Key = m_experimentService.RunningExperimentKey;
            MultiPlateRunScreenSetModel experiment = (MultiPlateRunScreenSetModel)m_experimentContainer.GetExperiment(Key);
            ComplianceExperimentInfo experimentInfo;
            // In compliance mode, the save is announced and given fresh ids, the first plate's
            // name and the current date. Otherwise it overwrites the file already saved for the
            // key.
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_eventAggregator.GetEvent<AutoSaveExperimentEvent>().Publish(new KeyValuePair<string, PlateRunState>(Key, PlateRunState.Completed));
                experimentInfo = new ComplianceExperimentInfo()
                {
                    ExperimentDataId = ApplicationConfigurations.GenerateNewUniqueId(),
                    ExperimentId = ApplicationConfigurations.GenerateNewUniqueId(),
                    ExperimentName = experiment[0].Name,
                    Date = DateTime.Now,
                    IsSaveCurrentExperiment = false,
                    IsExperimentReadonly = false,
                };
            }
            else
            {
                experimentInfo = new ComplianceExperimentInfo()
                {
                    FullPath = extendedExpService.SavedFileName[Key],
                    Filename = System.IO.Path.GetFileNameWithoutExtension(extendedExpService.SavedFileName[Key]),
                    IsSaveCurrentExperiment = true
                };
                // A file saved under the temp folder is redirected to the storage's download
                // folder, keeping the same file name.
                if (experimentInfo.FullPath.Contains(System.IO.Path.GetTempPath()))
                {
                    FileInfo f = new FileInfo(experimentInfo.FullPath);
                    IStorage labelStorage = ServiceLocator.Current.GetInstance<IStorage>();
                    experimentInfo.FullPath = System.IO.Path.Combine(labelStorage.GetExperimentDownloadFilePath(), f.Name);
                }
            }
            
            // The pending address is set and the save is requested on the UI thread. This worker
            // then waits with no timeout for the save-success handler, which sets m_currentState
            // before releasing it.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                m_activeInstrument = ipAddress;
                m_eventAggregator.GetEvent<SaveExperimentEvent>().Publish(new KeyValuePair<string, ExperimentFileInfo>(Key, experimentInfo));
            }));

            if (m_waitSaveExperimentSucessEvent != null)
            {
                m_waitSaveExperimentSucessEvent.WaitOne();
            }
            return m_currentState;
        }

        private bool IsDownloadExperimentInfo(InstrumentState runAbortInitiator, string IPAddress, bool DiscardData)
        {
            // The accepted end states are completed, aborted from the PC, error, and aborted from
            // the instrument when the data is kept. The instrument must also not be simulated or
            // running an IQT experiment, and run data must exist.
            if (runAbortInitiator == InstrumentState.ExperimentCompleted || ((runAbortInitiator == InstrumentState.ExperimentAbortedFromInstrument && !DiscardData) || runAbortInitiator == InstrumentState.ExperimentAbortedFromPC || runAbortInitiator == InstrumentState.Error))
            {
                if (!m_instSocketService.IsInstrumentInSimulationMode(IPAddress) && !m_instSocketService.IsIQTExperiment(IPAddress) && m_plateRunScreenSetModel.PlateRunInstrumentData.HaveData)
                {
                    return runAbortInitiator != InstrumentState.LostConnection;
                }
            }
            return false;
        }

        private void DeserializeExperimentInfo(string fullpath)
        {
            // Replaces the model's ExperimentInfo with the downloaded XML. SavedBy becomes the
            // current user's name in compliance mode and "Software" otherwise.
            FileStream fileStream = new FileStream(fullpath, FileMode.Open);
            XmlSerializer serializer = new XmlSerializer(typeof(ExperimentInfo));
            m_plateRunScreenSetModel.ExperimentInfo = (ExperimentInfo)(serializer.Deserialize(fileStream));
            IExtendedExperimentService extendedExpService = (IExtendedExperimentService)m_experimentService;
            if (ApplicationConfigurations.InComplianceMode)
            {
                m_plateRunScreenSetModel.ExperimentInfo.Experiment.SavedBy = extendedExpService.CurrentUserDetails.UserName;
            }
            else
                m_plateRunScreenSetModel.ExperimentInfo.Experiment.SavedBy = "Software";
            fileStream.Close();
        }
        private InstrumentState DownloadExperimentInfo(string IPAddress, string fullpath)
        {
            // Waits up to 120 s for the instrument to report its save, or for the pending
            // instrument to disconnect, before downloading. A timeout, a failed download or a
            // missing file gives No. On success, the elapsed time is recomputed from the
            // downloaded start and end, and the whole per-process temp folder is deleted.
            if (m_waitSaveExperimentSucessAtInstrument == null)
                return InstrumentState.No;

            if (m_waitSaveExperimentSucessAtInstrument.WaitOne(120000) == true)
            {
                InstrumentState downloadstatus = m_instSocketService.DownloadExperimentInfo(IPAddress, fullpath);
                if (downloadstatus != InstrumentState.Yes)
                    return InstrumentState.No;
                if (File.Exists(fullpath))
                {
                    DeserializeExperimentInfo(fullpath);
                    ElapsedTime = GetElapsedTime();
                    System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(fullpath), true);
                    return InstrumentState.Yes;
                }
                else
                {
                    return InstrumentState.No;
                }
            }
            return InstrumentState.No;
        }
        #endregion Private Methods

        /// <summary>
        /// Nulling the socket stops the polling thread at its next item, and it makes
        /// GetEstimatedRunTime return zero and the state message stay empty. A second call finds
        /// the socket and the token already null and only clears the queue again.
        /// </summary>
        public void UnsubscribeEvents()
        {
            if (m_instSocketService != null)
            {
                m_instSocketService.RuntimeStatusChanged -= new EventHandler<RuntimeStatusEventArgs>(InstSocketService_RuntimeStatusChanged);
                m_instSocketService.RunCompleteStatusChanged -= new EventHandler<RunCompleteEventArgs>(InstSocketService_RunCompleteStatusChanged);
                m_instSocketService.StartRunExperimentNotification -= new EventHandler<RunExperimentEventArgs>(InstSocketService_StartRunExperimentNotification);
                m_instSocketService.InstrumentSaveCompletedNotification -= new EventHandler<InstrumentSaveCompletedEventArgs>(InstSocketService_InstrumentSaveCompletedNotification);
                m_instSocketService.ConnectStatusChanged -= new EventHandler<ConnectStatusEventArgs>(m_instSocketService_ConnectStatusChanged);
                m_instSocketService = null;
            }
            if (m_saveExperimentSuccessToken != null)
            {
                m_eventAggregator.GetEvent<SaveExperimentSucccessEvent>().Unsubscribe(m_saveExperimentSuccessToken);
                m_saveExperimentSuccessToken = null;
            }
            lock (m_instrumentRuntimeStatusEventQueue)
                m_instrumentRuntimeStatusEventQueue.Clear();
        }
    }
}
