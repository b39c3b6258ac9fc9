/*
 * Enumerates the three filter kinds: Well, Dye and Experiment.
 */
namespace Agilent.AriaMx.Model.Analysis
{
    public enum FilterType
    {
        Well, 
        Dye, 
        Experiment
    }
}
