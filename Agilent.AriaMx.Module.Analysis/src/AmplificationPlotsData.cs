/*
 * Builds and holds one threshold-cycle presenter per well and dye channel, across every plate of a
 * multi-plate run model, for the amplification plots. The constructor stores the model and helper,
 * creates an empty list and fills it at once. GeneratePresentationData can be called again later
 * to rebuild the list from the model's current state. CleanUp must come last, since it nulls the
 * lists and the model that the other members read.
 */
using System.Collections.Generic;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;

using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AmplificationPlotsData : IAmplificationPlotsData, ICleanable
    {
        private AmplificationPlotsScreenHelper m_amplificationPlotsScreenHelper;
        private MultiPlateRunScreenSetModel m_multiPlateModel;
        public AmplificationPlotsData(MultiPlateRunScreenSetModel multiPlateModel, AmplificationPlotsScreenHelper amplificationPlotsScreenHelper)
        {
            m_multiPlateModel = multiPlateModel;
            this.m_amplificationPlotsScreenHelper = amplificationPlotsScreenHelper;

            GraphData = new List<IThresholdCycleDataPresenter>();

            // The list must already exist here, because the method clears it and then appends to
            // it.
            this.GeneratePresentationData();

            // Starts empty; the only other place this class touches it is CleanUp, which clears
            // it.
            this.SelectedThresholdFluorescenceDataList = new List<ThresholdFluorescenceControlData>();
        }

        public List<ThresholdFluorescenceControlData> SelectedThresholdFluorescenceDataList { get; private set; }

        public List<IThresholdCycleDataPresenter> GraphData { get; private set; }

        public void GeneratePresentationData()
        {
            // Clearing first makes a rebuild replace the previous presenters instead of adding to
            // them.
            if (GraphData != null)
            {
                GraphData.Clear();
            }

            // Presenters are built only when a threshold analysis result entry exists and reports
            // data; otherwise the list stays empty. ContainsKey is checked first so the lookup
            // never runs on a missing entry.
            if (m_multiPlateModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult) &&
                m_multiPlateModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult].HasData)
            {
                for (int plateIndex = 0; plateIndex < m_multiPlateModel.PlateCount; plateIndex++)
                {
                    SinglePlateRunScreenSetModel model = m_multiPlateModel[plateIndex];
                    var useReplicates = model.AnalysisScreenModel.AnalysisCriteria.UseReplicates;

                    for (int wellIndex = 0; wellIndex < model.PlateSetupScreenModel.PlateProtocol.WellCount; wellIndex++)
                    {
                        var replicateIndex = model.PlateSetupScreenModel.PlateProtocol[wellIndex].ReplicateIndex;

                        // Wells with no well type are skipped entirely. One AnalysisWellData is
                        // shared by all channel presenters of the same well.
                        if (model.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType != null)
                        {
                            AnalysisWellData singleWell = new AnalysisWellData(model.PlateSetupScreenModel, wellIndex);

                            for (int channel = 0; channel < model.PlateSetupScreenModel.PlateProtocol.OpticalPathCount; channel++)
                            {
                                // Only channels with an assigned dye name get a presenter. For
                                // example, a well with dyes on channels 0 and 2 of four adds two
                                // entries. Entries are ordered by plate, then well, then channel.
                                if (!string.IsNullOrEmpty(model.PlateSetupScreenModel.PlateProtocol[wellIndex][channel].AssignedDyeName))
                                {
                                    ThresholdCycleDataPresenter graphData = new ThresholdCycleDataPresenter(m_multiPlateModel, m_amplificationPlotsScreenHelper, plateIndex, wellIndex, channel);
                                    graphData.AnalysisWellData = singleWell;
                                    graphData.Visible = true;

                                    GraphData.Add(graphData);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties and drops both lists and releases the model and helper references.
        /// </summary>
        public void CleanUp()
        {
            if (GraphData != null)
            {
                GraphData.Clear();
                GraphData = null;
            }
            if (SelectedThresholdFluorescenceDataList != null)
            {
                SelectedThresholdFluorescenceDataList.Clear();
                SelectedThresholdFluorescenceDataList = null;
            }
            this.m_amplificationPlotsScreenHelper = null;
            this.m_multiPlateModel = null;
        }
    }
}
