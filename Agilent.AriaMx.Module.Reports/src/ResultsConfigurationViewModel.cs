/*
 * Supplies the title for the results configuration screen, with text that depends on the results
 * module. SetConfigurationTitle stores the module, and ResultsConfigurationTitle maps
 * ReportGeneration to the localized "Report" text, Export to the localized "Export" text, and any
 * other value to an empty string. The export is non-shared, so each import gets its own module
 * choice.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ResultsConfigurationViewModel : QPCRViewModelBase
    {
        #region Fields

        private ResultsModule m_resultsModule;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public ResultsConfigurationViewModel(IEventAggregator eventAggregator,
                                             IExperimentService service,
                                             IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {

        }

        #endregion

        #region Properties

        public string ResultsConfigurationTitle
        {
            get
            {
                // SetConfigurationTitle raises no change notification, so a binding that has
                // already read this title keeps the old text.
                switch (m_resultsModule)
                {
                    case ResultsModule.ReportGeneration:
                        return LocalizationManager.GetLocalizedString("Report");
                    case ResultsModule.Export:
                        return LocalizationManager.GetLocalizedString("Export");
                    default:
                        return string.Empty;
                }
            }
        }
        #endregion

        #region Methods
        
        public void SetConfigurationTitle(ResultsModule module)
        {
            m_resultsModule = module;
        }

        #endregion
    }
}
