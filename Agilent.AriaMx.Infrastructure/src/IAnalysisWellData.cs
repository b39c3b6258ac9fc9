/*
 * Read-only description of one well as analysis code sees it, including selection and replicate.
 */
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Infrastructure
{
    public interface IAnalysisWellData
    {
        string WellIdentifier { get; }
        IWellType WellType { get; }
        string WellName { get; }
        bool IsSelected { get; }
        int Replicate { get; }
    }
}
