/*
 * String constants for the region names of the shell and its screens, grouped by screen: main
 * shell and home page, experiment workflow steps, plate setup panels, plot areas, result tables
 * and filters, and LIMS import. Each constant's value, not its name, is the string a region is
 * matched by, so changing a value changes which region a view is placed into.
 */
namespace Agilent.AriaMx.Infrastructure
{
	/// <summary>
	/// String constants that represent the names of the view regions.
	/// </summary>
	public class RegionNames
	{
		public const string MAIN_MENU_REGION = "MainMenuRegion";
		public const string MAIN_CONTENT_REGION = "MainContentRegion";
		public const string NEW_EXPERIMENT_REGION = "NewExperimentRegion";
		public const string NEW_PROJECT_REGION = "NewProjectRegion";
		public const string TEMPLATES_REGION = "TemplatesRegion";
		public const string RECENT_EXPERIMENT_REGION = "RecentExperimentsRegion";
		public const string GETTING_STARTED_PANEL_REGION = "GettingStartedPanelRegion";
		public const string MAIN_BODY_REGION = "MainBodyRegion";

		/// <summary>
		/// Regions for the home page, status bar and each workflow step, from thermal profile
		/// through to report and data export.
		/// </summary>
		public const string HOME_PAGE_REGION = "HomePageRegion";
		public const string STATUS_BAR_REGION = "StatusBarRegion";
		public const string THERMAL_PROFILE_REGION = "ThermalProfileRegion";
		public const string PLATE_SETUP_REGION = "PlateSetupRegion";
		public const string PLATE_RUN_REGION = "PlateRunRegion";
		public const string ANALYSIS_REGION = "AnalysisRegion";
		public const string ANALYSIS_CRITERIA_REGION = "AnalysisCriteriaRegion";
		public const string PLOTS_REGION = "PlotsRegion";
		public const string INSTRUMENTS_OPTION_REGION = "InstrumentsOptionRegion";
		public const string GENERATE_REPORT_REGION = "GenerateReportRegion";
		public const string EXPORT_DATA_REGION = "ExportDataRegion";

		/// <summary>
		/// Sub-regions inside the plate setup screen: its minimap, its grid and its settings
		/// panels.
		/// </summary>
		public const string PLATE_SETUP_MINIMAP_REGION = "PlateSetupMinimapRegion";
		public const string PLATE_SETUP_GRID_REGION = "PlateSetupGridRegion";
		public const string PLATE_SETUP_CONFIGPANEL_REGION = "PlateSetupConfigPanelRegion";
		public const string WELL_TYPE_SETTINGS_PANEL_REGION = "WellTypeSetttingsPanelRegion";
		public const string ALLELE_SETTINGS_PANEL_REGION = "AlleleSetttingsPanelRegion";
		public const string REPLICATE_SETTINGS_PANEL_REGION = "ReplicateSetttingsPanelRegion";
		public const string STANDARD_QUANTITY_SETTINGS_PANEL_REGION = "StandardQuantitySetttingsPanelRegion";

		public const string PLOT_AREA_REGION = "PlotAreaRegion";
		public const string PLOT_VIEW_CONFIGURATION_PANEL_REGION = "PlotViewConfigurationPanelRegion";


		/// <summary>
		/// Regions for the result table and the population distribution results.
		/// </summary>
		public const string RESULT_TABLE_REGION = "ResultTableRegion";
		public const string POPULATION_DISTRIBUTION_RESULT_REGION = "PopulationDistributionResultRegion";

		public const string ANALYSIS_FILTER_PANEL_REGION = "AnalysisFilterPanelRegion";

		/// <summary>
		/// pb1 newly added, existing region may be replace later 
		/// </summary>
		public const string IMPORT_FROM_LIMS_FILE_REGION = "ImportFromLimsFileRegion";
		/// <summary>
		/// Region for the LIMS data import wizard, which sits alongside the LIMS file import region
		/// above.
		/// </summary>
		public const string LIMS_DATA_IMPORT_WIZARD_REGION = "LimsDataImportWizardRegion";
	}
}
