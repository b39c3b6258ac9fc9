namespace Agilent.AriaMx.Module.Qualification
{
    /// <summary>
    /// Start values sent with a configuration to the instrument.
    /// </summary>
    public static class AssayStartType
    {
        /// <summary>
        /// The run starts at once, with no estimated run time sent.
        /// </summary>
        public const int Immediately = 0;
    }
}
