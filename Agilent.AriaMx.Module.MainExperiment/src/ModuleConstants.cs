namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Folders (under the user profile) and the screen-setting area name used by the analysis term settings.
    /// </summary>
    public static class FileConstants
    {
        public const string APP_DATA_FOLDER_PATH = "AppData\\Local\\Agilent\\Agilent AriaMx";
        public const string ANALYSIS_TERM_SETTING_FULL_FOLDER_PATH = "AppData\\Local\\Agilent\\Agilent AriaMx\\AnalysisTermSettings";
        public const string ANALYSIS_CURVE_AREA = "Raw/Derivative Curves";
    }

    /// <summary>
    /// Screen-setting key parts: area + KeyDelimiter + setting name.
    /// </summary>
    public static class ENG_STR
    {
        public const string KeyDelimiter = "#";
        public const string ApplySavitzkyGolaySmoothing = "ApplySavitzkyGolaySmoothing";
        public const string SavitzkyGolayFilterPoints = "SavitzkyGolayFilterPoints";
    }

    /// <summary>
    /// Defaults shared by the analysis settings.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Nine points, the default the analysis term settings fall back to.
        /// </summary>
        public const int DefaultSavitzkyGolayFilterPoints = 9;
    }

    /// <summary>
    /// HRM calibration status as stored in HRMCalibrationPlateData.CalibrationStatus (1 is pass).
    /// </summary>
    public static class HRMCalibrationStatus
    {
        public const int Failed = 0;
    }
}
