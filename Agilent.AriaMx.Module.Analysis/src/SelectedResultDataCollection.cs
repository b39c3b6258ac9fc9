/*
 * Plain data holders with no logic. Each SelectedResultData identifies a result row by plate and
 * well index, well, dye and target labels, replicate and a row hash code.
 * SelectedResultDataCollection groups the selected rows, the unselected rows, the row under the
 * mouse, the active plots and a ManualTriggered flag.
 */
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Analysis
{
    public class SelectedResultData
    {
        public int PlateIndex { get; set; }

        public int WellIndex { get; set; }

        public string Well { get; set; }

        public int Replicate { get; set; }

        public string Dye { get; set; }

        public string Target { get; set; }

        public int ResultDataRowItemHashCode { get; set; }
    }

    public class SelectedResultDataCollection{

        public Plots ActivePlots { get; set; }

        public List<SelectedResultData> SelectedResultDataList { get; set; }

        public List<SelectedResultData> UnSelectedResultDataList { get; set; }


        public SelectedResultData MouseOverResultData { get; set; }

        public bool ManualTriggered { get; set; }
    }

}
