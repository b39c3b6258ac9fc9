/*
 * Describes one experiment file in a multi-plate project: file and display names, path, date,
 * protocol type, validity and size flags, and the lists of segments, filter sets and instrument
 * warnings. Comment, IsValid and IsIncluded raise PropertyChanged when they change; the other
 * properties are plain storage. Changing IsIncluded works on the MultiPlateRunScreenSetModel given
 * to the constructor. It toggles the experiment filter at Index and recomputes the analysis
 * results.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Infrastructure.Model
{
    /// <summary>
    /// Project item data.
    /// </summary>
    public class ProjectItemData : NotificationObject
    {
        private string m_comment;
        private bool m_isValid;
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        private bool m_largeFileSize;
        private bool m_isIncluded = true;

        /// <summary>
        /// Sets the initial inclusion directly on the field, bypassing the IsIncluded setter, so
        /// construction neither touches the filter model nor raises PropertyChanged; the stored
        /// model must be non-null for any later IsIncluded change.
        /// </summary>
        public ProjectItemData(MultiPlateRunScreenSetModel model, bool isIncludedInProject)
        {
            m_multiPlateRunScreenSetModel = model;
            m_isIncluded = isIncludedInProject;
        }

        public string ExperimentFilename { get; set; }

        public string ExperimentDisplayName { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Gets the full path where the experiment file came from.
        /// </summary>
        public string FullPath { get; set; }

        public System.DateTime Date { get; set; }

        public string DateInString
        {
            get
            {
                // DateTime.MinValue, the default for an unset Date, displays as an empty string;
                // any other date uses the en-US general date and time pattern.
                return Date == System.DateTime.MinValue ? string.Empty : Date.ToString(Localization.LocalizationManager.EnUSCulture);
            }
        }

        public string Comment
        {
            get
            {
                return m_comment;
            }
            set
            {
                if (m_comment != value)
                {
                    m_comment = value;
                    RaisePropertyChanged(() => Comment);
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return m_isValid;
            }
            set
            {
                if (m_isValid != value)
                {
                    m_isValid = value;
                    RaisePropertyChanged(() => IsValid);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the file is too large.
        /// </summary>
        public bool IsLargeFileSize
        {
            get
            {
                return m_largeFileSize;
            }
            set
            {
                // Unlike Comment and IsValid, this setter raises no PropertyChanged, so bound
                // views see a new value only when they re-read it.
                if (m_largeFileSize != value)
                {
                    m_largeFileSize = value;
                }
            }
        }

        /// <summary>
        /// Whether the item is included in the project.
        /// </summary>
        public bool IsIncluded
        {
            get
            {
                return m_isIncluded;
            }
            set
            {
                if (m_isIncluded != value)
                {
                    // If all plate are filtered, and a filter is being removed, just return
                    if (value == false)
                    {
                        // filterCount counts plates that are not filtered. Example: PlateCount 3
                        // with plates 0 and 2 filtered gives 1, so the exclusion is ignored:
                        // m_isIncluded stays true, UpdateFilterModel is not called and nothing is
                        // raised. A count of 0 or 2 and up lets it proceed, and inclusion skips
                        // this check.
                        int filterCount = 0;
                        for (int plate = 0; plate < m_multiPlateRunScreenSetModel.PlateCount; plate++)
                        {
                            if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plate) == false)
                            {
                                filterCount++;
                            }
                        }

                        if (filterCount == 1)
                        {
                            return;
                        }
                    }

                    // The field is updated before UpdateFilterModel runs and PropertyChanged is
                    // raised last, so handlers of IsIncluded see the recomputed analysis results.
                    m_isIncluded = value;
                    UpdateFilterModel();
                    RaisePropertyChanged(() => IsIncluded);
                }
            }
        }

        public bool HasData { get; set; }

        public ProtocolType ProtocolType { get; set; }

        public bool IsNotRecognized { get; set; }

        public bool ContainsInstrumentWarningsOrErrors
        {
            get
            {
                // A null list and an empty list both count as having no warnings or errors.
                if (this.InstrumentWarningsOrErrors == null || this.InstrumentWarningsOrErrors.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public string NewExperimentType { get; set; }

        public string NewExperimentSubType { get; set; }

        public List<string> ThermalSegmentList { get; set; }

        public List<string> FiltersetList { get; set; }

        public List<string> InstrumentWarningsOrErrors { get; set; }

        /// <summary>
        /// Runs for both inclusion and exclusion with the same arguments. After the filter change
        /// it recomputes only the analysis results already present in AnalysisResults, threshold
        /// first and then melt curve; when PlateAnalysis is null only the filter is updated.
        /// </summary>
        private void UpdateFilterModel()
        {
            m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ToggleFilter(Index, false, ExperimentFilename, FilterType.Experiment);

            if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult].ComputeAnalysisResult();
                }

                if (m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.MeltCurveAnalysisResult))
                {
                    m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.MeltCurveAnalysisResult].ComputeAnalysisResult();
                }
            }
        }

        public override string ToString()
        {
            return ExperimentFilename;
        }
    }
}
