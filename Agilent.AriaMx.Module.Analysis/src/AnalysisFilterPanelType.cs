/*
 * Declares two members, 0 and 1; the SetAnalysisCriteria view tags its imported filter panel with
 * SetAnalysisCriteria.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum AnalysisFilterPanelType
    {
        SetAnalysisCriteria,
        PlotView
    }
}
