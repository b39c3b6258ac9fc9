using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.PlateRun;


namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Item per row in the table for information about each target and its standard curve result
    /// </summary>
    [Export]    
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TargetInfoRowItem : QPCRViewModelBase, ITargetInfoRowItem
    {
        #region Constants

        public const string DASH = "-";
        public const string REFERENCE = "Reference";

        #endregion     
       
        #region class members

        /// <summary>
        /// Dye name for this row
        /// </summary>
        private string m_dye;

        /// <summary>
        /// Target name for this row
        /// </summary>
        private string m_target;

        /// <summary>
        /// Threshold value for this row
        /// </summary>
        private string m_threshold;

        /// <summary>
        /// R Squared value for this row
        /// </summary>
        private string m_RSq;

        /// <summary>
        /// Slope value for this row
        /// </summary>
        private string m_slope;

        /// <summary>
        /// Efficiency value for this row
        /// </summary>
        private string m_efficiency;

        /// <summary>
        /// Y Intercept value for this row
        /// </summary>
        private string m_intercept;

        /// <summary>
        /// Reference to the plate run and analysis model
        /// </summary>
        private MultiPlateRunScreenSetModel m_model;

        /// <summary>
        /// Threshold to use to retrieve a specific result
        /// </summary>
        private AnalysisTerm m_term;

        /// <summary>
        /// AnalysisMode of this row
        /// </summary>
        private AnalysisMode m_analysisMode;

        /// <summary>
        /// brush for font 
        /// </summary>
        private Brush m_colorBrush;

        /// <summary>
        /// reference to flag that indicates if this item is selected
        /// </summary>
        private bool m_isSelected;

        /// <summary>
        /// reference to flag that indicates if mouse is over this item
        /// </summary>
        private bool m_isMouseOver;

        #endregion

        #region Constructor
        /// <summary>
        /// Empty constructor required by MEF export
        /// </summary>
        public TargetInfoRowItem()
        {
        }

        /// <summary>
        /// Construct this data item
        /// </summary>
        /// <param name="model">plate run and analysis model</param>
        /// <param name="target">target name</param>
        /// <param name="dye">dye name</param>
        /// <param name="term">analysis term selected</param>
        /// <param name="plateIndex">plate shown</param>
        /// <param name="mode">Analysis Mode</param>
        public TargetInfoRowItem(MultiPlateRunScreenSetModel model, string target, string dye, AnalysisTerm term, int plateIndex, AnalysisMode mode)
        {
            // Only stores the inputs; no values are computed until UpdateAll is called, so the
            // value columns stay null until then.
            Target = target;
            Dye = dye;

            m_model = model;
            m_term = term;
            m_plateIndex = plateIndex;
            m_analysisMode = mode;
        }

        #endregion

        #region properties

        /// <summary>
        /// Dye name property
        /// </summary>
        public string Dye
        {
            set
            {
                m_dye = value;
                RaisePropertyChanged(() => Dye);
            }
            get
            {
                return m_dye;
            }
        }

        /// <summary>
        /// Target property
        /// </summary>
        public string Target
        {
            set
            {
                m_target = value;
                RaisePropertyChanged(() => Target);
            }
            get
            {
                return m_target;
            }
        }

        /// <summary>
        /// Threshold property
        /// </summary>
        public string Threshold
        {
            set
            {
                m_threshold = value;
                RaisePropertyChanged(() => Threshold);
            }
            get
            {
                return m_threshold;
            }
        }

        /// <summary>
        /// R2 property
        /// </summary>
        public string RSq
        {
            set
            {
                m_RSq = value;
                RaisePropertyChanged(() => RSq);
            }
            get
            {
                return m_RSq;
            }
        }

        /// <summary>
        /// Slope property
        /// </summary>
        public string Slope
        {
            set
            {
                m_slope = value;
                RaisePropertyChanged(() => Slope);
            }
            get
            {
                return m_slope;
            }
        }

        /// <summary>
        /// Intercept property
        /// </summary>
        public string Intercept
        {
            set
            {
                m_intercept = value;
                RaisePropertyChanged(() => Intercept);
            }
            get
            {
                return m_intercept;
            }
        }

        /// <summary>
        /// Efficiency property
        /// </summary>
        public string Efficiency
        {
            set
            {
                m_efficiency = value;
                RaisePropertyChanged(() => Efficiency);
            }
            get
            {
                return m_efficiency;
            }
        }

        /// <summary>
        /// Brush property for font
        /// </summary>
        public Brush Color
        {
            set
            {
                // Compares by reference, so an equal but different Brush instance still raises a
                // notification.
                if (m_colorBrush == value)
                    return;
                m_colorBrush = value;
                RaisePropertyChanged(() => Color);
            }
            get
            {
                return m_colorBrush;
            }
        }

        /// <summary>
        /// IsSelected property
        /// </summary>
        public bool IsSelected
        {
            set
            {
                // Skips the notification when the value is unchanged, so bindings that set this
                // back on change do not loop.
                if (m_isSelected == value)
                {
                    return;
                }
                m_isSelected = value;
                RaisePropertyChanged(() => IsSelected);

            }
            get
            {
                return m_isSelected;
            }
        }
        /// <summary>
        /// IsMouseOver property
        /// </summary>
        public bool IsMouseOver
        {
            set
            {
                // Same no-change guard as IsSelected, since hover is set often as the pointer
                // moves.
                if (m_isMouseOver == value)
                {
                    return;
                }

                m_isMouseOver = value;
                RaisePropertyChanged(() => IsMouseOver);
            }
            get
            {
                return m_isMouseOver;
            }
        }
        #endregion

        #region private Method
        /// <summary>
        /// Determine if this dye is the refernce dye for the plate setup
        /// </summary>
        /// <returns>true if it is</returns>
        private bool IsReferenceDye()
        {
            // Indexes the model by the stored plate index, so UpdateAll must have set m_model and
            // m_plateIndex first; a null model or out-of-range index throws here.
            var plateModel = m_model[m_plateIndex]; 
            return plateModel.PlateSetupScreenModel.PlateProtocol.ReferenceDye == Dye;
        }

        /// <summary>
        /// Private helper method to get threshold
        /// </summary>
        /// <returns>threshold value</returns>
        private string GetThreshold()
        {
            // Returns the dash when no analysis or threshold result exists yet, so the row can be
            // shown before analysis has run.
            if ((m_model.AnalysisModel != null) && (m_model.AnalysisModel.PlateAnalysis != null))
            {
                if (m_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                {
                    var result = m_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.ThresholdAnalysisResult] as ThresholdAnalysisResult;
                    // A term with no threshold results, or a null entry for it, falls through to
                    // the dash.
                    if (result.ThresholdFluorescenceResults.ContainsKey(m_term))
                    {
                        var analysisData = result.ThresholdFluorescenceResults[m_term];
                        if (analysisData != null)
                        {
                            // Looks up the threshold by plate index and target name and rounds it
                            // to three places, so 1234.56789 shows as 1234.568.
                            return System.Math.Round(result.ThresholdFluorescenceResults[m_term][m_plateIndex, this.Target], 3).ToString();
                        }
                    }                   
                }
            }
            return DASH;
        }

        /// <summary>
        /// Private helper method to get StandardCurveAnalysisData
        /// </summary>
        /// <returns>StandardCurveAnalysisData</returns>
        private StandardCurveResultData GetStandardCurveAnalysisData()
        {
            if (m_model != null)
            {
                // AnalysisModel is null-checked here, as in GetThreshold.
                if ((m_model.AnalysisModel != null) && (m_model.AnalysisModel.PlateAnalysis != null))
                {
                    if (m_model.AnalysisModel.PlateAnalysis.AnalysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                    {
                        var result = m_model.AnalysisModel.PlateAnalysis.AnalysisResults[AnalysisResultType.StandardCurveAnalysisResult] as StandardCurveAnalysisResult;
                        if (result!=null)
                        {
                            IEnumerable<StandardCurveResults> listStandardCurveResult;
                            if (m_analysisMode == AnalysisMode.Experiment)    // Information Per Run
                            {
                                // Per-plate results are filtered by plate index, by target matched
                                // against AssignedDyeName, and by threshold type; only the first
                                // match is used.
                                listStandardCurveResult= from p in result.StandardCurveResults[AnalysisMode.SingleStandardRelativeQuantitation]
                                                         where p.PlateIndex == m_plateIndex && p.AssignedDyeName == Target && p.ThresholdType == m_term
                                                         select p;
                            }
                            else     // Information Cross Run
                            {
                                // Cross-plate results ignore the plate index, so every plate shows
                                // the same standard curve for a target and threshold term.
                                listStandardCurveResult = from p in result.StandardCurveResults[AnalysisMode.StandardCurveRelativeQuantitation]
                                                          where p.AssignedDyeName == Target && p.ThresholdType == m_term
                                                          select p;
                            }
                            // No matching result yields null, which UpdateAll shows as dashes in
                            // all four curve columns.
                            if (listStandardCurveResult.Count() > 0)
                            {
                                return listStandardCurveResult.First().ResultData;
                            }
                        }
                    }
                }
            }
            return null;
        }
        #endregion
        #region public methods
        /// <summary>
        /// Update the row item with new data
        /// </summary>
        /// <param name="model">plate run and analysis model</param>
        /// <param name="target">target name</param>
        /// <param name="dye">dye name</param>
        /// <param name="term">term selected</param>
        /// <param name="plateIndex">plate shown</param>
        /// <param name="mode">Analysis Mode</param>
        public void UpdateAll(MultiPlateRunScreenSetModel model, string target, string dye, AnalysisTerm term, int plateIndex, AnalysisMode mode)
        {
            // Target and Dye raise change notifications, but the other fields below are stored
            // silently and only take effect through the computed values that follow.
            Target = target;            
            Dye = dye;

            m_model = model;
            m_term = term;
            m_plateIndex = plateIndex;
            m_analysisMode = mode;

            // Values for the Referenxe Dye are:
            //   Efficiency          : Reference
            //   Threshold           : Reference
            //   R^2              : Reference
            //   Intercept           : Reference
            //   Slope               : Reference
            if (IsReferenceDye())
            {
                Efficiency = REFERENCE;
                Intercept = REFERENCE;
                Slope = REFERENCE;
                Threshold = REFERENCE;
                RSq = REFERENCE;
                return;
            }

            // Threshold is read for the per-plate term even in cross-plate mode; only the standard
            // curve lookup depends on the mode.
            Threshold = GetThreshold();
            var scAnalysisData = GetStandardCurveAnalysisData();

            // Each setter raises a change notification even when the text is unchanged, so a
            // refresh always redraws these cells.
            if (scAnalysisData == null)
            {
                Slope = "-";
                RSq = "-";
                Intercept = "-";
                Efficiency = "-";
            }
            else
            {
                Slope = System.Math.Round(scAnalysisData.Slope, 3).ToString();
                RSq = System.Math.Round(scAnalysisData.Rsq, 3).ToString();
                // The displayed intercept is the stored intercept plus one, rounded to two places:
                // a stored 21.456 shows as 22.46.
                Intercept = System.Math.Round(scAnalysisData.Intercept + 1, 2).ToString();
                // Efficiency is rounded to four places before scaling to a percentage, so a stored
                // 0.98765 becomes 0.9877 and shows as 98.77; rounding after the multiply would
                // give a different digit count.
                Efficiency = (System.Math.Round(scAnalysisData.Efficiency, 4) * 100).ToString();
            }
        }

        /// <summary>
        /// Return the string value for item
        /// </summary>
        /// <param name="item">standard curve table clolumn</param>
        /// <returns>the value to show</returns>
        public string DisplayValue(StandardCurveTableColumn item)
        {
            // Threshold has no column case and, like any other unlisted column, falls to the empty
            // string.
            switch (item)
            {
                case StandardCurveTableColumn.Target:
                    return Target;
                case StandardCurveTableColumn.Slope:
                    return Slope;
                case StandardCurveTableColumn.Intercept:
                    return Intercept;
                case StandardCurveTableColumn.RSq:
                    return RSq;
                case StandardCurveTableColumn.Efficiency:
                    return Efficiency;
                default:
                    break;
            }
            return String.Empty;
        }
        #endregion

        #region Override methods
        /// <summary>
        /// Used for unique grid viewing on  string match functions.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Mixes plate index and target name so rows for the same target on different plates
            // hash apart; Equals is not overridden, so equality stays by reference. Target must be
            // non-null here or this throws.
            return 600000 * (m_plateIndex + 1) + 100 * Target.GetHashCode() ;
        }
        #endregion
    }
}
