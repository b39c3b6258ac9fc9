/*
 * Two enums with explicit values: the ways an experiment can be started or opened, with None last,
 * and experiment error kinds, with None first.
 */
namespace Agilent.AriaMx.Module.MainExperiment
{
    public enum NewExperimentMode
    {
        NewExperiment = 0,
        ExperimentTypes= 1,
        MyTemplates= 2,
        AdvancedDesign= 3,
        NewProject= 4,
        MultipleExperimentAnalysis= 5,
        SavedExperiment= 6,
        RecentlyOpened= 7,
        ImportFromLimsFile= 8,
        None= 9
    }

    public enum ExperimentError
    {
        None= 0,
        NullObject = 1,
        ReturnFalseFlag =2,
        FileDoesNotExist = 3
    }
}
