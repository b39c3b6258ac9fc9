/*
 * Builds the thermal profile view model for a requested view type. The class is exported through
 * MEF with a non-shared creation policy, so each import gets its own instance. The importing
 * constructor stores the injected services and the experiment key selected at that moment, and
 * every view model created here receives those same four values.
 */
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Regions;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ThermalProfileFactory : QPCRViewModelBase, IThermalProfileFactory
    {
        #region IThermalProfileFactory Members
        /// <summary>
        /// Setup, Run/PlateRun/Default and Analysis/EditableMini map to three view model classes.
        /// Any other value returns null, so callers must handle a null result.
        /// </summary>
        public ThermalProfileControlViewModel GetThermalProfile(ThermalProfileType thermalProfileType)
        {
            switch (thermalProfileType)
            {
                case ThermalProfileType.Setup:
                    return new ThermalProfileSetup(m_eventAggregator, m_experimentService, m_experimentContainer, Key);
                case ThermalProfileType.Run:
                case ThermalProfileType.PlateRun:
                case ThermalProfileType.Default:
                    return new ThermalProfileRun(m_eventAggregator, m_experimentService, m_experimentContainer, Key);
                case ThermalProfileType.Analysis:
                case ThermalProfileType.EditableMini:
                    return new ThermalProfileAnalysis(m_eventAggregator, m_experimentService, m_experimentContainer, Key);
                default:
                    return null;
            }
        }
        #endregion

        [ImportingConstructor]
        public ThermalProfileFactory(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
        {
            m_eventAggregator = eventAggregator;
            m_experimentService = service;
            m_experimentContainer = container;

            this.Key = m_experimentService.SelectedExperimentKey;
        }
    }
}
