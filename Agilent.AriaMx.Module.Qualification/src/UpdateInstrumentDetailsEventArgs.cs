namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Hands the details of the instrument under test (name, serial number, firmware) to the
    /// qualification dialog for the report's cover page.
    /// </summary>
    public class UpdateInstrumentDetailsEventArgs : InputRequiredEventArgs
    {
        /// <summary>
        /// Gets or sets the instrument details as display text.
        /// </summary>
        public string InstrumentDetails { get; set; }
    }
}
