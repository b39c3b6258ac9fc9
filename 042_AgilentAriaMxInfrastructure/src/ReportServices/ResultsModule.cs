namespace Agilent.AriaMx.Infrastructure.ReportServices
{
    /// <summary>
    /// The module or output that asks for report data (plot images, pages, export data); senders
    /// and receivers compare it to tell their requests apart.
    /// </summary>
    public enum ResultsModule
    {
        /// <summary>
        /// No module.
        /// </summary>
        None,
        AmpliFlex,
        AmpliPlex,
        AmplificationPlot,
        Analysis,
        Data,
        Experiment,
        Export,
        ExportData,
        GenerateReport,
        PlateSetupViewer,
        Post,
        Report,
        ReportGeneration,
        ReportGenerator,
        Reports,
        ResultPages,
        ResultPlots,
        Results,
        Screen,
        System,
        Table,
        TabularData,
        ThermalCyclingExperiment,
        ThermalProfile,
    }
}
