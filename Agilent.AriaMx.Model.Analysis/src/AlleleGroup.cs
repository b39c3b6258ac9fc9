/*
 * Allele categories that a rectangle zone is tagged with, stored by name.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public enum AlleleGroup
    {
        AlleleA,
        AlleleB,
        AlleleBoth,
        AlleleNone,
        AlleleExcluded,
        AlleleNoSecondDye,
        AlleleInvalid
    }
}
