/*
 * Names the two relative quantity settings: fold change and error bars.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum RelativeQuantitySettingsProperty
    {
        ApplyFoldChange,
        ApplyErrorBar
    }
}
