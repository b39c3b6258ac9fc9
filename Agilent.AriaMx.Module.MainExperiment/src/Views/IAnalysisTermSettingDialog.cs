namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// The analysis-term setting dialog, as the experiments view looks it up to show it.
    /// </summary>
    public interface IAnalysisTermSettingDialog
    {
    }
}
