/*
 * Builds and keeps the per-plate state behind the analysis criteria screen. The constructor takes
 * one plate's run model from the multi-plate model, keeps the live analysis criteria plus an
 * editable clone, and builds one baseline-correction presenter per well and optical path against
 * the clone. The amplification segment's requested cycle count is cached and refreshed through two
 * subscriptions: the criteria's SegmentChanged and the thermal profile's ElementChanged.
 * UpdateData copies the clone's edits back into the live criteria, and FilterData serves as a view
 * filter predicate. CleanUp or Dispose detaches both subscriptions and disposes the clone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Configuration;


namespace Agilent.AriaMx.Module.Analysis.Services
{
    /// <summary>
    /// Implements the logic for all the controls in the Analysis Criteria Screen.
    /// </summary>
    public class AnalysisCriteriaScreenHelper : ICleanable
    {
        /// <summary>
        /// Requested cycles of the amplification segment. It stays 0 until a valid segment is found
        /// and keeps its last value when a later lookup fails.
        /// </summary>
        private int m_cycles;
        private IAnalysisCriteria m_analysisCriteria;
        /// <summary>
        /// Working copy that the initial presenters edit. Changes stay here until UpdateData copies
        /// them into m_analysisCriteria.
        /// </summary>
        private IAnalysisCriteria m_clonedAnalysisCriteria;
        private IPlateRunScreenSetModel m_plateRunModel;
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        private PlateSetupScreenModel m_plateSetupScreenModel;
        private ObservableCollection<BaselineCorrectionDataPresenter> m_baselineCorrectionDataPresenter;
        private AnalysisSettings m_analysisModel;
        private ProtocolType m_protocolType;
        private int m_plateIndex;
        /// <summary>
        /// Leaves every field unset. Members that read the models or the criteria need the
        /// two-argument constructor to have run first.
        /// </summary>
        public AnalysisCriteriaScreenHelper()
        {

        }
        public AnalysisCriteriaScreenHelper(MultiPlateRunScreenSetModel model, int plateIndex)
        {
            m_plateIndex = plateIndex;
            m_multiPlateRunScreenSetModel = model;
            // The indexer picks this plate's run model. plateIndex is also used later to select
            // this plate's dye and well-type filter lists.
            m_plateRunModel = model[plateIndex]; 
            InitAnalysisCriteriaScreenController(m_plateRunModel);
        }

        /// <summary>
        /// Index of this plate
        /// </summary>        
        public int PlateIndex
        {
            get { return m_plateIndex; }
        }
        /// <summary>
        /// Allow users to fetch the value of number of cycles.
        /// </summary>
        public int Cycles
        {
            get { return m_cycles; }
        }

        /// <summary>
        /// Allow users to get the cloned analysis criteria object.
        /// </summary>
        public IAnalysisCriteria ClonedAnalysisCriteria
        {
            get { return m_clonedAnalysisCriteria; }
        }

        public ObservableCollection<BaselineCorrectionDataPresenter> BaselineCorrectionDataPresenter
        {
            get { return m_baselineCorrectionDataPresenter; }
        }

        public ProtocolType ProtocolType
        {
            get { return m_protocolType; }
        }
        /// <summary>
        /// Get the Referency the AnalysisCriteria.
        /// </summary>
        public IAnalysisCriteria AnalysisCriteria
        {
            get { return m_analysisCriteria; }
        }

        /// <summary>
        /// This method performs all the initialization from the model to view.
        /// 
        /// </summary>
        /// <param name="plateRunModel">Model of the current plate run</param>
        private void InitAnalysisCriteriaScreenController(IPlateRunScreenSetModel plateRunModel)
        {
            // With a null run model the helper gets no criteria, presenters or subscriptions.
            if (plateRunModel != null)
            {
                m_protocolType = plateRunModel.CurrentProtocolType;
                m_plateSetupScreenModel = plateRunModel.PlateSetupScreenModel;
                m_analysisModel = plateRunModel.AnalysisScreenModel;
                m_analysisCriteria = plateRunModel.AnalysisScreenModel.AnalysisCriteria;
                AnalysisCriteria.SegmentChanged += new EventHandler(OnSegmentChanged);
                plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementChanged += ThermalProfileProtocol_ElementChanged;
                // The clone is a separate copy, so presenter edits do not reach the live criteria
                // before UpdateData. The criteria must implement ICloneable, or the cast throws
                // InvalidCastException.
                m_clonedAnalysisCriteria = (IAnalysisCriteria)((ICloneable)AnalysisCriteria).Clone();

                m_baselineCorrectionDataPresenter = new ObservableCollection<BaselineCorrectionDataPresenter>();
                
                // A value of -1 means no amplification segment, and the bounds and null checks
                // keep the indexer in range. For example, AmpSegmentNumber 2 with SegmentCount 3
                // reads segment 2's requested cycles, while with SegmentCount 2 the count stays 0.
                if (AnalysisCriteria.AmpSegmentNumber != -1 &&
                    AnalysisCriteria.AmpSegmentNumber < plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount &&
                    plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[AnalysisCriteria.AmpSegmentNumber] != null)
                {
                    m_cycles = plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[AnalysisCriteria.AmpSegmentNumber].NumberOfCyclesRequested;
                }
                // This runs after the cycle lookup because each presenter receives Cycles by value
                // when it is constructed.
                GeneratePresentationData();
            }            
        }

      
        /// <summary>
        /// This method generates the presentation data for the Baseline Correction tab.
        /// 
        /// </summary>       
        private void GeneratePresentationData()
        {
            // Presenters are created well by well. A plate of 96 wells and 4 optical paths yields
            // 384 presenters: well 0 paths 0-3, then well 1 paths 0-3, and so on. All paths of one
            // well share a single AnalysisWellData.
            for (int wellCounter = 0; wellCounter < m_plateSetupScreenModel.PlateProtocol.ElementCount; wellCounter++)
            {
                AnalysisWellData analysisWellData = new AnalysisWellData(m_plateSetupScreenModel, wellCounter);

                for (int opticalPathCounter = 0; opticalPathCounter < m_plateSetupScreenModel.PlateProtocol.OpticalPathCount; opticalPathCounter++)
                {
                    BaselineCorrectionDataPresenter oneBaselineCorrectionDataPresenter = new BaselineCorrectionDataPresenter(
                        m_clonedAnalysisCriteria,                         
                        m_plateSetupScreenModel, 
                        wellCounter, 
                        opticalPathCounter,
                        Cycles);

                    oneBaselineCorrectionDataPresenter.AnalysisWellData = analysisWellData;
                    m_baselineCorrectionDataPresenter.Add(oneBaselineCorrectionDataPresenter);
                }
            }
        }

        /// <summary>
        /// To update the number of cycles based on which segment is selected that require cycle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSegmentChanged(object sender, EventArgs e)
        {
            UpdateNumberOfCycles();
        }

        /// <summary>
        /// Uses the same segment guard as initialisation. Presenters already built keep the cycle
        /// count they were given until RefreshBaselineCorrectionData rebuilds them.
        /// </summary>
        private void UpdateNumberOfCycles()
        {
            if (AnalysisCriteria.AmpSegmentNumber != -1 &&
                    AnalysisCriteria.AmpSegmentNumber < m_plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.SegmentCount &&
                    m_plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[AnalysisCriteria.AmpSegmentNumber] != null)
            {
                m_cycles = m_plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol[AnalysisCriteria.AmpSegmentNumber].NumberOfCyclesRequested;
            }
        }

        void ThermalProfileProtocol_ElementChanged(object sender, Agilent.AriaMx.ModelNew.Generic.GeneralNew.ElementChangedEventArgs e)
        {
            // Only a requested-cycles change on the segment currently chosen for amplification
            // refreshes the count. Every other element change is ignored.
            if (e is Agilent.AriaMx.ModelNew.Generic.GeneralNew.ItemChangedEventArgs<Agilent.AriaMx.ModelNew.ThermalProfileSetup.IThermalProfileProtocolSegment>)
            {
                Agilent.AriaMx.ModelNew.Generic.GeneralNew.ItemChangedEventArgs<Agilent.AriaMx.ModelNew.ThermalProfileSetup.IThermalProfileProtocolSegment> itemChangedEvent = e as Agilent.AriaMx.ModelNew.Generic.GeneralNew.ItemChangedEventArgs<Agilent.AriaMx.ModelNew.ThermalProfileSetup.IThermalProfileProtocolSegment>;
                if (itemChangedEvent != null && itemChangedEvent.CauseEventArgs is Agilent.AriaMx.ModelNew.ThermalProfileSetup.NumberOfCyclesRequestedChangedEventArgs)
                {
                    if (itemChangedEvent.Index == AnalysisCriteria.AmpSegmentNumber)
                    {
                        UpdateNumberOfCycles();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the presenter list in place, so a bound view sees the same collection cleared
        /// and refilled with the current Cycles. Unlike the constructor, these presenters are built
        /// on m_analysisCriteria rather than on the clone.
        /// </summary>
        public void RefreshBaselineCorrectionData()
        {
            if (m_baselineCorrectionDataPresenter != null)
            {
                m_baselineCorrectionDataPresenter.Clear();
            }

            for (int wellCounter = 0; wellCounter < m_plateSetupScreenModel.PlateProtocol.ElementCount; wellCounter++)
            {
                AnalysisWellData analysisWellData = new AnalysisWellData(m_plateSetupScreenModel, wellCounter);

                for (int opticalPathCounter = 0; opticalPathCounter < m_plateSetupScreenModel.PlateProtocol.OpticalPathCount; opticalPathCounter++)
                {
                    BaselineCorrectionDataPresenter oneBaselineCorrectionDataPresenter = new BaselineCorrectionDataPresenter(
                        m_analysisCriteria, 
                        m_plateSetupScreenModel, 
                        wellCounter, 
                        opticalPathCounter,
                        Cycles);

                    oneBaselineCorrectionDataPresenter.AnalysisWellData = analysisWellData;

                    m_baselineCorrectionDataPresenter.Add(oneBaselineCorrectionDataPresenter);
                }
            }
        }
        
        /// <summary>
        /// Returns true to hide an item and false to show it. With no filter model, every item is
        /// shown.
        /// </summary>
        public bool FilterData(object item)
        {
            FilterModel filterModel = m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel;
            if (filterModel == null)
                return false; 
            
            bool filterStatus = false;

            IAnalysisFilterableData filterableData = item as IAnalysisFilterableData;

            /* 
             * filterStatus false denotes the item is not filtered and can be shown on the UI and  
             * filterstatus true denotes the item will be filetered out and not shown on the UI
             */
            if (filterableData != null)
            {
                /* get the filtered data for each of the sample wells*/
                BaselineCorrectionDataPresenter bcDataItem = filterableData as BaselineCorrectionDataPresenter;
                // Baseline presenters whose data is not yet computed are always shown.
                if ((bcDataItem != null) && (!bcDataItem.IsComputed)) return false;

                if (filterableData.AnalysisWellData != null && filterableData.AnalysisWellData.IsSelected
                    && filterableData.DyeName != null)
                {
                    string oldDyeName = filterableData.DyeName;
                    // Trailing asterisks are stripped before the lookup, so "Dye1**" is matched as
                    // "Dye1"; TrimEnd removes every trailing '*'.
                    if (!string.IsNullOrEmpty(oldDyeName) && oldDyeName.EndsWith("*"))
                    {
                        oldDyeName = oldDyeName.TrimEnd('*');
                    }
                    // An item is hidden only when its well is selected and neither its dye nor its
                    // well-type abbreviation is in this plate's filter lists. Unselected wells, an
                    // empty dye name and a missing well type all leave the item shown.
                    if ((!string.IsNullOrEmpty(oldDyeName)) && (!filterModel.DyeFilter[m_plateIndex].Contains(oldDyeName))
                        && (filterableData.AnalysisWellData.WellType != null) && (!filterModel.WellTypeFilter[m_plateIndex].Contains(filterableData.AnalysisWellData.WellType.Abbreviation)))
                    {
                        filterStatus = true;
                    }
                }
            }
            else
            {
                /* get the filter data for std wells*/
                IPlotsData plotsItem = item as IPlotsData;
                // Other items are checked as plot data. A selected, enabled entry with a dye is
                // hidden when both its dye and its well-type name are absent from this plate's
                // filters. Anything else is shown, including items of neither type.
                if (((plotsItem != null) && plotsItem.DyeName != null && plotsItem.IsSelected && plotsItem.Enabled) &&
                    (!filterModel.DyeFilter[m_plateIndex].Contains(plotsItem.DyeName))
                    && (!filterModel.WellTypeFilter[m_plateIndex].Contains(plotsItem.WellTypeName)))
                {
                    filterStatus = true;
                }
            }

            return filterStatus;
        }


        /// <summary>
        /// This method updates the Analysis Criteria.
        /// </summary>
        public void UpdateData()
        {
            ((Agilent.AriaMx.Model.Analysis.AnalysisCriteria)AnalysisCriteria).CopyFrom(m_clonedAnalysisCriteria);
        }
      

        /// <summary>
        /// Clean the event handles and objects.
        /// </summary>
        public void CleanUp()
        {
            // Detaches the two handlers the constructor attached, so the models stop calling this
            // helper. Each step is null-guarded, so it also runs on a helper built with the
            // parameterless constructor.
            if (m_plateRunModel != null && m_plateRunModel.ThermalProfileSetupScreenModel!=null && m_plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol!=null)
            {
                m_plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementChanged -= ThermalProfileProtocol_ElementChanged;
            }

            if (m_analysisCriteria != null)
            {
                // A new delegate with the same target and method removes the subscription added
                // earlier.
                AnalysisCriteria.SegmentChanged -= new EventHandler(OnSegmentChanged);
            }

            // Only the clone is disposed here; the live criteria are left undisposed.
            if (m_clonedAnalysisCriteria != null)
            {
                ((IDisposable)m_clonedAnalysisCriteria).Dispose();
            }

            if (m_baselineCorrectionDataPresenter != null)
            {
                m_baselineCorrectionDataPresenter.Clear();
            }
        }

        /// <summary>
        /// Clean the object.
        /// </summary>
        public void Dispose()
        {
            // Performs the same steps as CleanUp, then suppresses finalization.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // When disposing is false, nothing is released.
            if (disposing)
            {

                if (m_plateRunModel != null && m_plateRunModel.ThermalProfileSetupScreenModel != null && m_plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol != null)
                {
                    m_plateRunModel.ThermalProfileSetupScreenModel.ThermalProfileProtocol.ElementChanged -= ThermalProfileProtocol_ElementChanged;
                }

                if (m_analysisCriteria != null)
                {
                    AnalysisCriteria.SegmentChanged -= new EventHandler(OnSegmentChanged);
                }

                if (m_clonedAnalysisCriteria != null)
                {
                    ((IDisposable)m_clonedAnalysisCriteria).Dispose();
                }

                if (m_baselineCorrectionDataPresenter != null)
                {
                    m_baselineCorrectionDataPresenter.Clear();
                }
            }
        }
    }
}
