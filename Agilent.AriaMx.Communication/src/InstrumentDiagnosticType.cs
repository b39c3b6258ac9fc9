namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Instrument Diagnostic Type
    /// </summary>
    public enum InstrumentDiagnosticType   // instrument diagnostic type
    {
        /// <summary>
        /// The values other than None select which special plate guid a run uses.
        /// </summary>
        None = 0,			// No diagnostic specified.
        Diagnostic,			// Using the diagnostic experiment plate guid.
        HRMCalibrationPlate,// Using the high resolution melt calibration plate guid.
        IQT					// Using the IQT plate guid
    }
}
