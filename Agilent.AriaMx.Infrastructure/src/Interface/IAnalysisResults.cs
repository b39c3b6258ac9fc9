using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx.Infrastructure.Interface
{
    /// <summary>
    /// The result is an untyped two-dimensional object array. Callers cast each cell to the type
    /// they expect.
    /// </summary>
    public interface IAnalysisResults
    {
        /// <summary>
        /// Get Result Table data to calculate the Result Table.
        /// </summary>
        /// <param name="model">data model</param>
        /// <param name="plateIndex">current selected plate index</param>
        /// <param name="allColumns">true/false wheter to reteive full Results data</param>
        /// <returns>results in an object array</returns>
        object[,] GetResultTableData(MultiPlateRunScreenSetModel model, int plateIndex, bool allColumns);
    }
}
