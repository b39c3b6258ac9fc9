/*
 * Shows an instrument's identity, run status, firmware version and optical filter sets, and keeps
 * them current for a WPF view. Initialize picks a socket, copies the instrument data into bindable
 * properties, subscribes to that data's change notifications, then queries the instrument in order
 * for dye configuration, firmware version and (under the new architecture) equipment status,
 * stopping at the first failure. Firmware arrives asynchronously through a socket event, while dye
 * configuration is filled in on the UI dispatcher. CleanUp stops equipment status, detaches every
 * subscription and releases the collections, so it must run after Initialize and before the object
 * is dropped.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Module.Communication
{
    public class InstrumentInformationViewModel: NotificationObject,ICleanable
    {
        /// <summary>
        /// Read once from the "UseNewArchitecture" app setting; it decides whether equipment status
        /// is requested in Initialize and stopped in CleanUp.
        /// </summary>
        private bool m_useNewArchitecture;
        /// <summary>
        /// Counts dye slots whose number is neither -1 nor 0; shown in FilterSetDisplay.
        /// </summary>
        private int m_availableFitlerSetCount;
        private int m_defaultFilterCount;
        private int m_timeRemaining;
        /// <summary>
        /// Selected experiment key captured in Initialize to choose which socket to use.
        /// </summary>
        private string m_key;
        private string m_instrumentName;
        private string m_instrumentSerialNumber;
        private string m_ipAddress;
        private string m_firmwareVersion;
        private string m_filterSetDisplay;
        private string m_instrumentStatusDescription;
        private ISocketService m_instrumentSocket;
        /// <summary>
        /// One display string per dye slot; starts as six "NotAvailable" placeholders and is
        /// rebuilt from the instrument's dye list.
        /// </summary>
        private ObservableCollection<string> m_filterSet;
        private InstrumentData m_instrumentData;
        private DyeConfiguration m_dyeConfiguration;
        /// <summary>
        /// Raw dye numbers in the order the instrument reported them, parallel to m_filterSet.
        /// </summary>
        private List<int> m_instrumentFilterSets;
        private IEventAggregator m_eventAggregator;

        public InstrumentInformationViewModel()
        {
            // A missing setting falls back to "true"; a present but unparsable value makes
            // TryParse leave the flag false.
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("UseNewArchitecture") ?? "true", out m_useNewArchitecture);
            m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            m_defaultFilterCount = 6;
            m_filterSet = new ObservableCollection<string>();
            m_instrumentFilterSets = new List<int>(m_defaultFilterCount);
            // set default state
            for (int i = 0; i < m_defaultFilterCount; i++)
            {
                m_filterSet.Add(LocalizationManager.GetLocalizedString("NotAvailable"));
            }
        }

        /// <summary>
        /// Supplied by the view and invoked with message, caption, button and icon on every failure
        /// path, so it must be assigned before Initialize is called.
        /// </summary>
        public System.Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBox { get; set; }

        #region Property
        public string InstrumentName
        {
            get
            {
                // Never returns null, which lets InstrumentSerialNumber and FirmwareVersion call
                // Equals on it without a null check.
                if (string.IsNullOrEmpty(m_instrumentName))
                {
                    return string.Empty;
                }
                return m_instrumentName;
            }
            set
            {
                if (m_instrumentName == value) return;
                m_instrumentName = value;
                this.RaisePropertyChanged(() => InstrumentName);
            }
        }

        public string InstrumentSerialNumber
        {
            get
            {
                // A simulator has no physical serial number, so a fixed text replaces the stored
                // value.
                if (InstrumentName.Equals("Simulator"))
                {
                    return "<Not Applicable>";
                }
                return m_instrumentSerialNumber;
            }
            set
            {
                if (m_instrumentSerialNumber == value) return;
                m_instrumentSerialNumber = value;
                this.RaisePropertyChanged(() => InstrumentSerialNumber);
            }
        }

        public string IPAddress
        {
            get
            {
                return m_ipAddress;
            }
            set
            {
                if (m_ipAddress == value) return;
                m_ipAddress = value;
                this.RaisePropertyChanged(() => IPAddress);
            }
        }

        public string FirmwareVersion
        {
            get
            {
                if (InstrumentName.Equals("Simulator"))
                {
                    return "<Not Applicable>";
                }
                return m_firmwareVersion;
            }
            set
            {
                if (m_firmwareVersion == value) return;
                m_firmwareVersion = value;
                this.RaisePropertyChanged(() => FirmwareVersion);
            }
        }

        public string InstrumentStatusDescription
        {
            get
            {
                return m_instrumentStatusDescription;
            }
            set
            {
                if (m_instrumentStatusDescription == value) return;
                m_instrumentStatusDescription = value;
                this.RaisePropertyChanged(() => InstrumentStatusDescription);
            }
        }

        /// <summary>
        /// True only while the instrument status is RunningBy or MonitorBy; it has no setter, so
        /// its change is raised by hand from Initialize and the data change handler.
        /// </summary>
        public Boolean IsShowTimeRemaining
        {
            get
            {
                if (m_instrumentData == null)
                {
                    return false;
                }
                bool showTimeRemaining = ((m_instrumentData.CurrentInstrumentStatus == InstrumentStatus.RunningBy ||
                     m_instrumentData.CurrentInstrumentStatus == InstrumentStatus.MonitorBy));
                return (m_instrumentData != null) ? showTimeRemaining : false;
            }
        }

        public Boolean IsShowRunHoldingStatus
        {
            get
            {
                // The short-circuit on IsShowTimeRemaining also guards against m_instrumentData
                // being null.
                return IsShowTimeRemaining && !m_instrumentData.IsExperimentInProgress;
            }
        }

        public int TimeRemaining
        {
            get
            {
                return m_timeRemaining;
            }
            set
            {
                if (m_timeRemaining == value) return;
                m_timeRemaining = value;
                this.RaisePropertyChanged(() => TimeRemaining);
            }
        }

        public string FilterSetDisplay
        {
            get
            {
                return m_filterSetDisplay;
            }
            set
            {
                if (m_filterSetDisplay == value) return;
                m_filterSetDisplay = value;
                this.RaisePropertyChanged(() => FilterSetDisplay);
            }
        }

        public ObservableCollection<string> FilterSets
        {
            get
            {
                return m_filterSet;
            }
            set
            {
                if (m_filterSet == value) return;
                m_filterSet = value;
                this.RaisePropertyChanged(() => FilterSets);
            }
        }
        #endregion

        #region Method

        public bool Initialize(InstrumentData instrumentData)
        {
            // The experiment's own connector is used only when the selected key exists in
            // IsExperimentCreated, is marked created, and the experiment does not support MEA;
            // ContainsKey comes first so the indexer cannot throw. Otherwise the shared instrument
            // socket is used.
            var experimentMgr = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
            var experimentSvc = ServiceLocator.Current.GetInstance<IExperimentService>();
            m_key = experimentSvc.SelectedExperimentKey;
            if (experimentSvc.IsExperimentCreated.ContainsKey(m_key) && experimentSvc.IsExperimentCreated[m_key] && !experimentSvc.IsSelectedExperimentSupportMEA)
            {
                var expSet = experimentMgr.GetExperiment(m_key) as MultiPlateRunScreenSetModel;
                // The connector is taken from the first plate of the multi-plate set.
                SinglePlateRunScreenSetModel screenSet = expSet[0];
                m_instrumentSocket = screenSet.InstrumentConnector;
            }
            else
            {
                m_instrumentSocket = InstrumentSocket.GetInstrumentSocket();
            }

            m_dyeConfiguration = DyeConfiguration.AriaMxDyeConfiguration;
            m_availableFitlerSetCount = 0;

            m_instrumentData = instrumentData;
            if(m_instrumentData != null)
            {
                InstrumentName = instrumentData.Name;
                InstrumentSerialNumber = instrumentData.SerialNumber;
                IPAddress = instrumentData.IPAddress;

                TimeRemaining = instrumentData.RunTimeRemaining;
                InstrumentStatusDescription = instrumentData.InstrumentStatusDescription;

                // Subscribed before the requests run, so it stays attached even when Initialize
                // returns false; CleanUp removes it.
                m_instrumentData.PropertyChanged += instrumentData_PropertyChanged;

                this.RaisePropertyChanged(() => IsShowTimeRemaining);
                this.RaisePropertyChanged(() => IsShowRunHoldingStatus);
            }

            // Shows a count of 0 until the dye configuration reply replaces it.
            UpdateFilterSetDisplay(m_availableFitlerSetCount);

            // Each request shows its own message box on failure, so a false return needs no
            // further reporting by the caller.
            if (!RequestDyeConfiguration())
            {
                return false;
            }

            if (!RequestFirmwareVersion())
            {
                return false;
            }


            if (m_useNewArchitecture)
            {
                if (!RequestEquipmentStatus())
                {
                    return false;
                }
            }

            return true;
        }

        private void UpdateFilterSetDisplay(int availablefilterSetsCount)
        {
            FilterSetDisplay = string.Format("{0} ({1})", LocalizationManager.GetLocalizedString("FilterSet"),
                                              availablefilterSetsCount);
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the lambda has run, so bResult reflects the lambda's
        /// outcome when it is returned. The request fails only when every dye entry is -1 (or the
        /// list is empty). Example: Dyes {1,2,0,-1,3,4} passes, counts 4 available slots, adds six
        /// names (0 and -1 become "NotAvailable") and shows the localized FilterSet text followed
        /// by " (4)".
        /// </summary>
        private bool RequestDyeConfiguration()
        {
            bool bResult = true;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (m_instrumentSocket != null)
                {
                    var dyeConfiguration = m_instrumentSocket.RequestDyeConfigurationStatus(IPAddress);
                    if (dyeConfiguration.Dyes.FindAll(filterNumber => (filterNumber != -1)).Count == 0)
                    {
                        ShowMessageBox(LocalizationManager.GetLocalizedString("FailedToRetrieveDyeConfigurationFromInstrument"),
                            LocalizationManager.GetLocalizedString("InstrumentInfo"), MessageBoxCustomButton.OK,
                            MessageBoxCustomIcon.Warning);
                        bResult = false;
                    }

                    if (bResult == true)
                    {
                        // Placeholders and any previous results are discarded before rebuilding,
                        // keeping FilterSets and m_instrumentFilterSets the same length as the dye
                        // list.
                        FilterSets.Clear();
                        m_instrumentFilterSets.Clear();
                        m_availableFitlerSetCount = 0;

                        string optic;
                        foreach (int filterSet in dyeConfiguration.Dyes)
                        {
                            if (filterSet != -1 && filterSet != 0)
                            {
                                m_availableFitlerSetCount++;
                            }

                            m_instrumentFilterSets.Add(filterSet);

                            // Need to check that the dye number has a matching filter set configured, otherwise show message to upgrade
                            optic = GetFilterSetName(filterSet);
                            if (String.IsNullOrEmpty(optic))
                            {
                                // An empty name means no configured filter set matched the dye
                                // number.
                                optic = LocalizationManager.GetLocalizedString(@"OpticModule_UpdateRequired");
                            }
                            
                            FilterSets.Add(optic);
                        }
                        // raise messages
                        UpdateFilterSetDisplay(m_availableFitlerSetCount);
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Background);

            return bResult;
        }

        private bool RequestFirmwareVersion()
        {
            if (m_instrumentSocket != null)
            {
                // The handler is attached before the request so a reply arriving during the call
                // is not missed; the handler also detaches itself when the matching reply arrives.
                m_instrumentSocket.FirmwareResponse += m_instrumentSocket_FirmwareResponse;
                // The port comes from the instrument data passed to Initialize.
                InstrumentState state = m_instrumentSocket.RequestFirmware(this.IPAddress, Convert.ToUInt16(m_instrumentData.PortNumber));
                if (state == InstrumentState.TimedOut)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        ShowMessageBox(LocalizationManager.GetLocalizedString("FailedToRetrieveFirmwareVersionFromInstrument"),
                          LocalizationManager.GetLocalizedString("InstrumentInfo"), MessageBoxCustomButton.OK,
                          MessageBoxCustomIcon.Warning)), System.Windows.Threading.DispatcherPriority.Normal);
                    return false;
                }
                // Reached only when the request did not time out; after a timeout the handler
                // stays attached until CleanUp.
                m_instrumentSocket.FirmwareResponse -= m_instrumentSocket_FirmwareResponse;
            }

            return true;
        }

        private bool RequestEquipmentStatus()
        {
            if (m_instrumentSocket != null)
            {
                // The final argument 0x00 is what distinguishes this from StopEquipmentStatus,
                // which sends 0x01.
                InstrumentState state = m_instrumentSocket.RequestEquipmentStatus(this.IPAddress, Convert.ToUInt16(m_instrumentData.PortNumber), 0x00);
                if (state == InstrumentState.TimedOut)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        ShowMessageBox(LocalizationManager.GetLocalizedString("FailedToRetrieveFirmwareVersionFromInstrument"),
                          LocalizationManager.GetLocalizedString("InstrumentInfo"), MessageBoxCustomButton.OK,
                          MessageBoxCustomIcon.Warning)), System.Windows.Threading.DispatcherPriority.Normal);
                    return false;
                }
            }

            return true;
        }

        private bool StopEquipmentStatus()
        {
            if (m_instrumentSocket != null)
            {
                // Called from CleanUp before m_instrumentSocket and m_instrumentData are cleared,
                // since it reads both.
                InstrumentState state = m_instrumentSocket.RequestEquipmentStatus(this.IPAddress, Convert.ToUInt16(m_instrumentData.PortNumber), 0x01);
                if (state == InstrumentState.TimedOut)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        ShowMessageBox(LocalizationManager.GetLocalizedString("FailedToRetrieveFirmwareVersionFromInstrument"),
                          LocalizationManager.GetLocalizedString("InstrumentInfo"), MessageBoxCustomButton.OK,
                          MessageBoxCustomIcon.Warning)), System.Windows.Threading.DispatcherPriority.Normal);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a dye number to a display name: numbers of 0 or below give "NotAvailable". A
        /// matching FilterName containing "module" in any case is cut before that word and trimmed,
        /// e.g. "FAM Module" gives "FAM". A match without "module" is kept and the loop goes on, so
        /// the last such match is returned; no match returns an empty string.
        /// </summary>
        private string GetFilterSetName(int dyeNumber)
        {
            int moduleIndex = -1;
            string result = string.Empty;
            if (dyeNumber <= 0)
            {
                return LocalizationManager.GetLocalizedString("NotAvailable");
            }

            foreach (FilterSetInfo filterSetInfo in m_dyeConfiguration.Filtersets)
            {
                if (filterSetInfo.ModuleNumber == dyeNumber)
                {
                    result = filterSetInfo.FilterName;
                    moduleIndex = result.ToLower().IndexOf("module");
                    if (moduleIndex != -1)
                    {
                        result = result.Substring(0, moduleIndex);
                        result = result.Trim();
                        return result;
                    }
                }
            }
            // If we got to this point no matching dye number exists in our defined filtersets, to indicate an optical module firmware update is required we will return empty string.
            return result;

        }
        #endregion

        #region Event

        private void m_instrumentInformationRequestWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            RequestDyeConfiguration();
            RequestFirmwareVersion();
            RequestEquipmentStatus();
        }

        private void instrumentData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Some cases read from the sender and others from m_instrumentData; both refer to the
            // subscribed instance.
            InstrumentData data = sender as InstrumentData;
            switch (e.PropertyName)
            {
                case "InstrumentStatusDescription":
                    InstrumentStatusDescription = data.InstrumentStatusDescription;
                    break;
                case "RunTimeRemaining":
                    TimeRemaining = m_instrumentData.RunTimeRemaining;
                    this.RaisePropertyChanged(() => IsShowTimeRemaining);
                    break;
                case "CurrentInstrumentStatus":
                    this.RaisePropertyChanged(() => IsShowTimeRemaining);
                    // Makes WPF re-evaluate command CanExecute states, since the instrument status
                    // change may enable or disable commands.
                    CommandManager.InvalidateRequerySuggested();
                    break;
                case "IsExperimentInProgress":
                    this.RaisePropertyChanged(() => IsShowTimeRemaining);
                    this.RaisePropertyChanged(() => IsShowRunHoldingStatus);
                    break;
                case "SerialNumber":
                    this.InstrumentSerialNumber = data.SerialNumber;
                    break;
                case "Name":
                    this.InstrumentName = m_instrumentData.Name;
                    break;
                default:
                    break;
            }
        }

        private void m_instrumentSocket_FirmwareResponse(object sender, FirmwareResponseEventArgs e)
        {
            // The socket may be shared with other instruments, so replies for other addresses are
            // ignored.
            if (e.ServerIPAddress == this.IPAddress)
            {
                m_instrumentSocket.FirmwareResponse -= m_instrumentSocket_FirmwareResponse;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FirmwareVersion = string.Format("{0}.{1}.{2}.{3}", e.MajorVersion, e.MinorVersion, e.YearMonth, e.DayRev);
                }));
            }
        }
        #endregion

        #region ICleanable Members

        public void CleanUp()
        {
            // Equipment status is stopped first, while the socket and instrument data are still
            // set.
            if (m_useNewArchitecture)
            {
                this.StopEquipmentStatus();
            }

            if (m_instrumentData != null)
            {
                m_instrumentData.PropertyChanged -= instrumentData_PropertyChanged;
                m_instrumentData = null;
            }
            if (m_instrumentSocket != null)
            {
                m_instrumentSocket.FirmwareResponse -= m_instrumentSocket_FirmwareResponse;
                m_instrumentSocket = null;
            }

            // After this FilterSets returns null, so the view must not bind to this instance again
            // without a new object.
            m_filterSet = null;
            m_dyeConfiguration = null;
            m_instrumentFilterSets = null;
        }

        #endregion
    }
}
