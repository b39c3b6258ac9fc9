/*
 * Lists the application's pages as one enum whose values are implicit, counting up from 0 in
 * declaration order.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public enum Pages
    {
        /// <summary>
        /// Values run 0 to 23 in declaration order. Inserting or reordering members changes the
        /// number behind every member after the change.
        /// </summary>
        PlateSetupPage,
        ThermalProfilePage,
        RunStatusPage,
        RawDataPlotsPage,
        SetAnalysisCriteriaPage,
        GraphicalDisplayPage,
        GenerateReportPage,
        ExportDataPage,
        GettingStarted,
        MEAProjectExperimentsSelectionWindow,
        /// <summary>
        /// HomePage is 10, as the eleventh member.
        /// </summary>
        HomePage,
        PlateSetupQPCRDNABindingDye,
        ThermalProfileSetupQPCRDNABindingDye,
        RunStatus,
        RunRawDataPlots,
        SetAnalysisCriteria,
        GraphicalDisplaysQPCRDNABindingDye,
        GenerateReportResults,
        ExportDataResults,
        InstrumentExplorer,
        SupportedOpticsConfiguration,
        Preferences,
        IQOQPQ,
        AnalysisTermSetting,
        LoginPage,
        BaselineCorrectionSettings,
        ExpSetup_PlateSetup,
        ExpSetup_ThermalProfileSetup,
        GettingStartedMEAPage,
        NewExperimentTab,
        Result_AnalysisCriteria,
        /// <summary>
        /// Prefixed members are values of their own, apart from the similarly named pages above:
        /// Result_ExportData is 31, while ExportDataPage is 7.
        /// </summary>
        Result_ExportData,
        Result_GenerateReport,
        /// <summary>
        /// As the last member, Result_GraphicalDisplays holds the highest value, 33.
        /// </summary>
        Result_GraphicalDisplays
    }
}
