/*
 * Builds the rows for a relative-quantity plot in one of three scopes, fixed by the constructor
 * used: every target across all plates, one plate only, or one target name only. Initialize picks
 * up the shared threshold-term settings and the relative-quantity result, subscribes to changes in
 * both, and fills the list. Each rebuild first gathers the RQC datasets for the active threshold
 * term and scope. It then walks plates, wells and optical paths, turns non-null entries into plot
 * rows and sorts them. After a rebuild, handlers swap in a new view and raise PlotDataChanged, so
 * listeners should re-read CollectionView and PlotDataSet then; CleanUp removes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RelativeQuantityPlotScreenHelper : ICleanable
    {
        /// <summary>
        /// Set only by the constructors; it picks which RQC dictionary is read and which plates or
        /// dyes are kept.
        /// </summary>
        AnalysisMode analysisMode = AnalysisMode.Experiment;
        MultiPlateRunScreenSetModel multiPlateModel = null;
        RelativeQuantityAnalysisResult relativeQuantityAnalysisResult = null;
        ErrorBarsAnalysisResult errorBarsAnalysisResult = null;

        List<RelativeQuantityPlotData> plotDataSet = null;
        /// <summary>
        /// Recreated on every rebuild: it holds at most one dataset in Data and Target mode, and
        /// one per target key in Experiment mode.
        /// </summary>
        List<PlateDataSet<RQData>> rqDatasetList = null;

        /// <summary>
        /// Read only in Data mode, where every other plate is skipped.
        /// </summary>
        int currentPlateIndex = 0;
        /// <summary>
        /// Read only in Target mode, both to pick the dataset by key and to filter optical paths by
        /// assigned dye name.
        /// </summary>
        string currentTargetName = string.Empty;
        AnalysisTermSettings termSettings = null;

        /// <summary>
        /// Replaced after every rebuild rather than refreshed, because the rebuild assigns a newly
        /// sorted list to plotDataSet.
        /// </summary>
        System.ComponentModel.ICollectionView collectionView = null;

        public event EventHandler PlotDataChanged;

        public System.ComponentModel.ICollectionView CollectionView
        {
            get
            {
                return collectionView;
            }
        }
        public List<RelativeQuantityPlotData> PlotDataSet
        {
            get
            {
                return plotDataSet;
            }
        }
        /// <summary>
        /// Read from the shared settings object on each call.
        /// </summary>
        public AnalysisTerm ThresholdType
        {
            get
            {
                return termSettings.ThresholdTerm;
            }
        }

        /// <summary>
        /// Experiment mode: rows come from every per-dye RQC dataset, across all plates.
        /// </summary>
        public RelativeQuantityPlotScreenHelper(MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            multiPlateModel = multiPlateRunScreenSetModel;
            analysisMode = AnalysisMode.Experiment;

            Initialize();
        }

        /// <summary>
        /// Data mode: rows come from the plate-level RQC dataset, and only for the plate at
        /// plateIndex.
        /// </summary>
        public RelativeQuantityPlotScreenHelper(int plateIndex, MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            multiPlateModel = multiPlateRunScreenSetModel;
            analysisMode = AnalysisMode.Data;
            currentPlateIndex = plateIndex;

            Initialize();
        }

        /// <summary>
        /// Target mode: rows come from the per-dye dataset keyed by targetName, and only for
        /// optical paths assigned that dye name.
        /// </summary>
        public RelativeQuantityPlotScreenHelper(string targetName, MultiPlateRunScreenSetModel multiPlateRunScreenSetModel)
        {
            multiPlateModel = multiPlateRunScreenSetModel;
            analysisMode = AnalysisMode.Target;
            currentTargetName = targetName;

            Initialize();
        }

        /// <summary>
        /// The view is fetched again after the rebuild because the rebuild leaves plotDataSet
        /// pointing at a new list object.
        /// </summary>
        void relativeQuantityResult_AnalysisResultChanged(object sender, AnalysisResultEventArgs e)
        {
            InitializePlotsData();
            collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(plotDataSet);
            OnPlotDataChanged();
        }

        void termSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a ThresholdTerm change triggers a rebuild, since that term selects both the
            // dataset and whether DRValue or DRnValue is filled.
            if (e.PropertyName == "ThresholdTerm")
            {
                InitializePlotsData();
                collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(plotDataSet);
                OnPlotDataChanged();
            }
        }

        void OnPlotDataChanged()
        {
            if (PlotDataChanged != null)
            {
                PlotDataChanged(this, new EventArgs());
            }
        }
        /// <summary>
        /// Runs at the end of each constructor, after mode, plate index and target name are set,
        /// because the rebuild reads them.
        /// </summary>
        void Initialize()
        {
            plotDataSet = new List<RelativeQuantityPlotData>();

            if (multiPlateModel != null)
            {
                termSettings = multiPlateModel.AnalysisModel.TermSettings;
                termSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(termSettings_PropertyChanged);
            }

            // A result type missing from the dictionary leaves its field null; with no
            // relative-quantity result the rows stay empty and only threshold changes trigger
            // rebuilds.
            IDictionary<AnalysisResultType, IAnalysisResult> analysisResults = multiPlateModel.AnalysisModel.PlateAnalysis.AnalysisResults;

            if (analysisResults != null && analysisResults.ContainsKey(AnalysisResultType.RelativeQuantityAnalysisResult))
            {
                relativeQuantityAnalysisResult = analysisResults[AnalysisResultType.RelativeQuantityAnalysisResult] as RelativeQuantityAnalysisResult;
                relativeQuantityAnalysisResult.AnalysisResultChanged += new EventHandler<AnalysisResultEventArgs>(relativeQuantityResult_AnalysisResultChanged);
            }
            // Error bars are optional; a null value is passed as is to each plot row.
            if (analysisResults != null && analysisResults.ContainsKey(AnalysisResultType.ErrorBarsAnalysisResult))
            {
                errorBarsAnalysisResult = analysisResults[AnalysisResultType.ErrorBarsAnalysisResult] as ErrorBarsAnalysisResult;
            }
            InitializePlotsData();
            collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(plotDataSet);
        }

        /// <summary>
        /// Datasets are looked up by threshold term, then RQC result type, then (for per-dye
        /// results) target name; each level is checked first, so a missing level gives an empty
        /// list instead of an exception.
        /// </summary>
        void InitializePlotsData()
        {
            rqDatasetList = new List<PlateDataSet<RQData>>();
            if (relativeQuantityAnalysisResult != null)
            switch (analysisMode)
            {
                case AnalysisMode.Data:
                    if (relativeQuantityAnalysisResult.RelativeQuantityResults.ContainsKey(termSettings.ThresholdTerm) && relativeQuantityAnalysisResult.RelativeQuantityResults[termSettings.ThresholdTerm].Count > 0)
                    {
                        if (relativeQuantityAnalysisResult.RelativeQuantityResults[termSettings.ThresholdTerm].ContainsKey(ResultType.RQC))
                        {
                            PlateDataSet<RQData> rqDataset = relativeQuantityAnalysisResult.RelativeQuantityResults[termSettings.ThresholdTerm][ResultType.RQC];
                            rqDatasetList.Add(rqDataset);
                        }
                    }
                    break;
                case AnalysisMode.Target:
                    if (relativeQuantityAnalysisResult.RelativeQuantityResultsForDye.ContainsKey(termSettings.ThresholdTerm) && relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm].Count > 0)
                    {
                        if (relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm].ContainsKey(ResultType.RQC) &&
                            relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm][ResultType.RQC].ContainsKey(currentTargetName))
                        {
                            PlateDataSet<RQData> rqDataset = relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm][ResultType.RQC][currentTargetName];
                            rqDatasetList.Add(rqDataset);
                        }
                    }
                    break;
                case AnalysisMode.Experiment:
                    // Every target key is taken here, so one well and path can produce a row from
                    // each dataset that holds a value for it.
                    if (relativeQuantityAnalysisResult.RelativeQuantityResultsForDye.ContainsKey(termSettings.ThresholdTerm) && relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm].Count > 0)
                    {
                        if (relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm].ContainsKey(ResultType.RQC))
                        {
                            List<string> keys = relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm][ResultType.RQC].Keys.ToList();
                            foreach (string key in keys)
                            {
                                PlateDataSet<RQData> rqDataset = relativeQuantityAnalysisResult.RelativeQuantityResultsForDye[termSettings.ThresholdTerm][ResultType.RQC][key];
                                rqDatasetList.Add(rqDataset);
                            }
                        }
                    }
                    break;
            }

            //update table data
            plotDataSet.Clear();
            // Example: in Experiment mode with 2 plates and 3 target datasets, each well and path
            // may yield up to 3 rows per plate before filters apply.
            for (int plateIndex = 0; plateIndex < multiPlateModel.PlateCount; ++plateIndex)
            {

                IPlateProtocolModel protocolModel = null;

                // Data mode skips every plate but the selected one; the other modes visit all
                // plates.
                if (analysisMode != AnalysisMode.Data || plateIndex == currentPlateIndex)
                {
                    // select the ProtocolModel
                    protocolModel = multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol;
                    for (int wellIndex = 0; wellIndex < protocolModel.WellCount; ++wellIndex)
                    {
                        for (int dyeIndex = 0; dyeIndex < protocolModel.OpticalPathCount; ++dyeIndex)
                        {
                            // Target mode keeps only paths whose assigned dye name equals the
                            // target name given at construction.
                            if (analysisMode == AnalysisMode.Target &&
                                currentTargetName != protocolModel[wellIndex][dyeIndex].AssignedDyeName)
                            {
                                continue;
                            }

                            foreach (PlateDataSet<RQData> dataSet in rqDatasetList)
                            {
                                RQData rqData = dataSet[plateIndex, wellIndex, dyeIndex];
                                if (rqData != null)
                                {
                                    //For Multiple dyes analysis, DyeIndex of referenced dye gets null data.
                                    int referenceDyeIndex = protocolModel.ReferenceDyeIndex;
                                    // Reference-dye paths, normalizing probes and paths with no
                                    // assigned dye never become rows, even when they hold data.
                                    if (referenceDyeIndex != dyeIndex && !protocolModel[wellIndex].IsNormalizingProbe(dyeIndex)
                                        && protocolModel[wellIndex][dyeIndex].AssignedDyeName != null)
                                    {
                                        AnalysisWellData analysistWellData = new AnalysisWellData(multiPlateModel[plateIndex].PlateSetupScreenModel, wellIndex);
                                        RelativeQuantityPlotData toAdd = new RelativeQuantityPlotData(analysistWellData, multiPlateModel[plateIndex].AnalysisScreenModel, errorBarsAnalysisResult);
                                        toAdd.DyeName = protocolModel[wellIndex][dyeIndex].AssignedDyeName;
                                        toAdd.PlateIndex = plateIndex;
                                        toAdd.WellIndex = wellIndex;
                                        toAdd.DyeIndex = dyeIndex;
                                        toAdd.Enabled = true;
                                        toAdd.Visible = true;
                                        toAdd.ActiveFluorescenceTerm = termSettings.ThresholdTerm;

                                        // The RQC value fills DRValue when the term is dR and
                                        // DRnValue for any other term; the other slot is not set.
                                        double rqc = rqData.RQC;

                                        //Axis changed, but properties were not changed.
                                        if (termSettings.ThresholdTerm == AnalysisTerm.dR)
                                        {
                                            toAdd.DRValue = rqc;
                                        }
                                        else
                                        {
                                            toAdd.DRnValue = rqc;
                                        }

                                        // With replicates on, only the first row per replicate
                                        // index, dye and plate is kept; wells with replicate index
                                        // -1 are always added. Example: wells A1 and A2 in
                                        // replicate 3 on plate 0, dye 0, give a row for A1 only.
                                        if (multiPlateModel[plateIndex].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
                                        {
                                            if (protocolModel[wellIndex].ReplicateIndex != -1)
                                            {
                                                if (plotDataSet.Select(p => p).Where(p => p.Replicate == protocolModel[wellIndex].ReplicateIndex && p.DyeIndex == dyeIndex && p.PlateIndex == plateIndex).Count() != 0)
                                                {
                                                    // Skips only this dataset entry; the loop goes on to
                                                    // the next dataset for the same well and path.
                                                    continue;
                                                }
                                            }
                                            plotDataSet.Add(toAdd);
                                        }
                                        else
                                        {
                                            plotDataSet.Add(toAdd);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The sort key is chosen from plate 0's criteria alone, and the result is a new list,
            // not the one filled above.
            if (multiPlateModel[0].AnalysisScreenModel.AnalysisCriteria.UseReplicates)
            {
                plotDataSet = plotDataSet.OrderBy(p => p.Replicate).ToList();
            }
            else
            {
                plotDataSet = plotDataSet.OrderBy(p => p.WellIdentifier).ToList();
            }
        }

        /// <summary>
        /// Returns false unless the result exists and reports errors; only then is the result asked
        /// which error case applies.
        /// </summary>
        public bool IsMultipleCalibrator()
        {
            bool isMultipleCalibrator = false;
            if (relativeQuantityAnalysisResult != null && relativeQuantityAnalysisResult.HasErrors())
            {
                isMultipleCalibrator = relativeQuantityAnalysisResult.IsMultipleCalibrator();
            }
            return isMultipleCalibrator;
        }

        /// <summary>
        /// Same guard as IsMultipleCalibrator: false when there is no result or it reports no
        /// errors.
        /// </summary>
        public bool IsMultipleTarget()
        {
            bool isMultipleTarget = false;
            if (relativeQuantityAnalysisResult != null && relativeQuantityAnalysisResult.HasErrors())
            {
                isMultipleTarget = relativeQuantityAnalysisResult.IsMultipleTarget();
            }
            return isMultipleTarget;
        }

        /// <summary>
        /// Removing a freshly built delegate works because delegates compare equal by target and
        /// method; call this before dropping the helper so the shared settings and result no longer
        /// hold handlers that point to it.
        /// </summary>
        public void CleanUp()
        {
            if (relativeQuantityAnalysisResult != null)
            {
                relativeQuantityAnalysisResult.AnalysisResultChanged -= new EventHandler<AnalysisResultEventArgs>(relativeQuantityResult_AnalysisResultChanged);
            }
            if (termSettings != null)
            {
                termSettings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(termSettings_PropertyChanged);
            }
        }

    }
}
