using System.Windows.Media;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// View model of the manual call settings dialog: edits a copy of the HRM manual call labels and
    /// colours and writes them back on Update.
    /// </summary>
    public class ManualCallSettingDialogViewModel
    {
        private readonly HRMManualCallData m_hrmManualCallData;

        /// <summary>
        /// Initializes a new instance from the manual call data of the analysis criteria.
        /// </summary>
        public ManualCallSettingDialogViewModel(HRMManualCallData hrmManualCallData)
        {
            m_hrmManualCallData = hrmManualCallData;
            AlleleALabel = hrmManualCallData.AlleleALabel;
            AlleleBLabel = hrmManualCallData.AlleleBLabel;
            HeteroLabel = hrmManualCallData.HeteroLabel;
            AlleleAColor = (Color)ColorConverter.ConvertFromString(hrmManualCallData.AlleleAColorString);
            AlleleBColor = (Color)ColorConverter.ConvertFromString(hrmManualCallData.AlleleBColorString);
            HeteroColor = (Color)ColorConverter.ConvertFromString(hrmManualCallData.HeteroColorString);
        }

        /// <summary>
        /// Gets or sets the allele A label.
        /// </summary>
        public string AlleleALabel { get; set; }

        /// <summary>
        /// Gets or sets the allele B label.
        /// </summary>
        public string AlleleBLabel { get; set; }

        /// <summary>
        /// Gets or sets the hetero label.
        /// </summary>
        public string HeteroLabel { get; set; }

        /// <summary>
        /// Gets or sets the allele A colour.
        /// </summary>
        public Color AlleleAColor { get; set; }

        /// <summary>
        /// Gets or sets the allele B colour.
        /// </summary>
        public Color AlleleBColor { get; set; }

        /// <summary>
        /// Gets or sets the hetero colour.
        /// </summary>
        public Color HeteroColor { get; set; }

        /// <summary>
        /// Writes the edited values to the manual call data and tells its listeners.
        /// </summary>
        public void Update()
        {
            m_hrmManualCallData.AlleleALabel = AlleleALabel;
            m_hrmManualCallData.AlleleBLabel = AlleleBLabel;
            m_hrmManualCallData.HeteroLabel = HeteroLabel;
            m_hrmManualCallData.AlleleAColorString = AlleleAColor.ToString();
            m_hrmManualCallData.AlleleBColorString = AlleleBColor.ToString();
            m_hrmManualCallData.HeteroColorString = HeteroColor.ToString();
            m_hrmManualCallData.RaiseEvent();
        }
    }
}
