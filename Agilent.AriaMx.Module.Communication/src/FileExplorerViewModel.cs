/*
 * Backs a WPF dialog that lists the experiment and template files held on one instrument, searches
 * them, copies or copies-and-deletes them to a local folder, and sends a template file to the
 * instrument. After construction, Initialize must be called with the instrument address and socket
 * service: it hooks socket events, subscribes to Prism aggregator events and starts a background
 * refresh that fetches the file tree and builds RootDirectory. Copy and delete run on a second
 * BackgroundWorker, and on success they trigger another refresh that re-selects the directory
 * remembered before the copy. Both workers share ShowProgressBar and m_InProgressRefreshing with
 * the UI thread. CleanUp, also reached through Close, detaches the workers, the socket handlers
 * and the aggregator subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Util;
using System.Xml.Linq;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Implements ICleanable, whose CleanUp is also reached through Close. The view supplies the
    /// dialog-facing delegates below, and the instrument link arrives later through Initialize, so
    /// most members assume Initialize has run.
    /// </summary>
    public class FileExplorerViewModel : NotificationObject, ICleanable
    {
        /// <summary>
        /// Display name fetched from the socket in Initialize. It stays empty when no socket or
        /// address was given, and it is inserted into most error and success messages.
        /// </summary>
        private string m_instrumentName;
        private string m_instrumentIPAddress;
        private string m_progressText;
        /// <summary>
        /// Once set through DefaultCopyLocation it ends with a backslash, so paths are formed by
        /// plain concatenation such as DefaultCopyLocation plus a file name.
        /// </summary>
        private string m_defaultCopyLocation;
        /// <summary>
        /// Last keyword passed to SearchFiles. It is kept so that a refresh made while search
        /// results are showing reruns the same search on the new file list.
        /// </summary>
        private string m_searchKeyWord;
        private string m_searchResultMessage;

        private bool m_showProgressBar;
        private bool m_isShowSearchResult;
        private bool m_isShowSearchResultMessage;
        /// <summary>
        /// Guard set when a refresh starts and cleared when its worker completes or the connection
        /// drops. A second Refresh call while it is true returns without doing anything.
        /// </summary>
        private bool m_InProgressRefreshing;
        /// <summary>
        /// Drives the CanExecute of SendTemplateCommand. It is set by Initialize and updated by
        /// equipment status events that carry this instrument's address.
        /// </summary>
        private bool m_isLowDiskSpace;

        private IEventAggregator m_eventAggregator;
        private IExtendedExperimentService m_experimentService;
        private IStorage m_storageManager;
        private DirectoryViewModel m_selectedDirectory;
        /// <summary>
        /// Directory that was selected when a copy started. ConstructRootDirectory re-selects it
        /// after the following non-root refresh and then clears it, so it is used once.
        /// </summary>
        private DirectoryViewModel m_previousSelectedDirectory;
        /// <summary>
        /// Holds at most one element, the root built from the first fetched entry.
        /// </summary>
        private DirectoryViewModel[] m_rootDirectory;
        private FileViewModel m_selectedFile;
        private ISocketService m_instrumentSocket;
        private BackgroundWorker m_refreshWorker;
        private BackgroundWorker m_copyDeleteWorker;
        /// <summary>
        /// Full tree last fetched from the instrument. Its first element becomes the root of the
        /// tree, and search walks it.
        /// </summary>
        private List<FileData> m_instrumentFileList;
        private List<FileViewModel> m_searchResultFileList;
        /// <summary>
        /// Tokens from subscriptions made with a strong reference. They are kept so
        /// UnsubscribeEventAggregator can remove them; otherwise the aggregator would keep this
        /// view model alive.
        /// </summary>
        private SubscriptionToken m_selectedDirectoryChangedToken;
        private SubscriptionToken m_UploadPostRunPendingFileStatusEventToken;
    
        /// <summary>
        /// File name of the last copy request. It is used only to word the error shown when that
        /// copy fails.
        /// </summary>
        private string m_selectedFileName;
        public Func<string, string, bool, string> SaveAsExperimentFunction { get; set; }
        /// <summary>
        /// ShowMessageBox, CloseDialog and EnableWindowCloseButton are called without null checks.
        /// The view must therefore assign them before Initialize, whose refresh sets
        /// ShowProgressBar.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBox { get; set; }
        public Func<string, string> OpenDefaultCopyLocationFunction { get; set; }
        public Action CloseDialog { get; set; }
        public Action<bool> EnableWindowCloseButton { get; set; }

        #region Commands
        /// <summary>
        /// All commands are built once by InitializeCommands, called from the constructor.
        /// </summary>
        public ICommand RefreshCommand { get; private set; }
        public ICommand CopyDeleteCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }      
        public ICommand ChangeDefaultCopyLocationCommand { get; private set; }
        public ICommand SendTemplateCommand { get; private set; }
        #endregion

        public DirectoryViewModel[] RootDirectory
        {
            get { return m_rootDirectory; }
            private set
            {
                m_rootDirectory = value;
                RaisePropertyChanged(() => RootDirectory);
            }
        }

        public DirectoryViewModel SelectedDirectory
        {
            get { return m_selectedDirectory; }
            set
            {
                m_selectedDirectory = value;
                RaisePropertyChanged(() => SelectedDirectory);
            }
        }

        /// <summary>
        /// Stored without a change notification; the parameterless OpenSubDirectory overload reads
        /// it.
        /// </summary>
        public FileViewModel SelectedFile
        {
            get { return m_selectedFile; }
            set
            {
                if (m_selectedFile == value)
                {
                    return;
                }
                m_selectedFile = value;
            }
        }

        public bool ShowProgressBar
        {
            get { return m_showProgressBar; }
            set
            {
                // Called even when the value is unchanged, so the window's close button is
                // disabled while progress shows and enabled again when it hides.
                EnableWindowCloseButton(!value);
                if (m_showProgressBar == value)
                {
                    return;
                }
                m_showProgressBar = value;
                RaisePropertyChanged(() => ShowProgressBar);
                // ProgressCircleHeight is derived from this flag, so it is raised here too: 30
                // while progress shows, 0 otherwise.
                RaisePropertyChanged(() => ProgressCircleHeight);
            }
        }

        public double ProgressCircleHeight
        {
            get { return m_showProgressBar ? 30 : 0; }
        }
        

        public string ProgressBarText
        {
            get { return m_progressText; }
            set
            {
                // Null or empty text is ignored, so the previous message stays visible rather than
                // being blanked.
                if (string.IsNullOrEmpty(value) || m_progressText == value)
                {
                    return;
                }
                m_progressText = value;
                RaisePropertyChanged(() => ProgressBarText);
            }
        }

        public string DefaultCopyLocation
        {
            get { return m_defaultCopyLocation; }
            set
            {
                if (m_defaultCopyLocation == value)
                {
                    return;
                }
                m_defaultCopyLocation = value;
                // Appends a trailing backslash when it is missing: "C:\Data" becomes "C:\Data\",
                // while "C:\Data\" is kept. The value must not be null, since LastIndexOf is
                // called on it.
                if (m_defaultCopyLocation.LastIndexOf("\\") != m_defaultCopyLocation.Length - 1)
                {
                    m_defaultCopyLocation += "\\";
                }
                RaisePropertyChanged(() => DefaultCopyLocation);
                // The truncated form is computed from the same field, so both notifications are
                // raised.
                RaisePropertyChanged(() => TruncatedDefaultCopyLocation);
            }
        }

        public string TruncatedDefaultCopyLocation
        {
            get
            {
                // Paths longer than 55 characters are cut to their first 55 characters plus "...".
                // For example, a 70-character path shows as 58 characters; shorter paths are
                // returned unchanged.
                if (m_defaultCopyLocation.Length > 55)
                {
                    return string.Format("{0}...", m_defaultCopyLocation.Substring(0, 55));
                }
                return m_defaultCopyLocation;
            }
        }

        public bool IsShowSearchResult
        {
            get { return m_isShowSearchResult; }
            set
            {
                if (m_isShowSearchResult == value)
                {
                    return;
                }
                m_isShowSearchResult = value;
                RaisePropertyChanged(() => IsShowSearchResult);
            }
        }

        public List<FileViewModel> SearchResultFileList
        {
            get { return m_searchResultFileList; }
            set
            {
                if (m_searchResultFileList == value)
                {
                    return;
                }
                m_searchResultFileList = value;
                RaisePropertyChanged(() => SearchResultFileList);
            }
        }

        public bool IsShowSearchResultMessage
        {
            get { return m_isShowSearchResultMessage; }
            set
            {
                if (m_isShowSearchResultMessage == value)
                {
                    return;
                }
                m_isShowSearchResultMessage = value;
                RaisePropertyChanged(() => IsShowSearchResultMessage);
            }
        }

        public string SearchResultMessage
        {
            get { return m_searchResultMessage; }
            set
            {
                if (m_searchResultMessage == value)
                {
                    return;
                }
                m_searchResultMessage = value;
                RaisePropertyChanged(() => SearchResultMessage);
            }
        }

        public bool InComplianceMode
        {
            // Read from the global configuration on each access, with no change notification.
            get { return ApplicationConfigurations.InComplianceMode; }
        }

        /// <summary>
        /// Resolves the storage and experiment services and the saved copy location. The instrument
        /// link is not known until Initialize.
        /// </summary>
        public FileExplorerViewModel()
        {
            m_instrumentName = string.Empty;
            m_instrumentFileList = new List<FileData>();
            m_searchResultFileList = new List<FileViewModel>();
            m_storageManager = ServiceLocator.Current.GetInstance<IStorage>();
            // The as cast leaves m_experimentService null if the registered experiment service
            // does not implement IExtendedExperimentService.
            m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>() as IExtendedExperimentService;
            // Assigned through the property so the saved path gains its trailing backslash.
            DefaultCopyLocation = m_storageManager.GetExperimentDownloadFilePath();
            InitializeCommands();
        }

        /// <summary>
        /// Must be called once after construction, and after the view has set the delegates. It
        /// stores the instrument link, hooks the socket's connection and equipment events, resolves
        /// the aggregator, and reads the instrument name when both socket and address are present.
        /// It then subscribes to aggregator events and starts a refresh that selects the root
        /// directory.
        /// </summary>
        public void Initialize(string instrumentIPAddress, ISocketService instrumentSocketService, bool lowDiskSpace)
        {
            m_instrumentIPAddress = instrumentIPAddress;
            m_instrumentSocket = instrumentSocketService;
            m_isLowDiskSpace = lowDiskSpace;
            // These handlers are detached again in CleanUp or, on a disconnect during a refresh,
            // by InstrumentSocket_ConnectStatusChanged.
            m_instrumentSocket.ConnectStatusChanged += InstrumentSocket_ConnectStatusChanged;
            m_instrumentSocket.EquipmentStatusChanged += InstrumentSocket_EquipmentStatusChanged;
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            if (m_instrumentSocket != null && !string.IsNullOrEmpty(m_instrumentIPAddress))
            {
                m_instrumentName = m_instrumentSocket.GetInstrumentName(m_instrumentIPAddress);
            }
            InitializeEventAggregator();
            Refresh(true);
        }

        /// <summary>
        /// Same logic as InstrumentSocket_EquipmentStatusChanged.
        /// </summary>
        private void m_instrumentSocket_EquipmentStatusChanged(object sender, EquipmentStatusEventArgs e)
        {
            if (e.EquipmentStatus.ServerIPAddress == m_instrumentIPAddress)
            {
                m_isLowDiskSpace = e.EquipmentStatus.LowDiskSpace;
            }
            if (e.EquipmentStatus.DiagnosticType != InstrumentDiagnosticType.None)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string errorMessage = GetInstrumentErrorMessage(InstrumentState.FTPFileError, FileExplorerActionType.DownloadFileList, "");
                    ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    CloseDialog();
                }));
            }
        }

        /// <summary>
        /// Same checks as InstrumentSocket_ConnectStatusChanged, but this one detaches the m_-named
        /// handlers from the socket.
        /// </summary>
        private void m_instrumentSocket_ConnectStatusChanged(object sender, ConnectStatusEventArgs e)
        {
            if (!e.Connected && e.ServerIPAddress == m_instrumentIPAddress && m_InProgressRefreshing)
            {
                m_refreshWorker.CancelAsync();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    m_instrumentSocket.ConnectStatusChanged -= m_instrumentSocket_ConnectStatusChanged;
                    m_instrumentSocket.EquipmentStatusChanged -= m_instrumentSocket_EquipmentStatusChanged;
                    ShowProgressBar = false;
                    m_InProgressRefreshing = false;
                    string errorMessage = GetInstrumentErrorMessage(InstrumentState.FTPFileError, FileExplorerActionType.DownloadFileList, "");
                    ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    CloseDialog();
                    return;
                }));
            }
        }

        /// <summary>
        /// An empty or null keyword clears the search state and rebuilds the tree with the root
        /// selected. Otherwise it collects every file, at any depth, whose name contains the
        /// keyword, ignoring case; folders are walked but never listed themselves. Example: keyword
        /// "qc" matches a file "RunQC_1" but not a folder named "QC". When no tree has been fetched
        /// yet, it stores the keyword and leaves the current view untouched.
        /// </summary>
        public void SearchFiles(string keyword)
        {
            // Saved before any early return so PopulateFileExplorer can repeat the search after a
            // refresh.
            m_searchKeyWord = keyword;
            if (string.IsNullOrEmpty(keyword))
            {
                IsShowSearchResult = false;
                IsShowSearchResultMessage = false;
                SearchResultMessage = string.Empty;
                SearchResultFileList.Clear();
                // Passing true republishes root selection, so leaving search returns the tree view
                // to the root.
                ConstructRootDirectory(m_instrumentFileList, true);
                return;
            }

            List<FileData> searchResultList = new List<FileData>();
            if (m_instrumentFileList != null && m_instrumentFileList.Count > 0)
            {
                foreach (FileData item in m_instrumentFileList)
                {
                    // For top-level entries, files are tested directly. Folders are handed to the
                    // recursive IsFileDataContainsKeyWord, which returns the matching files
                    // beneath them.
                    if (item.IsFile && item.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        searchResultList.Add(item);
                    }
                    else if (!item.IsFile)
                    {
                        List<FileData> newFileDataList = new List<FileData>();
                        if (IsFileDataContainsKeyWord(item, keyword, out newFileDataList))
                        {
                            foreach (FileData newItem in newFileDataList)
                            {
                                searchResultList.Add(newItem);
                            }
                        }
                    }
                }

                // ConstructSearchResultList then replaces the list instance, which raises the
                // change notification that clearing alone would not.
                SearchResultFileList.Clear();
                if (searchResultList.Count > 0)
                {
                    ConstructSearchResultList(searchResultList);
                    IsShowSearchResult = true;
                    IsShowSearchResultMessage = false;
                    SearchResultMessage = string.Empty;
                }
                else
                {
                    // A fresh empty list is assigned so bindings see the change, and the result
                    // panel stays visible with the no-match message.
                    SearchResultFileList = new List<FileViewModel>();
                    IsShowSearchResult = true;
                    IsShowSearchResultMessage = true;
                    SearchResultMessage = LocalizationManager.GetLocalizedString("FileExplroer_NoItemsMatch");
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and does nothing when no socket was supplied.
        /// A Yes status reports success and refreshes. FileExists asks for a new name with a fixed
        /// English message. Any other status is turned into text by GetInstrumentErrorMessage,
        /// using the upload wording.
        /// </summary>
        public void UploadTemplateFile(string templateFullPath, string templateFileName)
        {
            if (m_instrumentSocket != null)
            {
                InstrumentState status = m_instrumentSocket.UploadTemplateFileToInstrument(m_instrumentIPAddress, templateFullPath, templateFileName);
                if (status == InstrumentState.Yes)
                {
                    string successMessage = string.Format(LocalizationManager.GetLocalizedString("FileExplorer_UploadSuccessfully"), templateFullPath, m_instrumentName);
                    ShowMessageBox(successMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    // False skips publishing root selection. The remembered directory is
                    // re-selected only if m_previousSelectedDirectory was set by an earlier copy.
                    Refresh(false);
                }
                else if (status == InstrumentState.FileExists)
                {
                    string existsMessage = string.Format("{0} exists at instrument. Please save the template with a new name, then try again", templateFileName);
                    ShowMessageBox(existsMessage, LocalizationManager.GetLocalizedString("FileExplorer"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                }
                else
                {
                    string errorMessage = GetInstrumentErrorMessage(status, FileExplorerActionType.UploadFile, templateFullPath);
                    ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                }
            }
        }
        /// <summary>
        /// Closing is refused while progress is shown, which covers both refreshes and copies.
        /// </summary>
        public bool CanClose()
        {
            return !ShowProgressBar;
        }

        /// <summary>
        /// Persists the copy location for the next session, then releases handlers and
        /// subscriptions. CleanUp expects Initialize to have supplied the socket.
        /// </summary>
        public void Close()
        {
            m_storageManager.SaveDefaultExperimentDownloadFilePath(DefaultCopyLocation);
            CleanUp();
        }

        /// <summary>
        /// Navigates from a clicked item. It expands the item's parent through ParentHashCode when
        /// the item has a parent, then selects the item itself. Both events identify tree nodes by
        /// FileData hash codes.
        /// </summary>
        public void OpenSubDirectory(FileViewModel selectedFileViewModel)
        {
            if (selectedFileViewModel != null && m_eventAggregator != null)
            {
                if (selectedFileViewModel.Parent != null)
                {
                    m_eventAggregator.GetEvent<SetExpandDirectoryEvent>().Publish(new KeyValuePair<int, bool>(selectedFileViewModel.FileData.ParentHashCode, true));
                }
                m_eventAggregator.GetEvent<SetSelectedDirectoryEvent>().Publish(new KeyValuePair<int, bool>(selectedFileViewModel.FileData.GetHashCode(), true));
            }
        }

        /// <summary>
        /// Both subscriptions deliver on the UI thread and hold a strong reference. Their handlers
        /// can therefore set bound properties directly, and UnsubscribeEventAggregator must remove
        /// them.
        /// </summary>
        private void InitializeEventAggregator()
        {
            if (m_eventAggregator != null)
            {
                m_selectedDirectoryChangedToken = m_eventAggregator.GetEvent<SelectedDirectoryChangedEvent>().Subscribe(n =>
                    {
                        // Keeps SelectedDirectory in step with the tree's selection;
                        // DoCopyDeleteFile reads it to remember where to return.
                        SelectedDirectory = n.Value;
                    }, ThreadOption.UIThread, true);

                m_UploadPostRunPendingFileStatusEventToken = m_eventAggregator.GetEvent<UploadPostRunFileToDatabaseStatusChangedEvent>().Subscribe(n =>
                {
                    // Messages whose Item7 is false are ignored. Item4 true takes the success path
                    // that follows; anything else falls through to the failure path.
                    if (n.Value.Item7 == false)
                        return;

                    //Silently delete copy of Post Run file and the file in the instrument (depends on if file was copied from instrument or picked from file system.)
                    if (n.Value.Item4 == true)
                    {
                        // Item6 decides whether the instrument is also told, through Item2 and
                        // Item3, to delete its pending file.
                        if (n.Value.Item6 == true)
                        {
                            m_instrumentSocket.NotifyDeletePostRunPendingFile(n.Value.Item2, n.Value.Item3, true);
                        }
                        // The local copy at Item1.FullPath is removed whether or not the
                        // instrument was notified.
                        if (File.Exists(n.Value.Item1.FullPath))
                        {
                            File.Delete(n.Value.Item1.FullPath);
                        }
                        // False keeps the refresh from republishing root selection.
                        Refresh(false);
                        return;
                    }

                    // On the failure path the local copy is still deleted and the refresh progress
                    // state is cleared. The message names Item1.Filename and the detail in Item5.
                    if (File.Exists(n.Value.Item1.FullPath))
                    {
                        File.Delete(n.Value.Item1.FullPath);
                    }
                    ShowProgressBar = false;
                    m_InProgressRefreshing = false;
                    string errorMessage = string.Format(LocalizationManager.GetLocalizedString("CFR_PostRunPendingFileTransfer_Failed"), n.Value.Item1.Filename, n.Value.Item5);
                    ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    return; 
                }, ThreadOption.UIThread, true, n => true);
            }
        }

        /// <summary>
        /// Each token is nulled after removal, so a second call does nothing.
        /// </summary>
        private void UnsubscribeEventAggregator()
        {
            if (m_eventAggregator != null)
            {
                if (m_selectedDirectoryChangedToken != null)
                {
                    m_eventAggregator.GetEvent<SelectedDirectoryChangedEvent>().Unsubscribe(m_selectedDirectoryChangedToken);
                    m_selectedDirectoryChangedToken = null;
                }
                if (m_UploadPostRunPendingFileStatusEventToken != null)
                {
                    m_eventAggregator.GetEvent<UploadPostRunFileToDatabaseStatusChangedEvent>().Unsubscribe(m_UploadPostRunPendingFileStatusEventToken);
                    m_UploadPostRunPendingFileStatusEventToken = null;
                }
            }
        }

        /// <summary>
        /// RefreshCommand resets the selection to the root, and the copy commands receive the
        /// clicked FileViewModel as their parameter. Of the commands given a CanExecute predicate,
        /// SendTemplateCommand is the only one that can return false, which happens when the
        /// instrument reports low disk space.
        /// </summary>
        private void InitializeCommands()
        {
            RefreshCommand = new RelayCommand(n => { Refresh(true); });
            CopyDeleteCommand = new RelayCommand(n => { CopyDeleteFile(n as FileViewModel); }, n => { return true; });
            CopyCommand = new RelayCommand(n => { CopyFile(n as FileViewModel); }, n => { return true; });
            ChangeDefaultCopyLocationCommand = new RelayCommand(n =>
                            {
                                ChangeDefaultCopyLocation();
                            }, n =>
                            {
                                return true;
                            });
            SendTemplateCommand = new RelayCommand(n =>
                {
                    SendTemplate();
                }, n =>
                {
                    // Equivalent to !m_isLowDiskSpace.
                    return (m_isLowDiskSpace == false ? true : false);
                });
        }

        /// <summary>
        /// Lets the user pick one file and uploads it only when its extension, compared in lower
        /// case, equals StorageData.TEMPLATE_EXT. Any other choice shows an unrecognized-type
        /// message. Cancelling the dialog does nothing.
        /// </summary>
        private void SendTemplate()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = false;
            dlg.Filter = StorageData.s_fileDialogTemplateFilter;
            dlg.DefaultExt = StorageData.TEMPLATE_EXT;
            if (dlg.ShowDialog() == true)
            {
                String path = dlg.FileName;
                if (Path.GetExtension(path).ToLower() == StorageData.TEMPLATE_EXT)
                {
                    // SafeFileName is the chosen file's name without its folder, used as the file
                    // name sent to the instrument.
                    UploadTemplateFile(dlg.FileName, dlg.SafeFileName);
                    return;
                }
                //show message: please select a valid template file
                ShowMessageBox(LocalizationManager.Title, LocalizationManager.GetLocalizedString("FileTypeNotRecognized"), MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);         
            }
        }

        /// <summary>
        /// The progress flags are set through the dispatcher, which runs the action at once when
        /// already on the UI thread. The worker is created on first use and then reused. The flag
        /// is boxed into RunWorkerAsync and unboxed in RefreshWorker_DoWork. The guard and progress
        /// bar are cleared in RefreshWorker_RunWorkerCompleted or by a disconnect.
        /// </summary>
        private void Refresh(bool isSetRootSelected)
        {
            if (m_InProgressRefreshing)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgressBarText = LocalizationManager.GetLocalizedString("FileExplorerRefreshing");
                ShowProgressBar = true;
                m_InProgressRefreshing = true;

            }));
            if (m_refreshWorker == null)
            {
                // Cancellation is enabled so a disconnect handler can call CancelAsync on it.
                m_refreshWorker = new BackgroundWorker()
                {
                    WorkerSupportsCancellation = true
                };
                m_refreshWorker.DoWork += RefreshWorker_DoWork;
                m_refreshWorker.RunWorkerCompleted += RefreshWorker_RunWorkerCompleted;
            }
            // The IsBusy check avoids the InvalidOperationException that RunWorkerAsync throws on
            // a busy worker.
            if (!m_refreshWorker.IsBusy)
            {
                m_refreshWorker.RunWorkerAsync(isSetRootSelected);
            }
        }

        /// <summary>
        /// Same navigation as the public overload, but driven by SelectedFile.
        /// </summary>
        private void OpenSubDirectory()
        {
            if (m_selectedFile != null && m_eventAggregator != null)
            {
                if (m_selectedFile.Parent != null)
                {
                    m_eventAggregator.GetEvent<SetExpandDirectoryEvent>().Publish(new KeyValuePair<int, bool>(m_selectedFile.FileData.ParentHashCode, true));
                }
                m_eventAggregator.GetEvent<SetSelectedDirectoryEvent>().Publish(new KeyValuePair<int, bool>(m_selectedFile.FileData.GetHashCode(), true));
            }
        }

        /// <summary>
        /// The delegate is given the current location. A null or empty answer is treated as a
        /// cancel and keeps the old location.
        /// </summary>
        private void ChangeDefaultCopyLocation()
        {
            string newFolder = OpenDefaultCopyLocationFunction(DefaultCopyLocation);

            if (!String.IsNullOrEmpty(newFolder))
            {
                DefaultCopyLocation = newFolder;
            }
        }

        private void CopyDeleteFile(FileViewModel selectedFile)
        {
            DoCopyDeleteFile(selectedFile, true);
        }

        private void CopyFile(FileViewModel selectedFile)
        {
            DoCopyDeleteFile(selectedFile, false);
        }

        /// <summary>
        /// Prepares a copy, or copy-and-delete, of one instrument file and hands it to a background
        /// worker. CopyDeleteWorker_DoWork performs the transfer, and
        /// CopyDeleteWorker_RunWorkerCompleted refreshes or reports the error. The current
        /// directory and file name are remembered first, so the later refresh can reselect the
        /// directory and the error can name the file.
        /// </summary>
        private void DoCopyDeleteFile(FileViewModel selectedFile, bool deleteAfterCopy)
        {
            m_previousSelectedDirectory = SelectedDirectory;
            string selectedFileName = selectedFile.FullName;
            // Starts as the instrument file name; the socket call may change it through its ref
            // parameter.
            string destinationFileName = selectedFileName;
            m_selectedFileName = selectedFileName;
            string destination = DefaultCopyLocation;

            // Set up a unique temp folder when copy file in compliance mode
            if (ApplicationConfigurations.InComplianceMode)
            {
                // use process id as the folder name to ensure there is only one folder in Temp folder
                string pId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();                
                // Redirects DefaultCopyLocation itself to a folder per process: process 4321 gives
                // a folder ending in "TempFiles\4321\". The setter adds the trailing backslash
                // that CopyDeleteWorker_DoWork relies on when it appends the file name.
                DefaultCopyLocation = string.Format("{0}Agilent AriaMx\\TempFiles\\{1}", Path.GetTempPath(), pId);
                destination = DefaultCopyLocation;
            }
            else    // Show save as dialog for non-compliance mode to validate file overwrite.
            {
                // Show error message if cannot overwrite file
                string destinationFilePath = Path.Combine(DefaultCopyLocation, selectedFile.FullName);
                // Only non-compliance copies check for an existing local file. OK overwrites it,
                // Cancel aborts before any progress is shown.
                if (File.Exists(destinationFilePath))
                {
                    var message = string.Format(LocalizationManager.GetLocalizedString("FileExplorer_FileExists"), selectedFile.FullName, destinationFilePath);
                    var messageResult = ShowMessageBox(message, LocalizationManager.GetLocalizedString("FileExplorer"),
                                                        MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Warning);
                    // OK, or any result other than Cancel, continues with the copy.
                    switch (messageResult)
                    {
                        case MessageBoxCustomResult.OK:
                            break;

                        case MessageBoxCustomResult.Cancel:
                            return;
                    }
                }
            }

            // Update the progress panel
            if (deleteAfterCopy)
            {
                ProgressBarText = LocalizationManager.GetLocalizedString("CopyAndDelete");
            }
            else
            {
                ProgressBarText = LocalizationManager.GetLocalizedString("Copying");
            }
            // Shown before the worker starts. Through the ShowProgressBar setter this also
            // disables the window's close button.
            ShowProgressBar = true;

            // Setup a background worker to do the copy and/or delete
            if (m_copyDeleteWorker == null)
            {
                // Created once and reused, and without cancellation support, unlike the refresh
                // worker.
                m_copyDeleteWorker = new BackgroundWorker();
                m_copyDeleteWorker.DoWork += CopyDeleteWorker_DoWork;
                m_copyDeleteWorker.RunWorkerCompleted += CopyDeleteWorker_RunWorkerCompleted;
            }

            // Execute the background worker
            if (!m_copyDeleteWorker.IsBusy)
            {
                // The tuple order (file, folder, file name, delete flag) must match the unpacking
                // in CopyDeleteWorker_DoWork.
                m_copyDeleteWorker.RunWorkerAsync(Tuple.Create(selectedFile, destination, destinationFileName, deleteAfterCopy));
            }

        }

        /// <summary>
        /// Runs on the refresh worker thread. It returns true only when the fetch succeeded and
        /// produced at least one entry. In that case it reruns the active search with the saved
        /// keyword, or otherwise rebuilds the tree. A failed or empty fetch leaves RootDirectory as
        /// it was.
        /// </summary>
        private bool PopulateFileExplorer(bool isSetRootSelected)
        {
            // The files are fetched into a new list, which replaces the old one only once it is
            // complete, so anyone still reading the old list is not disturbed.
            List<FileData> fileList;
            bool fetched = GetFilesFromInstrument(out fileList);
            // Replaced even when the fetch fails, so later searches run over whatever list the
            // failed call returned.
            m_instrumentFileList = fileList;
            if (fetched)
            {
                if (m_instrumentFileList != null && m_instrumentFileList.Count > 0)
                {
                    if (IsShowSearchResult)
                    {
                        SearchFiles(m_searchKeyWord);
                    }
                    else
                    {
                        ConstructRootDirectory(m_instrumentFileList, isSetRootSelected);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a one-element root array from the first entry of the list, after cleaning up the
        /// previous root. Selection is then driven by aggregator events. The root is selected when
        /// isSetRootSelected is true; otherwise the directory remembered by DoCopyDeleteFile is
        /// published once and forgotten. A null or empty list changes nothing.
        /// </summary>
        private void ConstructRootDirectory(List<FileData> instrumentFileList, bool isSetRootSelected)
        {
            if (instrumentFileList != null && instrumentFileList.Count > 0)
            {
                if (RootDirectory != null)
                {
                    RootDirectory[0].CleanUp();
                    RootDirectory[0] = null;
                    RootDirectory = null;
                }

                RootDirectory = new DirectoryViewModel[]
                {
                    new DirectoryViewModel(instrumentFileList[0], null)
                    {
                        // The new root is created selected and expanded, so it shows opened even
                        // when no selection event is published.
                        IsSelected = true,
                        IsExpanded = true
                    }
                };

                if (m_eventAggregator != null)
                {
                    if (isSetRootSelected)
                    {
                        m_eventAggregator.GetEvent<SetSelectedDirectoryEvent>().Publish(new KeyValuePair<int, bool>(RootDirectory[0].FileData.GetHashCode(), true));
                    }
                    else
                    {
                        if (m_previousSelectedDirectory != null)
                        {
                            m_eventAggregator.GetEvent<SetSelectedDirectoryEvent>().Publish(new KeyValuePair<int, bool>(m_previousSelectedDirectory.FileData.GetHashCode(), true));
                            m_previousSelectedDirectory = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each match in a FileViewModel, passing null as the second argument. The list is
        /// assigned in one step, so a single change notification is raised.
        /// </summary>
        private void ConstructSearchResultList(List<FileData> searchResultList)
        {
            List<FileViewModel> resultList = new List<FileViewModel>();
            foreach (FileData item in searchResultList)
            {
                resultList.Add(new FileViewModel(item, null));
            }
            SearchResultFileList = resultList;
        }

        /// <summary>
        /// Runs on the worker thread and returns an empty list when there is no socket, in which
        /// case it reports false without any message. A status other than Yes is shown through the
        /// dispatcher and reported as false.
        /// </summary>
        private bool GetFilesFromInstrument(out List<FileData> instrumentFileList)
        {
            instrumentFileList = new List<FileData>();
            if (m_instrumentSocket != null)
            {
                var status = m_instrumentSocket.GetInstrumentExperimentAndTemplateFiles(m_instrumentIPAddress, out instrumentFileList);
                if (status != InstrumentState.Yes)
                {
                    string errorMessage = GetInstrumentErrorMessage(status, FileExplorerActionType.DownloadFileList, string.Empty);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                        MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    }));
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from a base message chosen by action: upload wording for UploadFile, retrieve
        /// wording for every other action, both naming the instrument. ImportCurruptExperiment with
        /// state No gets its own message. After that, listed states return specific messages, and
        /// unlisted states fall back to the base. Example: FTPFileError with DownloadFileList is
        /// unlisted, so it yields the retrieve wording with the instrument name.
        /// </summary>
        private string GetInstrumentErrorMessage(InstrumentState instrumentState, FileExplorerActionType actionType, string selectedFileName)
        {
            string errorMessage = actionType == FileExplorerActionType.UploadFile ? string.Format(LocalizationManager.GetLocalizedString("ErrorUploadTemplateFile"), m_instrumentName) :
                                                                                    string.Format(LocalizationManager.GetLocalizedString("ErrorRetrieveExperimentFile"), m_instrumentName);
            if (actionType == FileExplorerActionType.ImportCurruptExperiment)
            {
                switch (instrumentState)
                {
                    case InstrumentState.No:
                        errorMessage = string.Format(LocalizationManager.GetLocalizedString("FileExplorer_ImportCorruptedExperimentFile"), selectedFileName);
                        return errorMessage;
                }
            }

            switch (instrumentState)
            {
                case InstrumentState.DownloadFileNotExists:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_FileDoesNotExists"), selectedFileName, m_instrumentName);

                case InstrumentState.CopyDeleteFileFail:
                    return string.Format(LocalizationManager.GetLocalizedString("UnableCopyDeleteFile"), selectedFileName, m_instrumentName);

                case InstrumentState.FailedToDeleteFile:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_FailedToDeleteFile"), selectedFileName, m_instrumentName);                

                case InstrumentState.FTPFileOpened:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_Opened"), selectedFileName, m_instrumentName);                    

                case InstrumentState.FileBusy:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_Running"), selectedFileName, m_instrumentName);                    

                case InstrumentState.FTPFileSavingInProgress:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_SavingInProgress"), selectedFileName, m_instrumentName);

                case InstrumentState.FTPEnableError:
                    // This state and TimedOut wrap the base message rather than naming the file.
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_FTPEnableError"), errorMessage);

                case InstrumentState.TimedOut:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_TimedOut"), errorMessage);

                case InstrumentState.FTPConnectionFail:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_LostConnection"), m_instrumentName);

                case InstrumentState.FTPTransferFileLocking:         
                    return string.Format(LocalizationManager.GetLocalizedString("FileCannotBeSavedMessage"), selectedFileName);

                case InstrumentState.Running_Diagnostic:
                    return string.Format(LocalizationManager.GetLocalizedString("FileExplorer_Diagnostic"), m_instrumentName);

                case InstrumentState.FolderBackupFailed:
                    return LocalizationManager.GetLocalizedString("CannotAccessSelectedFolder");

                case InstrumentState.FTPDeleteTemplateFileFail:
                    // Names the local path the file would take in the copy location.
                    return string.Format(LocalizationManager.GetLocalizedString("CannotReplaceTheExistingFile"), Path.Combine(DefaultCopyLocation, selectedFileName));

                default:
                    break;
            }

            return errorMessage;
        }

        /// <summary>
        /// Recursive helper for SearchFiles. A file yields itself when its name contains the
        /// keyword, ignoring case. A folder first collects its direct child files that match, then
        /// recurses into each child folder and appends those matches, so results come out
        /// depth-first in child order. Example: folder A holds files "x1" and "y" and folder B,
        /// which holds "x2"; keyword "x" gives [x1, x2]. Folder names are never matched.
        /// </summary>
        private bool IsFileDataContainsKeyWord(FileData fileData, string keyword, out List<FileData> newFileDataList)
        {
            bool addItems = false;
            newFileDataList = new List<FileData>();
            if (fileData.IsFile)
            {
                if (fileData.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    newFileDataList.Add(fileData);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Holds the folder's direct child files whose names match, not subfolders.
                List<FileData> subFolders = fileData.SubFiles.Where(n => n.IsFile && n.Name.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                if (subFolders.Count > 0)
                {
                    addItems = true;
                    foreach (FileData item in subFolders)
                    {
                        newFileDataList.Add(item);
                    }
                }

                // Holds the child folders, each searched by a recursive call.
                var files = fileData.SubFiles.Where(n => n.IsFile == false).ToList();
                if (files.Count > 0)
                {
                    foreach (FileData file in files)
                    {
                        List<FileData> newNewFileDataList = new List<FileData>();
                        if (IsFileDataContainsKeyWord(file, keyword, out newNewFileDataList))
                        {
                            addItems = true;
                            foreach (FileData item in newNewFileDataList)
                            {
                                newFileDataList.Add(item);
                            }
                        }
                    }
                }
                // True when any file at any depth below this folder matched; a folder with no
                // matches anywhere beneath returns false.
                return addItems;
            }
        }

        /// <summary>
        /// Runs after every refresh, including failed or cancelled ones. It releases the guard and
        /// the progress bar, which re-enables closing and lets the next Refresh start.
        /// </summary>
        private void RefreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_InProgressRefreshing = false;
            ShowProgressBar = false;
        }

        private void RefreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The bool comes from RunWorkerAsync in Refresh.
            PopulateFileExplorer((bool)e.Argument);
        }

        /// <summary>
        /// e.Result carries the status set by CopyDeleteWorker_DoWork. On Yes the progress stays up
        /// and Refresh(false) takes over, ending in re-selection of the directory remembered before
        /// the copy. On any other status the progress is hidden, and the error uses the download
        /// wording with the remembered file name.
        /// </summary>
        private void CopyDeleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            InstrumentState status = (InstrumentState)e.Result;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (status == InstrumentState.Yes)
                {
                    Refresh(false);
                }
                else
                {
                    ShowProgressBar = false;
                    string errorMessage = GetInstrumentErrorMessage(status, FileExplorerActionType.DownloadFile, m_selectedFileName);
                    ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                }
            }));
        }

        /// <summary>
        /// This does the actual copy and/or delete to/from the instrument.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">     
        /// e.Argument is Tuple.Create(FileViewModel, destination, destinationFileName, deleteAfterCopy) 
        /// </param>
        private void CopyDeleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the copy worker thread. The socket copies the instrument file into the
            // destination folder and may report a changed local name through destinationFileName.
            // In compliance mode the copy is then unpacked to read its PrimedBy value, and an
            // import is published carrying the original delete flag.
            if (m_instrumentSocket != null)
            {
                var args = e.Argument as Tuple<FileViewModel, string, string, bool>;
                var selectedFileObject = args.Item1;
                var deleteFromInstrument = args.Item4;
                string destination = args.Item2;
                string destinationFileName = args.Item3;
                var sourceName = selectedFileObject.FullName;

                // Never delete the source file during the copy when in compliance mode
                var deleteVerifiedInstrumentSourceFile = ApplicationConfigurations.InComplianceMode ? false : deleteFromInstrument;
                InstrumentState status = m_instrumentSocket.CopyDeleteFile(m_instrumentIPAddress, selectedFileObject.FullPath, destination,
                                                                           sourceName, ref destinationFileName, deleteVerifiedInstrumentSourceFile);
                // Set before the import steps, so the completion handler sees the socket status
                // unless those steps replace it with No.
                e.Result = status;

                // The instrument has copied the experiment to the PC, now we have to import it if we are in compliance mode.
                if (status == InstrumentState.Yes && ApplicationConfigurations.InComplianceMode)
                {
                    var experimentName = Path.GetFileNameWithoutExtension(destinationFileName);
                    // DefaultCopyLocation was redirected to the temp folder by DoCopyDeleteFile
                    // and ends in a backslash, so this is the full local path of the copy.
                    var filePath = string.Format("{0}{1}", DefaultCopyLocation, destinationFileName);
                    var primedBy = string.Empty;
                    // Get the converted old experiment files folder
                    string convertedFolder;
                    XDocument storageDocument;
                    try
                    {
                        // Convert the experiment, then load its experiment xml document
                        convertedFolder = m_storageManager.GetExtractedTemplateFileFolder(filePath);
                        storageDocument = XDocument.Load(Path.Combine(convertedFolder, "experimentinfo.xml"));
                        var nodes = from element in storageDocument.Descendants("PrimedBy") select element;
                        primedBy = nodes.First<XElement>().Value;
                        // The extracted folder is deleted only on the success path; an exception
                        // before this line leaves it in place.
                        Directory.Delete(convertedFolder, true);
                    }
                    catch
                    {
                        e.Result = InstrumentState.No;
                        return;
                    }

                    // Now "import" the document
                    var experimentFileInfo = new ComplianceExperimentInfo
                    {
                        FullPath = String.Format("{0}{1}", DefaultCopyLocation, destinationFileName),
                        ExperimentName = experimentName,
                        Filename = sourceName,
                        Date = DateTime.Now,
                        DatabaseUserName = primedBy
                    };

                    // The instrument path and the source name are joined directly, with no
                    // separator inserted.
                    var sourceFilePath = string.Format("{0}{1}", selectedFileObject.FullPath, sourceName);
                    // Keyed by the currently selected experiment. The delete flag and the final
                    // true travel in the tuple to the handler of the import event.
                    this.m_eventAggregator.GetEvent<ImportExperimentInBackgroundEvent>().Publish(
                        new KeyValuePair<string, Tuple<ExperimentFileInfo, string, string, bool, bool>>(
                            m_experimentService.SelectedExperimentKey,
                            Tuple.Create((ExperimentFileInfo)experimentFileInfo, m_instrumentIPAddress, sourceFilePath, deleteFromInstrument, true)));
                }
            }
        }

        /// <summary>
        /// The low disk flag is taken only from statuses for this instrument's address, which
        /// enables or disables sending templates. The diagnostic check has no address filter: any
        /// status with a diagnostic type other than None shows an error and closes the dialog on
        /// the UI thread.
        /// </summary>
        private void InstrumentSocket_EquipmentStatusChanged(object sender, EquipmentStatusEventArgs e)
        {
            if (e.EquipmentStatus.ServerIPAddress == m_instrumentIPAddress)
            {
                m_isLowDiskSpace = e.EquipmentStatus.LowDiskSpace;
            }
            if (e.EquipmentStatus.DiagnosticType != InstrumentDiagnosticType.None)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    string errorMessage = GetInstrumentErrorMessage(InstrumentState.FTPFileError, FileExplorerActionType.DownloadFileList, "");
                    ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    CloseDialog();
                }));
            }
        }

        /// <summary>
        /// Handles only a disconnect of this instrument while a refresh runs; a drop while idle or
        /// during a copy is not handled here. The refresh worker is asked to cancel. Then, on the
        /// UI thread, the socket handlers are detached so later events are ignored, the progress
        /// state is cleared, an error is shown and the dialog closes.
        /// </summary>
        private void InstrumentSocket_ConnectStatusChanged(object sender, ConnectStatusEventArgs e)
        {
            if (!e.Connected && e.ServerIPAddress == m_instrumentIPAddress && m_InProgressRefreshing)
            {
                m_refreshWorker.CancelAsync();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    m_instrumentSocket.ConnectStatusChanged -= InstrumentSocket_ConnectStatusChanged;
                    m_instrumentSocket.EquipmentStatusChanged -= InstrumentSocket_EquipmentStatusChanged;
                    ShowProgressBar = false;
                    m_InProgressRefreshing = false;
                    string errorMessage = GetInstrumentErrorMessage(InstrumentState.FTPFileError, FileExplorerActionType.DownloadFileList, "");
                    ShowMessageBox(errorMessage, LocalizationManager.GetLocalizedString("FileExplorer"),
                                    MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
                    CloseDialog();
                }));
            }
        }
        /// <summary>
        /// Worker handlers are detached and the worker references dropped, so a worker still
        /// running no longer reports back here. Socket handlers and aggregator subscriptions are
        /// removed, and the root view model is cleaned up. The socket is dereferenced without a
        /// check, so Initialize must have run first.
        /// </summary>
        public void CleanUp()
        {
            if (m_refreshWorker != null)
            {
                m_refreshWorker.DoWork -= RefreshWorker_DoWork;
                m_refreshWorker.RunWorkerCompleted -= RefreshWorker_RunWorkerCompleted;
                m_refreshWorker = null;
            }
            if (m_copyDeleteWorker != null)
            {
                m_copyDeleteWorker.DoWork -= CopyDeleteWorker_DoWork;
                m_copyDeleteWorker.RunWorkerCompleted -= CopyDeleteWorker_RunWorkerCompleted;
                m_copyDeleteWorker = null;
            }

            m_instrumentSocket.ConnectStatusChanged -= InstrumentSocket_ConnectStatusChanged;
            m_instrumentSocket.EquipmentStatusChanged -= InstrumentSocket_EquipmentStatusChanged;
            UnsubscribeEventAggregator();
            if (RootDirectory != null)
            {
                RootDirectory[0].CleanUp();
                RootDirectory[0] = null;
                RootDirectory = null;
            }
        }
    }
}
