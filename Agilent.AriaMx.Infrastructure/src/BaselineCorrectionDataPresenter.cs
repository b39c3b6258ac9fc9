/*
 * Adapts one well-and-dye entry of baseline correction settings for binding, and reads and writes
 * it through one of two backing sources: an IAnalysisCriteria together with a
 * PlateSetupScreenModel, or a PreSetAnalysisTermSettings. Each property picks its source by
 * testing whether r_analysisCriteria is null, then indexes BaselineCorrectionData by well index
 * and then dye index. Cycles are stored zero-based and exposed one-based. Changing StartCycle or
 * EndCycle also raises notifications for WellIdentifier and DyeName, because their trailing
 * asterisk depends on whether the adaptive range still matches the configured range.
 */
using System;
using System.ComponentModel;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Infrastructure
{
    public class BaselineCorrectionDataPresenter : IAnalysisCriteriaBaselineCorrectionData, IAnalysisFilterableData, INotifyPropertyChanged
    {
        /// <summary>
        /// Property names passed to OnPropertyChanged; they must match the real property names or
        /// bound views will not refresh.
        /// </summary>
        private const string WELL_IDENTIFIER = "WellIdentifier";
        private const string DYE_NAME = "DyeName";
        private const string ANALYSIS_WELL_DATA = "AnalysisWellData";

        /// <summary>
        /// Set only by the first constructor; when it is null, every member falls back to
        /// r_analysisTermSettingsNew instead.
        /// </summary>
        private readonly IAnalysisCriteria r_analysisCriteria;

        private readonly PlateSetupScreenModel r_plateSetupScreenModel;
        private readonly int r_wellIndex;
        private readonly int r_dyeIndex;

        /// <summary>
        /// Upper bound, in one-based cycles, accepted by the StartCycle and EndCycle setters.
        /// </summary>
        private readonly int r_cycles;

        private IAnalysisWellData m_analysisWellData;

        /// <summary>
        /// Criteria-backed form: r_analysisTermSettingsNew stays null, so every read and write goes
        /// through analysisCriteria and the plate setup model.
        /// </summary>
        public BaselineCorrectionDataPresenter(IAnalysisCriteria analysisCriteria, PlateSetupScreenModel plateSetupScreenModel, int wellIndex, int dyeIndex, int cycles)
        {
            r_analysisCriteria = analysisCriteria;
            r_plateSetupScreenModel = plateSetupScreenModel;
            r_wellIndex = wellIndex;
            r_dyeIndex = dyeIndex;
            r_cycles = cycles;
        }

        #region New
        private readonly PreSetAnalysisTermSettings r_analysisTermSettingsNew;
        /// <summary>
        /// Label returned by WellIdentifier in the template-backed form; it plays no part when
        /// analysis criteria are present.
        /// </summary>
        private string m_templateWellID;
        /// <summary>
        /// Template-backed form: there is no plate setup model, so the well label comes from
        /// WellIdentifier's setter and the dye label from localized optical module text.
        /// </summary>
        public BaselineCorrectionDataPresenter(PreSetAnalysisTermSettings analysisCriteria, int wellIndex, int dyeIndex, int cycles)
        {
            r_analysisTermSettingsNew = analysisCriteria;
            r_wellIndex = wellIndex;
            r_dyeIndex = dyeIndex;
            r_cycles = cycles;
        }
        #endregion

        public bool IsComputed
        {
            get
            {
                if (r_analysisCriteria != null)
                    return r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].IsComputed;

                return r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].IsComputed;
            }
        }

        public string WellIdentifier
        {
            get
            {
                // The criteria-backed label comes from AnalysisWellData, which must be set before
                // this is read. An asterisk marks an entry whose adaptive start or end cycle
                // differs from the configured one; for example, StartCycle 2 with
                // AdaptiveStartCycle 4 turns a label X into X*.
                if (r_analysisCriteria != null)
                {
                    var bc = r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex];
                    if (bc.AdaptiveEndCycle != bc.EndCycle ||
                        bc.AdaptiveStartCycle != bc.StartCycle)
                    {
                        return string.Format("{0}*", AnalysisWellData.WellIdentifier);
                    }
                    return AnalysisWellData.WellIdentifier;
                }
                else
                {
                    var bc = r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex];
                    if (bc.AdaptiveEndCycle != bc.EndCycle ||
                        bc.AdaptiveStartCycle != bc.StartCycle)
                    {
                        return string.Format("{0}*", m_templateWellID);
                    }
                    return m_templateWellID;
                }
            }
            // Only m_templateWellID is written, so setting this does not change the
            // criteria-backed label.
            set
            {
                m_templateWellID = value;
            }
        }

        public string DyeName
        {
            get
            {
                if (r_analysisCriteria != null)
                {
                    var bc = r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex];
                    if (bc.AdaptiveEndCycle != bc.EndCycle ||
                        bc.AdaptiveStartCycle != bc.StartCycle)
                    {
                        return string.Format("{0}*", r_plateSetupScreenModel.PlateProtocol[r_wellIndex][r_dyeIndex].AssignedDyeName);
                    }

                    // If the well has no optical path list, no dye name is returned.
                    return r_plateSetupScreenModel.PlateProtocol[r_wellIndex].OpticalPathList != null ? r_plateSetupScreenModel.PlateProtocol[r_wellIndex][r_dyeIndex].AssignedDyeName : null;
                }

                var prd = r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex];
                if (prd.AdaptiveEndCycle != prd.EndCycle ||
                    prd.AdaptiveStartCycle != prd.StartCycle)
                {
                    // The template form names the optical module by its one-based position, so dye
                    // index 0 reads as module 1. The changed variant of the text is used when the
                    // adaptive range differs.
                    return string.Format(LocalizationManager.OpticalModuleChanged, r_dyeIndex + 1);
                }
                return string.Format(LocalizationManager.OpticalModule, r_dyeIndex + 1);
            }
        }

        /// <summary>
        /// Converts the zero-based stored cycle to one-based, so a stored 0 reads as 1.
        /// </summary>
        public int StartCycle
        {
            get
            {
                if (r_analysisCriteria != null)
                    return r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].StartCycle + 1;

                return r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].StartCycle + 1;
            }
            set
            {
                if (r_analysisCriteria != null)
                {
                    // Values outside 1..r_cycles are ignored. With 40 cycles, setting 5 stores 4,
                    // and setting 41 leaves the stored value unchanged.
                    if (value >= 1 && value <= r_cycles)
                        r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].StartCycle = value - 1;
                }
                else
                {
                    // In the template form, 0 is stored as is, and the getter then reports it as
                    // 1.
                    if (value == 0)
                        r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].StartCycle = value;
                    else if (value >= 1 && value <= r_cycles)
                        r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].StartCycle = value - 1;
                }
                
                // These notifications are raised even when the value was ignored. The two label
                // properties are refreshed as well because their asterisk depends on this cycle.
                OnPropertyChanged(WELL_IDENTIFIER);
                OnPropertyChanged(DYE_NAME);
                OnPropertyChanged("StartCycle");
            }
        }

        /// <summary>
        /// Uses the same one-based mapping as StartCycle, applied to the stored EndCycle.
        /// </summary>
        public int EndCycle
        {
            get
            {
                if (r_analysisCriteria != null)
                    return r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].EndCycle + 1;

                return r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].EndCycle + 1;
            }
            set
            {
                if (r_analysisCriteria != null)
                {
                    // Applies the same 1..r_cycles range check as the StartCycle setter.
                    if (value >= 1 && value <= r_cycles)
                        r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].EndCycle = value - 1;
                }
                else
                {
                    if (value == 0)
                        r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].EndCycle = value;
                    else if (value >= 1 && value <= r_cycles)
                        r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].EndCycle = value - 1;
                }

                OnPropertyChanged(WELL_IDENTIFIER);
                OnPropertyChanged(DYE_NAME);
                OnPropertyChanged("EndCycle");
            }
        }

        /// <summary>
        /// Adaptive cycles are also stored zero-based; a stored 3 reads as 4.
        /// </summary>
        public int AdaptiveStartCycle
        {
            get
            {
                if (r_analysisCriteria != null)
                    return r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveStartCycle + 1;

                return r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveStartCycle + 1;
            }
            set
            {
                // There is no range check here, and only this property is announced, so this
                // setter does not refresh the WellIdentifier or DyeName asterisks.
                if (r_analysisCriteria != null)
                    r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveStartCycle = value - 1;
                else
                    r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveStartCycle = value - 1;
                OnPropertyChanged("AdaptiveStartCycle");
            }
        }

        public int AdaptiveEndCycle
        {
            get
            {
                if (r_analysisCriteria != null)
                    return r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveEndCycle + 1;

                return r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveEndCycle + 1;
            }
            set
            {
                // Stores the value minus one without a range check and announces only this
                // property's change.
                if (r_analysisCriteria != null)
                    r_analysisCriteria.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveEndCycle = value - 1;
                else
                    r_analysisTermSettingsNew.BaselineCorrectionData[r_wellIndex][r_dyeIndex].AdaptiveEndCycle = value - 1;
                OnPropertyChanged("AdaptiveEndCycle");
            }
        }

        /// <summary>
        /// Supplies the WellIdentifier text in the criteria-backed form.
        /// </summary>
        public IAnalysisWellData AnalysisWellData
        {
            get { return m_analysisWellData; }
            set
            {
                m_analysisWellData = value;
                OnPropertyChanged(ANALYSIS_WELL_DATA);
            }
        }

        public bool IsFromAnalysisTemplate { get; set; }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Event notifications for changes in property value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes property change notification for given property name.
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged(string name)
        {
            // When no handler is attached, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region IAnalysisCriteriaBaselineCorrectionData Members

        /// <summary>
        /// Copying into this presenter is not supported; every call throws NotSupportedException.
        /// </summary>
        public void CopyFrom(IAnalysisCriteriaBaselineCorrectionData sourceData)
        {
            throw new NotSupportedException();
        }
        #endregion

    }
}
