using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Analysis.Models
{
    /// <summary>
    /// Model to hold standard curve analysis setting
    /// </summary>
    public class StandardCurveAnalysisSettingData : NotificationObject
    {
        /// <summary>
        /// The name of the class settings; used for XML element name.
        /// </summary>
        public const string STANDARDCURVSCREENTITLE = "Standard Curves";

        /// <summary>
        /// Default the more/less option to Less.
        /// </summary>
        public const bool DEFAULT_MORELESS_SETTING = false;

        /// <summary>
        /// The more/less setting
        /// </summary>
        public const string MORELESS_SETTING = "false";

        /// <summary>
        /// The store of analysis setting.
        /// </summary>
        private AnalysisScreenSettings m_analysisScreenSettings;

        /// <summary>
        /// Standard curve analysis setting data constructor.
        /// </summary>
        /// <param name="analysisScreenSettings"></param>
        public StandardCurveAnalysisSettingData(AnalysisScreenSettings analysisScreenSettings)
        {
            // Reads and writes go straight to this store, so any other holder of the same store
            // sees each change at once.
            m_analysisScreenSettings = analysisScreenSettings;
        }

        /// <summary>
        /// Property to check whether the analysis criteria should show only the main criteria or additiona; criteria as well.
        /// </summary>
        public bool IsMoreSetting
        {
            get
            {
                // HasSetting is checked first, so a screen with no stored entry reads as Less
                // (false) and LoadSetting is never called for a missing key.
                return m_analysisScreenSettings.HasSetting(STANDARDCURVSCREENTITLE, MORELESS_SETTING) &&
                   m_analysisScreenSettings.LoadSetting<bool>(STANDARDCURVSCREENTITLE, MORELESS_SETTING);
            }
            set
            {
                if (m_analysisScreenSettings.HasSetting(STANDARDCURVSCREENTITLE, MORELESS_SETTING))
                {
                    // Writing the value already stored does nothing, so no save and no
                    // PropertyChanged are raised.
                    if (m_analysisScreenSettings.LoadSetting<bool>(STANDARDCURVSCREENTITLE, MORELESS_SETTING) == value)
                    {
                        return;
                    }
                }
                else
                {
                    // On the first write the default is recorded before the value is saved, so the
                    // store holds both a default and a current value.
                    m_analysisScreenSettings.SetDefault(STANDARDCURVSCREENTITLE, MORELESS_SETTING, DEFAULT_MORELESS_SETTING);
                }

                m_analysisScreenSettings.SaveSetting(STANDARDCURVSCREENTITLE, MORELESS_SETTING, value);
                // The notice is raised only after the save, so a handler that reads the property
                // gets the new value.
                RaisePropertyChanged(() => IsMoreSetting);
            }
        }

        /// <summary>
        /// Set relative quantity analysis setting default settings.
        /// </summary>
        /// <param name="isApplyFoldChange">Flag to control whether to apply fold change or not.</param>
        /// <param name="isApplyErrorBar">Flag to control whether to apply error bar or not.</param>
        /// <param name="isMoreSetting">Flag to control whether to set the setting as less or more.</param>
        public void SetDefaultRelativeQuantityAnalysisSettings(bool isApplyFoldChange,
                                                                bool isApplyErrorBar,
                                                                bool isMoreSetting)
        {
            // Only fills in a value when none is stored yet; a choice the user already made is
            // kept.
            if (!m_analysisScreenSettings.HasSetting(STANDARDCURVSCREENTITLE, MORELESS_SETTING))
            {
                // This goes through the setter, which saves the value and records Less as the
                // default; the next line then overwrites that default with the value just set.
                IsMoreSetting = isMoreSetting;
                m_analysisScreenSettings.SetDefault(STANDARDCURVSCREENTITLE,
                    MORELESS_SETTING, IsMoreSetting);
            }
        }
    }
}
