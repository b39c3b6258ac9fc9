/*
 * Backs a two-option choice of melt ramp resolution (0.2 or 0.5) and reports whether the selected
 * experiment uses high-resolution melt. Ticking an option writes its resolution and soak time into
 * Resolution and SoakTime, and the two flag setters together refuse to leave both options cleared.
 * IsHRMSegments and IsHRMExperiment look up the selected experiment through services resolved at
 * construction and recompute on every read, without raising change notifications.
 */
using System;
using System.Linq.Expressions;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// The ViewModel for the ramp mode settings in Thermal Profile Setup Page of ProtocolSetup Module
    /// </summary>
    public class RampModeSettingViewModel : NotificationObject
    {
        /// <summary>
        /// The 0.5 option starts selected, matching the initial Resolution of 0.5.
        /// </summary>
        private bool m_is02ResolutionSelected;
        private bool m_is05ResolutionSelected = true;        
        /// <summary>
        /// Stays 1 until an option is ticked, which sets it to 10 (0.2) or 5 (0.5).
        /// </summary>
        private int m_soakTime = 1;
        private double m_resolution = 0.5;


        private IExperimentsContainer ExperimentsContainer { get; set; }
        private IExperimentService ExperimentService { get; set; }   

        /// <summary>
        /// Both services come from ServiceLocator.Current here, so the locator must be configured
        /// before this view model is created.
        /// </summary>
        public RampModeSettingViewModel()
        {
            ExperimentsContainer = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
            ExperimentService = ServiceLocator.Current.GetInstance<IExperimentService>();            
        }

        public string MinResolution
        {
            get
            {
                // ToString uses the current culture, so this gives "0.2" or, for example, "0,2".
                return 0.2.ToString();
            }
        }

        public string MaxResolution
        {
            get
            {
                return 0.5.ToString(); ;
            }
        }

        public bool Is02ResolutionSelected
        {
            get { return m_is02ResolutionSelected; }
            set
            {
                if (m_is02ResolutionSelected == value) return;
                // Clearing is refused while the other option is already off, so at least one flag
                // stays true; the setter returns without raising a notification.
                if (!value && !Is05ResolutionSelected) return; // prevent uncheck both options;

                // Resolution and SoakTime are updated and announced before the flag itself
                // changes.
                if (value)
                {
                    //set resolution
                    Resolution = 0.2;
                    SoakTime = (10);                    
                }

                // Setting this true does not clear Is05ResolutionSelected, and clearing it leaves
                // Resolution and SoakTime unchanged.
                m_is02ResolutionSelected = value;
                RaisePropertyChanged(() => Is02ResolutionSelected);                
            }
        }

        public bool Is05ResolutionSelected
        {
            get { return m_is05ResolutionSelected; }
            set
            {
                if (m_is05ResolutionSelected == value) return;
                if (!value && !Is02ResolutionSelected) return; // prevent uncheck both options;

                if (value)
                {
                    //set resolution
                    Resolution = 0.5;
                    SoakTime = (5);                    
                }

                m_is05ResolutionSelected = value;                    
                RaisePropertyChanged(() => Is05ResolutionSelected); 
            }
        }

        public bool IsHRMSegments
        {
            get
            {
                // Returns false when there is no experiment for the key or it is not a
                // MultiPlateRunScreenSetModel.
                MultiPlateRunScreenSetModel screenSet = ExperimentsContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
                if (screenSet == null)
                {
                    return false;
                }
                // Only the first plate's protocol is examined.
                IThermalProfileProtocolModel protocol = screenSet[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol;
                for (int i = 0; i < protocol.SegmentCount; i++)
                {
                    // A segment counts only if it is a Melt segment and its resolution compares
                    // exactly equal to 0.2.
                    if (protocol[i].Resolution.Equals(0.2) && protocol[i].SegmentType.Equals(SegmentType.Melt))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public int SoakTime
        {
            get { return m_soakTime; }
            set
            {
                // Assigning the same value raises no notification.
                if (m_soakTime == value) return;
                m_soakTime = value;
                RaisePropertyChanged(() => SoakTime);
            }
        }

        public double Resolution
        {
            get { return m_resolution; }
            set
            {
                if (m_resolution == value) return;
                m_resolution = value;
                RaisePropertyChanged(() => Resolution);
            }
        }

        public bool IsHRMExperiment
        {
            get
            {
                string sExpKey = ExperimentService.SelectedExperimentKey;
                MultiPlateRunScreenSetModel screenSet = ExperimentsContainer.GetExperiment(sExpKey) as MultiPlateRunScreenSetModel;

                if (screenSet != null)
                {
                    // Reads the first plate's original protocol type; both HRM and HRM with plate
                    // quantification count as HRM.
                    ProtocolType eProtocolType = screenSet[0].OriginalProtocolType;
                    return eProtocolType.Equals(ProtocolType.HRM) ||          // HRM and PQ
                           eProtocolType.Equals(ProtocolType.HighResolutionMeltAndPlateQuant);
                }
                return false;
            }
        }

        public string HRMNotAvailableMessage
        {
            // Fills the localized template's format placeholder with 0.2, formatted in the current
            // culture.
            get { return String.Format(LocalizationManager.HRMResolutionNotAvailable1, 0.2);}      
        }
    }
}
