/*
 * Names the five columns of a standard curve table, running from target through intercept.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum StandardCurveTableColumn
    {
        Target,

        Efficiency,

        RSq,

        Slope,

        Intercept
    }
}
