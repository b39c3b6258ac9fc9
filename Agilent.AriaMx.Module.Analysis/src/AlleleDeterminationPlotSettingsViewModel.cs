/*
 * Backs the settings panel of the allele discrimination scatter plot for one experiment,
 * identified by Key. It copies one plate's allele discrimination settings (last cycle, allele
 * group names, dyes, Ct use and genotype-call mode) into bindable properties. User edits are
 * written back to that settings object, logged to the audit trail in compliance mode, and
 * announced as an AlleleDiscriminationChangedEvent carrying Key and PlateIndex.
 * PostUpdateForNewMultiPlateRunScreenSetModel picks the plate, finds the scatter plot result,
 * loads the settings and attaches change handlers; UpdateNewPlateRunScreenSetModelSettings does
 * the same when another plate becomes active. The m_ignoreAuditTrail flag is raised while the code
 * itself changes properties, and the fluorescence term check boxes work as a single choice kept in
 * step with the shared TermSettings in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Infrastructure.Events;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Module.Analysis.Models;
using Agilent.AriaMx.Module.PlateSetup.Models;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using AlleleDiscriminationAnalysis = Agilent.AriaMx.ModelNew.Analysis.AlleleDiscriminationAnalysis;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so every panel keeps its own
    /// plate, settings and event subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AlleleDeterminationPlotSettingsViewModel : MultiExperimentsPlotsControlViewModel, IUnsubscribable
    {
        #region Field

        /// <summary>
        /// Term whose values are plotted. It follows the checked entry of
        /// FluorescenceTermDataCollection, and both term handlers compare against it so a change
        /// that has already been applied is not applied a second time.
        /// </summary>
        private AnalysisTerm m_selectedFluorescenceTerm;
        private ObservableCollection<AnalysisTermData> m_fluorescenceTermDataCollection;
        private bool m_isCt;
        /// <summary>
        /// One-based cycle shown in the panel. The scatter plot result stores the same cycle
        /// zero-based, so reads add one (SetLastCycleValue) and writes subtract one
        /// (ApplyLastCycleToAllExperimentsCommand).
        /// </summary>
        private int m_lastcycle;
        /// <summary>
        /// Input bounds for LastCycle: the maximum is the result's last cycle number plus one, or 1
        /// when the result reports none, and the minimum is always set to 1.
        /// </summary>
        private int m_lastCycleMax;

        private int m_lastCycleMin;

        private bool m_isMoreSetting;
        private bool m_resetHetero;
        /// <summary>
        /// Dye names of the two alleles; only used to build the default heterozygous label in
        /// HeteroDisplayString.
        /// </summary>
        private string m_alleleADye;
        private string m_alleleBDye;

        /// <summary>
        /// Group names kept trimmed; each setter compares the trimmed text, so whitespace-only
        /// edits do nothing.
        /// </summary>
        private String m_renameAlleleA;
        private String m_renameAlleleB;
        private String m_renameBoth;
        /// <summary>
        /// The three genotype-call flags behave like radio buttons: setting one to true clears the
        /// other two, and setting one to false only changes that flag.
        /// </summary>
        private bool m_isGenotypeCallNone;
        private bool m_isGenotypeCallAuto;
        private bool m_isGenotypeCallManual;

        /// <summary>
        /// While true, the property setters skip audit logging, so changes made when loading a
        /// plate or reacting to events are not recorded as user edits.
        /// </summary>
        private bool m_ignoreAuditTrail;

        /// <summary>
        /// Scatter plot result of the analysis: its ScatterPointType selects the plotted term, and
        /// it holds the last cycle numbers per plate. It stays null until found among the analysis
        /// results.
        /// </summary>
        private ScatterPlotAnalysisResult m_scatterPlotResult;
        /// <summary>
        /// Tokens kept so UnsubscribeEventAggregatorEvents can release each aggregator subscription
        /// and null it.
        /// </summary>
        private SubscriptionToken m_genotypeCallChangeToken;
        private SubscriptionToken m_toggleSelectedExperimentModeEventToken;
        private SubscriptionToken m_unsubscribeEventHandlersToken;
        private SubscriptionToken m_importInstrumentDataCompletedEventToken;
        private SubscriptionToken m_activePlotsChangedToken;
        /// <summary>
        /// Settings object of the plate currently shown. The setters write into it, and its
        /// PropertyChanged feeds AlleleDiscriminationAnalysisSettings_PropertyChanged.
        /// </summary>
        private AlleleDiscriminationAnalysis m_alleleDiscriminationAnalysis; // part of analysis settings

        #endregion

        #region Constructor

        /// <summary>
        /// Only forwards the services to the base class; commands and subscriptions are built in
        /// the overrides further down.
        /// </summary>
        [ImportingConstructor]
        public AlleleDeterminationPlotSettingsViewModel(
            IEventAggregator eventAggregator,
            IExperimentService service,
            IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        #endregion

        #region ICommand

        /// <summary>
        /// Publishes ResetGenotypes for the current plate; the command is created in
        /// InitializeCommands.
        /// </summary>
        public ICommand ResetCommand { get; private set; }

        public ICommand MoreLessCommand { get; private set; }

        /// <summary>
        /// Marks the heterozygous label as user-defined as soon as a key is pressed in its text
        /// box.
        /// </summary>
        public ICommand HeteroTextBoxKeyDownCommand { get; private set; }

        public ICommand DisplayAllCommand { get; private set; }

        /// <summary>
        /// Can run only when more than one plate is loaded and the analysis mode is Experiment.
        /// </summary>
        public ICommand ApplyLastCycleToAllExperimentsCommand { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Wraps the screen settings for the shown plate; IsMoreSetting, ResetHetero and IsCt write
        /// through to it. It is replaced on each plate load, so setters that use it need a plate to
        /// have been loaded first.
        /// </summary>
        public AlleleDiscriminationAnalysisSettingData AlleleDeterminationSettingData { get; set; }

        /// <summary>
        /// Whether the plate is a plate read, whose scatter plots the plate-read term.
        /// </summary>
        private bool IsPlateRead
        {
            // False when no plate model is loaded, in which case the real-time term lists and
            // properties are used.
            get { return PlateRunScreenSetModel != null && PlateRunScreenSetModel.CurrentProtocolType == ProtocolType.AlleleDiscriminationPlateRead; }
        }

        public ObservableCollection<AnalysisTermData> FluorescenceTermDataCollection
        {
            get { return m_fluorescenceTermDataCollection; }
            set
            {
                if (m_fluorescenceTermDataCollection == value) return;
                m_fluorescenceTermDataCollection = value;
                RaisePropertyChanged(() => FluorescenceTermDataCollection);
            }
        }

        /// <summary>
        /// Switching Ct use changes which terms are offered and which TermSettings property the
        /// selection is stored in.
        /// </summary>
        public bool IsCt
        {
            get { return m_isCt; }
            set
            {
                if (m_isCt == value) return;

                // Turning Ct on while manual calls exist asks through RemovedManualSettingMessage;
                // a false answer abandons the change and leaves IsCt as it was. An accepted answer
                // moves the mode to Auto. When no callback is set, the change goes ahead and
                // Manual stays set.
                if (value && IsGenotypeCallManual && RemovedManualSettingMessage != null)
                {
                    if (!RemovedManualSettingMessage.Invoke()) return;
                    IsGenotypeCallManual = false;

                    IsGenotypeCallAuto = true;
                }

                m_isCt = value;

                RaisePropertyChanged(() => IsCt);

                // Rebuilds the term check boxes because Ct mode offers the first two real-time
                // terms and other modes offer five others.
                InitializeFluorescenceTerm();

                // AlleleDeterminationSettingData must already exist here;
                // UpdateAnalysisSettingsData assigns it before it sets IsCt.
                AlleleDeterminationSettingData.UseCt = m_isCt;
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(
                       AuditTrailStringBuilder.Compose(
                       AuditComponent.UserInterface,
                       AuditProperty.UseCt,
                       AlleleDeterminationSettingData.UseCt,
                       TwoStateMode.EnabledDisabled));
                }

                PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.UseCt);
            }
        }

        public int LastCycle
        {
            get { return m_lastcycle; }
            set
            {
                if (m_lastcycle == value) return;

                // The audit entry records the old and new value, so it has to be written before
                // m_lastcycle is overwritten.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(
                    AuditTrailStringBuilder.Compose(
                    AuditComponent.UserInterface,
                    AuditPropertyType.Lastcycle,
                    m_lastcycle.ToString(),
                    value.ToString()));
                }

                m_lastcycle = value;
                RaisePropertyChanged(() => LastCycle);
                // Writes into the plate's settings; if that object raises LastCycle back to this
                // class, the equality check at the top of the setter ends the round trip.
                m_alleleDiscriminationAnalysis.LastCycle = m_lastcycle;

                PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.LastCycle);
            }
        }

        /// <summary>
        /// Only a bound for the input; the setter does not clamp LastCycle to it.
        /// </summary>
        public int LastCycleMax
        {
            get { return m_lastCycleMax; }
            set
            {
                if (m_lastCycleMax == value) return;
                m_lastCycleMax = value;
                RaisePropertyChanged(() => LastCycleMax);
            }
        }

        public int LastCycleMin
        {
            get { return m_lastCycleMin; }
            set
            {
                if (m_lastCycleMin == value) return;
                m_lastCycleMin = value;
                RaisePropertyChanged(() => LastCycleMin);
            }
        }

        /// <summary>
        /// Raises no change notification; the value only feeds HeteroDisplayString.
        /// </summary>
        public string AlleleADye
        {
            get { return m_alleleADye; }
            set
            {
                if (value == m_alleleADye) return;
                m_alleleADye = value;
            }
        }

        public string AlleleBDye
        {
            get { return m_alleleBDye; }
            set
            {
                if (value == m_alleleBDye) return;
                m_alleleBDye = value;
            }
        }

        public string RenameAlleleA
        {
            get { return m_renameAlleleA; }
            set
            {
                // Trim is called on the incoming value, so assigning null throws
                // NullReferenceException before any state changes.
                var renameAlleleA = value.Trim();

                if (m_renameAlleleA == renameAlleleA) return;
                m_renameAlleleA = renameAlleleA;

                // The old name for the audit entry is read from the settings object, which still
                // holds it until the assignment below.
                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(
                     AuditTrailStringBuilder.Compose(
                     AuditComponent.UserInterface,
                     AuditPropertyType.RenameAlleleA,
                     m_alleleDiscriminationAnalysis.AlleleAGroupName,
                     m_renameAlleleA));
                }

                m_alleleDiscriminationAnalysis.AlleleAGroupName = m_renameAlleleA;

                RaisePropertyChanged(() => RenameAlleleA);
                PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.AlleleAGroupName);
            }
        }

        public string RenameAlleleB
        {
            get { return m_renameAlleleB; }
            set
            {
                var renameAlleleB = value.Trim();
                if (m_renameAlleleB == renameAlleleB) return;
                m_renameAlleleB = renameAlleleB;

                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(
                     AuditTrailStringBuilder.Compose(
                     AuditComponent.UserInterface,
                     AuditPropertyType.RenameAlleleB,
                     m_alleleDiscriminationAnalysis.AlleleBGroupName,
                     m_renameAlleleB));
                }

                m_alleleDiscriminationAnalysis.AlleleBGroupName = m_renameAlleleB;

                RaisePropertyChanged(() => RenameAlleleB);
                PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.AlleleBGroupName);
            }
        }

        public string RenameBoth
        {
            get { return m_renameBoth; }
            set
            {
                // Written both by the user and by HeteroDisplayString, which builds a default
                // label from the dye names.
                var renameBoth = value.Trim();
                if (m_renameBoth == renameBoth) return;
                m_renameBoth = renameBoth;

                if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                {
                    AddAuditTrail(
                     AuditTrailStringBuilder.Compose(
                     AuditComponent.UserInterface,
                     AuditPropertyType.RenameHetero,
                     m_alleleDiscriminationAnalysis.AlleleBothGroupName,
                     m_renameBoth));
                }

                m_alleleDiscriminationAnalysis.AlleleBothGroupName = m_renameBoth;

                RaisePropertyChanged(() => RenameBoth);
                PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.AlleleBothGroupName);
            }
        }

        /// <summary>
        /// Only stored in AlleleDeterminationSettingData; it is not audited and no change event is
        /// published.
        /// </summary>
        public bool IsMoreSetting
        {
            get { return m_isMoreSetting; }
            set
            {
                if (m_isMoreSetting == value) return;
                m_isMoreSetting = value;
                RaisePropertyChanged(() => IsMoreSetting);
                AlleleDeterminationSettingData.IsMoreSetting = m_isMoreSetting;
            }
        }

        /// <summary>
        /// Once true, HeteroDisplayString no longer overwrites RenameBoth, which keeps a label the
        /// user typed.
        /// </summary>
        public bool ResetHetero
        {
            get { return m_resetHetero; }
            set
            {
                if (m_resetHetero == value) return;

                m_resetHetero = value;

                RaisePropertyChanged(() => ResetHetero);
                AlleleDeterminationSettingData.ResetHetero = m_resetHetero;
            }
        }

        public bool IsGenotypeCallNone
        {
            get { return m_isGenotypeCallNone; }
            set
            {
                if (m_isGenotypeCallNone == value) return;

                // Leaving manual mode needs confirmation; when RemovedManualSettingMessage returns
                // false the flag stays unchanged.
                if (value && IsGenotypeCallManual && !RemovedManualSettingMessage.Invoke()) return;

                m_isGenotypeCallNone = value;
                if (m_isGenotypeCallNone)
                {
                    // Clearing Manual and Auto with false never prompts, because their setters
                    // only ask when a flag is being set to true.
                    IsGenotypeCallManual = false;
                    IsGenotypeCallAuto = false;
                    PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.GenotypeCallNone);

                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(
                         AuditTrailStringBuilder.Compose(
                         AuditComponent.UserInterface,
                         AuditPropertyType.GenotypeCalls,
                         m_alleleDiscriminationAnalysis.GenotypeCall.ToString(),
                         GenotypeCall.None.ToString()));
                    }

                    // Audit entry above reads the previous GenotypeCall, so this assignment comes
                    // after it.
                    m_alleleDiscriminationAnalysis.GenotypeCall = GenotypeCall.None;
                }
                RaisePropertyChanged(() => IsGenotypeCallNone);
            }
        }

        public bool IsGenotypeCallAuto
        {
            get { return m_isGenotypeCallAuto; }
            set
            {
                if (m_isGenotypeCallAuto == value) return;

                // Same confirmation as IsGenotypeCallNone: switching from Manual to Auto is
                // dropped if the user declines.
                if (value && IsGenotypeCallManual && !RemovedManualSettingMessage.Invoke()) return;

                m_isGenotypeCallAuto = value;
                if (m_isGenotypeCallAuto)
                {
                    IsGenotypeCallManual = false;
                    IsGenotypeCallNone = false;
                    PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.GenotypeCallAuto);
                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(
                         AuditTrailStringBuilder.Compose(
                         AuditComponent.UserInterface,
                         AuditPropertyType.GenotypeCalls,
                         m_alleleDiscriminationAnalysis.GenotypeCall.ToString(),
                         GenotypeCall.Auto.ToString()));
                    }

                    m_alleleDiscriminationAnalysis.GenotypeCall = GenotypeCall.Auto;
                }

                RaisePropertyChanged(() => IsGenotypeCallAuto);
            }
        }

        /// <summary>
        /// Entering manual mode needs no confirmation. Unlike the other two flags, the notification
        /// is raised before the other flags are cleared.
        /// </summary>
        public bool IsGenotypeCallManual
        {
            get { return m_isGenotypeCallManual; }
            set
            {
                if (m_isGenotypeCallManual == value) return;
                m_isGenotypeCallManual = value;

                RaisePropertyChanged(() => IsGenotypeCallManual);

                if (m_isGenotypeCallManual)
                {
                    IsGenotypeCallNone = false;
                    IsGenotypeCallAuto = false;
                    PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.GenotypeCallManual);

                    if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                    {
                        AddAuditTrail(
                         AuditTrailStringBuilder.Compose(
                         AuditComponent.UserInterface,
                         AuditPropertyType.GenotypeCalls,
                         m_alleleDiscriminationAnalysis.GenotypeCall.ToString(),
                         GenotypeCall.Manual.ToString()));
                    }

                    m_alleleDiscriminationAnalysis.GenotypeCall = GenotypeCall.Manual;
                }
            }
        }

        /// <summary>
        /// Supplied from outside; it receives the localized confirmation message and returns true
        /// to go on. While it is null the apply command does nothing.
        /// </summary>
        public Func<string, bool> ApplyLastCycleToAllExperimentsFunc { get; set; }

        #endregion
        #region Event Handlers

        /// <summary>
        /// Mirrors changes made to the plate's settings object elsewhere into this panel; the
        /// property name strings must match the settings' property names.
        /// </summary>
        void AlleleDiscriminationAnalysisSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AlleleADye")
            {
                AlleleADye = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye;
                // A dye change may rebuild the heterozygous label, unless ResetHetero marks it as
                // user-defined.
                HeteroDisplayString();

            }
            else if (e.PropertyName == "AlleleBDye")
            {
                AlleleBDye = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye;
                HeteroDisplayString();
            }
            else if (e.PropertyName == "AlleleAGroupName")
            {
                RenameAlleleA = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleAGroupName;
            }
            else if (e.PropertyName == "AlleleBGroupName")
            {
                RenameAlleleB = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBGroupName;

            }
            else if (e.PropertyName == "AlleleBothGroupName")
            {
                RenameBoth = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBothGroupName;

            }
            else if (e.PropertyName == "LastCycle")
            {
                // For the experiment currently running, the cycle is recomputed from the scatter
                // plot result instead of copied from the settings object.
                if (m_experimentService.RunningExperimentKey == Key)
                {
                    SetLastCycleValue();
                }
                else
                {
                    LastCycle = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.LastCycle;
                }
            }
        }

        private void AnalysisTermData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            m_ignoreAuditTrail = true;
            // Only IsChecked changes matter; any other property change on a term entry is ignored.
            if (e.PropertyName == "IsChecked")
            {

                // Checking another term while manual calls exist asks for confirmation; a refusal
                // unchecks the box again.
                if ((sender as AnalysisTermData).IsChecked && IsGenotypeCallManual)
                {
                    if (!RemovedManualSettingMessage.Invoke())
                    {
                        (sender as AnalysisTermData).IsChecked = false;

                        // When the rejected box holds the term currently in use, the first other
                        // checked term becomes the selected allele term so the selection
                        // never points at an unchecked entry.
                        if ((sender as AnalysisTermData).AnalysisTerm == m_selectedFluorescenceTerm)
                        {
                            // For example, with entries T1 and T2 checked and T1 rejected while it
                            // is selected, T2 becomes the selection and is stored for the current
                            // mode.
                            var checkedTermDatas = FluorescenceTermDataCollection.Where(
                                    d => d.IsChecked && d != (sender as AnalysisTermData));
                            if (checkedTermDatas.Count() > 0)
                            {
                                m_selectedFluorescenceTerm = checkedTermDatas.ElementAt(0).AnalysisTerm;
                                if (IsPlateRead)
                                {
                                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AllelePlateReadTerm =
                                        m_selectedFluorescenceTerm;
                                }
                                else
                                {
                                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm =
                                        m_selectedFluorescenceTerm;
                                }
                            }
                        }
                        return;
                    }
                    // Accepted: manual calls are dropped and the mode moves to Auto before the new
                    // term is applied.
                    IsGenotypeCallManual = false;
                    IsGenotypeCallAuto = true;
                }

                // Looks up the first entry for the sender's term; unchecking a box does not pass
                // the IsChecked test below, so unchecking alone never changes the selection.
                var termDatas = FluorescenceTermDataCollection.Where(d => d.AnalysisTerm == (sender as AnalysisTermData).AnalysisTerm);
                if (termDatas.Count() > 0)
                {
                    var termData = termDatas.ElementAt(0);
                    if (termData.IsChecked == true)
                    {
                        if (ApplicationConfigurations.InComplianceMode && AuditTrailService != null && !m_ignoreAuditTrail)
                        {
                            string oldTerm = m_selectedFluorescenceTerm.ToString();
                            string newTerm = termData.AnalysisTerm.ToString();
                            if (AuditProperty.IsDefined(typeof(AuditProperty), oldTerm) && AuditProperty.IsDefined(typeof(AuditProperty), newTerm))
                            {
                                AuditProperty v1 = (AuditProperty)Enum.Parse(typeof(AuditProperty), oldTerm, true);
                                AuditProperty v2 = (AuditProperty)Enum.Parse(typeof(AuditProperty), newTerm, true);

                                if (v1 != v2)
                                {
                                    AddAuditTrail(
                                     AuditTrailStringBuilder.Compose(
                                         AuditComponent.UserInterface,
                                         AuditPropertyType.FluorescenceTerm,
                                         v1,
                                         v2));
                                }
                            }
                        }

                        m_selectedFluorescenceTerm = termData.AnalysisTerm;
                        // A plate read stores the choice as AllelePlateReadTerm, Ct mode as
                        // ThresholdTerm, other modes as AlleleRealTimeTerm, and
                        // TermSettings_PropertyChanged reads the same property back for the
                        // current mode.
                        if (IsPlateRead)
                        {
                            MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AllelePlateReadTerm =
                                termData.AnalysisTerm;
                        }
                        else if (IsCt)
                        {
                            MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm =
                            termData.AnalysisTerm;
                        }
                        else
                        {
                            MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm =
                                termData.AnalysisTerm;
                        }

                        // Makes the scatter plot draw the newly chosen term; m_scatterPlotResult
                        // must already be set.
                        m_scatterPlotResult.ScatterPointType = termData.AnalysisTerm;
                    }
                }
            }
            m_ignoreAuditTrail = false;
        }

        /// <summary>
        /// Reverse direction of AnalysisTermData_PropertyChanged: when the shared TermSettings
        /// change, the matching box is checked and all others are unchecked.
        /// </summary>
        private void TermSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Real-time Ct mode follows ThresholdTerm; every other case follows
            // AllelePlateReadTerm or AlleleRealTimeTerm, chosen by IsPlateRead.
            if (IsCt && !IsPlateRead)
            {
                if (e.PropertyName.EndsWith("ThresholdTerm") || e.PropertyName.EndsWith("FluorescenceTerm"))
                {
                    // Stops the loop: checking a box below fires AnalysisTermData_PropertyChanged,
                    // which writes the same term back into TermSettings.
                    if (m_selectedFluorescenceTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm)
                        return;
                    m_selectedFluorescenceTerm = MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                    var termDatas =
                        FluorescenceTermDataCollection.Where(
                            d =>
                            d.AnalysisTerm == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm);
                    // If the term has no entry in the list, the selection field is updated but the
                    // check boxes stay as they are.
                    if (termDatas.Count() > 0)
                    {
                        var termData = termDatas.ElementAt(0);
                        // Checks the new entry first and then unchecks the rest; unchecking raises
                        // the term handler but changes nothing there.
                        termData.IsChecked = true;
                        foreach (AnalysisTermData d in FluorescenceTermDataCollection)
                        {
                            if (d != termData)
                            {
                                d.IsChecked = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // The term is read before the name test so the same value serves both the
                // comparison and the update.
                AnalysisTerm term = IsPlateRead ? MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AllelePlateReadTerm
                    : MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm;
                if (e.PropertyName.EndsWith(IsPlateRead ? "AllelePlateReadTerm" : "AlleleRealTimeTerm") || e.PropertyName.EndsWith("FluorescenceTerm"))
                {
                    if (m_selectedFluorescenceTerm == term) return;
                    m_selectedFluorescenceTerm = term;
                    var termDatas = FluorescenceTermDataCollection.Where(d => d.AnalysisTerm == term);
                    if (termDatas.Count() > 0)
                    {
                        var termData = termDatas.ElementAt(0);
                        termData.IsChecked = true;
                        foreach (AnalysisTermData d in FluorescenceTermDataCollection)
                        {
                            if (d != termData)
                            {
                                d.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Publishes the experiment Key with the current PlateIndex and the changed setting;
        /// nothing is sent when no aggregator is present.
        /// </summary>
        private void PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty property)
        {
            if (m_eventAggregator == null)
            {
                return;
            }

            m_eventAggregator.GetEvent<AlleleDiscriminationChangedEvent>().Publish(
                new KeyValuePair<String, Tuple<int, AlleleDiscriminationSettingsProperty>>(
                    Key, Tuple.Create(PlateIndex, property)));
        }

        #endregion

        #region Overrides of PlotsControlViewModelBase

        /// <summary>
        /// Each subscription filters on Key and passes true to keep a strong reference, so the
        /// handlers stay alive until UnsubscribeEventAggregatorEvents releases them.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            // The payload holds the key, a plate index and the new GenotypeCall. In Auto mode, a
            // call on this plate switches to Manual; in Manual mode, any call switches back to
            // Auto. For a new Auto call in a multi-experiment view, every plate whose settings are
            // Manual is set to Auto. Audit logging is suppressed throughout.
            m_genotypeCallChangeToken = m_eventAggregator.GetEvent<GenotypeCallChangedEvent>().Subscribe(
                t =>
                    {
                        m_ignoreAuditTrail = true;
                        if (IsGenotypeCallAuto)
                        {
                            if (t.Item2 == PlateIndex)
                            {
                                IsGenotypeCallManual = true;
                            }
                        }
                        else if (IsGenotypeCallManual)
                        {
                            IsGenotypeCallManual = false;
                            IsGenotypeCallAuto = true;
                        }

                        if (t.Item3 == GenotypeCall.Auto && IsMultipleExperimentsType)
                        {
                            for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                            {
                                var alleleDiscriminationAnalysis =
                                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.
                                                                     AlleleDiscriminationAnalysisSettings;
                                if (alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Manual)
                                {
                                    m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.
                                                                     AlleleDiscriminationAnalysisSettings.
                                        GenotypeCall = GenotypeCall.Auto;
                                }
                            }
                        }
                        m_ignoreAuditTrail = false;

                    }, ThreadOption.PublisherThread, true, t => t.Item1 == Key);

            m_toggleSelectedExperimentModeEventToken = m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Subscribe(
                t =>
                {
                    // MEA options are hidden while the selected-experiment mode is on.
                    ShowMEAOptions = !t.Value;
                }, ThreadOption.UIThread, true, t => t.Key == Key);

            // Payload is the experiment key itself; it only detaches the property handlers, not
            // these aggregator subscriptions.
            m_unsubscribeEventHandlersToken =
                m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Subscribe(t =>
                                                                                          {

                                                                                              UnsubscribeEvents();

                                                                                          }, ThreadOption.PublisherThread, true, t => t == Key);

            m_importInstrumentDataCompletedEventToken = m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Subscribe(
                t =>
                {
                    // Term list is rebuilt after instrument data loads, because the selected terms
                    // in TermSettings may have changed.
                    InitializeFluorescenceTerm();
                }, ThreadOption.UIThread, true, t => t.Key == Key);

            m_activePlotsChangedToken = m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Subscribe(
                p =>
                {
                    // Value carries the plate index and the plot; only the allele determination
                    // plot of a multi-experiment view reacts, and the index must be within
                    // PlateCount.
                    if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > p.Value.Item1)
                    {
                        UpdateNewPlateRunScreenSetModelSettings(p.Value.Item1);
                    }
                }, ThreadOption.UIThread, true, p => p.Key == Key && IsMultipleExperimentsType && p.Value.Item2 == Plots.AlleleDetermination);
        }

        /// <summary>
        /// Switches the panel to another plate. The old settings handler is detached first so
        /// changes on the previous plate no longer reach this panel; with no plates it returns
        /// right after that.
        /// </summary>
        private void UpdateNewPlateRunScreenSetModelSettings(int plateIndex)
        {
            if (m_alleleDiscriminationAnalysis != null)
            {
                m_alleleDiscriminationAnalysis.PropertyChanged -= AlleleDiscriminationAnalysisSettings_PropertyChanged;
            }

            if (m_multiPlateRunScreenSetModel.PlateCount == 0)
            {
                return;
            }

            m_ignoreAuditTrail = true;
            PlateIndex = plateIndex;
            PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[plateIndex];

            // Without a scatter plot result, only PlateIndex and PlateRunScreenSetModel change and
            // no settings are loaded.
            if (m_scatterPlotResult != null)
            {
                // The cast throws InvalidCastException if the plate model is not a
                // SinglePlateRunScreenSetModel.
                var singlePlateRunScreenSetModel = (SinglePlateRunScreenSetModel)PlateRunScreenSetModel;
                var analysisMethod = singlePlateRunScreenSetModel.CurrentProtocolInfo;
                bool useOptics = analysisMethod.IsAlleleDiscriminationFluorescenceProbe;

                m_alleleDiscriminationAnalysis = singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings;
                if (m_alleleDiscriminationAnalysis != null)
                {
                    // The manual flag is set before loading, so setters that consult
                    // IsGenotypeCallManual, such as IsCt, see this plate's mode.
                    IsGenotypeCallManual = m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Manual;
                }

                // For example, a last cycle number of 39 gives a maximum of 40; zero or a negative
                // number gives 1.
                LastCycleMax = m_scatterPlotResult.GetLastCycleNumber(plateIndex) <= 0
                                   ? 1
                                   : m_scatterPlotResult.GetLastCycleNumber(plateIndex) + 1;
                LastCycleMin = 1;

                AlleleDeterminationSettingData = new AlleleDiscriminationAnalysisSettingData(
                    m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings, useOptics);
                // UpdateAnalysisSettingsData reads m_alleleDiscriminationAnalysis, so it must not
                // be null here, and LastCycleMax must already be set because a negative stored
                // cycle falls back to it.
                UpdateAnalysisSettingsData(AlleleDeterminationSettingData);

                if (m_alleleDiscriminationAnalysis != null)
                {
                    // Handler is attached after loading, so the writes made by the load itself do
                    // not come back through it.
                    m_alleleDiscriminationAnalysis.PropertyChanged += AlleleDiscriminationAnalysisSettings_PropertyChanged;
                }

                IsMoreSetting = AlleleDeterminationSettingData.IsMoreSetting;
                ResetHetero = AlleleDeterminationSettingData.ResetHetero;
                // Called last so the three genotype flags match the stored GenotypeCall after all
                // other setters have run.
                SetGenotypeCall();
            }

            m_ignoreAuditTrail = false;
        }

        protected override void InitializeCommands()
        {
            DisplayAllCommand = new RelayCommand(n =>
            {
                PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.DisplayAll);
            });

            ResetCommand = new RelayCommand(n =>
            {
                PublishAlleleDiscriminationChangedEvent(AlleleDiscriminationSettingsProperty.ResetGenotypes);
            });

            MoreLessCommand = new RelayCommand(n =>
            {
                // The parameter is compared as text: "Visibility" expands the extra settings and
                // any other value collapses them; a null parameter throws NullReferenceException
                // from ToString.
                IsMoreSetting = n.ToString() == "Visibility";
            });

            HeteroTextBoxKeyDownCommand = new RelayCommand(n =>
            {
                ResetHetero = true;
            });

            ApplyLastCycleToAllExperimentsCommand = new RelayCommand(n =>
            {
                if (ApplyLastCycleToAllExperimentsFunc != null &&
                        ApplyLastCycleToAllExperimentsFunc(
                            LocalizationManager.GetLocalizedString("AppplyLastCycleToAllExperimentMessage")))
                {
                    if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel != null && m_scatterPlotResult != null)
                    {
                        for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                        {
                            if (PlateIndex != i)
                            {
                                // The scatter plot result takes the zero-based cycle; for example,
                                // LastCycle 35 stores 34 there and 35 in each plate's settings.
                                // The current plate is skipped because it already holds the value.
                                m_scatterPlotResult.SetAnalysisLastCycleNumber(i, LastCycle - 1);
                                m_multiPlateRunScreenSetModel[i].AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.LastCycle = LastCycle;
                            }
                        }
                    }
                }
            }, n => m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > 1 && AnalysisMode == AnalysisMode.Experiment);

        }

        /// <summary>
        /// Each token is nulled after release, so calling this again does nothing more.
        /// </summary>
        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            if (m_eventAggregator != null)
            {
                if (m_genotypeCallChangeToken != null)
                {
                    m_eventAggregator.GetEvent<GenotypeCallChangedEvent>().Unsubscribe(m_genotypeCallChangeToken);
                    m_genotypeCallChangeToken = null;
                }

                if (m_toggleSelectedExperimentModeEventToken != null)
                {
                    m_eventAggregator.GetEvent<ToggleSelectedExperimentModeEvent>().Unsubscribe(m_toggleSelectedExperimentModeEventToken);
                    m_toggleSelectedExperimentModeEventToken = null;
                }

                if (m_unsubscribeEventHandlersToken != null)
                {
                    m_eventAggregator.GetEvent<UnsubscribeEventHandlersEvent>().Unsubscribe(m_unsubscribeEventHandlersToken);
                    m_unsubscribeEventHandlersToken = null;
                }

                if (m_importInstrumentDataCompletedEventToken != null)
                {
                    m_eventAggregator.GetEvent<LoadInstrumentDataCompletedEvent>().Unsubscribe(m_importInstrumentDataCompletedEventToken);
                    m_importInstrumentDataCompletedEventToken = null;
                }

                if (m_activePlotsChangedToken != null)
                {
                    m_eventAggregator.GetEvent<ActivePlotsChangedEvent>().Unsubscribe(m_activePlotsChangedToken);
                    m_activePlotsChangedToken = null;
                }
            }
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Detaches handlers from the previous plate and term list before anything new is
            // loaded.
            UnsubscribeEvents();

            ShowMEAOptions = IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 1;

            // In a multi-experiment view the last unfiltered plate is shown; for example, with
            // three plates and the third filtered, PlateIndex becomes 1. If every plate is
            // filtered, PlateIndex keeps its earlier value.
            if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel.PlateCount > 0)
            {
                for (int i = m_multiPlateRunScreenSetModel.PlateCount - 1; i >= 0; i--)
                {
                    if (!m_multiPlateRunScreenSetModel.IsPlateFiltered(i))
                    {
                        PlateIndex = i;
                        break;
                    }
                }
            }
            else
            {
                PlateIndex = 0;
            }

            if (m_multiPlateRunScreenSetModel.PlateCount > PlateIndex)
            {
                PlateRunScreenSetModel = m_multiPlateRunScreenSetModel[PlateIndex];
            }

            // Stops here for protocols that are not allele discrimination, before any settings
            // object is read.
            if (PlateRunScreenSetModel == null || !AlleleDeterminationPlotViewModel.IsAlleleDiscrimination(PlateRunScreenSetModel.CurrentProtocolType)) return;

            IDictionary<AnalysisResultType, IAnalysisResult> results = MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
            if (results.ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult))
            {
                m_scatterPlotResult = (ScatterPlotAnalysisResult)results[AnalysisResultType.ScatterPlotAnalysisResult];
            }

            m_alleleDiscriminationAnalysis = PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings;

            m_ignoreAuditTrail = true;
            // Manual state is set before the settings load for the same reason as in
            // UpdateNewPlateRunScreenSetModelSettings.
            IsGenotypeCallManual = m_alleleDiscriminationAnalysis.GenotypeCall == GenotypeCall.Manual;

            if (m_scatterPlotResult != null && MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                var plateRunScreenSetModel = MultiPlateRunScreenSetModel[PlateIndex];
                var analysisMethod = plateRunScreenSetModel.CurrentProtocolInfo;
                bool useOptics = analysisMethod.IsAlleleDiscriminationFluorescenceProbe;

                // Same rule as in UpdateNewPlateRunScreenSetModelSettings, but the plate index is
                // found by plate name.
                LastCycleMax = m_scatterPlotResult.GetLastCycleNumber(MultiPlateRunScreenSetModel.GetPlateIndex(PlateRunScreenSetModel.Name)) <= 0
                       ? 1
                       : m_scatterPlotResult.GetLastCycleNumber(MultiPlateRunScreenSetModel.GetPlateIndex(PlateRunScreenSetModel.Name)) + 1;
                LastCycleMin = 1;

                AlleleDeterminationSettingData = new AlleleDiscriminationAnalysisSettingData(
                    m_multiPlateRunScreenSetModel.AnalysisModel.ScreenSettings, useOptics);
                UpdateAnalysisSettingsData(AlleleDeterminationSettingData);
                // Rebuilt after the settings load so the check boxes reflect the current
                // TermSettings and the scatter plot result gets the selected term.
                InitializeFluorescenceTerm();                
                if (PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings != null)
                {
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.PropertyChanged += AlleleDiscriminationAnalysisSettings_PropertyChanged;
                }
                IsMoreSetting = AlleleDeterminationSettingData.IsMoreSetting;
                ResetHetero = AlleleDeterminationSettingData.ResetHetero;
                SetGenotypeCall();
                if (MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
                {
                    // TermSettings handler is attached only here and detached again in
                    // UnsubscribeEvents.
                    MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged += TermSettings_PropertyChanged;
                } 
            }

            m_ignoreAuditTrail = false;
        }

        protected override void RefreshAfterConvertExperiment()
        {
            // A converted experiment is reloaded through the same path as a new model.
            PostUpdateForNewMultiPlateRunScreenSetModel();
        }

        #endregion

        #region Init

        private void InitializeFluorescenceTerm()
        {
            // Detaches the old entries before clearing them, so they no longer call back into this
            // view model.
            if (FluorescenceTermDataCollection != null)
            {
                // for garbage collect
                foreach (var termData in FluorescenceTermDataCollection)
                {
                    termData.PropertyChanged -= AnalysisTermData_PropertyChanged;
                }
                FluorescenceTermDataCollection.Clear();
            }

            FluorescenceTermDataCollection = new ObservableCollection<AnalysisTermData>();

            List<AnalysisTerm> terms = new List<AnalysisTerm>();
            if (IsPlateRead)
            {
                // Plate read offers its whole list; Ct mode offers indices 0 and 1 of the
                // real-time list; other modes offer indices 2 to 6, which are five terms.
                terms.AddRange(AnalysisTermSettings.AlleleDiscriminationPlateReadCollection);
            }
            else if (IsCt)
            {
                for (int i = 0; i < 2; i++)
                {
                    terms.Add(AnalysisTermSettings.AlleleDiscriminationRealTimeCollection[i]);
                }
            } 
            else
            {
                for (int i = 2; i < 7; i++)
                {
                    terms.Add(AnalysisTermSettings.AlleleDiscriminationRealTimeCollection[i]);
                }
            }

            foreach (var t in terms)
            {
                var termData = new AnalysisTermData();
                termData.AnalysisTerm = t;
                termData.Description = AnalysisTermSettings.TermsDescription[t];

                // Without a multi-plate model the method returns early and the new collection
                // stays empty.
                if (MultiPlateRunScreenSetModel == null) return;

                if (IsPlateRead)
                {
                    termData.IsChecked = t == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AllelePlateReadTerm;
                }
                else if (IsCt)
                {
                    //DOC: default is threshold term for Ct assay
                    termData.IsChecked = t == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.ThresholdTerm;
                }
                else
                {
                    //DOC: default is rfu term for Allele Discrimination assay
                    termData.IsChecked = t == MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.AlleleRealTimeTerm;
                }

                // The checked entry becomes the selection and the plotted type; if no term
                // matches, the previous selection stays.
                if (termData.IsChecked)
                {
                    m_selectedFluorescenceTerm = t;
                    if (m_scatterPlotResult != null)
                    {
                        m_scatterPlotResult.ScatterPointType = t;
                    }                    
                }

                // Attached after IsChecked is set, so setting the initial state does not run the
                // change handler.
                termData.PropertyChanged += AnalysisTermData_PropertyChanged;

                FluorescenceTermDataCollection.Add(termData);
            }

            RaisePropertyChanged(() => FluorescenceTermDataCollection);
        }

        /// <summary>
        /// Reads the cycle bounds and the analysis cycle from the scatter plot result, which stores
        /// them zero-based; for example, an analysis cycle of 29 shows as 30, and zero or less
        /// shows as 1.
        /// </summary>
        private void SetLastCycleValue()
        {
            if (m_scatterPlotResult != null && PlateIndex >= 0)
            {
                int max = m_scatterPlotResult.GetLastCycleNumber(PlateIndex);
                LastCycleMax = max <= 0 ? 1: max + 1;
                LastCycleMin = 1;

                int lastCycleNumber = m_scatterPlotResult.GetAnalysisLastCycleNumber(PlateIndex);
                LastCycle = lastCycleNumber <= 0 ? 1 : lastCycleNumber + 1;
            }
            else
            {
                // Without a result or with a negative plate index, all three values fall back to
                // 1.
                LastCycleMax = 1;
                LastCycleMin = 1;
                LastCycle = 1;
            }
        }

        /// <summary>
        /// Copies the stored settings into the panel; callers raise m_ignoreAuditTrail first, so
        /// these assignments are not audited.
        /// </summary>
        private void UpdateAnalysisSettingsData(AlleleDiscriminationAnalysisSettingData data)
        {
            AlleleDeterminationSettingData = data;

            // A negative stored cycle means no cycle was chosen, so the maximum is used; for
            // example, a stored -1 with LastCycleMax 40 gives 40.
            if (m_alleleDiscriminationAnalysis.LastCycle < 0)
                LastCycle = LastCycleMax;
            else
                LastCycle = m_alleleDiscriminationAnalysis.LastCycle;

            // Group names are trimmed by their setters and throw if the settings hold null.
            RenameAlleleA = m_alleleDiscriminationAnalysis.AlleleAGroupName;
            RenameAlleleB = m_alleleDiscriminationAnalysis.AlleleBGroupName;
            AlleleADye = m_alleleDiscriminationAnalysis.AlleleADye;
            AlleleBDye = m_alleleDiscriminationAnalysis.AlleleBDye;
            // The heterozygous label is taken from the settings as stored, not rebuilt from the
            // dyes.
            RenameBoth = m_alleleDiscriminationAnalysis.AlleleBothGroupName;

            // Set last because changing Ct use rebuilds the term list and may ask about manual
            // calls.
            IsCt = AlleleDeterminationSettingData.UseCt;
        }

        /// <summary>
        /// Builds the default heterozygous label from the two dye names unless ResetHetero marks
        /// the label as user-defined.
        /// </summary>
        public void HeteroDisplayString()
        {
            if (!ResetHetero)
            {
                // Empty dye names are replaced by the localized none text, and that text is
                // written back into the dye properties.
                if (string.IsNullOrEmpty(AlleleADye))
                    AlleleADye = LocalizationManager.GetLocalizedString("NoneWithoutBracket");
                if (string.IsNullOrEmpty(AlleleBDye))
                    AlleleBDye = LocalizationManager.GetLocalizedString("NoneWithoutBracket");

                // Both dyes equal to "None" give the localized Hetero label; otherwise the names
                // are joined, for example "Dye1 and Dye2".
                if (AlleleADye == "None" & AlleleBDye == "None")
                    RenameBoth = LocalizationManager.Hetero;
                else
                    RenameBoth = AlleleADye + " and " + AlleleBDye;
            }
        }

        /// <summary>
        /// Clears all three flags first so the switch leaves exactly one set. Because Manual is
        /// already false when the chosen flag is set, no confirmation is shown; an unknown value
        /// leaves all three false.
        /// </summary>
        private void SetGenotypeCall()
        {
            IsGenotypeCallAuto = false;
            IsGenotypeCallManual = false;
            IsGenotypeCallNone = false;
            switch (m_alleleDiscriminationAnalysis.GenotypeCall)
            {
                case GenotypeCall.None:
                    IsGenotypeCallNone = true;
                    break;
                case GenotypeCall.Auto:
                    IsGenotypeCallAuto = true;
                    break;
                case GenotypeCall.Manual:
                    IsGenotypeCallManual = true;
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Implement IUnsubscribable

        /// <summary>
        /// Detaches the handlers on the current plate's settings, the shared TermSettings and every
        /// term entry, then empties the list. The null checks let it run before anything has been
        /// loaded; aggregator subscriptions are released separately.
        /// </summary>
        public void UnsubscribeEvents()
        {
            if (PlateRunScreenSetModel != null &&
                    PlateRunScreenSetModel.AnalysisScreenModel != null &&
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null &&
                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings != null)
            {
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.PropertyChanged -= AlleleDiscriminationAnalysisSettings_PropertyChanged;
            }

            if (MultiPlateRunScreenSetModel != null && MultiPlateRunScreenSetModel.AnalysisModel != null
                && MultiPlateRunScreenSetModel.AnalysisModel.TermSettings != null)
            {
                MultiPlateRunScreenSetModel.AnalysisModel.TermSettings.PropertyChanged -= TermSettings_PropertyChanged;
            }

            if (FluorescenceTermDataCollection != null && FluorescenceTermDataCollection.Count > 0)
            {
                foreach (var termData in FluorescenceTermDataCollection)
                {
                    termData.PropertyChanged -= AnalysisTermData_PropertyChanged;
                }
                FluorescenceTermDataCollection.Clear();
            }
        }

        #endregion
    }
}
