/*
 * Describes a threshold cycle result located by plate, well and dye indexes. It adds a CT value
 * and visibility, highlight and mouse-over state to what IAnalysisFilterableData provides.
 */
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Analysis
{
    public interface IThresholdCycleDataPresenter : IAnalysisFilterableData
    {
        bool Visible { get; set; }

        double CTValue { get; }

        int PlateIndex { get; }

        int WellIndex { get; }

        int DyeIndex { get; }

        bool IsHighlighted { get; set; }

        bool IsVisibleBeforeHighlighted { get; set; }

        bool IsMouseOver { get; set; }
    }
}
