/*
 * Exposes melt curve analysis options as change-notifying properties backed by a shared
 * AnalysisScreenSettings store, where each value is keyed by a screen title plus a setting name.
 * Raw/derivative curve options and difference plot options sit under separate screen titles, and
 * MORELESS_SETTING is reused under both. Every getter checks HasSetting before LoadSetting and
 * falls back to a fixed value when nothing is stored. Every setter returns early when the stored
 * value already matches, registers a default on the first write of a key, saves, then raises
 * PropertyChanged. SetDefaultMeltCurveAnalysisSettings drives these setters and then sets the
 * defaults explicitly.
 */
using Agilent.AriaMx.Math.Math;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Model.Analysis.Results.Model
{
    public class MeltCurveAnalysisSettingData : NotificationObject
    {
        /// <summary>
        /// The screen titles form the first half of every store key, so changing their text means
        /// values saved under the old text are no longer found.
        /// </summary>
        public const string MELTCURVESCREENTITLE = "Raw/Derivative Curves";
        public const string DIFFERENCEPLOTSSCREENTITLE = "Difference Plots";
        /// <summary>
        /// Setting names form the second half of each store key, so the same rule applies: renaming
        /// one hides any value already stored under it.
        /// </summary>
        public const string APPLY_SAVITZKY_GOLAY_SMOOTHING = "ApplySavitzkyGolaySmoothing";
        public const string SAVITZKY_GOLAY_FILTER_POINTS = "SavitzkyGolayFilterPoints";
        public const string NORMALIZATION = "Normalization";
        public const string IS_MIN_PEAK_HEIGHT_ENABLED = "IsMinPeakHeightEnabled";
        public const string MIN_PEAK_HEIGHT = "MinPeakHeight";
        public const string MIN_PEAK_HEIGHT_MINUS_RN = "MinPeakHeightMinusRn";
        public const string MAX_NUMBER_OF_TM_PRODUCTS = "MaxNumberOfTmProducts";
        public const string MIN_TEMP_RANGE_VALUE = "MinTempRangeValue";
        public const string MAX_TEMP_RANGE_VALUE = "MaxTempRangeValue";
        public const string REPLICATE_WELL_ID = "ReplicateWellId";
        public const string WELL_TYPE = "WellType";
        public const string TARGET = "Target";
        public const string MORELESS_SETTING = "MoreLessSetting";

        /// <summary>
        /// Not every getter reads these constants: IsMoreSetting and IsMoreSettingDiff return a
        /// literal false, and IsApplySmoothing returns true through its own logic when the key is
        /// absent.
        /// </summary>
        public const bool DEFAULT_MORELESS_SETTING = false;
        public const bool DEFAULT_IS_APPLY_SMOOTHING = true;
        public const bool DEFAULT_IS_MIN_PEAK_HEIGHT_ENABLED = false;
        public const string DEFAULT_NORMALIZATION = "None";
        public const string NORMALIZATION_MINMAX = "Min/Max";

        /// <summary>
        /// The filter choice is stored as its int value, and SmoothingPoints casts it back to the
        /// enum when reading.
        /// </summary>
        public const SavitskyGolayFilter DEFAULT_SMOOTHING_POINTS = SavitskyGolayFilter.NinePoints;
        public const int DEFAULT_MAX_NUM_OF_TM_PRODUCTS = 4;

        /// <summary>
        /// All reads and writes go straight to this store with nothing cached here, so a change
        /// made elsewhere to the same keys shows up in the getters but raises no PropertyChanged
        /// from this object.
        /// </summary>
        private AnalysisScreenSettings m_analysisScreenSettings;

        /// <summary>
        /// There is no null check, so a null store only fails later, with a NullReferenceException
        /// on the first property access.
        /// </summary>
        public MeltCurveAnalysisSettingData(AnalysisScreenSettings analysisScreenSettings)
        {
            m_analysisScreenSettings = analysisScreenSettings;
        }

        #region Properties

        public bool IsMoreSetting
        {
            get
            {
                // A missing key reads as false.
                return m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MORELESS_SETTING)
                    ? m_analysisScreenSettings.LoadSetting<bool>(MELTCURVESCREENTITLE, MORELESS_SETTING)
                    : false;
            }

            set
            {
                // When the key does not exist yet, the default recorded is always false, whatever
                // value is being assigned; the value itself is then saved below.
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MORELESS_SETTING))
                {
                    // An equal value returns here without saving and without notifying, so
                    // bindings that write back the same value cause no extra change events.
                    if (m_analysisScreenSettings.LoadSetting<bool>(MELTCURVESCREENTITLE, MORELESS_SETTING) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, MORELESS_SETTING, false);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, MORELESS_SETTING, value);
                // The event is raised after the save, so a listener that reads the property gets
                // the new value from the store.
                RaisePropertyChanged(() => IsMoreSetting);
            }
        }

        public bool IsMoreSettingDiff
        {
            get
            {
                // The && short-circuits, so LoadSetting is only called when the key exists; a
                // missing key reads as false.
                return m_analysisScreenSettings.HasSetting(DIFFERENCEPLOTSSCREENTITLE, MORELESS_SETTING)
                       && m_analysisScreenSettings.LoadSetting<bool>(DIFFERENCEPLOTSSCREENTITLE, MORELESS_SETTING);
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(DIFFERENCEPLOTSSCREENTITLE, MORELESS_SETTING))
                {
                    if (m_analysisScreenSettings.LoadSetting<bool>(DIFFERENCEPLOTSSCREENTITLE, MORELESS_SETTING) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(DIFFERENCEPLOTSSCREENTITLE, MORELESS_SETTING, false);

                m_analysisScreenSettings.SaveSetting(DIFFERENCEPLOTSSCREENTITLE, MORELESS_SETTING, value);
                RaisePropertyChanged(() => IsMoreSettingDiff);
            }
        }

        public bool IsApplySmoothing
        {
            get
            {
                // A missing key reads as true, which matches DEFAULT_IS_APPLY_SMOOTHING; for
                // example, a fresh store makes smoothing on until false is saved.
                return !m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, APPLY_SAVITZKY_GOLAY_SMOOTHING)
                    || m_analysisScreenSettings.LoadSetting<bool>(MELTCURVESCREENTITLE, APPLY_SAVITZKY_GOLAY_SMOOTHING);
            }

            set
            {
                // Unlike the MORELESS setters, the first write here registers the assigned value
                // itself as the default before saving it.
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, APPLY_SAVITZKY_GOLAY_SMOOTHING))
                {
                    if (m_analysisScreenSettings.LoadSetting<bool>(MELTCURVESCREENTITLE, APPLY_SAVITZKY_GOLAY_SMOOTHING) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, APPLY_SAVITZKY_GOLAY_SMOOTHING, value);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, APPLY_SAVITZKY_GOLAY_SMOOTHING, value);
                RaisePropertyChanged(() => IsApplySmoothing);
            }
        }

        public SavitskyGolayFilter SmoothingPoints
        {
            get
            {
                // The stored int is cast back to the enum without a range check, so an int that
                // matches no member passes through as that number.
                return m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, SAVITZKY_GOLAY_FILTER_POINTS)
                    ? (SavitskyGolayFilter)m_analysisScreenSettings.LoadSetting<int>(MELTCURVESCREENTITLE, SAVITZKY_GOLAY_FILTER_POINTS)
                    : DEFAULT_SMOOTHING_POINTS;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, SAVITZKY_GOLAY_FILTER_POINTS))
                {
                    // The comparison is done on the int form, the same form that is saved.
                    if (m_analysisScreenSettings.LoadSetting<int>(MELTCURVESCREENTITLE, SAVITZKY_GOLAY_FILTER_POINTS) == (int)value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, SAVITZKY_GOLAY_FILTER_POINTS, (int)value);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, SAVITZKY_GOLAY_FILTER_POINTS, (int)value);
                RaisePropertyChanged(() => SmoothingPoints);
            }
        }

        public string Normalization
        {
            get
            {
                // String == compares by value and is ordinal, so "none" and "None" count as
                // different and the setter would save a change.
                return m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, NORMALIZATION)
                    ? m_analysisScreenSettings.LoadSetting<string>(MELTCURVESCREENTITLE, NORMALIZATION)
                    : DEFAULT_NORMALIZATION;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, NORMALIZATION))
                {
                    if (m_analysisScreenSettings.LoadSetting<string>(MELTCURVESCREENTITLE, NORMALIZATION) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, NORMALIZATION, value);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, NORMALIZATION, value);
                RaisePropertyChanged(() => Normalization);
            }
        }

        public bool IsMinPeakHeightEnabled
        {
            get
            {
                // A missing key reads as DEFAULT_IS_MIN_PEAK_HEIGHT_ENABLED, which is false.
                return m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, IS_MIN_PEAK_HEIGHT_ENABLED)
                    ? m_analysisScreenSettings.LoadSetting<bool>(MELTCURVESCREENTITLE, IS_MIN_PEAK_HEIGHT_ENABLED)
                    : DEFAULT_IS_MIN_PEAK_HEIGHT_ENABLED;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, IS_MIN_PEAK_HEIGHT_ENABLED))
                {
                    if (m_analysisScreenSettings.LoadSetting<bool>(MELTCURVESCREENTITLE, IS_MIN_PEAK_HEIGHT_ENABLED) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, IS_MIN_PEAK_HEIGHT_ENABLED, value);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, IS_MIN_PEAK_HEIGHT_ENABLED, value);
                RaisePropertyChanged(() => IsMinPeakHeightEnabled);
            }
        }

        public double MinPeakHeight
        {
            get
            {
                // A missing key reads as double.NaN, so callers must test with double.IsNaN, not
                // ==.
                return m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT)
                    ? m_analysisScreenSettings.LoadSetting<double>(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT)
                    : double.NaN;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT))
                {
                    // NaN never equals NaN, so assigning NaN over a stored NaN does not return
                    // early; it saves again and raises PropertyChanged again.
                    if (m_analysisScreenSettings.LoadSetting<double>(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT, value);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT, value);
                RaisePropertyChanged(() => MinPeakHeight);
            }
        }

        public double MinPeakHeightMinusRn
        {
            get
            {
                // Like MinPeakHeight, this is NaN until a value has been stored.
                return m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT_MINUS_RN)
                    ? m_analysisScreenSettings.LoadSetting<double>(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT_MINUS_RN)
                    : double.NaN;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT_MINUS_RN))
                {
                    if (m_analysisScreenSettings.LoadSetting<double>(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT_MINUS_RN) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT_MINUS_RN, value);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, MIN_PEAK_HEIGHT_MINUS_RN, value);
                RaisePropertyChanged(() => MinPeakHeightMinusRn);
            }
        }

        public int MaxNumberOfTmProducts
        {
            get
            {
                // A missing key reads as DEFAULT_MAX_NUM_OF_TM_PRODUCTS, which is 4.
                return m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MAX_NUMBER_OF_TM_PRODUCTS)
                    ? m_analysisScreenSettings.LoadSetting<int>(MELTCURVESCREENTITLE, MAX_NUMBER_OF_TM_PRODUCTS)
                    : DEFAULT_MAX_NUM_OF_TM_PRODUCTS;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(MELTCURVESCREENTITLE, MAX_NUMBER_OF_TM_PRODUCTS))
                {
                    if (m_analysisScreenSettings.LoadSetting<int>(MELTCURVESCREENTITLE, MAX_NUMBER_OF_TM_PRODUCTS) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, MAX_NUMBER_OF_TM_PRODUCTS, value);

                m_analysisScreenSettings.SaveSetting(MELTCURVESCREENTITLE, MAX_NUMBER_OF_TM_PRODUCTS, value);
                RaisePropertyChanged(() => MaxNumberOfTmProducts);
            }
        }

        public double MinTempRangeValue
        {
            get
            {
                // Both temperature range bounds are stored under the difference plots title and
                // read as NaN until set.
                return m_analysisScreenSettings.HasSetting(DIFFERENCEPLOTSSCREENTITLE, MIN_TEMP_RANGE_VALUE)
                    ? m_analysisScreenSettings.LoadSetting<double>(DIFFERENCEPLOTSSCREENTITLE, MIN_TEMP_RANGE_VALUE)
                    : double.NaN;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(DIFFERENCEPLOTSSCREENTITLE, MIN_TEMP_RANGE_VALUE))
                {
                    if (m_analysisScreenSettings.LoadSetting<double>(DIFFERENCEPLOTSSCREENTITLE, MIN_TEMP_RANGE_VALUE) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(DIFFERENCEPLOTSSCREENTITLE, MIN_TEMP_RANGE_VALUE, value);

                m_analysisScreenSettings.SaveSetting(DIFFERENCEPLOTSSCREENTITLE, MIN_TEMP_RANGE_VALUE, value);
                RaisePropertyChanged(() => MinTempRangeValue);
            }
        }

        public double MaxTempRangeValue
        {
            get
            {
                return m_analysisScreenSettings.HasSetting(DIFFERENCEPLOTSSCREENTITLE, MAX_TEMP_RANGE_VALUE)
                    ? m_analysisScreenSettings.LoadSetting<double>(DIFFERENCEPLOTSSCREENTITLE, MAX_TEMP_RANGE_VALUE)
                    : double.NaN;
            }

            set
            {
                if (m_analysisScreenSettings.HasSetting(DIFFERENCEPLOTSSCREENTITLE, MAX_TEMP_RANGE_VALUE))
                {
                    if (m_analysisScreenSettings.LoadSetting<double>(DIFFERENCEPLOTSSCREENTITLE, MAX_TEMP_RANGE_VALUE) == value)
                        return;
                }
                else
                    m_analysisScreenSettings.SetDefault(DIFFERENCEPLOTSSCREENTITLE, MAX_TEMP_RANGE_VALUE, value);

                m_analysisScreenSettings.SaveSetting(DIFFERENCEPLOTSSCREENTITLE, MAX_TEMP_RANGE_VALUE, value);
                RaisePropertyChanged(() => MaxTempRangeValue);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each pair of steps runs the property setter, which saves and may notify, and then calls
        /// SetDefault with the same value. The explicit call matters because the setter only
        /// registers a default when the key is missing. Eight settings are covered;
        /// IsMinPeakHeightEnabled, MinPeakHeight and MinPeakHeightMinusRn are left as they are.
        /// </summary>
        public void SetDefaultMeltCurveAnalysisSettings(
            bool isApplySmoothing,
            string normalization,
            SavitskyGolayFilter smoothingPoints,
            int maxNumofTmProducts,
            double minTempRangeValue,
            double maxTempRangeValue,
            bool isMoreSetting,
            bool isMoreSettingDiff)
        {
            this.IsApplySmoothing = isApplySmoothing;
            m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, APPLY_SAVITZKY_GOLAY_SMOOTHING, isApplySmoothing);

            this.Normalization = normalization;
            m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, NORMALIZATION, normalization);

            this.SmoothingPoints = smoothingPoints;
            m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, SAVITZKY_GOLAY_FILTER_POINTS, smoothingPoints);

            this.MaxNumberOfTmProducts = maxNumofTmProducts;
            m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, MAX_NUMBER_OF_TM_PRODUCTS, maxNumofTmProducts);

            this.MinTempRangeValue = minTempRangeValue;
            m_analysisScreenSettings.SetDefault(DIFFERENCEPLOTSSCREENTITLE, MIN_TEMP_RANGE_VALUE, minTempRangeValue);

            this.MaxTempRangeValue = maxTempRangeValue;
            m_analysisScreenSettings.SetDefault(DIFFERENCEPLOTSSCREENTITLE, MAX_TEMP_RANGE_VALUE, maxTempRangeValue);

            this.IsMoreSetting = isMoreSetting;
            // The property just assigned is passed here, so the default comes from the value read
            // back from the store.
            m_analysisScreenSettings.SetDefault(MELTCURVESCREENTITLE, MORELESS_SETTING, IsMoreSetting);

            this.IsMoreSettingDiff = isMoreSettingDiff;
            m_analysisScreenSettings.SetDefault(DIFFERENCEPLOTSSCREENTITLE, MORELESS_SETTING, isMoreSettingDiff);
        }

        #endregion
    }
}
