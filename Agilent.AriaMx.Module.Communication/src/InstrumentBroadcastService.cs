/*
 * Watches instrument broadcasts through a socket service and turns them into user notifications
 * and post-run file downloads. The socket service raises pending-file counts, connection changes
 * and transfer results. Counts become notifications; clicking a single-file notification connects
 * (waiting on m_waitConnect for the connection event), logs in when needed and asks the socket
 * service to transfer that file. A transfer result is either announced directly or, in compliance
 * mode, handed on as a background import. The import's outcome comes back through the aggregator
 * subscription, which deletes the local copy and tells the instrument to drop the pending file.
 * m_isSingleFile marks a click-started transfer so its connection can be closed once the outcome
 * is known.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Exported as one shared instance, so every importer gets the same socket subscriptions,
    /// aggregator subscription and m_isSingleFile flag.
    /// </summary>
    [Export(typeof(IInstrumentBroadcastService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InstrumentBroadcastService : IInstrumentBroadcastService
    {
        // Variables
        private IExtendedExperimentService m_experimentService = null;
        private ISocketService m_socketService = null;
        private IEventAggregator m_eventAggregator = null;
        private IStorage m_storageManager = null;
        /// <summary>
        /// Port preferences read once at construction; DiscoverPendingFiles walks this collection.
        /// </summary>
        private ObservableCollection<InstrumentPortPreference> m_ports = null;
        /// <summary>
        /// Every discovery port handed to the socket service is appended here on each
        /// DiscoverPendingFiles call, so repeated calls add the same ports again.
        /// </summary>
        private List<ushort> m_activePorts = new List<ushort>();
        private SubscriptionToken m_UploadPostRunPendingFileStatusEventToken;
        /// <summary>
        /// Auto-reset: one Set from ConnectStatusChanged releases one WaitOne in
        /// Notification_Clicked and then resets. A connection event that arrives while nobody waits
        /// stays signalled and satisfies the next wait at once.
        /// </summary>
        private AutoResetEvent m_waitConnect = new AutoResetEvent(false);
        /// <summary>
        /// Set when a notification click starts a transfer and cleared once its outcome is handled.
        /// While true, the instrument connection is closed after the outcome. It is also passed to
        /// NotifyDeletePostRunPendingFile.
        /// </summary>
        private bool m_isSingleFile = false;

        /// <summary>
        /// Port used when a notification click has to open its own connection.
        /// </summary>
        private const ushort DEFAULT_TCP_PORT = 52604;

        #region Constructor
        /// <summary>
        /// Hooks the three socket events and the dispatcher shutdown, then subscribes to the
        /// aggregator, so the service reacts as soon as it is created. Application.Current is used
        /// without a check here, so it must exist at construction. The experiment service is cast
        /// with as, so m_experimentService is null if the supplied service is not the extended
        /// kind.
        /// </summary>
        [ImportingConstructor]
        public InstrumentBroadcastService(IEventAggregator eventAggregator, IExperimentService service,
                                            IStorage storageManager) 
        {
            // The object returned by this static accessor is stored and used for every socket call
            // below.
            m_socketService = InstrumentSocket.GetInstrumentSocket();
            m_eventAggregator = eventAggregator;
            m_experimentService = service as IExtendedExperimentService;
            m_ports = InstrumentPorts.GetInstrumentPorts();
            m_storageManager = storageManager;
            m_socketService.InstrumentPendingFilesNotification += new EventHandler<InstrumentPendingFilesArgs>(m_socketService_InstrumentPendingFilesNotification);
            m_socketService.PostRunPendingFileTransferStatusChanged += new EventHandler<PostRunPendingFileTransferStatusEventArgs>(m_socketService_PostRunPendingFileTransferStatusChanged);
            m_socketService.ConnectStatusChanged += new EventHandler<ConnectStatusEventArgs>(m_socketService_ConnectStatusChanged);
            // Broadcast listening is stopped when the WPF dispatcher finishes shutting down.
            Application.Current.Dispatcher.ShutdownFinished += new EventHandler(Dispatcher_ShutdownFinished);
            InitializeEventAggregator();
        }
        #endregion

        #region Event Subscription


        /// <summary>
        /// Subscribes to the import-result event. The handler runs on the UI thread, is kept by
        /// strong reference (true), and its filter accepts every message. Payload items as used:
        /// Item1 is the experiment file info, Item2 and Item3 go to the socket service as
        /// instrument address and path, Item4 selects success, Item5 is the failure text, and Item7
        /// set to true makes the handler ignore the message.
        /// </summary>
        private void InitializeEventAggregator()
        {
            if (m_eventAggregator != null)
            {
                m_UploadPostRunPendingFileStatusEventToken = m_eventAggregator
                                                                .GetEvent<UploadPostRunFileToDatabaseStatusChangedEvent>()
                                                                    .Subscribe((n) =>
                                                                        {
                                                                            if (n.Value.Item7) return;
                                                                            if (n.Value.Item4)
                                                                            {
                                                                                // The instrument is told to drop the pending file
                                                                                // first. m_isSingleFile is then cleared, so the
                                                                                // disconnect check at the end of the handler does
                                                                                // not run on this success path.
                                                                                m_socketService.NotifyDeletePostRunPendingFile(n.Value.Item2, n.Value.Item3,m_isSingleFile);
                                                                                m_isSingleFile = false;
                                                                                // The local downloaded copy is deleted on both the
                                                                                // success and the failure path.
                                                                                if (File.Exists(n.Value.Item1.FullPath)) File.Delete(n.Value.Item1.FullPath);
                                                                                string message = string.Format(LocalizationManager.GetLocalizedString("CFR_PostRunPendingFileTransfer_Completed"), n.Value.Item1.Filename);
                                                                                m_eventAggregator.GetEvent<NotificationEvent>()
                                                                                    .Publish(new Notification(message, NotificationType.Error, false));
                                                                            }
                                                                            else
                                                                            {
                                                                                if (File.Exists(n.Value.Item1.FullPath)) File.Delete(n.Value.Item1.FullPath);
                                                                                string message = string.Format(LocalizationManager.GetLocalizedString("CFR_PostRunPendingFileTransfer_Failed"), n.Value.Item1.Filename, n.Value.Item5);
                                                                                m_eventAggregator.GetEvent<NotificationEvent>()
                                                                                    .Publish(new Notification(message, NotificationType.Error, false));
                                                                            }
                                                                            // The flag can still be set here only after the
                                                                            // failure branch.
                                                                            if (m_isSingleFile)
                                                                            {
                                                                                m_socketService.DisconnectFromSocket(n.Value.Item2);
                                                                                m_isSingleFile = false;
                                                                            }
                                                                        }, ThreadOption.UIThread, true, n => true);
            }
        }



        #endregion

        #region Private Methods

        /// <summary>
        /// Handles the socket service's report of a finished download. On failure, or outside
        /// compliance mode, it picks one message and publishes it at the end. In compliance mode a
        /// successful download is instead forwarded as a background import and the method returns
        /// early. The delete request, notification and disconnect are then left to the
        /// import-result subscription.
        /// </summary>
        private void m_socketService_PostRunPendingFileTransferStatusChanged(object sender, PostRunPendingFileTransferStatusEventArgs e)
        {
            String message = String.Empty;
            if (e.IsTransferSuccessfuly)
            {
                if (ApplicationConfigurations.InComplianceMode)
                {
                    // Experiment name is the file name without its extension, e.g. a file named
                    // Run1 with any extension gives Run1.
                    var n = Path.GetFileNameWithoutExtension(e.ExperimentFileName);
                    String user =  String.Empty;
                    String folder;
                    XDocument xDoc;
                    IEnumerable<XElement> userNames;
                    // The user who primed the run is read from the first PrimedBy element of
                    // experimentinfo.xml in the extracted template folder, and the folder is then
                    // removed. Any failure here reports an error, disconnects, and skips the
                    // import. That includes the case where no PrimedBy element exists, because
                    // First throws.
                    try
                    {
                        folder = m_storageManager.GetExtractedTemplateFileFolder(e.FileTransferDestinationPath);
                        xDoc = XDocument.Load(Path.Combine(folder, "experimentinfo.xml"));
                        userNames = xDoc.Descendants((XName)"PrimedBy").Select(element => element);
                        user = userNames.First().Value;
                        Directory.Delete(folder, true);
                    }
                    catch (Exception)
                    {
                        message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_Error"), e.ExperimentFileName);
                        m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(message, NotificationType.Error, false));
                        m_socketService.DisconnectFromSocket(e.InstrumentIPAddress);
                        return;
                    }
                   
                    // Date is the time of import on this machine, not a value read from the file.
                    ExperimentFileInfo info = new ComplianceExperimentInfo {FullPath = e.FileTransferDestinationPath, ExperimentName = n, Filename=e.ExperimentFileName, DatabaseUserName = user, Date = DateTime.Now};
                                            
                    // Keyed by the currently selected experiment. The tuple carries the file info,
                    // the instrument address, the path on the instrument and two flags (true,
                    // false) for the importer.
                    m_eventAggregator.GetEvent<ImportExperimentInBackgroundEvent>().Publish(
                        new KeyValuePair<string, Tuple<ExperimentFileInfo, string, string, bool, bool>>
                        (
                         m_experimentService.SelectedExperimentKey,
                         Tuple.Create<ExperimentFileInfo, string, string, bool, bool>
                        (info, e.InstrumentIPAddress, e.ExperimentFilePathAtInstrument, true, false)
                        ));
                    return;
                }
                else
                {
                    // Outside compliance mode the download alone completes the transfer, so the
                    // instrument is told to drop the pending file right away.
                    m_socketService.NotifyDeletePostRunPendingFile(e.InstrumentIPAddress, e.ExperimentFilePathAtInstrument,m_isSingleFile);
                }
               
                message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_Completed"), e.ExperimentFileName, e.FileTransferDestinationPath);
                // Only a click-started transfer closes its connection here; transfers started
                // otherwise leave the connection open.
                if (m_isSingleFile)
                {
                    m_socketService.DisconnectFromSocket(e.InstrumentIPAddress);
                    m_isSingleFile = false;
                }
            }
            else
            {
                // On failure the click-started connection is closed before the message is chosen.
                if (m_isSingleFile)
                {
                    m_socketService.DisconnectFromSocket(e.InstrumentIPAddress);
                    m_isSingleFile = false;
                }
                // The state reported for the file picks the message. No, and any state not listed,
                // fall back to the generic error text.
                if (e.FileInUsedState != InstrumentState.No)
                {
                    switch (e.FileInUsedState)
                    {
                        case InstrumentState.FTPFileOpened:
                            message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_FileOpened"), e.ExperimentFileName);
                            break;
                        case InstrumentState.FTPFileRunning:
                            message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_FileRunning"), e.ExperimentFileName);
                            break;
                        case InstrumentState.FTPFileSavingInProgress:
                            message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_FileSavingInProgress"), e.ExperimentFileName);
                            break;
                        case InstrumentState.DownloadFileNotExists:
                            message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_FileNotExist"), e.ExperimentFileName);
                            break;
                        default:
                            message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_Error"), e.ExperimentFileName);
                            break;
                    }
                }
                else
                {
                    message = string.Format(LocalizationManager.GetLocalizedString("PostRunPendingFileTransfer_Error"), e.ExperimentFileName);
                }
            }

            // Success and failure messages are published here with the same notification settings.
            m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(message, NotificationType.Error, false));
        }

        /// <summary>
        /// Reacts to a pending-file count from an instrument. Nothing happens when both counts are
        /// zero or when no WPF application exists; otherwise the work is queued on the dispatcher.
        /// With no recently added file name, a count notification is published only for the counter
        /// that matches the current mode. With a name, a clickable notification shows the last path
        /// segment, and clicking it runs Notification_Clicked with these args. Both branches then
        /// publish the combined count for the instrument.
        /// </summary>
        private void m_socketService_InstrumentPendingFilesNotification(object sender, InstrumentPendingFilesArgs e)
        {
            // The total, e.g. 2 and 3 give 5, is what InstrumentPendingFileEvent carries, while
            // each message shows only one of the two counters.
            int filesCount = e.PendingCFRFileCount + e.PendingNonCFRFileCount;
            if (filesCount == 0) return;

            if (null == Application.Current) return;
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                string msg = String.Empty;
                if (String.IsNullOrEmpty(e.RecentlyAddedFilename))
                {
                    
                    if (ApplicationConfigurations.InComplianceMode && e.PendingCFRFileCount > 0)
                    {
                        msg = string.Format(LocalizationManager.GetLocalizedString("CompletedCFRFiles2"), e.InstrumentIP, e.InstrumentName, e.PendingCFRFileCount);
                        m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(msg, NotificationType.Error, false));
                    }
                    else if (!ApplicationConfigurations.InComplianceMode && e.PendingNonCFRFileCount > 0)
                    {
                        msg = string.Format(LocalizationManager.GetLocalizedString("CompletedFiles2"),e.InstrumentIP, e.InstrumentName, e.PendingNonCFRFileCount);
                        m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(msg, NotificationType.Error, false));
                    }
                }
                else
                {
                    // Splitting on backslash makes filenames.Last() the bare file name, e.g.
                    // runs\a\exp1 gives exp1; a name without a backslash is kept whole.
                    var filenames = e.RecentlyAddedFilename.Split(new char[]{'\\'});
                  
                    if (ApplicationConfigurations.InComplianceMode)
                    {
                        // The fourth format argument is always an empty string in both modes.
                        msg = string.Format(LocalizationManager.GetLocalizedString("CompletedCFRFiles"), e.InstrumentIP, e.InstrumentName,
                            e.PendingCFRFileCount, string.Empty);
                    }
                    else
                    {
                        msg = string.Format(LocalizationManager.GetLocalizedString("CompletedFiles"), e.InstrumentIP, e.InstrumentName,
                            e.PendingNonCFRFileCount, string.Empty);
                    }

                    m_eventAggregator.GetEvent<NotificationEvent>().Publish(
                       new Notification(msg, NotificationType.Error, true, String.Empty, filenames.Last(), String.Empty,
                       Notification_Clicked, e));
                }
                
                m_eventAggregator.GetEvent<InstrumentPendingFileEvent>().Publish(new KeyValuePair<string, int>(e.InstrumentIP, filesCount));
            }));

        }

        /// <summary>
        /// Only successful connections signal the waiting click handler; disconnect events are
        /// ignored.
        /// </summary>
        private void m_socketService_ConnectStatusChanged(object sender, ConnectStatusEventArgs e)
        {
            if (e.Connected)
            {
                m_waitConnect.Set();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Asks the socket service to look for pending files on each configured discovery port.
        /// DiscoveryPort is converted to ushort, so a value outside that range throws.
        /// </summary>
        public void DiscoverPendingFiles()
        {
            foreach (InstrumentPortPreference port in m_ports)
            {
                ushort portToConnect = Convert.ToUInt16(port.DiscoveryPort);
                m_activePorts.Add(portToConnect);
                m_socketService.DiscoverPendingFiles(portToConnect);
            }
        }

        /// <summary>
        /// Runs when a single-file notification is clicked. It marks the transfer as click-started
        /// and makes sure a connection exists before transferring the named file. In compliance
        /// mode the transfer happens only when the payload's database matches the current one,
        /// using an empty UserInfo. Otherwise it happens only after a login, and only for the
        /// file's owner or an administrator.
        /// </summary>
        private void Notification_Clicked(object payload)
        {
            m_isSingleFile = true;
            InstrumentPendingFilesArgs eventPayload = payload as InstrumentPendingFilesArgs;
            string fileDownloadPath = ServiceLocator.Current.GetInstance<IStorage>().GetExperimentDownloadFilePath();
            if (null == eventPayload) return;
            string instrumentIP = eventPayload.InstrumentIP;
            

            InstrumentState ret;
            // When not connected, it connects on DEFAULT_TCP_PORT and blocks for up to 5000 ms
            // waiting for ConnectStatusChanged to signal m_waitConnect. On timeout it reports the
            // failure and disconnects.
            if ((ret = m_socketService.IsConnected(instrumentIP)) != InstrumentState.Yes)
            {
                // Connect to the socket first
                m_socketService.ConnectToSocket(instrumentIP, DEFAULT_TCP_PORT, false); 
                if (!m_waitConnect.WaitOne(5000))
                {
                    var message = string.Format(LocalizationManager.GetLocalizedString("FailToConnectInstrumentForDownload"), eventPayload.InstrumentIP);
                    m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(message, NotificationType.Error, false));
                    m_socketService.DisconnectFromSocket(instrumentIP);
                    return;
                }
            }
           
            // Pauses for half a second after the connection check, before any transfer request.
            Thread.Sleep(500);
            // Database names are compared case-insensitively; in compliance mode with a different
            // database, neither branch below transfers anything.
            if (ApplicationConfigurations.InComplianceMode && eventPayload.DatabaseName.Equals(m_experimentService.DatabaseInfo.DatabaseDetails, StringComparison.OrdinalIgnoreCase))
            {
                UserInfo userInfo = new UserInfo();
                m_socketService.TransferSinglePostRunPendingFile(eventPayload.InstrumentIP, fileDownloadPath, 
                                                    eventPayload.RecentlyAddedFilename,userInfo);
                return;
            }

            if (!ApplicationConfigurations.InComplianceMode)
            {
                // Check if user login required first
                UserInfo userInfo = new UserInfo();
                // Opens a login dialog if no user is logged in on the instrument; otherwise the
                // stored credentials are revalidated. Either path returning false ends the click
                // without a message.
                if (!m_socketService.IsUserLoggedIn(eventPayload.InstrumentIP))
                {
                    if (!OpenUserLoginDialog(eventPayload.InstrumentIP))
                        return;
                }
                else
                {
                    if (!LoginInBackground(eventPayload.InstrumentIP))
                        return;
                }

                // The user now logged in decides access: the same user name as the file's owner,
                // or administrator level.
                m_socketService.GetInstrumentLoggedInUserInfo(instrumentIP, out userInfo);
                if (userInfo.UserName == eventPayload.UserName ||
                       userInfo.UserLevel == InstrumentUserLevel.Administrator)
                {
                    m_socketService.TransferSinglePostRunPendingFile(eventPayload.InstrumentIP, fileDownloadPath, 
                                                    eventPayload.RecentlyAddedFilename, userInfo);
                    return;
                }
                var message = string.Format(LocalizationManager.GetLocalizedString("NoOwnerOrNoAccessRights"), eventPayload.InstrumentIP);
                m_eventAggregator.GetEvent<NotificationEvent>().Publish(new Notification(message, NotificationType.Error, false));
                m_socketService.DisconnectFromSocket(instrumentIP);
            }


        }

        /// <summary>
        /// Shows the modal login dialog for the instrument and returns true only when it closes
        /// with DialogResult true. If the view model cannot initialise, the window is closed
        /// without being shown and false is returned.
        /// </summary>
        private bool OpenUserLoginDialog(string instrumentIPAddress)
        {
            bool loginSuccess = false;
            UserLoginView userLoginView = new UserLoginView();
            bool ret = userLoginView.ViewModel.Initialize(String.Empty, instrumentIPAddress, LoginMode.PostRunPendingFileTransfer, false);
            if (false == ret)
            {
                userLoginView.Close();
                return loginSuccess;
            }
            userLoginView.ShowDialog();
            if (true == userLoginView.DialogResult)
            {
                loginSuccess = true;
            }
            userLoginView = null;
            return loginSuccess;
        }

        /// <summary>
        /// Tries the instrument's stored login first. It falls back to the dialog if no user is
        /// reported (state No or an empty user name) or if the instrument rejects the stored name
        /// and password. Returns true with no dialog when the stored login is accepted.
        /// </summary>
        private bool LoginInBackground(string ipAddress)
        {
            bool bSuccess = true;
            bool bEntryReq = false;
            UserInfo userInfo;
            InstrumentState retLS = m_socketService.GetInstrumentLoggedInUserInfo(ipAddress, out userInfo);
            if ((retLS == InstrumentState.No) || (userInfo.UserName == String.Empty))
            {
                // need user entry
                bEntryReq = true;
            }
            else
            {
                // validate with instrument
                InstrumentState retRL = m_socketService.RequestUserLogin(ipAddress, userInfo.UserName, userInfo.Password);
                if (InstrumentState.Yes != retRL)
                {
                    // need user entry
                    bEntryReq = true;
                }
            }

            if (bEntryReq == true)
            {
                bSuccess = OpenUserLoginDialog(ipAddress);
            }
            return bSuccess;
        }

        #endregion

        #region Event Handlers
        private void Dispatcher_ShutdownFinished(object sender, EventArgs e)
        {
            m_socketService.StopListenAllBroadcast();
        }
        #endregion
    }
}
