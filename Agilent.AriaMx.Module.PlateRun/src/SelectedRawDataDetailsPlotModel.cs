using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// What the raw-data detail chart shows: the experiment's plate-run screen set, its filter and key.
    /// </summary>
    public class SelectedRawDataDetailsPlotModel
    {
        /// <summary>
        /// Gets or sets the plate-run screen set model of the experiment.
        /// </summary>
        public SinglePlateRunScreenSetModel PlateRunScreenSetModel { get; set; }

        /// <summary>
        /// Gets or sets the filter panel data of the plate run.
        /// </summary>
        public FilterPanelInfo FilterData { get; set; }

        /// <summary>
        /// Gets or sets the key of the experiment.
        /// </summary>
        public string Key { get; set; }
    }
}
