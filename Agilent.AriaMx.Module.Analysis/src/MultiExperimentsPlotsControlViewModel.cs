/*
 * A plots view model for analysis across several plate runs. It tracks an analysis mode that
 * decides whether its checks look only at the current plate (PlateIndex) or at every plate in the
 * multi-plate run model. The checks cover selected wells, display targets against the dye filter,
 * and display wells against the well-type filter. It also asks the user, through a callback,
 * before manual genotype calling is switched back to automatic. It writes audit lines for the
 * current experiment key and exports the current plot to PowerPoint by publishing events that the
 * plot views answer.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.Analysis
{
    public class MultiExperimentsPlotsControlViewModel : PlotsControlViewModelBase, IMultipleExperiments
    {
        /// <summary>
        /// Backs ShowMEAOptions; the setter raises a change notification only when the value
        /// actually changes.
        /// </summary>
        protected bool m_showMEAOptions;
        /// <summary>
        /// Backs AnalysisMode; the check methods read this field directly, so
        /// AnalysisMode.Experiment restricts them to the current plate.
        /// </summary>
        protected AnalysisMode m_analysisMode;
        
        /// <summary>
        /// Filled on first use by the AuditTrailService getter and reused after that.
        /// </summary>
        private IAuditTrailService m_auditTrailService; 

        public MultiExperimentsPlotsControlViewModel(IEventAggregator eventAggregator, 
                                                     IExperimentService service, 
                                                     IExperimentsContainer container)
           : base(eventAggregator, service, container)
        {
        }

        /// <summary>
        /// Resolves the audit service from the global service locator the first time it is read, so
        /// construction does not depend on the service being registered yet.
        /// </summary>
        public IAuditTrailService AuditTrailService
        {
            get
            {
                if (m_auditTrailService == null)
                {
                    m_auditTrailService = ServiceLocator.Current.GetInstance<IAuditTrailService>();
                }
                return m_auditTrailService;
            }
        }

        public AnalysisMode AnalysisMode
        {
            get { return m_analysisMode; }
            // Assigning the current value does nothing, so neither the notification nor the
            // AnalysisModeChanged hook runs again.
            set
            {
                if (m_analysisMode == value) return;
                m_analysisMode = value;
                RaisePropertyChanged(() => AnalysisMode);
                // Passes true so overrides know to publish their own mode-changed event.
                AnalysisModeChanged(true);
            }
        }   
        
        public bool ShowMEAOptions
        {
            get { return m_showMEAOptions; }
            set
            {
                if (m_showMEAOptions == value) return;
                m_showMEAOptions = value;
                RaisePropertyChanged(() => ShowMEAOptions);
            }
        }

        /// <summary>
        /// Called to ask whether a manual genotype setting may be removed; true means go ahead.
        /// </summary>
        public Func<bool> RemovedManualSettingMessage { get; set; }
        
        /// <summary>
        /// No-op here; derived view models override it to react after the mode has already been
        /// stored and announced.
        /// </summary>
        protected virtual void AnalysisModeChanged(bool publishAnalysisModeChangedEvent)
        {
        }

        /// <summary>
        /// Returns false and unchecks the term if the user declines; otherwise returns true.
        /// RemovedManualSettingMessage must be set whenever some plate uses manual calling, because
        /// it is invoked without a null check.
        /// </summary>
        protected bool CheckForAlleleManualGenotypeCall(AnalysisTermData analysisTermData)
        {
            bool manualGenotypeCall = false;
            // Any single plate with Manual genotype calling is enough to stop the scan.
            for (int plateIndex = 0; plateIndex < MultiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                if (MultiPlateRunScreenSetModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.GenotypeCall == GenotypeCall.Manual)
                {
                    manualGenotypeCall = true;
                    break;
                }
            }
            if (manualGenotypeCall)
            {
                if (!RemovedManualSettingMessage.Invoke())
                {
                    analysisTermData.IsChecked = false;
                    return false;
                }
                // Publishes Auto only for this view model's Key and current PlateIndex, even
                // though the scan covered all plates.
                m_eventAggregator.GetEvent<GenotypeCallChangedEvent>().Publish(new Tuple<string, int, GenotypeCall>(Key, PlateIndex, 
                    GenotypeCall.Auto));
            }
            return true;
        }

        public void AddAuditTrail(string log)
        {
            // When no auditor exists for Key, the log line is dropped silently.
            if (!AuditTrailService.ExperimentAuditorExists(Key)) return;
            AuditTrailService.GetExperimentAuditor(Key).Write(log);
        }

        /// <summary>
        /// Returns true when nothing is selected. In Experiment mode only the current plate counts;
        /// in any other mode it returns true only if every plate has zero selected wells.
        /// </summary>
        public bool CheckWellSelectedInPlateSetup()
        {
            if (m_analysisMode == AnalysisMode.Experiment)
            {
                return (m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells().Length == 0);
            }
            for (int plateIndex = 0; plateIndex <= m_multiPlateRunScreenSetModel.PlateCount - 1;plateIndex++)
            {
                if (m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.ShallowPlateSelection.GetSelectedWells().Length != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when every display target of the plate is present in that plate's dye filter; a
        /// plate with no display targets passes.
        /// </summary>
        public bool CheckDisplayTargetPanelSelection()
        {
            if (m_analysisMode == AnalysisMode.Experiment)
            {
                var targets = m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.GetDisplayTargets();
                return !targets.Where(p => !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[PlateIndex].Contains(p)).Any();
            }
            // Outside Experiment mode every plate must pass; the first plate with a target missing
            // from its dye filter returns false.
            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                var targets = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.GetDisplayTargets();
                if (targets.Where(p => !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.DyeFilter[plateIndex].Contains(p)).Any())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same rule as the target check, but it compares display wells against each plate's
        /// well-type filter.
        /// </summary>
        public bool CheckDisplayWellPanelSelection()
        {
            if (m_analysisMode == AnalysisMode.Experiment)
            {
                var wells = m_multiPlateRunScreenSetModel[PlateIndex].PlateSetupScreenModel.GetDisplayWells();
                return !wells.Where(p => !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[PlateIndex].Contains(p)).Any();
            }
            for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
            {
                var wells = m_multiPlateRunScreenSetModel[plateIndex].PlateSetupScreenModel.GetDisplayWells();
                // Any() runs inside the iteration, so the lambda sees the current plateIndex.
                if (wells.Where(p => !m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.WellTypeFilter[plateIndex].Contains(p)).Any())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the plot to a new PowerPoint presentation (the charts' Export to PowerPoint): the plots
        /// area is told how many images to expect, PowerPoint is started, then the plot's view renders its image.
        /// </summary>
        /// <param name="powerPointService">The PowerPoint service.</param>
        /// <param name="slideTemplate">The slide template of the plot.</param>
        protected void ExportToPowerPoint(IPowerPoint powerPointService, TemplateOption slideTemplate)
        {
            try
            {
                // If the service or the event aggregator is null, nothing is exported and no
                // message is shown.
                if (powerPointService != null && EventAggregator != null)
                {
                    powerPointService.ResetImageAmount();
                    powerPointService.AddConsolidatedSlide = false;
                    // The title uses the saved file name without its folder when the selected
                    // experiment has been saved; otherwise it uses the experiment name.
                    powerPointService.Title = string.Format("{0}: {1}", LocalizationManager.GetLocalizedString("ExperimentName"), ExperimentService.SavedFileName.ContainsKey(ExperimentService.SelectedExperimentKey) ? Path.GetFileName(ExperimentService.SavedFileName[ExperimentService.SelectedExperimentKey]) : ExperimentService.SelectedExperimentName);

                    var sbDate = new StringBuilder();
                    DateTime date = m_plateRunScreenSetModel.PlateRunInstrumentData.ExperimentRunTime;
                    // The experiment's start time replaces the instrument run time unless it is
                    // DateTime.MinValue.
                    DateTime startTime = (m_plateRunScreenSetModel as SinglePlateRunScreenSetModel).ExperimentInfo.Experiment.GetStartTime();
                    if (startTime != DateTime.MinValue)
                    {
                        date = startTime;
                    }
                    // When no usable date remains, the date line is set to an empty string.
                    if (date != default(DateTime))
                    {
                        sbDate.Append(LocalizationManager.GetLocalizedString("RunDate"));
                        sbDate.Append(": ");
                        // The en-US culture keeps month abbreviations fixed regardless of the
                        // user's locale; the format has two spaces before a 24-hour time.
                        sbDate.Append(date.ToString("dd MMM yyyy  HH:mm:ss", LocalizationManager.EnUSCulture));
                    }
                    powerPointService.Date = sbDate.ToString();
                    powerPointService.SlideTemplate = slideTemplate;

                    // Both events carry this same PlotInfo, so subscribers can match the
                    // experiment key and the result plot.
                    var plotInfo = new PlotInfo { Key = ExperimentService.SelectedExperimentKey, MajorScreen = MajorScreen.Analysis, PlotType = PlotType, PlotKey = ResultDataKey };
                    EventAggregator.GetEvent<ReportImageAmountEvent>().Publish(plotInfo);
                    // The image count is published before PowerPoint starts and the images are
                    // generated afterwards.
                    powerPointService.CreateNewInstance();
                    EventAggregator.GetEvent<GenerateImageEvent>().Publish(plotInfo);
                }
            }
            catch (COMException)
            {
                // A COM failure from PowerPoint automation gets a localized message; any other
                // exception below shows its own text.
                OnShowErrorMessage(LocalizationManager.GetLocalizedString("UnableToGeneratePowerPointReport"));
            }
            catch (Exception ex)
            {
                OnShowErrorMessage(ex.Message);
            }
        }
    }
}
