/*
 * Keeps a bindable list of instrument rows for an instrument explorer dialog. The list is filled
 * by broadcasting discovery on the configured ports and by reconnecting to instruments remembered
 * from earlier sessions, and every row's status, symbol and enabled option are recomputed from
 * socket and event-aggregator callbacks. Socket callbacks are moved onto BackgroundWorker threads
 * and end in UpdateInstrumentStatus, which derives the row's flags; rows are added through the
 * dispatcher. Commands for send configuration, monitor run, operational test, file explorer and
 * logout check permissions and call dialog delegates that the view assigns. The constructor does
 * not attach socket events, so SubscribeInstrumentEvents must run before socket updates reach the
 * list, and CleanUp saves the remembered instruments, unsubscribes, disconnects and drops the
 * socket.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Threading;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows.Threading;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Exported through MEF with a non-shared creation policy, so every import gets its own
    /// instance, and each instance builds its own row collection, commands and event-aggregator
    /// subscriptions in its constructor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class InstrumentExplorerViewModel: NotificationObject, ICleanable
    {
        #region MEMBERS

        /// <summary>
        /// Discovery timeout timer made by MultiDiscover when at least one port is configured;
        /// Timer_CheckStatus disposes it on its first tick, and RefreshInstrumentList reads a null
        /// value here as "no discovery pending" and ends the refresh at once.
        /// </summary>
        private Timer m_stateTimer;
        /// <summary>
        /// Read from the UseNewArchitecture app setting; when true, every connect-status event for
        /// an instrument that is connected also asks that instrument for its equipment status.
        /// </summary>
        private bool m_useNewArchitecture;
        private IExtendedExperimentService m_experimentService;
        /// <summary>
        /// Socket service shared by every request in this class; CleanUp sets it to null, which is
        /// why most paths test it before use.
        /// </summary>
        private ISocketService m_instrumentSocket;
        /// <summary>
        /// Discovery port preferences loaded by MultiDiscover; only entries whose Use flag is set
        /// are broadcast to or disconnected by StopMultiDiscover.
        /// </summary>
        private ObservableCollection<InstrumentPortPreference> m_instrumentPorts;
        private ObservableCollection<InstrumentData> m_instrumentList;
        /// <summary>
        /// Reentrancy guard for StopMultiDiscover: it is true only while that method runs and is
        /// reset to false at its end.
        /// </summary>
        private bool m_isStopDiscovering;
        /// <summary>
        /// Backing flag of InProgressRefreshing; Initialize writes it directly, which does not call
        /// the EnableWindowCloseButton delegate.
        /// </summary>
        private bool m_InProgressRefreshing = false;
        private InstrumentExplorerMode m_instrumentExplorerMode;
        private bool m_isShowInstrumentList;
        private bool m_errorSearchingInstrument;
        /// <summary>
        /// View-model-wide monitoring flag shared with the public IsMonitoring property; it gates
        /// CanOperationalTest and is passed to GetStatusSymbol.
        /// </summary>
        private bool m_isMonitoring = false;
        private bool m_showProgressBar;
        private string m_progressText;
        private string m_instrumentExplorerMsg;
        /// <summary>
        /// Status computed from the last equipment status received while a configuration was being
        /// sent; used only for the username lookup of a row named Simulator.
        /// </summary>
        private InstrumentStatus m_currentInstrumentStatus;
        /// <summary>
        /// Persisted list of remembered instruments keyed by IP address; loaded in Initialize,
        /// extended by AddInstrumentToList, trimmed by RemoveInstrument and written by
        /// SaveConfiguration.
        /// </summary>
        private LastConnectedInstrumentConfiguration m_lastConnectedInstConfig;
        private IEventAggregator m_eventAggregator;
        /// <summary>
        /// Firmware version built from the last FirmwareResponse; FirmwareVersionCheck compares its
        /// Build part against the configured compatible version.
        /// </summary>
        private Version m_fwVer;
        /// <summary>
        /// Tokens of the three event-aggregator subscriptions; UnsubscribeEventAggregator uses and
        /// clears them.
        /// </summary>
        private SubscriptionToken m_sendConfigurationStatusToken;
        private SubscriptionToken m_updateMonitorRunStatusToken;
        private SubscriptionToken m_pendingFileToken;
        /// <summary>
        /// Snapshot of the last send-configuration status for one IP address;
        /// updateInstrumentStatusWorker_DoWork matches rows against it and clears it once sending
        /// ends.
        /// </summary>
        private InstrumentData m_sendConfigInstrumentData;
        private Timer m_refreshStatus;
        private string m_instrumentOptionText;
        private IUserConfigStorage m_userConfigManager;
        /// <summary>
        /// Full path of the file a monitor run downloads into; set by MonitorRun and
        /// AskMonitorSaveFolder and read later by RequestMonitorRunWorker_DoWork on the worker
        /// thread.
        /// </summary>
        private string m_downloadPath;
        private bool m_isSendingConfiguration;
        private bool m_isRequestingMonitorRun;
        /// <summary>
        /// Created on demand by MonitorRun; its DoWork handler detaches itself and sets this field
        /// to null, so each monitor request gets a fresh worker.
        /// </summary>
        private BackgroundWorker m_requestMonitorRunWorker;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Selected experiment key read live from the experiment service; it filters
        /// send-configuration events and is the key of the published send and monitor payloads.
        /// </summary>
        public string Key { get { return m_experimentService.SelectedExperimentKey; } }
        /// <summary>
        /// Set just before OpenUserLoginDialog so the login dialog can tell which action asked for
        /// the login.
        /// </summary>
        public LoginMode UserLoginMode { get; private set; }
        /// <summary>
        /// True only when LoginInBackground found stored credentials unusable and fell back to the
        /// dialog; SendConfig sets it to false when no user was logged in at all.
        /// </summary>
        public bool IsLoggedInUserInfoChanged { get; private set; }

        /// <summary>
        /// No change notification is raised; CanClose, IsBusy and CanOpenInstrumentInformation read
        /// it when the view requeries commands.
        /// </summary>
        public bool IsSendingConfiguration
        {
            get { return m_isSendingConfiguration; }

            private set { m_isSendingConfiguration = value; }
        }

        /// <summary>
        /// Set at the start of MonitorRun and cleared on its failure paths, by
        /// UpdateMonitorRunStatus and by the worker's error handler; no change notification is
        /// raised.
        /// </summary>
        public bool IsRequestingMonitorRun
        {
            get { return m_isRequestingMonitorRun; }

            private set { m_isRequestingMonitorRun = value; }
        }

        /// <summary>
        /// True only while the explorer runs in operational test mode.
        /// </summary>
        public bool InOperationTestSelection { get { return m_instrumentExplorerMode == InstrumentExplorerMode.OperationalTest; } }
        public ISocketService InstrumentSocketService { get { return m_instrumentSocket; } }
        /// <summary>
        /// Dialog and window hooks supplied by the view; apart from ScrollInstrumentExplorerAction
        /// the code calls them without a null check, so they must be assigned before commands,
        /// refreshes or callbacks run.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBox { get; set; }
        public Action CloseDialog { get; set; }
        public Action<bool> EnableWindowCloseButton { get; set; }
        public Action OpenAddInstrumentDialog { get; set; }
        public Action OpenInstrumentInformationDialog { get; set; }
        public Func<bool> OpenUserLoginDialog { get; set; }
        public Action OpenFileExplorerDialog { get; set; }
        public Func<bool> OpenDiscoveryPortDialog { get; set; }
        /// <summary>
        /// Built in InitializeInstrumentCommands; each takes the InstrumentData row of the clicked
        /// item as its command parameter.
        /// </summary>
        public ICommand InstrumentOptionCommand { get; private set; }
        public ICommand SendConfigCommand { get; private set; }
        public ICommand MonitorRunCommand { get; private set; }
        public ICommand ViewInstrumentInfoCommand { get; private set; }
        public ICommand FileExplorerCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand AddInstrumentCommand { get; private set; }
        public ICommand RemoveInstrumentCommand { get; private set; }
        public ICommand LogoutInstrumentCommand { get; private set; }
        public ICommand DiscoveryPortCommand { get; private set; }
        public ICommand OperationalTestCommand { get; private set; }
        /// <summary>
        /// Row whose login, information or file explorer dialog is about to open; it is set before
        /// the dialog delegate is called so the dialog can read it.
        /// </summary>
        public InstrumentData SelectedInstrumentData { get; private set; }
        /// <summary>
        /// Row chosen for the operational test, set just before the dialog closes so the caller can
        /// read it; CleanUp resets it to null.
        /// </summary>
        public InstrumentData RunTestInstrumentData { get; private set; }
        public Action ScrollInstrumentExplorerAction { get; set; }

        /// <summary>
        /// Shares m_isMonitoring with the rest of the class and raises no change notification.
        /// </summary>
        public bool IsMonitoring 
        {
            get { return m_isMonitoring; }
            set { m_isMonitoring = value; }
        }

        /// <summary>
        /// Replacing the collection does not move the CollectionChanged handler;
        /// SubscribeInstrumentEvents attaches to whatever instance is current when it is called.
        /// </summary>
        public ObservableCollection<InstrumentData> InstrumentList
        {
            get { return m_instrumentList; }

            set
            {
                if (m_instrumentList == value) return;

                m_instrumentList = value;
                RaisePropertyChanged(() => InstrumentList);
            }
        }

        public bool IsShowInstrumentList
        {
            get { return m_isShowInstrumentList; }

            set
            {
                if (m_isShowInstrumentList == value) return;

                m_isShowInstrumentList = value;
                RaisePropertyChanged(() => IsShowInstrumentList);
            }
        }

        /// <summary>
        /// Private wrapper whose setter toggles the window close button through a delegate, so the
        /// delegate must be assigned before any refresh starts.
        /// </summary>
        private bool InProgressRefreshing
        {
            get { return m_InProgressRefreshing; }
            set
            {
                //disable/enable the window close button - set false to disable, and vice versa
                //remember to re-enable only when this function is fully executed to prevent the user from attempting to close the dialog before the function is done executing
                EnableWindowCloseButton(!value);
                m_InProgressRefreshing = value;
            }
        }

        public bool ErrorSearchingInstrument
        {
            get { return m_errorSearchingInstrument; }

            set
            {
                if (m_errorSearchingInstrument == value) return;

                m_errorSearchingInstrument = value;
                RaisePropertyChanged(() => ErrorSearchingInstrument);
            }
        }

        public string InstrumentExplorerMessage
        {
            get { return m_instrumentExplorerMsg; }

            set
            {
                if (m_instrumentExplorerMsg == value) return;

                m_instrumentExplorerMsg = value;
                RaisePropertyChanged(() => InstrumentExplorerMessage);
            }
        }

        /// <summary>
        /// ProgressCircleHeight is derived from this flag, so a change notification is raised for
        /// both.
        /// </summary>
        public bool ShowProgressBar
        {
            get { return m_showProgressBar; }

            set
            {
                if (m_showProgressBar == value) return;

                m_showProgressBar = value;
                RaisePropertyChanged(() => ShowProgressBar);
                RaisePropertyChanged(() => ProgressCircleHeight);
            }
        }

        /// <summary>
        /// Fixed height of 30 while the progress indicator shows and 0 when hidden, so the
        /// indicator takes no room.
        /// </summary>
        public double ProgressCircleHeight
        {
            get { return m_showProgressBar ? 30 : 0; }
        }

        /// <summary>
        /// Null or empty text is ignored, so the previous text stays; UpdateProgressBar therefore
        /// passes the same text when hiding the bar.
        /// </summary>
        public string ProgressBarText
        {
            get { return m_progressText; }

            set
            {
                if (string.IsNullOrEmpty(value) || m_progressText == value)
                {
                    return;
                }

                m_progressText = value;
                RaisePropertyChanged(() => ProgressBarText);
            }
        }

        public string InstrumentOptionText
        {
            get { return m_instrumentOptionText; }

            set
            {
                if (m_instrumentOptionText == value) return;

                m_instrumentOptionText = value;
                RaisePropertyChanged(() => InstrumentOptionText);

                //Application is null when event is triggered from Unit Test
                if (Application.Current != null)
                {
                    // Invoke the event in background to force the View to rerun the command binding.
                    Application.Current.Dispatcher.BeginInvoke((Action)CommandManager.InvalidateRequerySuggested);
                }
            }
        }

        /// <summary>
        /// The mode is read when rows are next recomputed by UpdateInstrumentStatus and
        /// SetSendConfigMonitorRunVisibility; changing it alone does not touch existing rows.
        /// </summary>
        public InstrumentExplorerMode InstrumentExplorerMode
        {
            get { return m_instrumentExplorerMode; }
            set
            {
                if (m_instrumentExplorerMode == value) return;
                m_instrumentExplorerMode = value;
                RaisePropertyChanged(() => InstrumentExplorerMode);
            }
        }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The user config storage is resolved before Initialize because the private Initialize
        /// loads the remembered instruments through it.
        /// </summary>
        public InstrumentExplorerViewModel()
        {
            m_userConfigManager = ServiceLocator.Current.GetInstance<IUserConfigStorage>();
            // A missing setting defaults to "true"; a value that bool.TryParse rejects, such as
            // "yes", leaves the flag false.
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("UseNewArchitecture") ?? "true", out m_useNewArchitecture);
            Initialize();
        }

        #endregion

        #region PUBLIC FUNCTIONS

        /// <summary>
        /// Chooses the socket service and then runs the private Initialize. When the selected
        /// experiment exists, is marked created and does not support MEA, the socket is the
        /// InstrumentConnector of the first plate run of that experiment's model; otherwise the
        /// shared instrument socket is used.
        /// </summary>
        public void Initialize()
        {
            var experimentsContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
            m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>() as IExtendedExperimentService;
            var key = m_experimentService.SelectedExperimentKey;
            ISocketService socketService;
            // All four parts must hold: a non-null key, an entry for it in IsExperimentCreated,
            // that entry being true, and the selected experiment not supporting MEA.
            if (key != null && m_experimentService.IsExperimentCreated.ContainsKey(key) && m_experimentService.IsExperimentCreated[key] && !m_experimentService.IsSelectedExperimentSupportMEA)
            {
                socketService = (experimentsContainer.GetExperiment(key) as ModelNew.PlateRun.MultiPlateRunScreenSetModel)[0].InstrumentConnector;
            }
            else
            {
                socketService = InstrumentSocket.GetInstrumentSocket();
            }
            Initialize(socketService, key);
        }

        /// <summary>
        /// The dialog may close only when nothing is in flight: no send configuration, no monitor
        /// run request, no visible progress bar and no refresh.
        /// </summary>
        public bool CanClose()
        {
            return !IsSendingConfiguration && !IsRequestingMonitorRun && !ShowProgressBar && !InProgressRefreshing;
        }

        /// <summary>
        /// Text is set before visibility so the text is already in place when the bar appears;
        /// empty text leaves the old text in place.
        /// </summary>
        public void UpdateProgressBar(bool isShowProgressBar, string progressBarText)
        {
            ProgressBarText = progressBarText;
            ShowProgressBar = isShowProgressBar;
        }

        /// <summary>
        /// Reconnects the instruments remembered in the last-connected configuration. A remembered
        /// IP that already has a row is marked for identification and is either reconnected or
        /// asked for its equipment status; a remembered IP without a row gets a new row, filled
        /// from the socket when it is the active connection, otherwise marked NotFound and
        /// connected.
        /// </summary>
        public void ConnectToLastConnectedInstrument()
        {
            //Instrument last connected, get communication and discovery port as Tcp response does not return in Client API
            if (m_lastConnectedInstConfig == null || m_lastConnectedInstConfig.LastConnectedInstruments.Count == 0)
            {
                // Nothing is remembered, so no progress bar is shown and no request is sent.
                return;
            }
            try
            {
                UpdateProgressBar(true, LocalizationManager.GetLocalizedString("SearchingInstrument"));
                var instrExists = false;

                if (m_instrumentSocket != null)
                {
                    // Both collections are copied to arrays so rows added through the dispatcher
                    // while this loop runs cannot disturb enumeration.
                    var lastConnectedInstrumentsArray = m_lastConnectedInstConfig.LastConnectedInstruments.ToArray();
                    var instrumentArray = InstrumentList.ToArray();
                    foreach (var lastConnectedInstrument in lastConnectedInstrumentsArray)
                    {
                        // Reset for each remembered entry, so a match for one entry does not carry
                        // into the next.
                        instrExists = false;
                        foreach (var instrument in instrumentArray)
                        {
                            if (instrument.IPAddress == lastConnectedInstrument.IPAddress)
                            {
                                instrExists = true;
                                instrument.IsRequestIdentification = true;
                                // A row with an unusable status, or one whose socket is not
                                // connected, is treated as lost and reconnected instead of
                                // queried.
                                if (instrument.CurrentInstrumentStatus == InstrumentStatus.NotCompatible || instrument.CurrentInstrumentStatus == InstrumentStatus.NotFound || instrument.CurrentInstrumentStatus == InstrumentStatus.None ||
                                    m_instrumentSocket.IsConnected(instrument.IPAddress) != InstrumentState.Yes)
                                {
                                    instrument.CurrentInstrumentStatus = InstrumentStatus.NotFound;
                                    instrument.CurrentInstrumentStatusSymbol = InstrumentStatusSymbol.Unavailable;
                                    // Compatibility is reset to true so the reconnect is tried; a
                                    // later identification response sets it back to false when the
                                    // instrument is incompatible.
                                    instrument.IsCompatible = true;
                                    // Connects with the remembered TCP port; the outcome arrives
                                    // later through ConnectStatusChanged, which updates this row.
                                    m_instrumentSocket.ConnectToSocket(lastConnectedInstrument.IPAddress,
                                            Convert.ToUInt16(lastConnectedInstrument.TCPPort), false);
                                    break;
                                }

                                // The row is connected and has a usable status, so only fresh
                                // equipment status is requested in monitor mode; the answer comes
                                // through EquipmentStatusChanged.
                                m_instrumentSocket.RequestEquipmentStatus(instrument.IPAddress, Convert.ToUInt16(instrument.PortNumber), (byte)ConnectionMode.MONITOR);
                                break;
                            }
                        }

                        if (!instrExists)
                        {
                            var instrData = new InstrumentData();
                            instrData.IsVisible = true;
                            instrData.Name = lastConnectedInstrument.InstrumentID;
                            instrData.IPAddress = lastConnectedInstrument.IPAddress;
                            instrData.PortNumber = lastConnectedInstrument.TCPPort;
                            instrData.SerialNumber = lastConnectedInstrument.SerialNumber;
                            instrData.CurrentInstrumentStatus = InstrumentStatus.None;
                            instrData.IsRequestIdentification = true;
                            // The remembered instrument is the active connection, so its user
                            // information is read from the socket at once instead of waiting for a
                            // connect event.
                            if (m_instrumentSocket.ActiveInstrumentConnection == lastConnectedInstrument.IPAddress)
                            {
                                UserInfo primedUserInfo = null;
                                m_instrumentSocket.GetInstrumentPrimedUserInfo(instrData.IPAddress, out primedUserInfo);
                                UserInfo loggedUserInfo;
                                m_instrumentSocket.GetInstrumentLoggedInUserInfo(instrData.IPAddress, out loggedUserInfo);
                                instrData.IsMonitoring = true;
                                instrData.PrimedUserName = primedUserInfo.UserName;
                                // A non-empty CFR database name on the primed user marks the run
                                // as a CFR experiment.
                                instrData.IsRunningCFRExperiment = !string.IsNullOrEmpty(primedUserInfo.CFRDatabaseName);
                                instrData.MonitoredUserName = loggedUserInfo.UserName;
                                // GetStatus uses only the connection state and row flags, because
                                // no equipment status has been received for this new row yet.
                                var instrStatus = GetStatus(instrData);
                                UpdateInstrumentStatus(ref instrData, instrStatus);
                                // The row is added unless it is named Simulator and was not found;
                                // AddInstrumentToList additionally keeps any row named Simulator
                                // out of the visible list.
                                if (!instrData.Name.Equals("Simulator") || instrData.CurrentInstrumentStatus != InstrumentStatus.NotFound)
                                {
                                    AddInstrumentToList(instrData);
                                }
                            }
                            else
                            {
                                // Until a connect event arrives, a remembered instrument that is
                                // not active is shown as not found.
                                instrData.CurrentInstrumentStatus = InstrumentStatus.NotFound;
                                instrData.CurrentInstrumentStatusSymbol = InstrumentStatusSymbol.Unavailable;
                                // This one remembered Simulator entry is skipped entirely: no
                                // connect attempt and no row.
                                if (lastConnectedInstrument.IPAddress == "203.0.113.145" && lastConnectedInstrument.InstrumentID == "Simulator")
                                { continue; }
                                // The connection is started before the row is added;
                                // ConnectStatusUpdateWorker_DoWork looks the row up by IP when the
                                // result arrives.
                                m_instrumentSocket.ConnectToSocket(lastConnectedInstrument.IPAddress, Convert.ToUInt16(lastConnectedInstrument.TCPPort), false);
                                UpdateInstrumentStatus(ref instrData, InstrumentStatus.NotFound);
                                if (!instrData.Name.Equals("Simulator"))
                                {
                                    AddInstrumentToList(instrData);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when a request throws, so the progress bar never stays visible after
                // this method.
                UpdateProgressBar(false, LocalizationManager.GetLocalizedString("SearchingInstrument"));
            }
        }

        /// <summary>
        /// Loads the discovery ports, starts the discovery timeout timer when any port is
        /// configured, and broadcasts a discovery request on every port marked for use. Replies
        /// arrive through the Discovery event; the return value is always true.
        /// </summary>
        public bool MultiDiscover()
        {
            UpdateProgressBar(true, LocalizationManager.GetLocalizedString("SearchingInstrument"));

            m_instrumentPorts = InstrumentPorts.GetInstrumentPorts();
            if (m_instrumentPorts.Count > 0)
            {
                TimerCallback timerCallback = Timer_CheckStatus;
                // The view model is passed as the timer state, so Timer_CheckStatus gets a
                // non-null argument; due time and period are both 3000 ms, but the first tick
                // disposes the timer.
                m_stateTimer = new Timer(timerCallback, this, 3000, 3000);
            }

            foreach (InstrumentPortPreference instrPort in m_instrumentPorts)
            {
                // Ports not marked for use are skipped, and nothing is sent while the socket is
                // null.
                if (instrPort.Use && m_instrumentSocket != null)
                {
                    m_instrumentSocket.Discover(Convert.ToUInt16(instrPort.DiscoveryPort));
                }
            }

            return true;
        }

        /// <summary>
        /// With includeConnected true, each connected row other than the active connection is
        /// disconnected and removed; rows with status NotFound are removed either way. For example,
        /// with A active, B connected and C not found, a call with true removes B and C, a call
        /// with false removes only C.
        /// </summary>
        public void DisconnectInstrumentConnection(bool includeConnected)
        {
            var itemToRemove = new List<InstrumentData>();
            if (m_instrumentSocket != null)
            {
                foreach (var instrument in InstrumentList)
                {
                    // Comparing includeConnected with false lets the flag alone switch off the
                    // disconnect branch for every row.
                    if (m_instrumentSocket.ActiveInstrumentConnection != instrument.IPAddress && includeConnected != false && m_instrumentSocket.IsConnected(instrument.IPAddress) == InstrumentState.Yes)
                    {
                        itemToRemove.Add(instrument);
                        m_instrumentSocket.DisconnectFromSocket(instrument.IPAddress, Convert.ToUInt16(instrument.PortNumber), false, false);
                    }
                    else if (instrument.CurrentInstrumentStatus == InstrumentStatus.NotFound)
                    {
                        itemToRemove.Add(instrument);
                    }
                }
            }
            // Rows are removed after the loop because the collection cannot change while it is
            // enumerated.
            foreach (var item in itemToRemove)
            {
                InstrumentList.Remove(item);
            }
            itemToRemove = null;
        }

        /// <summary>
        /// Attaches the list handler and every socket handler; each call adds another set of
        /// handlers, so it must be paired with UnsubscribeInstrumentEvents.
        /// </summary>
        public void SubscribeInstrumentEvents()
        {
            InstrumentList.CollectionChanged += InstrumentList_CollectionChanged;

            if (m_instrumentSocket != null)
            {
                m_instrumentSocket.ConnectStatusChanged += InstrumentSocket_ConnectStatusChanged;
                m_instrumentSocket.EquipmentStatusChanged += InstrumentSocket_EquipmentStatusChanged;
                m_instrumentSocket.RuntimeStatusChanged += InstrumentSocket_RuntimeStatusChanged;
                m_instrumentSocket.InstrumentErrorNotification += InstrumentSocket_InstrumentErrorNotification;
                m_instrumentSocket.InstrumentIdentificationResponse +=
                    InstrumentSocket_InstrumentIdentificationResponse;
                m_instrumentSocket.PrimedUserResponse += InstrumentSocket_PrimedUserResponse;
                m_instrumentSocket.InstrumentSettingsChangedNotification += InstrumentSocket_InstrumentSettingsChangedNotification;
                m_instrumentSocket.Discovery += InstrumentSocket_Discovery;
                m_instrumentSocket.MonitoredUserResponse += InstrumentSocket_MonitoredUserResponse;
            }
        }

        /// <summary>
        /// Mirrors SubscribeInstrumentEvents; removing a handler that is not attached does nothing,
        /// so an extra call is harmless.
        /// </summary>
        public void UnsubscribeInstrumentEvents()
        {
            InstrumentList.CollectionChanged -= InstrumentList_CollectionChanged;

            if (m_instrumentSocket != null)
            {
                m_instrumentSocket.ConnectStatusChanged -= InstrumentSocket_ConnectStatusChanged;
                m_instrumentSocket.EquipmentStatusChanged -= InstrumentSocket_EquipmentStatusChanged;
                m_instrumentSocket.RuntimeStatusChanged -= InstrumentSocket_RuntimeStatusChanged;
                m_instrumentSocket.InstrumentErrorNotification -= InstrumentSocket_InstrumentErrorNotification;
                m_instrumentSocket.InstrumentIdentificationResponse -=
                    InstrumentSocket_InstrumentIdentificationResponse;
                m_instrumentSocket.PrimedUserResponse -= InstrumentSocket_PrimedUserResponse;
                m_instrumentSocket.InstrumentSettingsChangedNotification -= InstrumentSocket_InstrumentSettingsChangedNotification;
                m_instrumentSocket.Discovery -= InstrumentSocket_Discovery;
                m_instrumentSocket.MonitoredUserResponse -= InstrumentSocket_MonitoredUserResponse;
            }
        }

        #endregion

        #region PRIVATE FUNCTIONS

        /// <summary>
        /// Every command casts its parameter to InstrumentData with as. The file explorer, add,
        /// refresh and discovery port commands are enabled when IsBusy returns true, which it does
        /// when a socket exists and no send or monitor request is running; RemoveInstrumentCommand
        /// is always enabled.
        /// </summary>
        private void InitializeInstrumentCommands()
        {
            SendConfigCommand = new RelayCommand(n => SendConfig(n as InstrumentData), n => CanSendConfig(n as InstrumentData));
            MonitorRunCommand = new RelayCommand(n => MonitorRun(n as InstrumentData), n => CanMonitorRun(n as InstrumentData));
            // Enabled from the row's own IsEnableInstrumentOption flag, which
            // UpdateInstrumentStatus and SetSendConfigMonitorRunVisibility maintain.
            InstrumentOptionCommand = new RelayCommand(n => PerformInstrumentOption(n as InstrumentData), n => (n as InstrumentData).IsEnableInstrumentOption);
            ViewInstrumentInfoCommand = new RelayCommand(n => OpenInstrumentInformation(n as InstrumentData), n => CanOpenInstrumentInformation(n as InstrumentData));
            RemoveInstrumentCommand = new RelayCommand(n => RemoveInstrument(n as InstrumentData), n => true);
            LogoutInstrumentCommand = new RelayCommand(n => LogoutInstrument(n as InstrumentData), n => IsLogin(n as InstrumentData));
            FileExplorerCommand = new RelayCommand(n => OpenFileExplorer(n as InstrumentData), n => IsBusy());
            AddInstrumentCommand = new RelayCommand(n => AddInstrument(), n => IsBusy());
            RefreshCommand = new RelayCommand(n => RefreshInstrumentList(), n => IsBusy());
            DiscoveryPortCommand = new RelayCommand(n => DiscoveryPorts(), n => IsBusy());
            OperationalTestCommand = new RelayCommand(n => OperationalTest(n as InstrumentData), n => CanOperationalTest(n as InstrumentData));
        }

        /// <summary>
        /// Resets state and builds the view model around the given socket. The list is created
        /// empty with the searching message shown and the list hidden; the remembered instruments
        /// are loaded, or an empty configuration is used when none was stored; then the commands
        /// are built and the event-aggregator subscriptions made.
        /// </summary>
        private void Initialize(ISocketService instrumentSocketService, string key)
        {
            m_isMonitoring = false;
            m_InProgressRefreshing = false;
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            IsShowInstrumentList = false;
            InstrumentExplorerMessage = GetLocalizedString("SearchingInstrument");
            // A new collection drops any CollectionChanged handler attached to the previous one.
            InstrumentList = new ObservableCollection<InstrumentData>();

            m_lastConnectedInstConfig = m_userConfigManager.LoadConfig<LastConnectedInstrumentConfiguration>();
            // Later code reads LastConnectedInstruments without a null check, so an empty
            // configuration replaces a missing one.
            if (m_lastConnectedInstConfig == null) m_lastConnectedInstConfig = new LastConnectedInstrumentConfiguration();

            m_instrumentSocket = instrumentSocketService;

            InitializeInstrumentCommands();
            InitializeEventAggregator();
        }

        private void RefreshInstrumentList()
        {
            // This guard blocks overlapping refreshes. The flag is cleared by the timer tick in
            // Timer_CheckStatus, or at once when no discovery timer was started.
            if(InProgressRefreshing)
            {
                return;
            }
            // The progress bar and the flag are set before the dispatcher work is queued; the flag
            // also disables the window close button.
            UpdateProgressBar(true, LocalizationManager.GetLocalizedString("SearchingInstrument"));
            InProgressRefreshing = true;

            // Queued at ContextIdle priority, which runs after pending render and input work, so
            // the progress bar set above is drawn before the blocking reconnect and discovery
            // calls below.
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                // Disposing the previous timer stops a tick from an earlier discovery from
                // clearing the new refresh flag early.
                if (m_stateTimer != null)
                {
                    m_stateTimer.Dispose();
                    m_stateTimer = null;
                }

                // Existing rows stay visible during a refresh; the searching message is shown only
                // when the list is empty.
                if (InstrumentList.Count == 0)
                {
                    IsShowInstrumentList = false;
                    InstrumentExplorerMessage = GetLocalizedString("SearchingInstrument");
                }

                if (m_lastConnectedInstConfig != null && m_lastConnectedInstConfig.LastConnectedInstruments.Count > 0)
                {
                    ConnectToLastConnectedInstrument();
                }
                MultiDiscover();
                // MultiDiscover made no timer because no port is configured, so no tick will end
                // the refresh; it is ended here instead.
                if (m_stateTimer == null)
                {
                    InProgressRefreshing = false;
                    UpdateProgressBar(false, LocalizationManager.GetLocalizedString("SearchingInstrument"));
                }
            }, DispatcherPriority.ContextIdle, null);
        }

        private void AddInstrument()
        {
            OpenAddInstrumentDialog();
        }

        private void LogoutInstrument(InstrumentData instrumentData)
        {
            // The result of the logout arrives through socket events, which update the row's
            // status.
            m_instrumentSocket.UserLogOut(instrumentData.IPAddress);
        }

        /// <summary>
        /// Logout is offered only when a user is logged in on the instrument, compliance mode is
        /// off, and the row is AvailableForRun, RunningBy, or MonitorBy on an instrument other than
        /// the active connection. For example, the active instrument in MonitorBy gives false.
        /// </summary>
        private bool IsLogin(InstrumentData instrumentData)
        {
            bool isUserLogin = IsUserLoggedIn(instrumentData.IPAddress);
            bool isNotComplianceMode = !ApplicationConfigurations.InComplianceMode;
            bool IsAvailable = instrumentData.CurrentInstrumentStatus == InstrumentStatus.AvailableForRun || instrumentData.CurrentInstrumentStatus == InstrumentStatus.RunningBy || (instrumentData.CurrentInstrumentStatus == InstrumentStatus.MonitorBy && instrumentData.IPAddress != m_instrumentSocket.ActiveInstrumentConnection );
            return isUserLogin && isNotComplianceMode && IsAvailable;
        }

        /// <summary>
        /// Disconnects the instrument, removes its row and forgets its remembered entry, so later
        /// refreshes do not reconnect to it once the configuration is saved.
        /// </summary>
        private void RemoveInstrument(InstrumentData instrumentData)
        {
            if(m_instrumentSocket != null)
            {
                m_instrumentSocket.DisconnectFromSocket(instrumentData.IPAddress, Convert.ToUInt16(instrumentData.PortNumber), false, false);
            }

            InstrumentList.Remove(instrumentData);

            // Only the first remembered entry with this IP is removed; AddInstrumentToList adds
            // one entry per IP, so one is all there normally is.
            var lastConnectedInstruments = m_lastConnectedInstConfig.LastConnectedInstruments.Where(n => n.IPAddress == instrumentData.IPAddress).ToList();

            if (lastConnectedInstruments.Count > 0)
            {
                m_lastConnectedInstConfig.LastConnectedInstruments.Remove(lastConnectedInstruments[0]);
            }

            // An empty list shows the same message as a discovery that found nothing.
            if (InstrumentList.Count == 0)
            {
                IsShowInstrumentList = false;
                ErrorSearchingInstrument = true;
                InstrumentExplorerMessage = GetLocalizedString("UnableToFindInstrumentError");
            }
        }

        private void DiscoveryPorts()
        {
            // The list is refreshed only when the port dialog returns true.
            var result = OpenDiscoveryPortDialog();
            if (result) RefreshInstrumentList();
        }

        /// <summary>
        /// The chosen row becomes the active connection and the dialog closes; the caller reads
        /// RunTestInstrumentData afterwards.
        /// </summary>
        private void OperationalTest(InstrumentData instrumentData)
        {
            RunTestInstrumentData = instrumentData;
            m_instrumentSocket.ActiveInstrumentConnection = instrumentData.IPAddress;
            CloseDialog();
        }

        private void StopMultiDiscover()
        {
            // A call made while another is running returns at once.
            if (m_isStopDiscovering) return;
            m_isStopDiscovering = true;

            if (m_instrumentPorts != null)
            {
                foreach (InstrumentPortPreference instrPort in m_instrumentPorts)
                {
                    if (instrPort.Use && m_instrumentSocket != null)
                    {
                        // Each used discovery port is closed on the PC's own address, the same
                        // ports MultiDiscover broadcast on.
                        m_instrumentSocket.DisconnectFromDiscoverySocket(m_instrumentSocket.PC_IPAddress, Convert.ToUInt16(instrPort.DiscoveryPort));
                    }
                }
            }

            m_isStopDiscovering = false;
        }

        private void ResetErrorSearchingInstrument()
        {
            ErrorSearchingInstrument = false;
            InstrumentExplorerMessage = string.Empty;
        }

        /// <summary>
        /// Subscribes on the UI thread with the subscriber kept alive, so the aggregator holds this
        /// instance until UnsubscribeEventAggregator runs. Send-configuration events are filtered
        /// by Key, which is read at publish time and so follows the currently selected experiment;
        /// monitor-run status events are all accepted.
        /// </summary>
        private void InitializeEventAggregator()
        {
            if (m_eventAggregator != null)
            {
                m_sendConfigurationStatusToken =  m_eventAggregator.GetEvent<StartStopSendConfigurationEvent>().Subscribe(
                    n => UpdateSendConfigurationStatus(n.Value),  ThreadOption.UIThread, true, a => a.Key == Key);

                m_updateMonitorRunStatusToken = m_eventAggregator.GetEvent<UpdateMonitorRunStatusEvent>().Subscribe(
                    n => UpdateMonitorRunStatus(n.Value), ThreadOption.UIThread, true, a => true);

                // The pending post-run files found on an instrument (key: its IP address) show in its row.
                m_pendingFileToken = m_eventAggregator.GetEvent<InstrumentPendingFileEvent>().Subscribe(
                    n => InstrumentList.Where(a => a.IPAddress == n.Key).ToList().ForEach(a => a.PendingFilesCount = n.Value), ThreadOption.UIThread, true);
            }
        }

        /// <summary>
        /// Each token is unsubscribed once and then cleared, so a repeated call does nothing.
        /// </summary>
        public void UnsubscribeEventAggregator()
        {
            if (m_sendConfigurationStatusToken != null)
            {
                m_eventAggregator.GetEvent<StartStopSendConfigurationEvent>().Unsubscribe(m_sendConfigurationStatusToken);
                m_sendConfigurationStatusToken = null;
            }

            if (m_updateMonitorRunStatusToken != null)
            {
                m_eventAggregator.GetEvent<UpdateMonitorRunStatusEvent>().Unsubscribe(m_updateMonitorRunStatusToken);
                m_updateMonitorRunStatusToken = null;
            }

            if (m_pendingFileToken != null)
            {
                m_eventAggregator.GetEvent<InstrumentPendingFileEvent>().Unsubscribe(m_pendingFileToken);
                m_pendingFileToken = null;
            }

        }

        /// <summary>
        /// Mirrors a send-configuration progress event onto the first row with the same IP. Neither
        /// started nor failed gives Waiting; started without error gives HardwareInitializing; on
        /// error the status is recomputed by GetStatus when the instrument is still connected and
        /// is NotFound otherwise.
        /// </summary>
        private void UpdateSendConfigurationStatus(SendConfigInfo sendConfigInfo)
        {
            var instrDatas = InstrumentList.Where(n => n.IPAddress == sendConfigInfo.InstrumentIPAddress);

            if (instrDatas.Count() > 0)
            {
                var instrData = instrDatas.ElementAt(0);

                // The snapshot is what updateInstrumentStatusWorker_DoWork later matches by IP to
                // tell a sending row from others.
                m_sendConfigInstrumentData = new InstrumentData {IPAddress = instrData.IPAddress, IsSendingConfigurationStatusVisible = sendConfigInfo.IsStartSendConfiguration, IsErrorSendingConfiguration = sendConfigInfo.ErrorSendConfiguration};
                instrData.IsSendingConfigurationStatusVisible = sendConfigInfo.IsStartSendConfiguration;
                instrData.IsErrorSendingConfiguration = sendConfigInfo.ErrorSendConfiguration;
                InstrumentStatus instrStatus = !sendConfigInfo.IsStartSendConfiguration && !sendConfigInfo.ErrorSendConfiguration
                    ? InstrumentStatus.Waiting
                    : InstrumentStatus.HardwareInitializing;
                // The error case overrides the Waiting or HardwareInitializing choice made just
                // above.
                if (sendConfigInfo.ErrorSendConfiguration)
                {
                    instrStatus = m_instrumentSocket.IsConnected(instrData.IPAddress) == InstrumentState.Yes ? GetStatus(instrData) : InstrumentStatus.NotFound;
                }
                instrData.CurrentInstrumentStatus = instrStatus;
                UpdateInstrumentStatus(ref instrData, instrData.CurrentInstrumentStatus);
            }
        }

        /// <summary>
        /// Handles a monitor run outcome for any experiment. It clears the request flag and finds
        /// the row by IP; the row and the shared monitoring flag are set to false through
        /// SetMonitorRunStatus, so m_isMonitoring stays true only when no row matches.
        /// </summary>
        private void UpdateMonitorRunStatus(MonitorRunData monitorRunData)
        {
            IsRequestingMonitorRun = false;

            m_isMonitoring = true;
            var instrDatas = InstrumentList.Where(n => n.IPAddress == monitorRunData.InstrumentIPAddress);

            if (instrDatas.Count() > 0)
            {
                var instrData = instrDatas.ElementAt(0);
                SetMonitorRunStatus(ref instrData, false);

                // On success the dialog closes; on failure the socket's monitor run state is reset
                // for that instrument.
                if (monitorRunData.Success)
                {
                    instrData.IsRequestingMonitorRun = false;
                    CloseDialog();
                }
                else
                {
                    if (m_instrumentSocket != null)
                    {
                        m_instrumentSocket.ResetMonitorRun(instrData.IPAddress);
                    }

                }
            }

        }


        /// <summary>
        /// Derives a status from the connection state and the row's own flags, without fresh
        /// equipment status. While connected the order is instrument fault, then diagnostic, then
        /// AvailableForRun when no primed user and available, then RunningBy when a monitor slot is
        /// free, else MonitorBy. A socket that is null yields None.
        /// </summary>
        private InstrumentStatus GetStatus(InstrumentData instrument)
        {
            var currentInstrumentStatus = InstrumentStatus.None;

            if (m_instrumentSocket == null)
            {
                return currentInstrumentStatus;
            }

            if (m_instrumentSocket.IsConnected(instrument.IPAddress) == InstrumentState.Yes)
            {
                if (instrument.IsInstrumentFault)
                {
                    currentInstrumentStatus = InstrumentStatus.Error;
                }
                else if (instrument.InstrumentDiagnosticType != InstrumentDiagnosticType.None)
                {
                    currentInstrumentStatus = InstrumentStatus.QualificationCalibrationDiagnostic;
                }
                else if (string.IsNullOrEmpty(instrument.PrimedUserName) && instrument.IsInstrumentAvailable)
                {
                    currentInstrumentStatus = InstrumentStatus.AvailableForRun;
                }
                else if (instrument.IsMonitorAvailable)
                {
                    currentInstrumentStatus = InstrumentStatus.RunningBy;
                }
                else if (!instrument.IsMonitorAvailable)
                {
                    currentInstrumentStatus = InstrumentStatus.MonitorBy;
                }
                else
                {
                    currentInstrumentStatus = InstrumentStatus.None;
                }
            }
            else
            {
                // Pending means a connect attempt is still underway, reported as None so the row
                // stays neutral; any other unconnected state is NotFound.
                var state = m_instrumentSocket.IsConnected(instrument.IPAddress);
                if (state == InstrumentState.Pending)
                {
                    currentInstrumentStatus = InstrumentStatus.None;
                }
                else if (state != InstrumentState.Yes)
                {
                    currentInstrumentStatus = InstrumentStatus.NotFound;
                }
                else if (m_instrumentSocket.IsAvailable(instrument.IPAddress) != InstrumentState.Yes)
                {
                    currentInstrumentStatus = InstrumentStatus.NotFound;
                }
            }
            return currentInstrumentStatus;
        }


        /// <summary>
        /// Derives the status from an equipment status message, checked in priority order:
        /// incompatible, hardware test or initialization in progress, instrument fault or low disk,
        /// diagnostic, busy with a free monitor slot, busy without one, else AvailableForRun. For
        /// example, InstrumentAvailable false with IsMonitorAvailable true and no fault gives
        /// RunningBy.
        /// </summary>
        private InstrumentStatus GetStatus(InstrumentData currentInstrumentData, IEquipmentStatus equipStatus)
        {
            var currentInstrumentStatus = currentInstrumentData.CurrentInstrumentStatus;
            
            if (!currentInstrumentData.IsCompatible)
            {
                currentInstrumentStatus = InstrumentStatus.NotCompatible;
            }
            else if (equipStatus.HardwareTestCalibrateInProgress || equipStatus.InitializeInProgress)
            {
                currentInstrumentStatus = InstrumentStatus.HardwareInitializing;
            }
            else if (equipStatus.InstrumentFault || equipStatus.LowDiskSpace)
            {
                currentInstrumentStatus = InstrumentStatus.Error;
            }
            else if (currentInstrumentData.InstrumentDiagnosticType != InstrumentDiagnosticType.None)
            {
                currentInstrumentStatus = InstrumentStatus.QualificationCalibrationDiagnostic;
            }
            else if (equipStatus.InstrumentAvailable == false && currentInstrumentData.IsMonitorAvailable)
            {
                currentInstrumentStatus = InstrumentStatus.RunningBy;
            }
            else if (equipStatus.InstrumentAvailable == false && currentInstrumentData.IsMonitorAvailable == false)
            {
                currentInstrumentStatus = InstrumentStatus.MonitorBy;
            }
            else
            {
                currentInstrumentStatus = InstrumentStatus.AvailableForRun;
            }

            return currentInstrumentStatus;

        }

        /// <summary>
        /// Packs the row and status into a list and runs the worker body directly on the calling
        /// thread; no BackgroundWorker is started. The row is a shared object, so the changes are
        /// seen by every holder of it.
        /// </summary>
        private void UpdateInstrumentStatus(ref InstrumentData instrumentData, InstrumentStatus instrumentStatus)
        {
            var parameters = new List<object>();
            parameters.Add(instrumentData);
            parameters.Add(instrumentStatus);
            updateInstrumentStatusWorker_DoWork(this, new DoWorkEventArgs(parameters));
        }

        /// <summary>
        /// Applies a status to a row and derives everything shown for it: current status, symbol,
        /// enabled commands, option button and error text. A row matching the send-configuration
        /// snapshot follows the sending rules; other rows take the status as given, or
        /// NotCompatible when incompatible.
        /// </summary>
        private void updateInstrumentStatusWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as List<object>;
            var instrumentData = args[0] as InstrumentData;
            var instrumentStatus = (InstrumentStatus)args[1];

            InstrumentData sendConfigInstrData = null;

            if (m_sendConfigInstrumentData != null)
            {
                sendConfigInstrData = m_sendConfigInstrumentData;
            }

            // The row is the one a configuration is being sent to, so the sending state decides
            // its status instead of the passed value.
            if (sendConfigInstrData != null && m_sendConfigInstrumentData.IPAddress == instrumentData.IPAddress)
            {
                // The view-model flag mirrors the snapshot, which keeps CanClose and IsBusy
                // reporting busy while sending shows.
                IsSendingConfiguration = sendConfigInstrData.IsSendingConfigurationStatusVisible;

                if (instrumentData.IsSendingConfigurationStatusVisible == false || CanMonitorRun(instrumentData))
                {
                    if (instrumentData.Name.Equals("Simulator"))
                    {
                        SetUsername(instrumentData.IPAddress, m_currentInstrumentStatus, instrumentData);
                    }
                }

                // Still sending to a healthy, compatible instrument: the row shows AvailableForRun
                // and is not monitoring, whatever status was passed.
                if (instrumentData.IsSendingConfigurationStatusVisible && !instrumentData.IsInstrumentFault && instrumentData.IsCompatible)
                {
                    instrumentData.CurrentInstrumentStatus = InstrumentStatus.AvailableForRun;
                    instrumentData.IsMonitoring = false;
                }
                else
                {
                    // Sending has ended: on error the row stops monitoring; on success it becomes
                    // monitored and the dialog is closed through the dispatcher.
                    if (instrumentData.IsErrorSendingConfiguration)
                    {
                        instrumentData.IsMonitoring = false;
                    }
                    else
                    {
                        instrumentData.IsMonitoring = true;

                        //Give more time to refresh instrument navigation bar
                        Application.Current.Dispatcher.BeginInvoke(CloseDialog);
                    }
                    // The passed status is applied and the snapshot cleared, so later updates for
                    // this IP take the ordinary path.
                    instrumentData.CurrentInstrumentStatus = instrumentStatus;
                    m_sendConfigInstrumentData = null;
                }

            }
            else if (instrumentData.IsCompatible)
            {
                instrumentData.CurrentInstrumentStatus = instrumentStatus;
                // Asks the instrument for missing primed or monitored user names when the status
                // is RunningBy or MonitorBy.
                SetUsername(instrumentData.IPAddress, instrumentStatus, instrumentData);
            }
            else if (instrumentData.IsCompatible == false)
            {
                instrumentData.CurrentInstrumentStatus = InstrumentStatus.NotCompatible;
                instrumentData.CurrentInstrumentStatusSymbol = InstrumentStatusSymbol.Unavailable;
                instrumentStatus = InstrumentStatus.NotCompatible;

            }

            // The symbol comes from the status argument, not from CurrentInstrumentStatus; in the
            // still-sending case the row shows AvailableForRun while a HardwareInitializing
            // argument gives the Unavailable symbol.
            instrumentData.CurrentInstrumentStatusSymbol = GetStatusSymbol(instrumentStatus, m_isMonitoring);
            // Send configuration is enabled only in send-configuration mode, and operational test
            // only in that mode, for an instrument without a fault that is not currently receiving
            // a configuration.
            instrumentData.IsEnableSendConfig = m_instrumentExplorerMode == InstrumentExplorerMode.SendConfiguration && !instrumentData.IsInstrumentFault && !instrumentData.IsSendingConfigurationStatusVisible;
            instrumentData.IsEnableOperationalTest = m_instrumentExplorerMode == InstrumentExplorerMode.OperationalTest && !instrumentData.IsInstrumentFault && !instrumentData.IsSendingConfigurationStatusVisible;
            // Monitor run is enabled only when the row is not monitoring and the instrument allows
            // monitoring.
            instrumentData.IsEnableMonitorRun = !instrumentData.IsMonitoring && instrumentData.IsMonitoredAllow;

            // These statuses leave nothing usable: the option button is hidden and the row
            // disabled.
            if (instrumentData.CurrentInstrumentStatus == InstrumentStatus.Waiting || instrumentData.CurrentInstrumentStatus == InstrumentStatus.HardwareInitializing ||
                instrumentData.CurrentInstrumentStatus == InstrumentStatus.NotFound || instrumentData.CurrentInstrumentStatus == InstrumentStatus.Error || instrumentData.CurrentInstrumentStatus == InstrumentStatus.None || instrumentData.CurrentInstrumentStatus == InstrumentStatus.NotCompatible)
            {
                instrumentData.IsEnableInstrumentOption = false;
                instrumentData.InstrumentOptionToShow = InstrumentOptions.None;
                instrumentData.IsInstrumentOptionsAccessible = false;
                instrumentData.IsEnableInstrument = false;
            }
            else if (instrumentData.CurrentInstrumentStatus == InstrumentStatus.QualificationCalibrationDiagnostic)
            {
                // During qualification, calibration or diagnostic the row stays enabled but its
                // option button is disabled and options are not accessible.
                instrumentData.IsEnableInstrumentOption = false;
                instrumentData.IsInstrumentOptionsAccessible = false;
                instrumentData.IsEnableInstrument = true;
            }
            else
            {
                // Invoke blocks a worker-thread caller until the UI thread has set the option
                // button; on the UI thread it runs at once. Application.Current must exist here.
                Application.Current.Dispatcher.Invoke(() => SetSendConfigMonitorRunVisibility(ref instrumentData));
                instrumentData.IsInstrumentOptionsAccessible = true;
                instrumentData.IsEnableInstrument = true;
            }

            //Clear the error message when error clear.
            if (!instrumentData.IsInstrumentFault)
            {
                // Any error text is cleared as soon as the row reports no instrument fault.
                instrumentData.ErrorList = string.Empty;
            }

            //Application is null when event is triggered from Unit Test
            if (Application.Current != null)
            {
                // Invoke the event in background to force the View to rerun the command binding.
                Application.Current.Dispatcher.BeginInvoke((Action) CommandManager.InvalidateRequerySuggested);
            }
        }

        /// <summary>
        /// Picks the one option button a row shows: none while a configuration is sending or a
        /// monitor run is requested, ViewRun while monitoring, OperationalTest in that mode,
        /// otherwise SendConfiguation when the instrument is available and MonitorRun when it is
        /// not.
        /// </summary>
        private void SetSendConfigMonitorRunVisibility(ref InstrumentData instrumentData)
        {
            if(instrumentData.IsSendingConfigurationStatusVisible || instrumentData.IsRequestingMonitorRun)
            {
                instrumentData.InstrumentOptionToShow = InstrumentOptions.None;
                // The early return leaves IsEnableInstrumentOption as it was.
                return; 
            }

            if(instrumentData.IsMonitoring)
            {
                instrumentData.InstrumentOptionToShow = InstrumentOptions.ViewRun;
            }
            else if(m_instrumentExplorerMode == InstrumentExplorerMode.OperationalTest)
            {
                instrumentData.InstrumentOptionToShow = InstrumentOptions.OperationalTest;
            }
            else
            {
                instrumentData.InstrumentOptionToShow = instrumentData.IsInstrumentAvailable ? InstrumentOptions.SendConfiguation : InstrumentOptions.MonitorRun;
            }

            instrumentData.IsEnableInstrumentOption = IsEnableInstrumentOption(instrumentData);
        }

        /// <summary>
        /// Enables the chosen option through the same check its command uses; ViewRun and None fall
        /// to the default and are always enabled.
        /// </summary>
        private bool IsEnableInstrumentOption(InstrumentData instrumentData)
        {
            switch (instrumentData.InstrumentOptionToShow)
            {
                case InstrumentOptions.SendConfiguation:
                    return CanSendConfig(instrumentData);
                case InstrumentOptions.MonitorRun:
                    return CanMonitorRun(instrumentData);
                case InstrumentOptions.OperationalTest:
                    return CanOperationalTest(instrumentData);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Maps a status to its symbol: Available only for AvailableForRun, AvailableMonitoring for
        /// RunningBy, Busy for MonitorBy and diagnostics, and Unavailable for everything else,
        /// including None.
        /// </summary>
        private InstrumentStatusSymbol GetStatusSymbol(InstrumentStatus status, bool isMonitoring)
        {
            var result = InstrumentStatusSymbol.Unavailable;
            switch (status)
            {
                case InstrumentStatus.AvailableForRun:
                    result = InstrumentStatusSymbol.Available;
                    break;
                case InstrumentStatus.Error:
                    result = InstrumentStatusSymbol.Unavailable;
                    break;
                case InstrumentStatus.HardwareInitializing:
                    result = InstrumentStatusSymbol.Unavailable;
                    break;
                case InstrumentStatus.NotFound:
                    result = InstrumentStatusSymbol.Unavailable;
                    break;
                case InstrumentStatus.RunningBy:
                    result = InstrumentStatusSymbol.AvailableMonitoring;
                    break;
                case InstrumentStatus.Waiting:
                    result = InstrumentStatusSymbol.Unavailable;
                    break;
                case InstrumentStatus.MonitorBy:
                    result = InstrumentStatusSymbol.Busy;
                    break;
                case InstrumentStatus.NotCompatible:
                    result = InstrumentStatusSymbol.Unavailable;
                    break;
                case InstrumentStatus.QualificationCalibrationDiagnostic:
                    result = InstrumentStatusSymbol.Busy;
                    break;
            }

            return result;
        }

        private string GetLocalizedString(string key)
        {
            return LocalizationManager.GetLocalizedString(key);
        }

        private bool IsUserLoggedIn(string instrumentIPAddress)
        {
            return m_instrumentSocket.IsUserLoggedIn(instrumentIPAddress);
        }

        /// <summary>
        /// Runs the action behind the row's option button; with InstrumentOptions.None nothing
        /// happens.
        /// </summary>
        private void PerformInstrumentOption(InstrumentData instrumentData)
        {
            switch (instrumentData.InstrumentOptionToShow)
            {
                case InstrumentOptions.SendConfiguation:
                    SendConfig(instrumentData);
                    break;
                case InstrumentOptions.MonitorRun:
                    MonitorRun(instrumentData);
                    break;
                case InstrumentOptions.ViewRun:
                    // ViewRun acts only when an experiment is running: it publishes the request
                    // under the running experiment's key, clears the shared monitoring flag and
                    // refreshes every row's equipment status on a new thread.
                    if (m_experimentService.RunningExperimentKey != null)
                    {
                        m_eventAggregator.GetEvent<PerformInstrumentOptionEvent>().Publish(new KeyValuePair<string, Tuple<string, InstrumentOptions>>(m_experimentService.RunningExperimentKey, Tuple.Create(instrumentData.IPAddress, InstrumentOptions.ViewRun)));
                        m_isMonitoring = false;
                        var thread = new Thread(RefreshEquipmentStatus);
                        thread.Start();
                    }
                    break;
                case InstrumentOptions.OperationalTest:
                    OperationalTest(instrumentData);
                    break;
            }
        }

        /// <summary>
        /// Works on an array copy of the rows; each request's answer arrives through
        /// EquipmentStatusChanged.
        /// </summary>
        private void RefreshEquipmentStatus()
        {
            var instrDatas = InstrumentList.ToArray();

            foreach (InstrumentData instrData in instrDatas)
            {
                m_instrumentSocket.RequestEquipmentStatus(instrData.IPAddress, Convert.ToUInt16(instrData.PortNumber),(byte)ConnectionMode.MONITOR);
            }
        }

        private void InstrumentSocket_FirmwareResponse(object sender, FirmwareResponseEventArgs e)
        {
            // Unsubscribe in order for other functions use Firmware Response
            m_instrumentSocket.FirmwareResponse -= InstrumentSocket_FirmwareResponse;
            // The four fields become major, minor, build and revision, so Build holds the
            // YearMonth value that FirmwareVersionCheck compares; int.Parse throws on non-numeric
            // text.
            m_fwVer = new Version(int.Parse(e.MajorVersion), int.Parse(e.MinorVersion), int.Parse(e.YearMonth), int.Parse(e.DayRev));
        }

        /// <summary>
        /// Requests the instrument's firmware and compares the Build of m_fwVer, as set by
        /// InstrumentSocket_FirmwareResponse, with the configured compatible version. Warnings are
        /// shown through the dispatcher so they appear on the UI thread even when this runs on a
        /// worker. For example, Build 5 against a compatible value of 7 returns false.
        /// </summary>
        private bool FirmwareVersionCheck(InstrumentData instrumentData)
        {
            InstrumentState firmwareState = InstrumentState.No;

            // Subscribe Event for 'InstrumentSocket_FirmwareResponse' (will unsubscribe if event finished)
            m_instrumentSocket.FirmwareResponse += InstrumentSocket_FirmwareResponse;
            // The handler is attached before the request so the response cannot be missed; the
            // handler detaches itself when it runs.
            firmwareState = m_instrumentSocket.RequestFirmware(instrumentData.IPAddress, Convert.ToUInt16(instrumentData.PortNumber));

            // If FirmwareState unsuccessful
            if (firmwareState != InstrumentState.Yes)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    ShowMessageBox(
                        LocalizationManager.RequestFirmwareVersionUnsuccessful,
                        LocalizationManager.GetLocalizedString("InstrumentInfo"),
                        MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }), DispatcherPriority.Normal, null);
                return false;
            }

            // If FirmwareVersion is lesser than CompatibleVersion
            if (m_fwVer.Build < ApplicationConfigurations.CompatibleFirmwareVersion)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    ShowMessageBox(
                        LocalizationManager.FirmwareVersionNotCompatibleWithSoftwareVersion,
                        LocalizationManager.GetLocalizedString("InstrumentInfo"),
                        MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                }), DispatcherPriority.Normal, null);
                return false;
            }

            return true;
        }

        private void SendConfig(InstrumentData instrumentData)
        {
            //TIPS: Used to retrieve Firmware Version
            //the 'FirmwareVersionCheck' will only continue if passed ApplicationConfigurations.CompatibleFirmwareVersion
            if (!FirmwareVersionCheck(instrumentData))
            {
                return;
            }
            // Stays true unless a login step below reports failure.
            bool result = true;
            // Only one configuration may be sent at a time, and none while any row is requesting a
            // monitor run.
            if (InstrumentList.Where(n => n.IsSendingConfigurationStatusVisible == true).Count() > 0)
            {
                var resultText = string.Format(LocalizationManager.GetLocalizedString("FileExplorer_CannotSendConfigToOtherInstrument"), instrumentData.Name);
                ShowMessageBox(resultText, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                return;
            }
            if (InstrumentList.Where(n => n.IsRequestingMonitorRun == true).Count() > 0)
            {
                var resultText = string.Format(LocalizationManager.GetLocalizedString("FileExplorer_CannotMonitorRunAtInstrument"), instrumentData.Name);
                ShowMessageBox(resultText, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                return;
            }

            // In compliance mode the CFR login of the current application user is required;
            // otherwise the login dialog opens when no user is logged in, and a stored login is
            // replayed in the background when one is.
            if (ApplicationConfigurations.InComplianceMode)
            {
                if (CFRUserLogin(instrumentData.IPAddress))
                {
                    result = true;
                }
                else
                {
                    var failMsg = string.Format(LocalizationManager.GetLocalizedString("SendConfigMonitorError_TryAgain"), LocalizationManager.GetLocalizedString("SendConfiguration"));
                    ShowMessageBox(failMsg, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    //This action to prevent thread from lock
                    return;
                }
            }
            else
            {
                if (!IsUserLoggedIn(instrumentData.IPAddress))
                {
                    SelectedInstrumentData = instrumentData;
                    UserLoginMode = LoginMode.SendConfiguration;
                    IsLoggedInUserInfoChanged = false;
                    result = OpenUserLoginDialog();
                }
                else
                {
                    result = LoginInBackground(instrumentData);
                }
            }

            // The publish hands the sending to its subscribers; IsSendingConfiguration is true
            // only while the Publish call itself runs.
            if (result)
            {
                IsSendingConfiguration = true;

                //Give time to update UI before async sending method.
                m_eventAggregator.GetEvent<PerformInstrumentOptionEvent>().Publish(new KeyValuePair<string, Tuple<string, InstrumentOptions>>(Key, Tuple.Create(instrumentData.IPAddress, InstrumentOptions.SendConfiguation)));
                IsSendingConfiguration = false;
            }
        }

        /// <summary>
        /// Replays the login stored in the socket for this instrument. With no stored user, an
        /// empty user name or a rejected login, the login dialog opens with
        /// IsLoggedInUserInfoChanged set to true and its result is returned; otherwise the result
        /// is true.
        /// </summary>
        private bool LoginInBackground(InstrumentData instrumentData)
        {
            var result = true;
            bool showLogin = false;

            UserInfo loggedInUser;
            var loginState = m_instrumentSocket.GetInstrumentLoggedInUserInfo(instrumentData.IPAddress, out loggedInUser);

            if (loginState == InstrumentState.No || loggedInUser.UserName == string.Empty)
            {
                showLogin = true;
            }
            else
            {
                var loginResult = m_instrumentSocket.RequestUserLogin(instrumentData.IPAddress, loggedInUser.UserName, loggedInUser.Password);
                if (loginResult != InstrumentState.Yes)
                {
                    showLogin = true;
                }
            }

            if (showLogin)
            {
                SelectedInstrumentData = instrumentData;
                UserLoginMode = LoginMode.SendConfiguration;
                IsLoggedInUserInfoChanged = true;
                result = OpenUserLoginDialog();
            }
            return result;
        }

        /// <summary>
        /// Logs into the instrument as the current application user with that user's database
        /// details; a state other than Yes is logged and gives false.
        /// </summary>
        private bool CFRUserLogin(string serverIPAddress)
        {
            var state = m_instrumentSocket.RequestCFRUserLogin(serverIPAddress, m_experimentService.CurrentUserDetails.UserName, GetCFRUserLevel(), m_experimentService.DatabaseInfo.DatabaseDetails);
            if (state != InstrumentState.Yes)
            {
                Logger.Log(string.Format("CFR user login failed. State returned : {0}", state.ToString()));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Role.User maps to the User level; Admin and every other role map to Administrator.
        /// </summary>
        private InstrumentUserLevel GetCFRUserLevel()
        {
            switch (m_experimentService.CurrentUserDetails.Role)
            {
                case Role.User:
                    return InstrumentUserLevel.User;
                case Role.Admin:
                    return InstrumentUserLevel.Administrator;
                default:
                    return InstrumentUserLevel.Administrator;
            }
        }

        /// <summary>
        /// Monitor Run
        /// </summary>
        /// <param name="instrumentData"></param>
        private void MonitorRun(InstrumentData instrumentData)
        {
            //TIPS: Used to retrieve Firmware Version
            //the 'FirmwareVersionCheck' will only continue if passed ApplicationConfigurations.CompatibleFirmwareVersion
            if (!FirmwareVersionCheck(instrumentData))
            {
                // A failed firmware check leaves every flag unchanged.
                return;
            }

            // Set before the checks so CanClose and IsBusy report busy while the dialogs below are
            // open; the CanDoMonitor and folder-dialog exits reset it.
            IsRequestingMonitorRun = true;

            // The same row is already requesting, so a second click starts nothing.
            if (instrumentData.IsRequestingMonitorRun) return;
            if (!CanDoMonitor(instrumentData))
            {
                IsRequestingMonitorRun = false;
                instrumentData.IsRequestingMonitorRun = false;
                return;
            }

            // The default download path is a per-process subfolder of the user temp folder, named
            // by process id, holding a file named after the experiment running on the instrument;
            // for process 4120 it lands in a TempFiles\4120 folder.
            string filename = Path.GetFileName(m_instrumentSocket.RequestRunningExperimentFilename(instrumentData.IPAddress));
            string procId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            m_downloadPath = string.Format("{0}Agilent AriaMx\\TempFiles\\{1}\\{2}", Path.GetTempPath(), procId, filename);

            // Outside compliance mode the user picks the folder, which replaces the default path;
            // in compliance mode the temp path stays.
            if (!ApplicationConfigurations.InComplianceMode)
            {
                if (!AskMonitorSaveFolder(filename))
                {
                    IsRequestingMonitorRun = false;
                    return;
                }
            }
            instrumentData.IsRequestingMonitorRun = true;
            IsMonitoring = true;

            // The worker is made once per request because its DoWork handler detaches itself and
            // clears this field.
            if (m_requestMonitorRunWorker == null)
            {
                m_requestMonitorRunWorker = new BackgroundWorker();
                m_requestMonitorRunWorker.DoWork += RequestMonitorRunWorker_DoWork;
            }

            // RunWorkerAsync throws on a busy worker, hence the check; the row is passed as the
            // worker argument.
            if (!m_requestMonitorRunWorker.IsBusy)
            {
                m_requestMonitorRunWorker.RunWorkerAsync(instrumentData);
            }
        }

        /// <summary>
        /// Asks for a download folder and sets m_downloadPath inside it. Returns false on cancel,
        /// on a file open in an experiment tab, or when an existing file cannot be deleted; a
        /// refused overwrite or a write-permission failure asks again. The recursion ends only when
        /// the user cancels or a usable path is found.
        /// </summary>
        private bool AskMonitorSaveFolder(string filename)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = LocalizationManager.GetLocalizedString("MonitorRunSelectFolder");
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                var path = fbd.SelectedPath;
                m_downloadPath = Path.Combine(path, filename);

                if (File.Exists(m_downloadPath))
                {
                    // A file already open in a tab is never overwritten; the message names it and
                    // the request ends.
                    if (m_experimentService.SavedFileName.ContainsValue(m_downloadPath))
                    {
                        ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FileOpenedTabAtSelectFolder"), m_downloadPath), LocalizationManager.Title, MessageBoxCustomButton.OK,
                                        MessageBoxCustomIcon.None);
                        return false;
                    }
                    // Yes deletes the existing file so the download can create it; No asks for
                    // another folder.
                    var showResult = ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("FileExistAtSelectFolder"), m_downloadPath), LocalizationManager.Title, MessageBoxCustomButton.YesNo,
                                        MessageBoxCustomIcon.None);
                    if(showResult == MessageBoxCustomResult.Yes)
                    {
                        try
                        {
                            File.Delete(m_downloadPath);

                        }
                        catch (Exception)
                        {
                            ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("OverwriteFailAtSelectFolder"), m_downloadPath), LocalizationManager.Title, MessageBoxCustomButton.OK,
                                            MessageBoxCustomIcon.None);
                            return false;
                        }
                    }
                    else
                    {
                        return AskMonitorSaveFolder(filename);
                    }
                }
                else
                {
                    try
                    {
                        // Creating and then deleting an empty file probes write permission before
                        // anything is downloaded.
                        var fs = File.Create(m_downloadPath);
                        fs.Dispose();
                        File.Delete(m_downloadPath);
                    }
                    catch (Exception)
                    {
                        ShowMessageBox(string.Format(LocalizationManager.GetLocalizedString("NoPermissionWriteAtSelectFolder"), m_downloadPath), LocalizationManager.Title, MessageBoxCustomButton.OK,
                                        MessageBoxCustomIcon.None);

                        return AskMonitorSaveFolder(filename);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the row and the shared monitoring flag, then recomputes which option button the row
        /// shows.
        /// </summary>
        private void SetMonitorRunStatus(ref InstrumentData instrumentData, bool isMonitor)
        {
            instrumentData.IsMonitoring = isMonitor;
            IsMonitoring = isMonitor;
            SetSendConfigMonitorRunVisibility(ref instrumentData);
        }

        private bool GetPrimedAndLoggedInUserInfo(string ipAddress,string instrumentName, out UserInfo primedUserInfo, out UserInfo loggedInUserInfo)
        {
            loggedInUserInfo = null;
            primedUserInfo = null;
            var loginState = m_instrumentSocket.GetInstrumentLoggedInUserInfo(ipAddress, out loggedInUserInfo);

            if (loginState == InstrumentState.No || loggedInUserInfo.UserName == string.Empty)
            {
                var loginResult = string.Format(LocalizationManager.GetLocalizedString("FailedToRetrieveLoggedInUserInfo"), instrumentName);
                ShowMessageBox(loginResult, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                return false;
            }
            return GetPrimedUserInfo(ipAddress, instrumentName, out primedUserInfo);
    
        }

        private bool GetPrimedUserInfo(string ipAddress, string instrumentName, out UserInfo primedUserInfo)
        {
            primedUserInfo = null;
            var primedState = m_instrumentSocket.GetInstrumentPrimedUserInfo(ipAddress, out primedUserInfo);

            if (primedState == InstrumentState.No || primedUserInfo.UserName == string.Empty)
            {
                var primedResult = string.Format(LocalizationManager.GetLocalizedString("FailedToRetrievePrimedUserInfo"), instrumentName);
                ShowMessageBox(primedResult, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether a monitor run may start and performs any login it needs. It refuses while
        /// any row is monitoring or requesting, when the only experiment supports MEA, or when the
        /// experiment tab limit is reached. Compliance mode needs a matching CFR user and database;
        /// standard mode refuses CFR runs and then replays, checks or asks for a login.
        /// </summary>
        private bool CanDoMonitor(InstrumentData instrumentData)
        {
            var instrDatas = InstrumentList.ToList();
            bool isMultiMonitoring = instrDatas.Where(n => n.IsMonitoring == true).Count() > 0;
            bool isRequestingMonitor = instrDatas.Where(n => n.IsRequestingMonitorRun == true).Count() > 0;

            if (isMultiMonitoring || isRequestingMonitor)
            {
                return false;
            }

            // One experiment that supports MEA blocks monitoring, and a message explains it.
            if (m_experimentService.Count == 1 && m_experimentService.IsSelectedExperimentSupportMEA)
            {
                ShowMessageBox(LocalizationManager.GetLocalizedString("UnableMonitorRunMessage"), LocalizationManager.GetLocalizedString("InstrumentExplorer"),
                                        MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                return false;
            }

            var monitorRun = false;
            var needToLogin = false;
            var ipAddress = instrumentData.IPAddress;
            var instrumentName = m_instrumentSocket.GetInstrumentName(ipAddress);

            UserInfo loggedInUserInfo = null;
            UserInfo primedUserInfo = new UserInfo();

            // At MaxExperiments no tab is left for the monitored run.
            if (m_experimentService.Count == m_experimentService.MaxExperiments)
            {
                ShowMessageBox(LocalizationManager.GetLocalizedString("MonitorRunMaxTabWarningMessage"), LocalizationManager.GetLocalizedString("InstrumentExplorer"),
                               MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                return false;
            }

            if (ApplicationConfigurations.InComplianceMode)
            {
                // The primed user is rebuilt from the row's latest equipment status, not read from
                // the socket.
                primedUserInfo.CFRDatabaseName = instrumentData.DatabaseName;
                primedUserInfo.IsCFRUser = instrumentData.InstrumentUserType == InstrumentUserType.CFR;
                primedUserInfo.UserName = instrumentData.PrimedUserName; // because single username on the instrument
                primedUserInfo.UserLevel = instrumentData.InstrumentUserLevel;

                if (primedUserInfo.UserLevel == InstrumentUserLevel.IQT && string.IsNullOrEmpty(primedUserInfo.CFRDatabaseName))//if normal mode, db name is empty and user level is diagnostic
                {
                    return CFRUserLogin(ipAddress);
                }
                // The user name is compared exactly and the database name without regard to case;
                // for example primed user "ana" on database "Lab" matches a current user "ana" on
                // "LAB".
                if (primedUserInfo.UserName != m_experimentService.CurrentUserDetails.UserName || !primedUserInfo.CFRDatabaseName.Equals(m_experimentService.DatabaseInfo.DatabaseDetails, StringComparison.OrdinalIgnoreCase))
                {
                    var resultText =
                        string.Format(
                            LocalizationManager.GetLocalizedString("CFR_NotAllowedToMonitorStopPauseRun"), instrumentName, primedUserInfo.UserName,
                                        System.Environment.NewLine, primedUserInfo.UserName, LocalizationManager.GetLocalizedString("MonitorTheRun"));
                    ShowMessageBox(resultText, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                    return false;
                }
                // The primed user and database match the current user, so only the CFR login
                // remains.
                return CFRUserLogin(ipAddress);

            }

            // Non CFR (AriaMx Standard Mode)

            // Get the Primed user info
            primedUserInfo.CFRDatabaseName = instrumentData.DatabaseName;
            primedUserInfo.IsCFRUser = instrumentData.InstrumentUserType == InstrumentUserType.CFR;
            primedUserInfo.UserName = instrumentData.PrimedUserName; // because single username on the instrument
            primedUserInfo.UserLevel = instrumentData.InstrumentUserLevel;

            // AriaMx Standard Mode blocks monitor run if instrument is in (CFR mode) - and experiment is created by database login.
            if (!string.IsNullOrEmpty(primedUserInfo.CFRDatabaseName))
            {
                ShowMessageBox(LocalizationManager.GetLocalizedString("NotAllowedToMonitorCFRExperiment"), LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Information);
                
                return false;   // We want the Monitor run to be blocked -but no necessary to ask for login and try again. Hence, pop up this blocking dialog to the customer and break.
            }

            // ok, the instrument is not in CFR mode.

            bool inLogin = IsUserLoggedIn(ipAddress);
            // A logged-in user is checked against the primed user; without a login the dialog
            // opens directly.
            if (inLogin)
            {
                // The logged-in user is read again from the socket because IsUserLoggedIn gives no
                // user level or name.
                var loginState = m_instrumentSocket.GetInstrumentLoggedInUserInfo(ipAddress, out loggedInUserInfo);
                if (loginState == InstrumentState.No || loggedInUserInfo.UserName == string.Empty)
                {
                    var loginResult = string.Format(LocalizationManager.GetLocalizedString("FailedToRetrieveLoggedInUserInfo"), instrumentName);
                    ShowMessageBox(loginResult, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                    return false;
                }

                // Refused users are asked whether to log in as someone else; allowed users have
                // their stored login replayed in the background.
                if (!IsUserAllowToMonitorRun(primedUserInfo, loggedInUserInfo))
                {
                    var resultText =
                        string.Format(
                            LocalizationManager.GetLocalizedString("NotAllowedToMonitorStopPauseRun_Relogin"), LocalizationManager.GetLocalizedString("MonitorTheRun"), instrumentName, primedUserInfo.UserName,
                                        System.Environment.NewLine, primedUserInfo.UserName, LocalizationManager.GetLocalizedString("MonitorTheRun"), System.Environment.NewLine);

                    var showResult = ShowMessageBox(resultText, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.YesNoCancel, MessageBoxCustomIcon.Question);
                    // No means "log in as another user" and opens the login dialog; Yes and Cancel
                    // both end with false.
                    if (showResult == MessageBoxCustomResult.No)
                    {
                        needToLogin = true;
                    }
                    else
                    {
                        monitorRun = false;
                    }
                }
                else
                {
                    return LoginInBackground(instrumentData);
                }
            }
            else
            {
                //if not logged in then no need for the previous popup
                needToLogin = true;
            }
            // The login dialog result decides the outcome; UserLoginMode tells the dialog the
            // login is for a monitor run.
            if (needToLogin)
            {
                SelectedInstrumentData = instrumentData;
                UserLoginMode = LoginMode.MonitorRun;
                monitorRun = OpenUserLoginDialog();
            }
            return monitorRun;
        }

        /// <summary>
        /// Is user allowed to do monitor run
        /// if the instrument is qualification mode
        /// </summary>
        private bool IsUserAllowToMonitorRun(UserInfo primedUserInfo, UserInfo loggedInUserInfo)
        {
            // Decides from the two user levels: an IQT primed user allows anyone, a User primed
            // run allows a logged-in User, an Administrator primed run allows a logged-in User or
            // the same Administrator, and every other pair is refused. For example, a User primed
            // run with a logged-in Administrator gives false.
            if (primedUserInfo.UserLevel == InstrumentUserLevel.IQT)
            {
                return true;
            }
            else if (primedUserInfo.UserLevel == InstrumentUserLevel.User && loggedInUserInfo.UserLevel == InstrumentUserLevel.User)
            {
                return true;
            }
            else if (primedUserInfo.UserLevel == InstrumentUserLevel.Administrator)
            {
                if (loggedInUserInfo.UserLevel == InstrumentUserLevel.User)
                {
                    return true;
                }
                else if (loggedInUserInfo.UserLevel == InstrumentUserLevel.Administrator)
                {
                    if (loggedInUserInfo.UserName == primedUserInfo.UserName)
                    {
                        return true;
                    }
                }
                return false;
            }

            return false;
        }
        private void OpenInstrumentInformation(InstrumentData instrumentData)
        {
            // Set before the dialog opens so the dialog reads the chosen row.
            SelectedInstrumentData = instrumentData;
            OpenInstrumentInformationDialog();
        }

        /// <summary>
        /// Logs in as SendConfig does, with the CFR login in compliance mode, and opens the file
        /// explorer only when the login step succeeds; UserLoginMode is set only when the login
        /// dialog is needed.
        /// </summary>
        private void OpenFileExplorer(InstrumentData instrumentData)
        {
            bool result = true;
            SelectedInstrumentData = instrumentData;

            if (ApplicationConfigurations.InComplianceMode)
            {
                result = CFRUserLogin(instrumentData.IPAddress);
            }
            else if (!IsUserLoggedIn(instrumentData.IPAddress))
            {
                UserLoginMode = LoginMode.FileExplorer;
                result = OpenUserLoginDialog();
            }
            else
            {
                result = LoginInBackground(instrumentData);
            }
            if (result)
            {
                OpenFileExplorerDialog();
            }

        }

        /// <summary>
        /// Send configuration requires the row's IsEnableSendConfig flag, no row in the list
        /// monitoring and no Error status; before the list exists the answer is false.
        /// </summary>
        private bool CanSendConfig(InstrumentData instrumentData)
        {
            if (m_instrumentList == null)
            {
                return false;
            }

            var instrDatas = InstrumentList.ToList();
            bool isNoMultiMonitoring = instrDatas.Where(n => n.IsMonitoring == true).Count() == 0;
            bool result = instrumentData.IsEnableSendConfig && isNoMultiMonitoring &&
                          instrumentData.CurrentInstrumentStatus != InstrumentStatus.Error;
            return result;
        }

        /// <summary>
        /// Requires the row's operational-test flag, no view-level monitoring and status
        /// AvailableForRun.
        /// </summary>
        private bool CanOperationalTest(InstrumentData instrumentData)
        {
            if (m_instrumentList == null)
            {
                return false;
            }
            var result = instrumentData.IsEnableOperationalTest && !m_isMonitoring &&
                          instrumentData.CurrentInstrumentStatus == InstrumentStatus.AvailableForRun;
            return result;
        }

        /// <summary>
        /// Requires monitor run enabled and not requested, a free monitor slot, the row not
        /// monitoring, no Error, send configuration disabled, a known primed user and a non-empty
        /// list with no monitoring row. For example, a row with every flag right but no primed user
        /// name gives false.
        /// </summary>
        private bool CanMonitorRun(InstrumentData instrumentData)
        {
            bool result = instrumentData.IsEnableMonitorRun && !instrumentData.IsRequestingMonitorRun && instrumentData.IsMonitorAvailable &&
                          !instrumentData.IsMonitoring && instrumentData.CurrentInstrumentStatus != InstrumentStatus.Error && !instrumentData.IsEnableSendConfig;

            bool instrObtainPrimUser = string.IsNullOrEmpty(instrumentData.PrimedUserName) == false;
            var instrDatas = InstrumentList.ToList();
            bool isNoMultiMonitoring = InstrumentList != null && instrDatas.Count > 0 && instrDatas.Where(n => n.IsMonitoring == true).Count() == 0;
            
            if(result)
            {
                if(instrObtainPrimUser)
                {
                    return isNoMultiMonitoring;
                }
            }
           
            return false;

        }

        /// <summary>
        /// Information opens only while no configuration is sending and no monitor run is
        /// requested.
        /// </summary>
        private bool CanOpenInstrumentInformation(InstrumentData instrumentData)
        {
            return instrumentData.IsEnableInstrumentInformation && IsSendingConfiguration == false && IsRequestingMonitorRun == false;
        }

        /// <summary>
        /// Returns true when the socket exists and nothing is in progress, which is the state in
        /// which the commands that use it are enabled.
        /// </summary>
        private bool IsBusy()
        {
            return m_instrumentSocket != null && IsSendingConfiguration == false &&
                   IsRequestingMonitorRun == false;
        }

        private void GetInstrumentIdentification(string ipAddress, ushort tcpPort)
        {
            if (m_instrumentSocket != null)
            {
                // The answer arrives through InstrumentIdentificationResponse and updates the
                // row's name and serial number.
                m_instrumentSocket.RequestInstrumentIdentification(ipAddress, tcpPort);
            }
        }

        /// <summary>
        /// Posts to the dispatcher so the bound collection changes only on the UI thread. Every IP
        /// is remembered once, including a row named Simulator, while the visible list gets the row
        /// only when its IP is absent and its name is not Simulator. The check runs when the post
        /// executes, so two posts for one IP still give one row.
        /// </summary>
        private void AddInstrumentToList(InstrumentData instrumentData)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                if (!m_lastConnectedInstConfig.LastConnectedInstruments.Any(n => n.IPAddress == instrumentData.IPAddress))
                {
                    m_lastConnectedInstConfig.LastConnectedInstruments.Add(new LastConnectedInstrument()
                    {
                        InstrumentID = instrumentData.Name,
                        IPAddress = instrumentData.IPAddress,
                        TCPPort = instrumentData.PortNumber,
                        SerialNumber = instrumentData.SerialNumber
                    });
                }

                if (!InstrumentList.Any(n => n.IPAddress == instrumentData.IPAddress))
                {
                    if (!instrumentData.Name.Equals("Simulator"))
                    {
                        InstrumentList.Add(instrumentData);
                        RaisePropertyChanged(() => InstrumentList);
                    }
                    
                }
            }, null);

        }

        /// <summary>
        /// Requests user names only when missing: the primed user for RunningBy and the monitored
        /// user for MonitorBy; the answers arrive through PrimedUserResponse and
        /// MonitoredUserResponse.
        /// </summary>
        private void SetUsername(string instrumentIPAddress, InstrumentStatus currentInstrumentStatus, InstrumentData instrument)
        {
            if (currentInstrumentStatus == InstrumentStatus.RunningBy && string.IsNullOrEmpty(instrument.PrimedUserName))
            {
                m_instrumentSocket.RequestPrimedUser(instrumentIPAddress);
            }
            if (currentInstrumentStatus == InstrumentStatus.MonitorBy && string.IsNullOrEmpty(instrument.MonitoredUserName))
            {
                m_instrumentSocket.RequestMonitoredUser(instrumentIPAddress);
            }
        }

        /// <summary>
        /// Picks a message per failure state; states without their own message fall back to the
        /// general monitor run error naming the instrument.
        /// </summary>
        private string GetMonitorRunErrorMessage(InstrumentState state, string instrumentName)
        {
            switch (state)
            {
                case InstrumentState.FTPEnableError: return string.Format(LocalizationManager.GetLocalizedString("FailToMonitorRun_FTPEnableError"), instrumentName);
                case InstrumentState.FailedToDownloadFile: return string.Format(LocalizationManager.GetLocalizedString("FailToMonitorRun_FTPFileError"), instrumentName);
                case InstrumentState.LostConnection: return LocalizationManager.GetLocalizedString("FailToMonitorRun_InstrumentNotResponding");
                default:
                    return string.Format(LocalizationManager.GetLocalizedString("MonitorRunError"), instrumentName);

            }
        }

        private bool IsDuplicateExperimentNameOnExperimentTab(string experimentFilePath)
        {
            var expName = Path.GetFileNameWithoutExtension(experimentFilePath);
            foreach (string key in m_experimentService.ExperimentName.Keys)
            {
                if (expName == m_experimentService.ExperimentName[key])
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region EVENT HANDLER

        /// <summary>
        /// Timer tick on a thread-pool thread: ends the refresh, hides the progress bar and shows
        /// the not-found message when discovery produced no rows. The timer is then disposed, so
        /// only the first tick does this work.
        /// </summary>
        private void Timer_CheckStatus(Object e)
        {
            InProgressRefreshing = false;
            UpdateProgressBar(false, LocalizationManager.GetLocalizedString("SearchingInstrument"));

            // The state is the view model passed by MultiDiscover, so e is null only when the
            // timer was made another way.
            if (e == null || InstrumentList == null)
            {
                return;
            }
            if (InstrumentList.Count <= 0)
            {
                ErrorSearchingInstrument = true;
                InstrumentExplorerMessage = GetLocalizedString("UnableToFindInstrumentError");
            }

            if (m_stateTimer != null)
            {
                m_stateTimer.Dispose();
                m_stateTimer = null;
            }

            if (m_isStopDiscovering)
            {
                StopMultiDiscover();
            }
        }

        private void InstrumentSocket_ConnectStatusChanged(object sender, ConnectStatusEventArgs e)
        {
            // Move out from socket connection Callback Response Thread
            var updateConnStatusWorker = new BackgroundWorker();
            // Each event gets its own worker; the worker travels in the argument so its handler
            // can detach itself.
            updateConnStatusWorker.DoWork += ConnectStatusUpdateWorker_DoWork;
            var args = new Tuple<BackgroundWorker, ConnectStatusEventArgs>(updateConnStatusWorker, e);
            updateConnStatusWorker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Applies a connect-status change to the row with the event's IP. Known rows get
        /// identification when needed, their name pushed to the socket, and NotFound or
        /// NotCompatible on disconnect; a connected IP with no row gets a new row with
        /// identification requested.
        /// </summary>
        private void ConnectStatusUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as Tuple<BackgroundWorker, ConnectStatusEventArgs>;
            // Detaching lets this worker, which is never reused, drop its handler.
            args.Item1.DoWork -= ConnectStatusUpdateWorker_DoWork;

            var connectStatus = args.Item2;

            if (m_instrumentSocket == null || InstrumentList == null)
            {
                return;
            }

            // Connection state is read from the socket at this point, not from the event's
            // Connected flag, which is used only for the disconnect branch.
            var connected = m_instrumentSocket.IsConnected(connectStatus.ServerIPAddress) == InstrumentState.Yes;

            InstrumentData instrument = null;
            var instrDatas = InstrumentList.ToList();
            foreach (InstrumentData instrData in instrDatas)
            {
                if (instrData.IPAddress == connectStatus.ServerIPAddress)
                {
                    instrument = instrData;
                    break;
                }
            }
            if (instrument != null)
            {
                // A row still waiting for identification, or with an empty name, asks on a
                // separate worker so this one is not blocked.
                if (instrument.IsRequestIdentification || instrument.Name == string.Empty)
                {
                    var bgWorker = new BackgroundWorker();
                    bgWorker.DoWork += ReqInstIdentificationWorker_DoWork;
                    var bgWorkerArgs = new Tuple<BackgroundWorker, ConnectStatusEventArgs>(bgWorker, connectStatus);
                    bgWorker.RunWorkerAsync(bgWorkerArgs);
                }
                m_instrumentSocket.UpdateInstrumentName(instrument.IPAddress, instrument.Name);

                // A disconnect clears monitoring, monitor requests and any instrument fault, since
                // fresh equipment status is needed after a reconnect.
                if (connectStatus.Connected == false)
                {
                    instrument.IsRequestingMonitorRun = false;
                    if (instrument.IsCompatible)
                    {
                        // Activate this instrument that is not connected right now, need to get equipment status if reconnected again
                        instrument.IsMonitoring = false;
                        instrument.IsInstrumentFault = false;
                        instrument.CurrentInstrumentStatus = InstrumentStatus.NotFound;
                        instrument.CurrentInstrumentStatusSymbol = InstrumentStatusSymbol.Unavailable;
                        UpdateInstrumentStatus(ref instrument, InstrumentStatus.NotFound);
                    }

                    else
                    {
                        instrument.IsMonitoring = false;
                        instrument.IsInstrumentFault = false;
                        instrument.CurrentInstrumentStatus = InstrumentStatus.NotCompatible;
                        instrument.CurrentInstrumentStatusSymbol = InstrumentStatusSymbol.Unavailable;
                        UpdateInstrumentStatus(ref instrument, InstrumentStatus.NotCompatible);

                    }
                }

            }
            else if (instrument == null)
            {
                // An unknown IP is added only while connected; a disconnect from an instrument
                // with no row is ignored.
                if (connected)
                {
                    InstrumentData instrData = new InstrumentData();
                    instrData.IsVisible = true;
                    instrData.IPAddress = connectStatus.ServerIPAddress;
                    instrData.PortNumber = connectStatus.ServerPort.ToString();
                    instrData.CurrentInstrumentStatus = InstrumentStatus.None;
                    instrData.IsRequestIdentification = true;
                    // The new row gets status None before it is added, so it appears disabled
                    // until identified.
                    UpdateInstrumentStatus(ref instrData, InstrumentStatus.None);
                    AddInstrumentToList(instrData);

                    // Using the background thread to sent request to the instrument instead of socket callback event response
                    if (instrData.IsRequestIdentification || instrData.Name == string.Empty)
                    {
                        var bgWorker = new BackgroundWorker();
                        bgWorker.DoWork += ReqInstIdentificationWorker_DoWork;
                        var bgWorkerArgs = new Tuple<BackgroundWorker, ConnectStatusEventArgs>(bgWorker, connectStatus);
                        bgWorker.RunWorkerAsync(bgWorkerArgs);
                    }
                }
            }

            // With the new architecture every connected instrument is also asked for equipment
            // status, in monitor mode.
            if (m_useNewArchitecture)
            {
                if (connected)
                {
                    m_instrumentSocket.RequestEquipmentStatus(connectStatus.ServerIPAddress, Convert.ToUInt16(connectStatus.ServerPort), (byte)ConnectionMode.MONITOR);
                }
            }
        }

        /// <summary>
        /// Detaches itself and sends the identification request for the IP and port in the connect
        /// event.
        /// </summary>
        private void ReqInstIdentificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as Tuple<BackgroundWorker, ConnectStatusEventArgs>;
            args.Item1.DoWork -= ReqInstIdentificationWorker_DoWork;

            var connectStatus = args.Item2;

            GetInstrumentIdentification(connectStatus.ServerIPAddress, connectStatus.ServerPort);
        }

        private void InstrumentSocket_Discovery(object sender, DiscoveryEventArgs e)
        {
            // Move out from socket connection Callback Response Thread
            var updateDiscoveryWorker = new BackgroundWorker();
            updateDiscoveryWorker.DoWork += InstrumentDiscoveryUpdateWorker_DoWork;
            var args = new Tuple<BackgroundWorker, DiscoveryEventArgs>(updateDiscoveryWorker, e);
            updateDiscoveryWorker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Turns a discovery reply into a row. An incompatible instrument is added as NotCompatible
        /// and not connected; an IP that already has a row only refreshes its name. A new
        /// compatible instrument is added with status None and then, unless it is the active
        /// connection, connected.
        /// </summary>
        private void InstrumentDiscoveryUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as Tuple<BackgroundWorker, DiscoveryEventArgs>;
            args.Item1.DoWork -= InstrumentDiscoveryUpdateWorker_DoWork;

            var discoveryInfo = args.Item2;

            if (InstrumentList == null)
            {
                return;
            }
            InstrumentData instrData = new InstrumentData();
            if (discoveryInfo.IsCompatible == false)
            {
                instrData.IsVisible = true;
                instrData.IPAddress = discoveryInfo.InstrumentIPAddress;
                instrData.PortNumber = discoveryInfo.InstrumentCommunicationPort.ToString();
                instrData.Name = discoveryInfo.InstrumentName;
                instrData.SerialNumber = discoveryInfo.InstrumentSerialNumber;
                instrData.RunTimeRemaining = 0;
                instrData.IsCompatible = discoveryInfo.IsCompatible;
                instrData.IsRequestIdentification = false;
                UpdateInstrumentStatus(ref instrData, InstrumentStatus.NotCompatible);
                AddInstrumentToList(instrData);
                return;
            }
            // A known row takes the discovered name and stops waiting for identification, since
            // discovery supplied it.
            var instrDatas = InstrumentList.ToList();
            foreach (InstrumentData instrument in instrDatas)
            {
                if (instrument.IPAddress == discoveryInfo.InstrumentIPAddress)
                {
                    instrument.Name = discoveryInfo.InstrumentName;
                    instrument.IsRequestIdentification = false;
                    return;
                }
            }

            instrData.IsVisible = true;
            instrData.IPAddress = discoveryInfo.InstrumentIPAddress;
            instrData.PortNumber = discoveryInfo.InstrumentCommunicationPort.ToString();
            instrData.Name = discoveryInfo.InstrumentName;
            instrData.SerialNumber = discoveryInfo.InstrumentSerialNumber;
            instrData.RunTimeRemaining = 0;
            instrData.IsCompatible = discoveryInfo.IsCompatible;
            instrData.IsRequestIdentification = false;
            UpdateInstrumentStatus(ref instrData, InstrumentStatus.None);
            AddInstrumentToList(instrData);

            if (m_instrumentSocket != null)
            {
                // The active connection is already connected, so its status is derived at once and
                // it is marked as monitored.
                if (m_instrumentSocket.ActiveInstrumentConnection == discoveryInfo.InstrumentIPAddress)
                {
                    var instrStatus = InstrumentStatus.None;
                    instrStatus = GetStatus(instrData);
                    instrData.IsMonitoring = true;

                    UpdateInstrumentStatus(ref instrData, instrStatus);
                    if (!instrData.Name.Equals("Simulator") || instrData.CurrentInstrumentStatus != InstrumentStatus.NotFound)
                    {
                        // On the UI thread and once; AddInstrumentToList above skips the simulator.
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate
                        {
                            if (!InstrumentList.Any(n => n.IPAddress == instrData.IPAddress))
                            {
                                InstrumentList.Add(instrData);
                            }
                        }, null);
                    }

                }
                else
                {
                    // Auto-connect discovered instrument(s) after search complete
                    var state = m_instrumentSocket.IsConnected(discoveryInfo.InstrumentIPAddress);
                    // A Pending state means a connect is already underway, so a second attempt is
                    // not started.
                    if (state != InstrumentState.Pending) m_instrumentSocket.ConnectToSocket(discoveryInfo.InstrumentIPAddress, discoveryInfo.InstrumentCommunicationPort, false);
                }
            }
        }

        private void InstrumentSocket_EquipmentStatusChanged(object sender, EquipmentStatusEventArgs e)
        {
            // Move out from socket connection Callback Response Thread
            var updateEqStatusWorker = new BackgroundWorker();
            updateEqStatusWorker.DoWork += EquipmentStatusUpdateWorker_DoWork;
            var args = new Tuple<BackgroundWorker, EquipmentStatusEventArgs>(updateEqStatusWorker, e);
            updateEqStatusWorker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Copies an equipment status message onto the row with the same IP, derives the status
        /// with GetStatus and hands it to UpdateInstrumentStatus. Low disk space on a compatible
        /// instrument counts as an instrument fault and adds its message to the error list once.
        /// </summary>
        private void EquipmentStatusUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as Tuple<BackgroundWorker, EquipmentStatusEventArgs>;
            args.Item1.DoWork -= EquipmentStatusUpdateWorker_DoWork;

            var equipmentStatusInfo = args.Item2;

            if (InstrumentList == null)
            {
                return;
            }

            for (var i = 0; i < InstrumentList.Count; i++)
            {
                var instrumentData = InstrumentList[i];

                if (instrumentData.IPAddress == equipmentStatusInfo.EquipmentStatus.ServerIPAddress)
                {
                    if (equipmentStatusInfo.EquipmentStatus.LowDiskSpace && instrumentData.IsCompatible)
                    {
                        instrumentData.IsInstrumentFault = true;

                        // A non-empty list gets the low-disk text on a new line, for example "1)
                        // X" plus that line; an empty list gets the text alone; a list that
                        // already has it is left as it is.
                        if (!instrumentData.ErrorList.Contains(LocalizationManager.GetLocalizedString("Instrument_LowDiskSpace")) && instrumentData.ErrorList.Length > 0)
                        {
                            instrumentData.ErrorList += Environment.NewLine + LocalizationManager.GetLocalizedString("Instrument_LowDiskSpace");
                        }
                        else if (instrumentData.ErrorList == string.Empty)
                        {
                            instrumentData.ErrorList = LocalizationManager.GetLocalizedString("Instrument_LowDiskSpace");
                        }
                    }
                    else
                    {
                        instrumentData.IsInstrumentFault = equipmentStatusInfo.EquipmentStatus.InstrumentFault;
                    }

                    instrumentData.IsLowDiskSpace = equipmentStatusInfo.EquipmentStatus.LowDiskSpace;
                    instrumentData.InstrumentDiagnosticType = equipmentStatusInfo.EquipmentStatus.DiagnosticType;
                    instrumentData.IsPrimedClient = equipmentStatusInfo.EquipmentStatus.PrimedClient;
                    instrumentData.IsMonitorAvailable = equipmentStatusInfo.EquipmentStatus.MonitorAvailable;

                    // A free monitor slot means nobody is monitoring, so the monitored user name
                    // is cleared.
                    if (instrumentData.IsMonitorAvailable)
                    {
                        instrumentData.MonitoredUserName = string.Empty;
                    }

                    // A diagnostic in progress makes the instrument unavailable whatever it
                    // reports.
                    if (equipmentStatusInfo.EquipmentStatus.DiagnosticType != InstrumentDiagnosticType.None)
                    {
                        instrumentData.IsInstrumentAvailable = false;
                    }
                    else
                    {
                        instrumentData.IsInstrumentAvailable = equipmentStatusInfo.EquipmentStatus.InstrumentAvailable;
                    }
                    instrumentData.RunTimeRemaining = equipmentStatusInfo.EquipmentStatus.RemainingRunTime;
                    instrumentData.DatabaseName = equipmentStatusInfo.EquipmentStatus.DatabaseName;
                    // Numeric user level and type codes are cast to their enums.
                    instrumentData.InstrumentUserLevel = (InstrumentUserLevel)equipmentStatusInfo.EquipmentStatus.UserLevel;
                    instrumentData.InstrumentUserType = (InstrumentUserType)equipmentStatusInfo.EquipmentStatus.UserType;
                    instrumentData.IsRunningCFRExperiment = !string.IsNullOrEmpty(equipmentStatusInfo.EquipmentStatus.DatabaseName);
                    instrumentData.PrimedUserName = equipmentStatusInfo.EquipmentStatus.UserName;

                    // The pending file count comes from the CFR count in compliance mode and from
                    // the non-CFR count otherwise.
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        instrumentData.PendingFilesCount = equipmentStatusInfo.EquipmentStatus.CFRPendingFiles;

                    }
                    else
                    {
                        instrumentData.PendingFilesCount = equipmentStatusInfo.EquipmentStatus.NonCFRPendingFiles;
                    }

                    instrumentData.IsExperimentInProgress = equipmentStatusInfo.EquipmentStatus.ExperimentInProgress;
                    instrumentData.IsMonitoredAllow = equipmentStatusInfo.EquipmentStatus.MonitoredAllow;

                    var instrStatus = GetStatus(instrumentData, equipmentStatusInfo.EquipmentStatus);
                    // While a configuration is sending, the status is kept for the Simulator
                    // username lookup and monitoring follows the free monitor slot; otherwise it
                    // follows whether this PC is a monitoring client.
                    if (instrumentData.IsSendingConfigurationStatusVisible)
                    {
                        m_currentInstrumentStatus = instrStatus;
                        instrumentData.IsMonitoring = equipmentStatusInfo.EquipmentStatus.MonitorAvailable;
                    }
                    else
                    {
                        instrumentData.IsMonitoring = equipmentStatusInfo.EquipmentStatus.MonitoredClient;
                    }

                    // UpdateInstrumentStatus then sets the symbol again from the same status.
                    instrumentData.CurrentInstrumentStatusSymbol = GetStatusSymbol(instrStatus, m_isMonitoring);
                    UpdateInstrumentStatus(ref instrumentData, instrStatus);

                    break;
                }
            }
        }

        /// <summary>
        /// Handled directly without a worker. The event carries no IP here; the runtime status is
        /// applied to the row of the active connection, which becomes MonitorBy and monitored, with
        /// remaining time and pending file counts updated.
        /// </summary>
        private void InstrumentSocket_RuntimeStatusChanged(object sender, RuntimeStatusEventArgs e)
        {
            if (InstrumentList == null)
            {
                return;
            }
            for (var i = 0; i < InstrumentList.Count; i++)
            {
                var instrumentData = InstrumentList[i];

                if (instrumentData.IPAddress == m_instrumentSocket.ActiveInstrumentConnection)
                {
                    m_isMonitoring = true;
                    instrumentData.IsExperimentInProgress = true;
                    instrumentData.RunTimeRemaining = e.RuntimeStatus.RemainingRunTime;
                    instrumentData.IsMonitoring = true;
                    instrumentData.CurrentInstrumentStatus = InstrumentStatus.MonitorBy;
                    instrumentData.CurrentInstrumentStatusSymbol = GetStatusSymbol(instrumentData.CurrentInstrumentStatus, m_isMonitoring);
                    // Sets the row and the shared monitoring flag together and recomputes its
                    // option button, which then shows ViewRun.
                    SetMonitorRunStatus(ref instrumentData, m_isMonitoring);

                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        instrumentData.PendingFilesCount = e.CFRFiles;
                    }
                    else
                    {
                        instrumentData.PendingFilesCount = e.NonCFRFiles;

                    }
                    break;
                }
            }
        }

        /// <summary>
        /// A settings change on a listed instrument triggers a new identification request; unknown
        /// IPs are ignored.
        /// </summary>
        private void InstrumentSocket_InstrumentSettingsChangedNotification(object sender, InstrumentSettingsChangedEventArgs e)
        {
            for (var i = 0; i < InstrumentList.Count; i++)
            {
                InstrumentData instrumentData = InstrumentList[i];

                if (instrumentData.IPAddress == e.IPAddress)
                {
                    GetInstrumentIdentification(e.IPAddress, e.Port);
                    break;
                }
            }
        }

        /// <summary>
        /// The list shows whenever it has rows, and the view's scroll hook runs after each change
        /// when assigned.
        /// </summary>
        private void InstrumentList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (InstrumentList.Count > 0)
            {
                IsShowInstrumentList = true;
            }
            else
            {
                IsShowInstrumentList = false;
            }

            if (ScrollInstrumentExplorerAction != null)
            {
                ScrollInstrumentExplorerAction();
            }
        }

        /// <summary>
        /// Runs on the dispatcher and marks the row with the event's IP as Error, rebuilding its
        /// error text as a numbered list. For example, two errors give "1) A", a new line, then "2)
        /// B".
        /// </summary>
        private void InstrumentSocket_InstrumentErrorNotification(object sender, InstrumentErrorNotificationEventArgs e)
        {
            var errorDesc = string.Empty;

            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                if (InstrumentList == null)
                {
                    return;
                }

                for (var i = 0; i < InstrumentList.Count; i++)
                {
                    var instrumentData = InstrumentList[i];

                    if (instrumentData.IPAddress == e.ServerIPAddress)
                    {
                        instrumentData.IsInstrumentFault = true;
                        instrumentData.CurrentInstrumentStatus = InstrumentStatus.Error;
                        instrumentData.CurrentInstrumentStatusSymbol = GetStatusSymbol(InstrumentStatus.Error, m_isMonitoring);
                        instrumentData.ErrorList = string.Empty;

                        for (var count = 0; count < e.EquipmentErrorList.Count; count++)
                        {
                            errorDesc = String.Format("{0}) {1}", count + 1, InstrumentErrorHelper.GetDescription(e.EquipmentErrorList[count].ErrorCode));

                            // A description already in the text is not added again.
                            if (!instrumentData.ErrorList.Contains(errorDesc))
                            {
                                instrumentData.ErrorList += errorDesc;
                            }

                            if (count < e.EquipmentErrorList.Count - 1)
                            {
                                instrumentData.ErrorList += Environment.NewLine;
                            }
                        }

                        break;
                    }
                }
            });
        }

        private void InstrumentSocket_InstrumentIdentificationResponse(object sender, InstrumentIdentificationResponseEventArgs e)
        {
            // Each response gets its own worker, passed in the argument so the handler can detach
            // itself.
            var instrumentIdentificationWorker = new BackgroundWorker();
            instrumentIdentificationWorker.DoWork += InstrumentIdentificationUpdateWorker_DoWork;
            var args = new Tuple<BackgroundWorker, InstrumentIdentificationResponseEventArgs>(instrumentIdentificationWorker, e);
            instrumentIdentificationWorker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Applies an identification response to the row with the same IP: status, name and serial
        /// number are updated, the name is pushed to the socket and copied to every remembered
        /// entry for that IP. An incompatible instrument becomes NotCompatible and is disconnected.
        /// </summary>
        private void InstrumentIdentificationUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as Tuple<BackgroundWorker, InstrumentIdentificationResponseEventArgs>;
            args.Item1.DoWork -= InstrumentIdentificationUpdateWorker_DoWork;

            var instrumentIdentificationInfo = args.Item2;

            if (InstrumentList == null)
            {
                return;
            }

            for (var i = 0; i < InstrumentList.Count; i++)
            {
                var instrumentData = InstrumentList[i];

                if (instrumentData.IPAddress == instrumentIdentificationInfo.InstrumentIdentification.InstrumentIPAddress)
                {
                    instrumentData.IsRequestIdentification = false;
                    // The status is derived before the name is set; the name is not used by
                    // GetStatus.
                    var instrumentStatus = GetStatus(instrumentData);
                    instrumentData.Name = instrumentIdentificationInfo.InstrumentIdentification.InstrumentName;
                    instrumentData.SerialNumber = instrumentIdentificationInfo.InstrumentIdentification.InstrumentSerialNumber;

                    UpdateInstrumentStatus(ref instrumentData, instrumentStatus);

                    instrumentData.IsVisible = true;

                    m_instrumentSocket.UpdateInstrumentName(instrumentData.IPAddress, instrumentData.Name);

                    foreach (var lastConnectedInstrument in m_lastConnectedInstConfig.LastConnectedInstruments)
                    {
                        if (lastConnectedInstrument.IPAddress == instrumentIdentificationInfo.InstrumentIdentification.InstrumentIPAddress)
                        {
                            lastConnectedInstrument.InstrumentID = instrumentIdentificationInfo.InstrumentIdentification.InstrumentName;
                        }
                    }

                    if (!instrumentIdentificationInfo.InstrumentIdentification.IsCompatible)
                    {
                        instrumentData.IsCompatible = false;

                        UpdateInstrumentStatus(ref instrumentData, InstrumentStatus.NotCompatible);

                        m_instrumentSocket.DisconnectFromSocket(instrumentData.IPAddress);
                        break;
                    }
                    else
                    {
                        // A compatible instrument shown as NotFound or NotCompatible asks for
                        // fresh equipment status so its real state replaces that status.
                        if (instrumentData.CurrentInstrumentStatus == InstrumentStatus.NotFound ||
                            instrumentData.CurrentInstrumentStatus == InstrumentStatus.NotCompatible)
                        {
                            m_instrumentSocket.RequestEquipmentStatus(instrumentData.IPAddress, Convert.ToUInt16(instrumentData.PortNumber), (byte)ConnectionMode.MONITOR);
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the primed user and marks the instrument as not available for a new run.
        /// </summary>
        private void InstrumentSocket_PrimedUserResponse(object sender, PrimedUserResponseEventArgs e)
        {
            for (var i = 0; i < InstrumentList.Count; i++)
            {
                var instrumentData = InstrumentList[i];

                if (instrumentData.IPAddress == e.InstrumentIPAddress)
                {
                    instrumentData.PrimedUserName = e.UserName;
                    instrumentData.IsRunningCFRExperiment = !string.IsNullOrEmpty(e.DatabaseName);
                    instrumentData.IsInstrumentAvailable = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the blocking monitor run download into m_downloadPath. The field is cleared first
        /// so the next MonitorRun makes a fresh worker. On failure the message and flag resets are
        /// posted to the UI thread; on success the experiment and data file paths reported by the
        /// socket are published with the selected experiment key.
        /// </summary>
        private void RequestMonitorRunWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_requestMonitorRunWorker.DoWork -= RequestMonitorRunWorker_DoWork;
            m_requestMonitorRunWorker = null;

            var instrumentData = e.Argument as InstrumentData;

            if (m_instrumentSocket != null)
            {
                var state = m_instrumentSocket.MonitorRun(instrumentData.IPAddress, m_downloadPath);

                if (state != InstrumentState.Yes)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)delegate
                    {
                        var errMsg = GetMonitorRunErrorMessage(state, instrumentData.Name);
                        ShowMessageBox(errMsg, LocalizationManager.GetLocalizedString("InstrumentExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
                        IsRequestingMonitorRun = false;
                        SetMonitorRunStatus(ref instrumentData, false);
                    }, null);
                    return;
                }

                if (m_eventAggregator != null)
                {
                    var monitorRunData = new MonitorRunData
                                         {
                                             SelectedExperimentKey = Key,
                                             InstrumentIPAddress = instrumentData.IPAddress,
                                             ExperimentFilePath = m_instrumentSocket.ExperimentFileNameToMonitor,
                                             InstrumentDataFilePath = m_instrumentSocket.ExperimentDataPacketFileToMonitor
                                         };
                    m_eventAggregator.GetEvent<RequestMonitorRunEvent>().Publish(monitorRunData);
                }
            }
        }

        /// <summary>
        /// Stores the monitored user and marks the instrument as not available for a new run.
        /// </summary>
        private void InstrumentSocket_MonitoredUserResponse(object sender, MonitoredUserResponseEventArgs e)
        {
            for (var i = 0; i < InstrumentList.Count; i++)
            {
                var instrumentData = InstrumentList[i];

                if (instrumentData.IPAddress == e.InstrumentIPAddress)
                {
                    instrumentData.MonitoredUserName = e.UserName;
                    instrumentData.IsRunningCFRExperiment = !string.IsNullOrEmpty(e.DatabaseName);
                    instrumentData.IsInstrumentAvailable = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Tears the instance down in order: the remembered instruments are saved while still
        /// loaded, handlers are removed before disconnecting so disconnect events no longer update
        /// rows, then rows, timers and references are dropped. The socket and configuration are
        /// null afterwards.
        /// </summary>
        public void CleanUp()
        {
            SaveConfiguration();
            UnsubscribeInstrumentEvents();
            UnsubscribeEventAggregator();

            DisconnectInstrumentConnection(true);
            ClearObservableCollection();

            if (m_stateTimer != null)
            {
                m_stateTimer.Dispose();
                m_stateTimer = null;
            }

            if (m_refreshStatus != null)
            {
                m_refreshStatus.Dispose();
                m_refreshStatus = null;
            }

            if (!m_isStopDiscovering)
            {
                StopMultiDiscover();
            }

            m_instrumentSocket = null;
            m_lastConnectedInstConfig = null;
            RunTestInstrumentData = null;
        }

        /// <summary>
        /// Writes the remembered-instrument list through the user config storage.
        /// </summary>
        public void SaveConfiguration()
        {
            m_userConfigManager.SaveConfig(m_lastConnectedInstConfig);
        }

        /// <summary>
        /// The handler is detached before Clear so the reset does not toggle list visibility or
        /// call the scroll hook; the ports are cleared and set to null.
        /// </summary>
        public void ClearObservableCollection()
        {
            if(m_instrumentList != null)
            {
                m_instrumentList.CollectionChanged -= InstrumentList_CollectionChanged;
                m_instrumentList.Clear();
            }
           
            if(m_instrumentPorts != null)
            {
                m_instrumentPorts.Clear();
                m_instrumentPorts = null;
            }
        }
        #endregion
    }
}
