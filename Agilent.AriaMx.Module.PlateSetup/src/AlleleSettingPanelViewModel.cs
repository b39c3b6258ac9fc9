/*
 * Keeps the lists and selections for two allele dyes, A and B, in step with a plate setup, and
 * writes each chosen dye into both the analysis criteria and the plate protocol. The dye list is
 * rebuilt whenever the protocol, its active well, the allele analysis settings or the experiment
 * change. A chosen dye also renames the wells that act as A, B or mixed positive controls.
 * InitializeNewPlateSetupModel attaches the model handlers only when allele analysis applies, and
 * the two Unsubscribe overrides detach them and the event aggregator subscriptions. Selection
 * changes run inside one PlateSetup undo/redo action.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.PlateSetup.Events;
using Agilent.AriaMx.Configuration;
using Microsoft.Practices.Prism.Events;
using System.ComponentModel;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// MEF NonShared creation gives every import its own instance, so each panel holds its own
    /// selections and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AlleleSettingPanelViewModel : PlateSetupViewModelBase
    {
        /// <summary>
        /// The same collection instance is edited in place by UpdateAlleleDyeList, which keeps
        /// r_none at index 0 and the other entries in the order they were first added.
        /// </summary>
        private ObservableCollection<string> m_alleleDyeList = new ObservableCollection<string>();
        /// <summary>
        /// Backing value for the combo selection; unlike AlleleADye, it holds r_none rather than an
        /// empty string when no dye is chosen.
        /// </summary>
        private string m_selectedAlleleADye;
        private string m_selectedAlleleBDye;
        /// <summary>
        /// Subscription tokens are kept so UnsubscribeEventAggregatorEvents can remove each
        /// subscription and null the token.
        /// </summary>
        private SubscriptionToken m_selectedWellTypeChangedToken;
        private SubscriptionToken m_updateConvertedExperimentToken;
        private SubscriptionToken m_selectedWellDyeChangedToken;
        /// <summary>
        /// Localized "none" entry in angle brackets; it stands for no dye in the list and becomes
        /// an empty string when written to the settings.
        /// </summary>
        readonly string r_none = string.Format("<{0}>", LocalizationManager.NoneWithoutBracket);

        [ImportingConstructor]
        public AlleleSettingPanelViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        public ICommand AlleleSelectionChangedCommand { get; private set; }

        //bindding properties
        public ObservableCollection<string> AlleleDyeList
        {
            get { return m_alleleDyeList; }
            // The setter raises PropertyChanged even when given the same instance, which
            // UpdateAlleleDyeList uses to refresh bindings after editing the list in place.
            set
            {
                m_alleleDyeList = value;
                RaisePropertyChanged(() => AlleleDyeList);
            }
        }

        public string AlleleADyeSelectedItem
        {
            get { return m_selectedAlleleADye; }
            set
            {
                // The equality guard stops a repeated value from opening a new undo action and
                // rewriting both dyes.
                if (m_selectedAlleleADye == value)
                {
                    return;
                }

                // A null selection clears the stored dye first, so AlleleSelectionChanged then
                // sees an empty current dye and keeps it empty.
                if (value == null)
                {
                    AlleleADye = string.Empty;
                }

                // The field must be set before AlleleSelectionChanged, which reads
                // AlleleADyeSelectedItem to decide the new dye.
                m_selectedAlleleADye = value;
                AlleleSelectionChanged();
                RaisePropertyChanged(() => AlleleADyeSelectedItem);
            }
        }

        public string AlleleBDyeSelectedItem
        {
            get { return m_selectedAlleleBDye; }
            set
            {
                if (m_selectedAlleleBDye == value)
                {
                    return;
                }

                if (value == null)
                {
                    AlleleBDye = string.Empty;
                }

                m_selectedAlleleBDye = value;
                AlleleSelectionChanged();
                RaisePropertyChanged(() => AlleleBDyeSelectedItem);
            }
        }

        public string AlleleADye
        {
            // The analysis settings hold the value that counts; the plate protocol's AlleleA is
            // only written alongside it.
            get
            {
                return PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye;
            }
            set
            {
                if (PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye != value)
                {
                    // The generated names are captured before the dye changes because
                    // GetAlleleControlName builds them from the current dye; UpdateAlleleWells
                    // uses them to tell generated names from names the user typed. Example: A
                    // changes from FAM to ROX with B HEX; wells named "FAM+" become "ROX+", and
                    // mixed wells named "FAM+HEX+" become "ROX+HEX+".
                    string oldName = GetAlleleControlName(QpcrWellType.ALLELE_A_POSITIVE_CONTROL);
                    string oldMixedName = GetAlleleControlName(QpcrWellType.MIXED_POSITIVE_CONTROL);

                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye = value;
                    PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.AlleleA = value;

                    UpdateAlleleWells(QpcrWellType.ALLELE_A_POSITIVE_CONTROL, oldName);
                    UpdateAlleleWells(QpcrWellType.MIXED_POSITIVE_CONTROL, oldMixedName);

                    RaisePropertyChanged(() => AlleleADye);
                }
            }
        }
        
        public string AlleleBDye
        {
            get
            {
                return PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye;
            }
            set
            {
                if (PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye != value)
                {
                    // Same steps as AlleleADye, for the B control wells and the mixed wells.
                    string oldName = GetAlleleControlName(QpcrWellType.ALLELE_B_POSITIVE_CONTROL);
                    string oldMixedName = GetAlleleControlName(QpcrWellType.MIXED_POSITIVE_CONTROL);

                    PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye = value;
                    PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.AlleleB = value;

                    UpdateAlleleWells(QpcrWellType.ALLELE_B_POSITIVE_CONTROL, oldName);
                    UpdateAlleleWells(QpcrWellType.MIXED_POSITIVE_CONTROL, oldMixedName);

                    RaisePropertyChanged(() => AlleleBDye);
                }
            }
        }

        public override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();

            // Each chain of null checks lets this run when any model along the path is missing.
            if (PlateProtocolModel != null)
            {
                PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;
            }

            if (PlateSetupScreenModel != null && PlateSetupScreenModel.PlateProtocol != null)
            {
                PlateSetupScreenModel.PlateProtocol.PropertyChanged -= PlateProtocolPropertyChanged;
            }

            if (PlateRunScreenSetModel != null && PlateRunScreenSetModel.AnalysisScreenModel != null && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria != null && PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings != null)
            {
                PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.PropertyChanged -= AlleleDiscriminationAnalysisSettings_PropertyChanged;
            }
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Tokens are nulled after unsubscribing, so a later call skips them.
            if (m_eventAggregator != null && m_selectedWellTypeChangedToken != null)
            {
                m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Unsubscribe(m_selectedWellTypeChangedToken);
                m_selectedWellTypeChangedToken = null;
            }

            if (m_eventAggregator != null && m_updateConvertedExperimentToken != null)
            {
                m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Unsubscribe(m_updateConvertedExperimentToken);
                m_updateConvertedExperimentToken = null;
            }

            if (m_selectedWellDyeChangedToken != null)
            {
                m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>().Unsubscribe(m_selectedWellDyeChangedToken);
                m_selectedWellDyeChangedToken = null;
            }
        }

        protected override void InitializeNewPlateSetupModel()
        {
            // The handlers are attached only when the first plate's analysis has a scatter plot
            // result, or when the first plate was originally an AQ_MultiComponent protocol;
            // otherwise the method returns with nothing attached.
            if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.AnalysisModel == null || m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis == null || !m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ScatterPlotAnalysisResult))
            {
                if (m_multiPlateRunScreenSetModel == null || m_multiPlateRunScreenSetModel.PlateCount <= 0 || m_multiPlateRunScreenSetModel[0].OriginalProtocolType != Agilent.AriaMx.Configuration.ProtocolType.AQ_MultiComponent)
                {
                    return;
                }
            }

            // Removing each handler before adding it keeps repeated initialization from attaching
            // it twice.
            PlateProtocolModel.ElementChanged -= PlateProtocolModel_ElementChanged;
            PlateSetupScreenModel.PlateProtocol.PropertyChanged                         -= PlateProtocolPropertyChanged;
            PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.PropertyChanged -= AlleleDiscriminationAnalysisSettings_PropertyChanged;

            PlateProtocolModel.ElementChanged                                           += PlateProtocolModel_ElementChanged;
            PlateSetupScreenModel.PlateProtocol.PropertyChanged                         += PlateProtocolPropertyChanged;
            PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.PropertyChanged += AlleleDiscriminationAnalysisSettings_PropertyChanged;

            // Both selections are cleared here and then recomputed from the stored dyes by
            // UpdateAlleleDyeList.
            m_selectedAlleleADye = null;
            m_selectedAlleleBDye = null;
            UpdateAlleleDyeList();
        }

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
            // Only events whose Key matches this experiment reach the handler; the well type in
            // the payload selects which control wells are renamed. The third argument keeps a
            // strong reference to the handler.
            m_selectedWellTypeChangedToken = m_eventAggregator.GetEvent<SelectedWellTypeChangedEvent>().Subscribe(n =>
            {
                UpdateAlleleWells(n.Value);
            }, ThreadOption.PublisherThread, true, n => n.Key == Key);

            // After a converted experiment, the list is rebuilt and an empty stored dye is shown
            // as r_none; this handler does not check that a stored dye is in the list.
            m_updateConvertedExperimentToken = m_eventAggregator.GetEvent<UpdateConvertedExperimentEvent>().Subscribe(n =>
            {
                UpdateAlleleDyeList();
                m_selectedAlleleADye = string.IsNullOrEmpty(AlleleADye) ? r_none : AlleleADye;
                m_selectedAlleleBDye = string.IsNullOrEmpty(AlleleBDye) ? r_none : AlleleBDye;
                RaisePropertyChanged(() => AlleleADyeSelectedItem);
                RaisePropertyChanged(() => AlleleBDyeSelectedItem);
            }, ThreadOption.UIThread, true, n => n.Key == Key);

            // The event is received on the publisher thread and then run directly when that is the
            // UI thread, or queued to the dispatcher without waiting otherwise.
            m_selectedWellDyeChangedToken = m_eventAggregator.GetEvent<SelectedWellDyeChangedEvent>().Subscribe(n =>
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    SelectedWellDyeChanged(n.Value);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        SelectedWellDyeChanged(n.Value);
                    }));
                }
            }, ThreadOption.PublisherThread, true, n => n.Key == Key);
        }

        /// <summary>
        /// Runs only when a current selection has dropped out of the dye list. It picks the well's
        /// new dye if that dye is listed, otherwise r_none. It sets the value through the selection
        /// property, so AlleleSelectionChanged rewrites the stored dyes. Example: A was FAM, FAM is
        /// no longer assigned, the well now uses ROX and ROX is listed, so A becomes ROX.
        /// </summary>
        private void SelectedWellDyeChanged(DyeSettingInfo dyeSettingInfo)
        {
            if (!AlleleDyeList.Contains(AlleleADyeSelectedItem))
            {
                if (AlleleDyeList.Contains(dyeSettingInfo.Dye.DyeName))
                {
                    AlleleADyeSelectedItem = dyeSettingInfo.Dye.DyeName;
                }
                else
                {
                    AlleleADyeSelectedItem = r_none;
                }
            }
            if (!AlleleDyeList.Contains(AlleleBDyeSelectedItem))
            {
                if (AlleleDyeList.Contains(dyeSettingInfo.Dye.DyeName))
                {
                    AlleleBDyeSelectedItem = dyeSettingInfo.Dye.DyeName;
                }
                else
                {
                    AlleleBDyeSelectedItem = r_none;
                }
            }

        }

        /// <summary>
        /// Rebuilds the list from the dyes assigned in the protocol. It adds any new non-empty dye
        /// except the reference dye, removes the reference dye and every entry no longer assigned,
        /// and keeps r_none first. Example: list [&lt;None&gt;, FAM, HEX], assigned {FAM, ROX},
        /// reference ROX, gives [&lt;None&gt;, FAM]. Selections are then set through the fields,
        /// not the properties, so a vanished dye shows as r_none while the stored dye is left
        /// unchanged.
        /// </summary>
        private void UpdateAlleleDyeList()
        {
            var dyeNameSet = PlateProtocolModel.GetUniqueAssignedDyeNames();

            string referenceDye = PlateProtocolModel.ReferenceDye;

            foreach (string dyeName in dyeNameSet)
            {
                if (!string.IsNullOrEmpty(dyeName))
                {
                    if (string.IsNullOrEmpty(referenceDye) || referenceDye != dyeName)
                    {
                        if (!m_alleleDyeList.Contains(dyeName))
                        {
                            m_alleleDyeList.Add(dyeName);
                        }
                    }
                }
            }

            // Removes a reference dye that entered the list before it became the reference dye.
            if (!string.IsNullOrEmpty(referenceDye) && m_alleleDyeList.Contains(referenceDye))
            {
                m_alleleDyeList.Remove(referenceDye);
            }

            // Removals are collected first because removing from the collection while enumerating
            // it throws.
            var toDeleteList = new List<string>();
            foreach (string name in AlleleDyeList)
            {
                bool has = false;
                foreach (string dyeName in dyeNameSet)
                {
                    if (dyeName == name)
                    {
                        has = true;
                    }
                }

                if (!has )
                {
                    toDeleteList.Add(name);
                }
            }

            foreach (string name in toDeleteList)
            {
                // r_none is never an assigned dye, so it is always collected and must be skipped
                // here.
                if (name != r_none)
                {
                    m_alleleDyeList.Remove(name); 
                }
            }

            // Insert at 0 and Add both leave r_none first; Add covers the empty list.
            if (!m_alleleDyeList.Contains(r_none))
            {
                if (m_alleleDyeList.Count > 0)
                {
                    m_alleleDyeList.Insert(0, r_none);
                }
                else
                {
                    m_alleleDyeList.Add(r_none);
                }
            }

            AlleleDyeList = m_alleleDyeList;
            string alleleADye = AlleleADye;
            string alleleBDye = AlleleBDye;
            // An empty stored dye, or one that is no longer in the list, shows as r_none.
            m_selectedAlleleADye = string.IsNullOrEmpty(alleleADye) ? r_none : (m_alleleDyeList.Contains(alleleADye) ? alleleADye : r_none);
            m_selectedAlleleBDye = string.IsNullOrEmpty(alleleBDye) ? r_none : m_alleleDyeList.Contains(alleleBDye) ? alleleBDye : r_none;
            RaisePropertyChanged(() => AlleleADyeSelectedItem);
            RaisePropertyChanged(() => AlleleBDyeSelectedItem);
        }

        /// <summary>
        /// Converts both selections into stored dyes and writes them through AlleleADye and
        /// AlleleBDye between StartAction and EndAction of this experiment's PlateSetup undo/redo
        /// manager. EndAction is in finally so the action is closed even on an exception. A real
        /// dye selection becomes the new dye, r_none clears the dye, and a null or empty selection
        /// keeps the current dye.
        /// </summary>
        private void AlleleSelectionChanged()
        {
            try
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").StartAction();
                string oldAlleleA = AlleleADye;
                string oldAlleleB = AlleleBDye;

                if (!string.IsNullOrEmpty(AlleleADyeSelectedItem) && AlleleADyeSelectedItem != r_none)
                {
                    if (AlleleADyeSelectedItem != AlleleADye)
                    {
                        oldAlleleA = AlleleADyeSelectedItem;
                    }
                }
                else if (string.IsNullOrEmpty(oldAlleleA))
                {
                    // Reached only when the selection is null, empty or r_none and the current dye
                    // is empty, so every branch yields an empty string.
                    oldAlleleA = (AlleleADyeSelectedItem == r_none || AlleleADyeSelectedItem == string.Empty) ? string.Empty : PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleADye;
                }
                else if (AlleleADyeSelectedItem == r_none)
                {
                    oldAlleleA = string.Empty;
                }

                if (!string.IsNullOrEmpty(AlleleBDyeSelectedItem) && AlleleBDyeSelectedItem != r_none)
                {
                    if (AlleleBDyeSelectedItem != AlleleBDye)
                    {
                        oldAlleleB = AlleleBDyeSelectedItem;
                    }
                }
                else if (string.IsNullOrEmpty(oldAlleleB))
                {
                    oldAlleleB = (AlleleBDyeSelectedItem == r_none || AlleleBDyeSelectedItem == string.Empty) ? string.Empty : PlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria.AlleleDiscriminationAnalysisSettings.AlleleBDye;
                }
                else if (AlleleBDyeSelectedItem == r_none)
                {
                    oldAlleleB = string.Empty;
                }

                // Both dyes are written even when only one selection changed; the setters ignore
                // unchanged values.
                AlleleADye = oldAlleleA;
                AlleleBDye = oldAlleleB;
            }
            finally
            {
                m_experimentService.GetUndoRedoManager(Key, "PlateSetup").EndAction();
            }
}

        /// <summary>
        /// Runs when a well's type changes. It collects the wells of the given A or B control type
        /// plus all mixed control wells. For any other type, only the mixed wells are collected.
        /// Each of these wells is given its generated name, overwriting any name the user typed.
        /// </summary>
        internal void UpdateAlleleWells(QpcrWellType alleleType)
        {
            IntegerVector wells = new IntegerVector();
            if (alleleType == QpcrWellType.ALLELE_A_POSITIVE_CONTROL)
            {
                wells.Data.AddRange(GetAlleleControlWells(QpcrWellType.ALLELE_A_POSITIVE_CONTROL));
            }
            else if (alleleType == QpcrWellType.ALLELE_B_POSITIVE_CONTROL)
            {
                wells.Data.AddRange(GetAlleleControlWells(QpcrWellType.ALLELE_B_POSITIVE_CONTROL));
            }
            
            wells.Data.AddRange(GetAlleleControlWells(QpcrWellType.MIXED_POSITIVE_CONTROL));

            string wellName = string.Empty;
            PlateSetupScreenModel.PlateProtocol.SetWells(wells,
                                                         (IPlateProtocolWell well) =>
                                                         {
                                                              wellName = GetAlleleControlName(well.WellType);
                                                              well.CustomWellName = wellName;
                                                             

                                                             // A negative ReferenceDyeIndex skips the step;
                                                             // otherwise the well's entry at that index is given
                                                             // the protocol's reference dye.
                                                             if (PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex >= 0)
                                                             {
                                                                 well[PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex].AssignedDyeName = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                                                             }
                                                         });
        }

        /// <summary>
        /// Dye-change variant: it leaves other well types alone. It renames only wells whose name
        /// is empty or still equals the name generated for the old dye, so user-typed names
        /// survive.
        /// </summary>
        internal void UpdateAlleleWells(QpcrWellType alleleType, string oldName)
        {
            if (alleleType != QpcrWellType.ALLELE_A_POSITIVE_CONTROL && alleleType != QpcrWellType.ALLELE_B_POSITIVE_CONTROL && alleleType != QpcrWellType.MIXED_POSITIVE_CONTROL)
            {
                return;
            }
            IntegerVector wells = new IntegerVector();
            wells.Data.AddRange(GetAlleleControlWells(alleleType));

            PlateSetupScreenModel.PlateProtocol.SetWells(wells,
                                                         (IPlateProtocolWell well) =>
                                                         {   
                                                             if (string.IsNullOrEmpty(well.CustomWellName) || well.CustomWellName == oldName)
                                                             {
                                                                 well.CustomWellName = GetAlleleControlName(well.WellType);
                                                             }

                                                             if (PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex >= 0)
                                                             {
                                                                 well[PlateSetupScreenModel.PlateProtocol.ReferenceDyeIndex].AssignedDyeName = PlateSetupScreenModel.PlateProtocol.ReferenceDye;
                                                             }
                                                         });
        }
        /// <summary>
        /// With A=FAM and B=HEX this returns "FAM+" for an A control, "HEX+" for a B control and
        /// "FAM+HEX+" for a mixed control. A mixed control with only B set gets "HEX+". A null
        /// type, any other type, or an A or B control whose dye is empty gets an empty string.
        /// </summary>
        private string GetAlleleControlName(IWellType wellType)
        {
            if (wellType == null)
            {
                return string.Empty;
            }
            string wellName = string.Empty;
            if (wellType == QpcrWellType.ALLELE_A_POSITIVE_CONTROL && !string.IsNullOrEmpty(AlleleADye))
            {
                wellName = string.Format("{0}+", AlleleADye);
            }
            else if (wellType == QpcrWellType.ALLELE_B_POSITIVE_CONTROL && !string.IsNullOrEmpty(AlleleBDye))
            {
                wellName = string.Format("{0}+", AlleleBDye);
            }
            else if (wellType == QpcrWellType.MIXED_POSITIVE_CONTROL)
            {
                if (!string.IsNullOrEmpty(AlleleADye))
                {
                    wellName = string.Format("{0}+", AlleleADye);
                }
                if (!string.IsNullOrEmpty(AlleleBDye))
                {
                    wellName = wellName + string.Format("{0}+", AlleleBDye);
                }
            }

            return wellName;
        }

        /// <summary>
        /// Returns the protocol indexes of wells with this type, in ascending order; it returns an
        /// empty list when none match.
        /// </summary>
        private List<int> GetAlleleControlWells(QpcrWellType wellType)
        {
            List<int> wellList = new List<int>();
            for (int i = 0; i < PlateSetupScreenModel.PlateProtocol.WellCount; ++i)
            {
                if (PlateSetupScreenModel.PlateProtocol[i].WellType != null && PlateSetupScreenModel.PlateProtocol[i].WellType == wellType)
                {
                    wellList.Add(i);
                }
            }

            return wellList;
        }

        void AlleleDiscriminationAnalysisSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared as strings, so renaming the settings properties would
            // silently stop these updates; the setters in this class also trigger it.
            if (e.PropertyName == "AlleleADye" || e.PropertyName == "AlleleBDye")
            {
                UpdateAlleleDyeList();
            }
        }

        void PlateProtocolPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changing the active well can change which dyes apply, so the list is rebuilt.
            if (e.PropertyName == "ActiveWellIndex")
            {
                UpdateAlleleDyeList();
            }
        }

        void PlateProtocolModel_ElementChanged(object sender, ElementChangedEventArgs e)
        {
            // Changes made while the protocol is adjusting values are ignored here.
            if (PlateSetupScreenModel.PlateProtocol.ValueIsAdjusting)
            {
                return;
            }

            if (e.IsHRMManulCallChangedEventArgs())
            {
                return;
            }

            // Any non-null event passes this test, so every element change that gets this far
            // rebuilds the list.
            if (e != null || e is DyeChangedEventArgs)
            {
                UpdateAlleleDyeList();
            }

            // Process the well property changed event
            var wellChangedEventArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
            // Handles a well change caused by an optical path change that was itself caused by a
            // change to the assigned dye name.
            if (wellChangedEventArgs != null)
            {
                var opticalPathChangedArgs = wellChangedEventArgs.CauseEventArgs as ItemChangedEventArgs<IPlateProtocolOpticalPath>;
                if (opticalPathChangedArgs != null && opticalPathChangedArgs.CauseEventArgs is AssignedDyeNameChangedEventArgs)
                {
                    UpdateAlleleDyeList();
                }
            }
        }
    }
}
