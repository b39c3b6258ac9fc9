/*
 * Lists instruments and, through callbacks it hands to its view model, opens child dialogs for
 * adding an instrument, logging in, choosing a discovery port, showing instrument information and
 * browsing files. The two slower child dialogs are initialized on BackgroundWorker threads while a
 * progress bar is shown, and are then shown modally from the worker's completion handler on the UI
 * thread. An accepted close is cancelled and replaced by a shutdown worker that queues saving,
 * disconnecting and unsubscribing onto the UI dispatcher, then hides the window. Each time the
 * window becomes visible, a worker subscribes to instrument events, reconnects and runs discovery.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.CommonControls;
using System.ComponentModel;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Localization;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using Agilent.AriaMx.Infrastructure;
using System.Windows.Threading;
using Agilent.AriaMx.Communication;
using System.Windows.Interop;
namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Interaction logic for InstrumentExplorerView.xaml
    /// </summary>
    [Export(typeof(IInstrumentExplorerDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class InstrumentExplorerView : Window, ICleanable, IInstrumentExplorerDialog
    {
        #region Fields
        /// <summary>
        /// Shared by CloseDialog and Window_Closing; both attach its handlers just before starting
        /// it, and the completion handler detaches them so a later close does not run the shutdown
        /// steps twice.
        /// </summary>
        private BackgroundWorker m_shutdownWorker = new BackgroundWorker();
        /// <summary>
        /// Written by the worker DoWork handlers on a background thread and read by
        /// InstrumentInformationWorker_RunWorkerCompleted to decide whether the information dialog
        /// is shown or discarded.
        /// </summary>
        private bool m_initSuccess;
        private FileExplorerView m_fileExplorerView;
        private FileExplorerViewModel m_fileExplorerViewModel;
        private InstrumentInformationView m_instrumentInformationView;
        private InstrumentInformationViewModel m_instrumentInformationViewModel;
        private InstrumentExplorerViewModel m_instrumentExplorerViewModel;
        /// <summary>
        /// Set while the information dialog is open modally, so a second completion cannot show it
        /// again in the middle of that call.
        /// </summary>
        private bool m_dialogShowing = false;
        private ISocketService m_socketService;
        /// <summary>
        /// Both workers are created lazily when their dialog is opened and set back to null in
        /// their completion handler, so each opening gets a new worker with freshly attached
        /// handlers.
        /// </summary>
        private BackgroundWorker m_instrumentInformationWorker;
        private BackgroundWorker m_fileExplorerWorker;
        /// <summary>
        /// Reused on every show; its DoWork handler is attached when the window becomes visible and
        /// detached as the first step of the work.
        /// </summary>
        private BackgroundWorker m_visibleChangedWorker = new BackgroundWorker();
        #endregion


        #region Constructors
        public InstrumentExplorerView()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Marshals onto the application dispatcher with a synchronous Invoke so the view model can
        /// call it from worker threads; the native handle is looked up on each call.
        /// </summary>
        public void EnableCloseWindowButton(bool enabled)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                Win32API.EnableCloseWindowButton(hWnd, enabled);
            }));
        }
        /// <summary>
        /// Supplied by MEF import; the setter also makes the view model the DataContext and gives
        /// it delegates into this window. Setting null, as CleanUp does, clears the DataContext and
        /// leaves the old view model's delegates in place.
        /// </summary>
        [Import]
        public InstrumentExplorerViewModel ViewModel
        {
            get { return m_instrumentExplorerViewModel; }
            set
            {
                m_instrumentExplorerViewModel = value;
                DataContext = value;
                if (value != null)
                {
                    value.ShowMessageBox = ShowMessageDialog;
                    value.CloseDialog = CloseDialog;
                    value.EnableWindowCloseButton = EnableCloseWindowButton;
                    value.OpenAddInstrumentDialog = OpenAddInstrumentDialog;
                    value.OpenInstrumentInformationDialog = OpenInstrumentInformationDialog;
                    value.OpenUserLoginDialog = OpenUserLoginDialog;
                    value.OpenFileExplorerDialog = OpenFileExplorerDialog;
                    value.OpenDiscoveryPortDialog = OpenDiscoveryPortDialog;
                }
            }
        }

        public InstrumentExplorerMode Mode
        {
            get { return ViewModel.InstrumentExplorerMode; }
            set { ViewModel.InstrumentExplorerMode = value; }
        }

        /// <summary>
        /// Each Selected* property reads the instrument chosen in RunTest mode and returns an empty
        /// string while none has been chosen.
        /// </summary>
        public string SelectedInstrumentIPAddress
        {
            get
            {
                if(ViewModel.RunTestInstrumentData == null)
                {
                    return string.Empty;
                }

                return ViewModel.RunTestInstrumentData.IPAddress;
            }
        }

        public string SelectedInstrumentName
        {
            get 
            {
                if (ViewModel.RunTestInstrumentData == null)
                {
                    return string.Empty;
                }

                return ViewModel.RunTestInstrumentData.Name; 
            }
        }

        public string SelectedInstrumentSerialNumber
        {
            get 
            {
                if (ViewModel.RunTestInstrumentData == null)
                {
                    return string.Empty;
                }

                return ViewModel.RunTestInstrumentData.SerialNumber; 
            }
        }

        public string SelectedInstrumentPortNumber
        {
            get
            {
                if (ViewModel.RunTestInstrumentData == null)
                {
                    return string.Empty;
                }

                return ViewModel.RunTestInstrumentData.PortNumber;
            }
        }

        /// <summary>
        /// The add dialog is modal and is cleaned up as soon as it closes, so nothing from it
        /// outlives this call.
        /// </summary>
        private void OpenAddInstrumentDialog()
        {
            AddInstrumentView view = new AddInstrumentView();

            view.ViewModel.Initialize(ViewModel.InstrumentSocketService, ViewModel.InstrumentList, ViewModel.Key);
            view.Owner = this;
            view.ShowDialog();
            view.CleanUp();
            view = null;
        }

        /// <summary>
        /// Shows a progress bar, creates the information view on the UI thread, then runs the view
        /// model's Initialize on a worker; InstrumentInformationWorker_RunWorkerCompleted decides
        /// whether to show the view.
        /// </summary>
        private void OpenInstrumentInformationDialog()
        {
            m_initSuccess = false;

            ViewModel.UpdateProgressBar(true, LocalizationManager.GetLocalizedString("OpeningInstrumentInformation"));

            m_instrumentInformationView = new InstrumentInformationView();
            m_instrumentInformationView.Owner = this;
            m_instrumentInformationViewModel = m_instrumentInformationView.ViewModel;

            if (m_instrumentInformationWorker == null)
            {
                m_instrumentInformationWorker = new BackgroundWorker();
                m_instrumentInformationWorker.DoWork += InstrumentInformationWorker_DoWork;
                m_instrumentInformationWorker.RunWorkerCompleted += InstrumentInformationWorker_RunWorkerCompleted;

            }
            if (!m_instrumentInformationWorker.IsBusy)
            {
                // The selected instrument is captured here on the UI thread and passed as the
                // worker argument.
                m_instrumentInformationWorker.RunWorkerAsync(ViewModel.SelectedInstrumentData);
            }
        }

        /// <summary>
        /// Like the information dialog, but the IP address and low-disk flag are read here on the
        /// UI thread and passed as a tuple, so the worker does not read them from the view model.
        /// </summary>
        private void OpenFileExplorerDialog()
        {
            m_initSuccess = false;
            ViewModel.UpdateProgressBar(true, LocalizationManager.GetLocalizedString("OpeningFileExplorer"));

            m_fileExplorerView = new FileExplorerView();
            m_fileExplorerViewModel = m_fileExplorerView.ViewModel;
            m_socketService = ViewModel.InstrumentSocketService;
            string instrumentIPAddress = ViewModel.SelectedInstrumentData.IPAddress;

            if (m_fileExplorerWorker == null)
            {
                m_fileExplorerWorker = new BackgroundWorker();
                m_fileExplorerWorker.DoWork += FileExplorerWorker_DoWork;
                m_fileExplorerWorker.RunWorkerCompleted += FileExplorerWorker_RunWorkerCompleted;
            }
            if (!m_fileExplorerWorker.IsBusy)
            {
                m_fileExplorerWorker.RunWorkerAsync(new Tuple<string, bool>(instrumentIPAddress,
                                                                            ViewModel.SelectedInstrumentData.IsLowDiskSpace));
            }
        }

        /// <summary>
        /// Returns true only when the login dialog closes with DialogResult true. If its view model
        /// fails to initialize, the window is closed without being shown and false is returned; a
        /// null or false DialogResult also gives false.
        /// </summary>
        private bool OpenUserLoginDialog()
        {
            UserLoginView view = new UserLoginView();
            bool bViewModel = view.ViewModel.Initialize(ViewModel.SelectedInstrumentData.Name,
                ViewModel.SelectedInstrumentData.IPAddress,
                ViewModel.UserLoginMode,
                ViewModel.IsLoggedInUserInfoChanged);
            if (bViewModel == false)
            {
                view.Owner = this;
                view.Close();

                return false;
            }

            view.Owner = this;
            view.ShowDialog();

            bool dialogResult = false;
            if (view.DialogResult.HasValue && view.DialogResult.Value)
            {
                dialogResult = true;
            }

            view = null;

            return dialogResult;
        }

        /// <summary>
        /// A null DialogResult, as when the window is closed without a choice, counts as false.
        /// </summary>
        private bool OpenDiscoveryPortDialog()
        {
            DiscoveryPortView view = new DiscoveryPortView();

            view.Owner = this;
            view.ShowDialog();

            return view.DialogResult.HasValue && view.DialogResult.Value;
        }

        /// <summary>
        /// When the application's main window is itself a MessageDialog, nothing is shown and OK is
        /// returned. Otherwise the box is owned by the main window, not by this window.
        /// </summary>
        public MessageBoxCustomResult ShowMessageDialog(string message, string title, MessageBoxCustomButton button, MessageBoxCustomIcon icon)
        {
            MessageBoxCustom msgBoxCustom = new MessageBoxCustom(message, title, button, icon);

            if (Application.Current.MainWindow is MessageDialog)
            {
                return MessageBoxCustomResult.OK;
            }

            msgBoxCustom.Dialog.Owner = Application.Current.MainWindow;
            msgBoxCustom.ShowDialog();
            return msgBoxCustom.Result.DialogResult;
        }

        public Window GetWindow()
        {
            return this;
        }

        public void DisconnectInstrument(bool includeConnected)
        {
            ViewModel.DisconnectInstrumentConnection(includeConnected);
        }

        /// <summary>
        /// Called by the view model through its CloseDialog delegate; monitoring is turned off
        /// before the same shutdown sequence Window_Closing uses is started.
        /// </summary>
        public void CloseDialog()
        {
            ViewModel.UpdateProgressBar(true, "Closing instrument explorer...");
            ViewModel.IsMonitoring = false;

            m_shutdownWorker.DoWork += ShutdownWorker_DoWork;
            m_shutdownWorker.RunWorkerCompleted += ShutdownWorker_RunWorkerCompleted;
            m_shutdownWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The close is cancelled in every path. It stops if the view model refuses, or if RunTest
        /// mode has no instrument chosen and the user acknowledges the warning. Otherwise the
        /// shutdown worker runs and the help state is restored.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!ViewModel.CanClose())
            {
                e.Cancel = true;
                return;
            }

            if (ViewModel.InstrumentExplorerMode == InstrumentExplorerMode.RunTest)
            {
                if (ViewModel.RunTestInstrumentData == null)
                {
                    MessageBoxCustomResult result =
                       ShowMessageDialog(LocalizationManager.GetLocalizedString("InstrumentNotSelectInstrument"),
                                         LocalizationManager.Title,
                                         MessageBoxCustomButton.OK,
                                         MessageBoxCustomIcon.Warning);
                    if (result == MessageBoxCustomResult.OK)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            ViewModel.UpdateProgressBar(true, LocalizationManager.GetLocalizedString("InstrumentExplorerClosing"));

            // The window is not destroyed here; ShutdownWorker_RunWorkerCompleted hides it once
            // shutdown has run.
            e.Cancel = true;

            m_shutdownWorker.DoWork += ShutdownWorker_DoWork;
            m_shutdownWorker.RunWorkerCompleted += ShutdownWorker_RunWorkerCompleted;
            m_shutdownWorker.RunWorkerAsync();

            //E227 This method restores the previous window state.
            string previousState = HelpProvider.GetPreviousState();
            // An empty saved state falls back to the login page; otherwise the stored name is
            // parsed case-insensitively into a Pages value, and a name that does not match throws.
            if (string.IsNullOrEmpty(previousState))
                HelpProvider.SetState(Pages.LoginPage);
            else
            {
                Pages page = (Pages)Enum.Parse(typeof(Pages), previousState, true);
                HelpProvider.SetState(page);
            }
        }

        private void ShutdownWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker is started without an argument, so the result is null.
            e.Result = e.Argument;

            // When no Application exists, the shutdown steps are skipped and only the completion
            // handler runs.
            if (Application.Current != null)
            {
                // The steps are queued with BeginInvoke to run on the UI thread, since they work
                // on the view model and its observable collections.
                Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                    {
                        ViewModel.SaveConfiguration();
                        ViewModel.DisconnectInstrumentConnection(true);
                        ViewModel.UnsubscribeInstrumentEvents();
                        ViewModel.ClearObservableCollection();

                    }));
            }
        }

        /// <summary>
        /// Detaching the handlers lets the next close attach them again exactly once; a forced full
        /// collection follows before the progress bar is removed and the window is hidden.
        /// </summary>
        private void ShutdownWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_shutdownWorker.DoWork -= ShutdownWorker_DoWork;
            m_shutdownWorker.RunWorkerCompleted -= ShutdownWorker_RunWorkerCompleted;
            GC.Collect(2, GCCollectionMode.Forced);

            ViewModel.UpdateProgressBar(false, LocalizationManager.GetLocalizedString("InstrumentExplorerClosing"));

            Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Rows whose DataContext is not InstrumentData are ignored; the mouse-over flag is kept on
        /// the item data itself.
        /// </summary>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            InstrumentData instrumentData = ((Grid)sender).DataContext as InstrumentData;

            if (instrumentData != null)
            {
                instrumentData.IsMouseOver = true;
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            InstrumentData instrumentData = ((Grid)sender).DataContext as InstrumentData;

            if (instrumentData != null)
            {
                instrumentData.IsMouseOver = false;
            }
        }

        /// <summary>
        /// The file explorer is shown whether or not initialization succeeded. Clearing the worker
        /// makes the next OpenFileExplorerDialog create a new one.
        /// </summary>
        private void FileExplorerWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_fileExplorerWorker.DoWork -= FileExplorerWorker_DoWork;
            m_fileExplorerWorker.RunWorkerCompleted -= FileExplorerWorker_RunWorkerCompleted;

            ViewModel.UpdateProgressBar(false, string.Empty);
            m_fileExplorerWorker = null;

            m_fileExplorerView.Owner = this;
            m_fileExplorerView.ShowDialog();
            m_fileExplorerView.CleanUp();
            m_fileExplorerView = null;
        }

        /// <summary>
        /// Runs on a worker thread and receives the tuple built in OpenFileExplorerDialog: Item1 is
        /// the IP address and Item2 the low-disk flag.
        /// </summary>
        private void FileExplorerWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_initSuccess = false;

            Tuple<string, bool> obj = e.Argument as Tuple<string, bool>;
            m_fileExplorerViewModel.Initialize(obj.Item1, m_socketService, obj.Item2);
        }

        /// <summary>
        /// After CleanUp has cleared ViewModel, the handler only releases the worker. On a failed
        /// initialization the view, which was never shown, is closed and dropped.
        /// </summary>
        private void InstrumentInformationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            m_instrumentInformationWorker.DoWork -= InstrumentInformationWorker_DoWork;
            m_instrumentInformationWorker.RunWorkerCompleted -= InstrumentInformationWorker_RunWorkerCompleted;

            m_instrumentInformationWorker = null;

            if (ViewModel == null)
            {
                return;
            }

            ViewModel.UpdateProgressBar(false, string.Empty);

            if (m_initSuccess)
            {
                if (m_dialogShowing == false)
                {
                    m_dialogShowing = true;
                    m_instrumentInformationView.ShowDialog();
                    m_instrumentInformationView.CleanUp();
                    m_instrumentInformationView = null;
                    m_dialogShowing = false;
                }
            }
            else
            {
                m_instrumentInformationView.Close();
                m_instrumentInformationView = null;
            }

        }
        /// <summary>
        /// Runs on a worker thread; a non-InstrumentData argument reaches Initialize as null.
        /// </summary>
        private void InstrumentInformationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_initSuccess = m_instrumentInformationViewModel.Initialize(e.Argument as InstrumentData);
        }

        /// <summary>
        /// Only the change to visible matters. The close button is disabled at once and can be
        /// enabled again through the view model's EnableWindowCloseButton delegate.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // true means the dialog just appeard
            if (e.NewValue is Boolean)
            {
                Boolean isVisible = (Boolean)e.NewValue;
                if (isVisible == true)
                {
                    EnableCloseWindowButton(false);
                    m_visibleChangedWorker.DoWork += visibleChangedWorker_DoWork;
                    m_visibleChangedWorker.RunWorkerAsync();
                }
            }

        }

        /// <summary>
        /// The handler is detached first, so the next time the window is shown exactly one copy is
        /// attached. Subscribing, reconnecting and discovery then run in that order on a worker
        /// thread.
        /// </summary>
        private void visibleChangedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            m_visibleChangedWorker.DoWork -= visibleChangedWorker_DoWork;

            ViewModel.SubscribeInstrumentEvents();
            ViewModel.ConnectToLastConnectedInstrument();
            ViewModel.MultiDiscover();
        }

        /// <summary>
        /// Setting ViewModel to null through its setter also clears the DataContext.
        /// </summary>
        public void CleanUp()
        {
            ViewModel.CleanUp();
            ViewModel = null;
        }

        #endregion

    }
}
