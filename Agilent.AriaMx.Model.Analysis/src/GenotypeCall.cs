/*
 * Whether a genotype call is absent, automatic or manual.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public enum GenotypeCall
    {
        None,
        Auto,
        Manual
    }
}
