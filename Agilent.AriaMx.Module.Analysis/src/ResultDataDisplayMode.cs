/*
 * Chooses whether result data is shown as the analysis result or as a text report.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum ResultDataDisplayMode
    {
        AnaysisResult,
        TextReport
    }
}
