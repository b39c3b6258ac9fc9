/*
 * Holds the display state of one instrument row for a WPF view: its identity, connection,
 * monitoring and run status, the option message and the file-explorer tooltip. Most setters ignore
 * an equal value and raise PropertyChanged through Prism's NotificationObject, and several also
 * refresh derived properties. The status text is rebuilt by GetInstrumentStatusDescription
 * whenever the status or a user name changes. That method reads the diagnostic type, the CFR flag
 * and both user names at that moment, so those inputs have to be set before the change that
 * triggers the rebuild. InstrumentOptionToShow drives the option text and its visibility, and a
 * send-configuration or monitor request resets it to None.
 */
using System;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Communication;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Several setters store a value without raising PropertyChanged, so bindings to IPAddress,
    /// PortNumber, availability, monitor and primed flags do not refresh on change.
    /// </summary>
    public class InstrumentData : NotificationObject
    {
        private string m_name;
        private string m_serialNumber;
        private string m_IPAdd;
        private string m_portNumber;
        private string m_primedClientUserName;
        private string m_monitoredClientUserName;

        /// <summary>
        /// Cached status text, written only through InstrumentStatusDescription. The constructor
        /// sets the status field directly without building any text, so this stays null until the
        /// first status or user-name change.
        /// </summary>
        private string m_instrumentStatusDesc;
        private bool m_isInstrumentFault;
        private bool m_isMonitorAvailable;
        private bool m_isMonitoring;
        private bool m_isPrimedClient;
        private bool m_isInstrumentAvailable;
        /// <summary>
        /// These two flags are the only inputs of IsHighlightInstrumentData. Their setters raise a
        /// notice for the highlight, not for themselves.
        /// </summary>
        private bool m_isOpenContextMenu;
        private bool m_isMouseOver;
        private bool m_isInstrumentOptionsAccessible;
        private bool m_isEnableInstrument;
        private bool m_isEnableSendConfig;
        private bool m_isEnableMonitorRun;
        private bool m_isEnableOperationalTest;
        private bool m_isEnableInstrumentInformation;
        private bool m_isVisible;
        private bool m_isExperimentInProgress;

        private int m_remainingRunTime;

        /// <summary>
        /// Switching either this flag or m_isRequestingMonitorRun to true resets the shown option
        /// to None.
        /// </summary>
        private bool m_isSendingConfigStatusVisible;
        private bool m_isErrorSendingConfiguration;
        private bool m_isRequestingMonitorRun;
        private string m_errorList;

        /// <summary>
        /// Input of GetInstrumentStatusDescription, together with the diagnostic type, the CFR flag
        /// and the two user names.
        /// </summary>
        private InstrumentStatus m_currentInstrumentStatus;
        private InstrumentStatusSymbol m_currentInstrumentStatusSymbol;

        /// <summary>
        /// Together with m_instrumentOptionText and m_isInstrumentOptionVisible, this forms one
        /// option message. The InstrumentOptionToShow setter updates all three, so changing the
        /// option through that setter keeps them in step.
        /// </summary>
        private InstrumentOptions m_instrumentOptionsToShow;
        private bool m_isEnableInstrumentOption;
        private bool m_isInstrumentOptionVisible;
        private string m_instrumentOptionText;
        /// <summary>
        /// Recomputed from m_pendingFilesCount on every read of FileExplorerTooltips, so this field
        /// serves only as scratch storage for the getter.
        /// </summary>
        private string m_fileExplorerTooltips;

        /// <summary>
        /// Feeds HasPendingFiles and the tooltip. A negative count gives HasPendingFiles false, yet
        /// it still takes the formatted branch of the tooltip getter, because that getter only
        /// tests for zero.
        /// </summary>
        private int m_pendingFilesCount;
        private bool m_isMonitoredAllow;

        private InstrumentDiagnosticType m_instrumentDiagnosticType;
        /// <summary>
        /// Starts true, so a new instrument counts as compatible until it is told otherwise.
        /// </summary>
        private bool m_isCompatible = true;
        private string m_ApplicationVersion;

        /// <summary>
        /// Starts true; the setter stores the value without any check or notice.
        /// </summary>
        private bool m_isRequestIdentification = true;        

        /// <summary>
        /// Assigns fields directly rather than through the setters, so no PropertyChanged is raised
        /// while the object is being built. Among the enable flags, send-config, instrument
        /// information and instrument option start true; the rest are left false.
        /// </summary>
        public InstrumentData()
        {
            m_isVisible = false;
            m_isInstrumentFault = false;
            m_isMonitorAvailable = false;
            m_isMonitoring = false;
            m_isPrimedClient = false;
            m_isInstrumentAvailable = false;
            m_isInstrumentOptionsAccessible = false;
            m_isEnableMonitorRun = false;
            m_isEnableSendConfig = true;
            m_isEnableInstrumentInformation = true;
            m_isExperimentInProgress = false;
            m_isSendingConfigStatusVisible = false;
            m_isOpenContextMenu = false;
            m_isMouseOver = false;
            m_isRequestingMonitorRun = false;
            // Name starts empty rather than null; IsAllowToRemove and IsEnableFileExplorer call
            // Equals on it and would throw if it were set to null.
            m_name = "";
            // Assigning the field skips the status setter, so the description is not built for
            // NotFound here and stays null.
            m_currentInstrumentStatus = InstrumentStatus.NotFound;
            m_errorList = string.Empty;
            m_primedClientUserName = string.Empty;
            m_monitoredClientUserName = string.Empty;
            m_isEnableInstrumentOption = true;
            m_instrumentOptionsToShow = InstrumentOptions.None;
            m_isInstrumentOptionVisible = false;
            m_instrumentOptionText = string.Empty;
            // This property has no change notification, so the status text is not rebuilt when it
            // changes.
            this.IsRunningCFRExperiment = false;

            m_isMonitoredAllow = false;
        }

        /// <summary>
        /// A rename raises a notice only for Name. IsAllowToRemove and IsEnableFileExplorer both
        /// read Name but are not notified by this setter.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                if (m_name == value)
                    return;

                m_name = value;
                RaisePropertyChanged(() => this.Name);
            }
        }

        /// <summary>
        /// For example, going from 0 to 3 turns HasPendingFiles true and switches the tooltip from
        /// the plain text to the formatted pending-files text.
        /// </summary>
        public int PendingFilesCount
        {
            get
            {
                return m_pendingFilesCount;
            }
            set
            {
                if (m_pendingFilesCount == value)
                    return;

                m_pendingFilesCount = value;

                // No notification is raised for PendingFilesCount itself; only the two derived
                // properties are refreshed.
                RaisePropertyChanged(() => this.HasPendingFiles);
                RaisePropertyChanged(() => this.FileExplorerTooltips);
            }
        }

        /// <summary>
        /// Derived from the count and notified by the PendingFilesCount setter. It is true only for
        /// a count above zero.
        /// </summary>
        public bool HasPendingFiles
        {
            get
            {
                return m_pendingFilesCount > 0;
            }
        }

        public string SerialNumber
        {
            get
            {
                return m_serialNumber;
            }
            set
            {
                if (m_serialNumber == value)
                    return;

                m_serialNumber = value;
                RaisePropertyChanged(() => this.SerialNumber);
            }
        }


        /// <summary>
        /// This setter raises no notification, so a bound view keeps showing the old address.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return m_IPAdd;
            }
            set
            {
                if (m_IPAdd == value)
                    return;

                m_IPAdd = value;
            }
        }

        /// <summary>
        /// The port is kept as text with no parsing or range check, and the setter raises no
        /// notice.
        /// </summary>
        public string PortNumber
        {
            get
            {
                return m_portNumber;
            }
            set
            {
                if (m_portNumber == value)
                    return;

                m_portNumber = value;
            }
        }


        public int RunTimeRemaining
        {
            get
            {
                return m_remainingRunTime;
            }
            set
            {
                if (m_remainingRunTime == value)
                    return;

                m_remainingRunTime = value;
                RaisePropertyChanged(() => this.RunTimeRemaining);
            }
        }

        public string ErrorList
        {
            get
            {
                return m_errorList;
            }
            set
            {
                if (m_errorList == value)
                    return;

                m_errorList = value;
                RaisePropertyChanged(() => this.ErrorList);
            }
        }

        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                if (m_isVisible == value)
                    return;

                m_isVisible = value;
                RaisePropertyChanged(() => this.IsVisible);
            }
        }

        public bool IsInstrumentFault
        {
            get
            {
                return m_isInstrumentFault;
            }
            set
            {
                if (m_isInstrumentFault == value)
                    return;

                m_isInstrumentFault = value;
                RaisePropertyChanged(() => this.IsInstrumentFault);
            }
        }

        public bool IsInstrumentAvailable
        {
            get
            {
                return m_isInstrumentAvailable;
            }
            set
            {
                if (m_isInstrumentAvailable == value)
                    return;

                m_isInstrumentAvailable = value;
            }
        }

        public bool IsMonitorAvailable
        {
            get
            {
                return m_isMonitorAvailable;
            }
            set
            {
                if (m_isMonitorAvailable == value)
                    return;

                m_isMonitorAvailable = value;
            }
        }

        public bool IsMonitoredAllow
        {
            get
            {
                return m_isMonitoredAllow;
            }
            set
            {
                if (m_isMonitoredAllow == value)
                    return;

                m_isMonitoredAllow = value;
            }
        }

        public bool IsMonitoring
        {
            get
            {
                return m_isMonitoring;
            }
            set
            {
                if (m_isMonitoring == value)
                    return;

                m_isMonitoring = value;

                RaisePropertyChanged(() => this.IsMonitoring);
                // Removal eligibility depends on IsMonitoring, so it must be refreshed whenever
                // monitoring changes.
                RaisePropertyChanged(() => this.IsAllowToRemove);
            }
        }

        /// <summary>
        /// Removal needs both a name other than "Simulator" and no active monitoring. string.Equals
        /// is ordinal and case-sensitive, so only that exact spelling is protected.
        /// </summary>
        public bool IsAllowToRemove
        {
            get
            {
                //the simulator cannot be removed.
                if (this.Name.Equals("Simulator"))
                    return false;

                return !this.IsMonitoring;
            }
        }

        public bool IsCFRMode
        {
            get
            {
                // This reads global configuration on every get and never raises a change
                // notification.
                return ApplicationConfigurations.InComplianceMode;                
            }
        }

        /// <summary>
        /// The name comparison is exact and case-sensitive, and the result is never announced
        /// through PropertyChanged.
        /// </summary>
        public bool IsEnableFileExplorer
        {
            get
            {
                // The simulator never gets a file explorer, independent of any other state.
                if (this.Name.Equals("Simulator"))
                    return false;

                return true;
            }
        }

        public bool IsPrimedClient
        {
            get
            {
                return m_isPrimedClient;
            }
            set
            {
                if (m_isPrimedClient == value)
                    return;

                m_isPrimedClient = value;
            }
        }

        public bool IsExperimentInProgress
        {
            get
            {
                return m_isExperimentInProgress;
            }
            set
            {
                if (m_isExperimentInProgress == value)
                    return;

                m_isExperimentInProgress = value;
                RaisePropertyChanged(() => this.IsExperimentInProgress);
            }
        }        

        public string PrimedUserName
        {
            get
            {
                return m_primedClientUserName;
            }
            set
            {
                if (m_primedClientUserName == value)
                    return;

                // The field is stored before the rebuild because GetInstrumentStatusDescription
                // reads PrimedUserName. Unlike the status setter, this rebuild runs on the
                // caller's thread without going through the dispatcher.
                m_primedClientUserName = value;
                RaisePropertyChanged(() => this.PrimedUserName);

                // The status text embeds the primed user's name, so it is rebuilt with the current
                // status when the name changes.
                this.InstrumentStatusDescription = GetInstrumentStatusDescription(m_currentInstrumentStatus);
            }
        }

        public string MonitoredUserName
        {
            get
            {
                return m_monitoredClientUserName;
            }
            set
            {
                if (m_monitoredClientUserName == value)
                    return;

                // The field is stored first so that the rebuilt text sees the new name. As with
                // the primed name, the rebuild runs on the calling thread.
                m_monitoredClientUserName = value;
                RaisePropertyChanged(() => this.MonitoredUserName);

                // The monitor status text shows this name before the primed one, so it is rebuilt
                // when the name changes.
                this.InstrumentStatusDescription = GetInstrumentStatusDescription(m_currentInstrumentStatus);
            }
        }

        public InstrumentStatus CurrentInstrumentStatus
        {
            get
            {
                return m_currentInstrumentStatus;
            }
            set
            {
                if (m_currentInstrumentStatus == value)
                    return;

                // The field must be stored before the dispatch, because the lambda reads
                // m_currentInstrumentStatus rather than a captured copy of the value.
                m_currentInstrumentStatus = value;

                // Invoke runs synchronously on the UI thread, so the setter blocks until the text
                // is rebuilt; it assumes Application.Current exists.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.InstrumentStatusDescription = GetInstrumentStatusDescription(m_currentInstrumentStatus);
                    }));

                // The status notice is raised only after the description has been rebuilt, so a
                // listener that reads InstrumentStatusDescription on this notice gets the text for
                // the new status.
                RaisePropertyChanged(() => this.CurrentInstrumentStatus);
            }
        }

        /// <summary>
        /// Nothing in this class derives the symbol from CurrentInstrumentStatus. It has to be set
        /// on its own, alongside the status.
        /// </summary>
        public InstrumentStatusSymbol CurrentInstrumentStatusSymbol
        {
            get
            {
                return m_currentInstrumentStatusSymbol;
            }
            set
            {
                if (m_currentInstrumentStatusSymbol == value)
                    return;

                m_currentInstrumentStatusSymbol = value;                
                RaisePropertyChanged(() => this.CurrentInstrumentStatusSymbol);                
            }
        }

        /// <summary>
        /// The setter is public, but any text assigned from outside is replaced at the next change
        /// of status, primed name or monitored name.
        /// </summary>
        public string InstrumentStatusDescription
        {
            get
            {
                return m_instrumentStatusDesc;
            }
            set
            {
                if (m_instrumentStatusDesc == value)
                    return;

                m_instrumentStatusDesc = value;
                RaisePropertyChanged(() => this.InstrumentStatusDescription);
            }
        }

        public bool IsInstrumentOptionsAccessible
        {
            get
            {
                return m_isInstrumentOptionsAccessible;
            }
            set
            {
                if (m_isInstrumentOptionsAccessible == value)
                    return;

                m_isInstrumentOptionsAccessible = value;
                RaisePropertyChanged(() => this.IsInstrumentOptionsAccessible);
            }
        }


        public bool IsEnableSendConfig
        {
            get
            {
                return m_isEnableSendConfig;
            }
            set
            {
                if (m_isEnableSendConfig == value)
                    return;

                m_isEnableSendConfig = value;
                RaisePropertyChanged(() => this.IsEnableSendConfig);
            }
        }

        public bool IsEnableOperationalTest
        {
            get
            {
                return m_isEnableOperationalTest;
            }
            set
            {
                if (m_isEnableOperationalTest == value)
                    return;

                m_isEnableOperationalTest = value;
                RaisePropertyChanged(() => this.IsEnableOperationalTest);
            }
        }

        public bool IsEnableMonitorRun
        {
            get
            {
                return m_isEnableMonitorRun;
            }
            set
            {
                if (m_isEnableMonitorRun == value)
                    return;

                m_isEnableMonitorRun = value;
                RaisePropertyChanged(() => this.IsEnableMonitorRun);
            }
        }

        public bool IsEnableInstrumentInformation
        {
            get
            {
                return m_isEnableInstrumentInformation;
            }
            set
            {
                if (m_isEnableInstrumentInformation == value)
                    return;

                m_isEnableInstrumentInformation = value;
                RaisePropertyChanged(() => this.IsEnableInstrumentInformation);
            }
        }

        public bool IsEnableInstrument
        {
            get
            {
                return m_isEnableInstrument;
            }
            set
            {
                if (m_isEnableInstrument == value)
                    return;

                m_isEnableInstrument = value;
                RaisePropertyChanged(() => this.IsEnableInstrument);
            }
        }

        public string FileExplorerTooltips
        {
            get
            {
                // The getter rebuilds the tooltip from the pending count on every read, so a value
                // assigned through the setter is overwritten on the next get.
                if (m_pendingFilesCount == 0)
                {
                    // When no files are pending, the plain localized tooltip is used and the count
                    // is not shown.
                    m_fileExplorerTooltips = LocalizationManager.FileExplorerTooltips;
                }
                else
                {
                    // In compliance mode a different localized format is used; for example, 3
                    // pending files fill {0} with 3.
                    if (ApplicationConfigurations.InComplianceMode)
                        m_fileExplorerTooltips = String.Format(LocalizationManager.GetLocalizedString("CFRPendingFilesTooltips"), m_pendingFilesCount);
                    else
                        m_fileExplorerTooltips = String.Format(LocalizationManager.GetLocalizedString("PendingFilesTooltips"), m_pendingFilesCount);
                }
                return m_fileExplorerTooltips;
            }
            // The notice raised here makes bindings read the getter again, which returns the text
            // rebuilt from the count rather than the value just assigned.
            set
            {
                if (m_fileExplorerTooltips == value)
                    return;

                m_fileExplorerTooltips = value;
                RaisePropertyChanged(() => this.FileExplorerTooltips);


            }
        }

        public bool IsSendingConfigurationStatusVisible
        {
            get
            {
                return m_isSendingConfigStatusVisible;
            }
            set
            {
                if (m_isSendingConfigStatusVisible == value)
                    return;

                m_isSendingConfigStatusVisible = value;
                RaisePropertyChanged(() => this.IsSendingConfigurationStatusVisible);

                // Showing the send-configuration status hides any pending instrument option
                // message.
                if (m_isSendingConfigStatusVisible)
                {
                    // This goes through the InstrumentOptionToShow setter, so the option text is
                    // also cleared and the message hidden. Setting the flag back to false leaves
                    // the option unchanged.
                    this.InstrumentOptionToShow = InstrumentOptions.None;
                }
            }
        }

        /// <summary>
        /// The value is stored without a notice, so a binding only sees it when it reads the
        /// property for another reason.
        /// </summary>
        public bool IsErrorSendingConfiguration
        {
            get
            {
                return m_isErrorSendingConfiguration;
            }
            set
            {
                if (m_isErrorSendingConfiguration == value)
                    return;

                m_isErrorSendingConfiguration = value;
            }
        }

        public bool IsOpenContextMenu
        {
            get
            {
                return m_isOpenContextMenu;
            }
            set
            {
                if (m_isOpenContextMenu == value)
                    return;

                m_isOpenContextMenu = value;
                // Opening the context menu or hovering changes only the highlight, which is
                // derived from both.
                RaisePropertyChanged(() => this.IsHighlightInstrumentData);
            }
        }

        public bool IsMouseOver
        {
            get
            {
                return m_isMouseOver;
            }
            set
            {
                if (m_isMouseOver == value)
                    return;

                m_isMouseOver = value;
                RaisePropertyChanged(() => this.IsHighlightInstrumentData);                
            }
        }

        public bool IsHighlightInstrumentData
        {
            get
            {
                // The row stays highlighted while the context menu is open even after the mouse
                // leaves.
                return this.IsMouseOver || this.IsOpenContextMenu;
            }
        }

        public bool IsRequestingMonitorRun
        {
            get
            {
                return m_isRequestingMonitorRun;
            }
            set
            {
                if (m_isRequestingMonitorRun == value)
                    return;

                m_isRequestingMonitorRun = value;
                RaisePropertyChanged(() => this.IsRequestingMonitorRun);

                // Starting a monitor request clears any shown option message.
                if (m_isRequestingMonitorRun)
                {
                    // Only a switch to true clears the message. Resetting the flag to false does
                    // not bring back the earlier option.
                    this.InstrumentOptionToShow = InstrumentOptions.None;
                }
            }
        }

        public InstrumentOptions InstrumentOptionToShow
        {
            get 
            {
                return m_instrumentOptionsToShow; 
            }
            set
            { 
                if (m_instrumentOptionsToShow == value)
                    return;

                // For example, MonitorRun sets the text to LocalizationManager.MonitorRun and
                // makes it visible; switching back to None sets the text to empty and hides it.
                m_instrumentOptionsToShow = value;
                // The text and visibility are updated before the change notice, so listeners see a
                // consistent state.
                this.InstrumentOptionText = GetInstrumentOptionText(m_instrumentOptionsToShow);
                // Any option other than None makes the message visible; None hides it and clears
                // its text.
                this.IsInstrumentOptionVisible = (m_instrumentOptionsToShow == InstrumentOptions.None) ? false : true;

                // The notice for the option comes last, after the text and visibility setters have
                // raised their own notices.
                RaisePropertyChanged(() => this.InstrumentOptionToShow);
            }
        }

        /// <summary>
        /// This flag does not depend on which option is shown or on its visibility. It is a
        /// separate enable state.
        /// </summary>
        public bool IsEnableInstrumentOption
        {
            get 
            { 
                return m_isEnableInstrumentOption; 
            }
            set 
            {
                if (m_isEnableInstrumentOption == value)
                    return;

                m_isEnableInstrumentOption = value;
                RaisePropertyChanged(() => this.IsEnableInstrumentOption);
            }
        }

        public string InstrumentOptionText
        {
            get 
            { 
                return m_instrumentOptionText; 
            }
            set 
            {
                if (m_instrumentOptionText == value)
                    return;

                m_instrumentOptionText = value;
                RaisePropertyChanged(() => this.InstrumentOptionText);
            }
        }

        public bool IsInstrumentOptionVisible
        {
            get 
            { 
                return m_isInstrumentOptionVisible; 
            }
            set 
            {
                if (m_isInstrumentOptionVisible == value)
                    return;

                m_isInstrumentOptionVisible = value;
                RaisePropertyChanged(() => this.IsInstrumentOptionVisible);
            }
        }

        /// <summary>
        /// Read only when the status text is rebuilt, so it has to be set before the status or
        /// user-name change that should show the CFR wording.
        /// </summary>
        public bool IsRunningCFRExperiment
        {
            get;
            set;
        }

        /// <summary>
        /// A change here raises a notice but does not rebuild the status text. For example, setting
        /// Diagnostic while the status stays AvailableForRun keeps the old text until the status or
        /// a user name changes.
        /// </summary>
        public InstrumentDiagnosticType InstrumentDiagnosticType
        {
            get
            {
                return m_instrumentDiagnosticType;
            }
            set
            {
                if (m_instrumentDiagnosticType == value)
                    return;

                m_instrumentDiagnosticType = value;
                RaisePropertyChanged(() => this.InstrumentDiagnosticType);
            }
        }

        /// <summary>
        /// The following auto-properties are plain stores without notices or checks, and nothing
        /// else in this class reads them.
        /// </summary>
        public string DatabaseName
        {
            get;
            set;
        }

        public InstrumentUserType InstrumentUserType
        {
            get;
            set;
        }

        public InstrumentUserLevel InstrumentUserLevel
        {
            get;
            set;
        }
        
        /// <summary>
        /// This setter has no equality check and no notification.
        /// </summary>
        public bool IsCompatible
        {
            // This flag has no influence on the status text; the NotCompatible text comes only
            // from the status value InstrumentStatus.NotCompatible.
            get
            {
                return m_isCompatible;
            }
            set
            {                
                m_isCompatible = value;
            }
        }

        public bool IsLowDiskSpace
        {
            get;
            set;
        }

        public bool IsRequestIdentification
        {
            get
            {
                return m_isRequestIdentification;
            }
            set
            {
                m_isRequestIdentification = value;
            }
        }

        /// <summary>
        /// A plain store without a notice; the value is null until it is assigned.
        /// </summary>
        public string ApplicationVersion
        {
            get
            {
                return m_ApplicationVersion;
            }
            set
            {
                m_ApplicationVersion = value;
            }
        }

        /// <summary>
        /// Resolves the text in three stages: the NotCompatible status first, then a running
        /// diagnostic, and finally the per-status switch. Each text is looked up by key through
        /// LocalizationManager.
        /// </summary>
        private string GetInstrumentStatusDescription(InstrumentStatus instrumentStatus)
        {
            // Incompatibility outranks every other state, including a running diagnostic.
            if (instrumentStatus == InstrumentStatus.NotCompatible)
            {
                return LocalizationManager.GetLocalizedString("NotCompatible");
            }

            // A diagnostic, calibration or IQT in progress replaces the normal text, unless the
            // instrument is not found; an unlisted diagnostic type falls through to the switch.
            if ((this.InstrumentDiagnosticType != InstrumentDiagnosticType.None) &&
               instrumentStatus != InstrumentStatus.NotFound)
            {
                // For example, status Error with a Diagnostic in progress returns the
                // running-diagnostic text, not the error text. A NotFound status skips this stage
                // entirely.
                if (this.InstrumentDiagnosticType == InstrumentDiagnosticType.Diagnostic)
                {
                    return LocalizationManager.GetLocalizedString("RunningDiagnostic");
                }
                else if (this.InstrumentDiagnosticType == InstrumentDiagnosticType.HRMCalibrationPlate)
                {
                    return LocalizationManager.GetLocalizedString("RunningCalibration");
                }
                else if (this.InstrumentDiagnosticType == InstrumentDiagnosticType.IQT)
                {
                    return LocalizationManager.GetLocalizedString("RunningIQT");
                }


            }

            // The switch is reached when no diagnostic is running, when the status is NotFound, or
            // when the diagnostic type matched none of the three branches.
            switch (instrumentStatus)
            {
                case InstrumentStatus.AvailableForRun:
                    return LocalizationManager.GetLocalizedString("AvailableForRun");

                case InstrumentStatus.Error:
                    return LocalizationManager.GetLocalizedString("Error");

                case InstrumentStatus.HardwareInitializing:
                    return LocalizationManager.GetLocalizedString("HardwareInitializing");

                case InstrumentStatus.NotFound:
                    return LocalizationManager.GetLocalizedString("NotFound");

                case InstrumentStatus.RunningBy:
                    // Without a primed user, a RunningBy status is shown as available.
                    if (string.IsNullOrEmpty(this.PrimedUserName))
                        return LocalizationManager.GetLocalizedString("AvailableForRun");

                    // With a primed user, the CFR flag chooses between the RunningCFRBy and
                    // RunningBy formats, and the primed name fills each of them.
                    if (this.IsRunningCFRExperiment)
                        return string.Format(LocalizationManager.GetLocalizedString("RunningCFRBy"), this.PrimedUserName);

                    return string.Format(LocalizationManager.GetLocalizedString("RunningBy"), this.PrimedUserName);

                case InstrumentStatus.Waiting:
                    return LocalizationManager.GetLocalizedString("Waiting");

                case InstrumentStatus.MonitorBy:
                    // MonitorBy prefers the monitoring user's name, falls back to the primed user,
                    // and reads as available when both are empty.
                    if (string.IsNullOrEmpty(this.MonitoredUserName)  && 
                        string.IsNullOrEmpty(this.PrimedUserName))
                    {
                        return LocalizationManager.GetLocalizedString("AvailableForRun");
                    }
                    
                    // When only the primed name is set, that name fills the monitor format, again
                    // with a CFR variant chosen by the same flag.
                    if (string.IsNullOrEmpty(this.MonitoredUserName))
                    {
                        if (this.IsRunningCFRExperiment)
                            return string.Format(LocalizationManager.GetLocalizedString("MonitorCFRBy"), this.PrimedUserName);

                        return string.Format(LocalizationManager.GetLocalizedString("MonitorBy"), this.PrimedUserName);
                    }
                    
                    // When the monitoring user's name is present it wins, even if a primed name is
                    // also set.
                    if (this.IsRunningCFRExperiment)
                        return string.Format(LocalizationManager.GetLocalizedString("MonitorCFRBy"), this.MonitoredUserName);

                    return string.Format(LocalizationManager.GetLocalizedString("MonitorBy"), this.MonitoredUserName);

                default:
                    // Statuses not listed here show an empty description.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps each option to a fixed LocalizationManager property, whereas the status text is
        /// looked up by key.
        /// </summary>
        private string GetInstrumentOptionText(InstrumentOptions instrumentOption)
        {
            switch (instrumentOption)
            {
                case InstrumentOptions.SendConfiguation:
                    return LocalizationManager.SendConfig;

                case InstrumentOptions.MonitorRun:
                    return LocalizationManager.MonitorRun;

                case InstrumentOptions.StopMonitor:
                    return LocalizationManager.StopMonitoring;

                case InstrumentOptions.OperationalTest:
                    return LocalizationManager.OperationalTest;

                // None and unlisted options give empty text, which matches the hidden message.
                default:
                    return string.Empty;
            }
        }
    }
}
