namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Struct to hold and save model settings.
    /// </summary>
    public struct ReplicatesSettingInfo
    {
        /// <summary>
        /// Gets or sets whether activating generation post drag-and-drop.
        /// </summary>
        public bool IsAutoIncrementActivated { get; set; }
        /// <summary>
        /// Gets or sets the number which the next generated replicate number should be.
        /// </summary>
        public int CurrentReplicateNumber { get; set; }
    }
}
