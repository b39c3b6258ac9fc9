/*
 * Persists three on/off options of the relative quantity screen in a shared AnalysisScreenSettings
 * store, all under one section with one key each. Each getter reads false until a value has been
 * stored. Each setter compares with the stored value, records the false default the first time a
 * key is written, saves the new value and raises a change notification.
 * SetDefaultRelativeQuantityAnalysisSettings seeds only the keys the store lacks, so values that
 * were already saved stay as they are.
 */
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RelativeQuantityAnalysisSettingData : NotificationObject
    {
        /// <summary>
        /// Section name under which all three keys below are stored and looked up.
        /// </summary>
        public const string RELATIVEQUANSCREENTITLE = "Relative Quantity";

        public const bool DEFAULT_FOLD_CHANGE_VALUE = false;
        public const bool DEFAULT_ERROR_BAR_VALUE = false;
        public const bool DEFAULT_MORELESS_SETTING = false;
       

        public const string APPLY_FOLD_CHANGE ="ApplyFoldChange";
        public const string APPLY_ERROR_BAR = "ApplyErrorBar";
        public const string MORELESS_SETTING = "MoreLessSetting";
        /// <summary>
        /// Store supplied by the caller; every property reads and writes it directly, so this
        /// object keeps no values of its own.
        /// </summary>
        private AnalysisScreenSettings m_analysisScreenSettings;

        public RelativeQuantityAnalysisSettingData(AnalysisScreenSettings analysisScreenSettings)
        {
            m_analysisScreenSettings = analysisScreenSettings;
        }

        public bool IsMoreSetting
        {
            // HasSetting is checked first, so a missing key yields false and LoadSetting is never
            // reached for it.
            get { 
                return (m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, MORELESS_SETTING)
                    &&
                    m_analysisScreenSettings.LoadSetting<bool>(RELATIVEQUANSCREENTITLE, MORELESS_SETTING));
            }

            set
            {
                // An unchanged value returns early, so there is no save and no PropertyChanged.
                if (m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, MORELESS_SETTING))
                {
                    if (m_analysisScreenSettings.LoadSetting<bool>(RELATIVEQUANSCREENTITLE, MORELESS_SETTING) == value)
                    {
                        return;
                    }
                }
                else
                {
                    // On the first write of this key, the false default is registered before the
                    // chosen value is saved.
                    m_analysisScreenSettings.SetDefault(RELATIVEQUANSCREENTITLE, MORELESS_SETTING, DEFAULT_MORELESS_SETTING);
                }

                m_analysisScreenSettings.SaveSetting(RELATIVEQUANSCREENTITLE, MORELESS_SETTING, value);
                // Raised only after the store is updated, so handlers that read IsMoreSetting see
                // the new value.
                RaisePropertyChanged(() => IsMoreSetting);
            }
        }

        public bool IsApplyFoldChange
        {
            get
            {
                return (m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE)
                    &&
                    m_analysisScreenSettings.LoadSetting<bool>(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE));
            }

            set
            {
                // Same read, compare, default, save sequence as IsMoreSetting, applied to the fold
                // change flag.
                if (m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE))
                {
                    if (m_analysisScreenSettings.LoadSetting<bool>(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE) == value)
                    {
                        return;
                    }
                }
                else
                {
                    m_analysisScreenSettings.SetDefault(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE, DEFAULT_FOLD_CHANGE_VALUE);
                }

                m_analysisScreenSettings.SaveSetting(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE, value);
                RaisePropertyChanged(() => IsApplyFoldChange);
            }
        }

        public bool IsApplyErrorBar
        {
            get
            {
                return (m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR)
                    &&
                    m_analysisScreenSettings.LoadSetting<bool>(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR));
            }

            set
            {
                // Same sequence again, for the error bar flag.
                if (m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR))
                {
                    if (m_analysisScreenSettings.LoadSetting<bool>(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR) == value)
                    {
                        return;
                    }
                }
                else
                {
                    m_analysisScreenSettings.SetDefault(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR, DEFAULT_ERROR_BAR_VALUE);
                }

                m_analysisScreenSettings.SaveSetting(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR, value);
                RaisePropertyChanged(() => IsApplyErrorBar);
            }
        }

        /// <summary>
        /// Seeds each flag only when its key is absent. For a missing key, the setter first
        /// registers the false default and saves the argument, and then SetDefault replaces that
        /// default with the same argument. For example, passing isApplyFoldChange true leaves both
        /// the saved value and the default true, while a key that already exists keeps its saved
        /// value and default.
        /// </summary>
        public void SetDefaultRelativeQuantityAnalysisSettings(bool isApplyFoldChange, bool isApplyErrorBar, bool isMoreSetting)
        {
            if (!m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE) )
            {
                // Going through the property rather than the store raises PropertyChanged for the
                // seeded value.
                this.IsApplyFoldChange = isApplyFoldChange;
                m_analysisScreenSettings.SetDefault(RELATIVEQUANSCREENTITLE, APPLY_FOLD_CHANGE, this.IsApplyFoldChange);
            }

            if (!m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR))
            {
                this.IsApplyErrorBar = isApplyErrorBar;
                m_analysisScreenSettings.SetDefault(RELATIVEQUANSCREENTITLE, APPLY_ERROR_BAR, this.IsApplyErrorBar);
            }

            if (!m_analysisScreenSettings.HasSetting(RELATIVEQUANSCREENTITLE, MORELESS_SETTING))
            {
                this.IsMoreSetting = isMoreSetting;
                m_analysisScreenSettings.SetDefault(RELATIVEQUANSCREENTITLE, MORELESS_SETTING, this.IsMoreSetting);
            }
        }
    }
}
