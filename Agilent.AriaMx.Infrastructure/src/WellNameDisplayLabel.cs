namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Display labels for WellNames in the Setup Screen
    /// </summary>
    public enum WellNameDisplayLabel
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps each label's number.
        /// </summary>
        SampleName = 0,  //Sample Name
        WellName = 1,    //Well
        WellType = 2     // Type
    }
}
