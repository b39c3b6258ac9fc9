/*
 * Pairs an item's well data with its dye name for filtering.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public interface IAnalysisFilterableData 
    {
        IAnalysisWellData AnalysisWellData { get; set; }
        string DyeName { get; }
    }
}
