namespace Agilent.AriaMx.Module.Reports.Enum
{
    using System;

    /// <summary>
    /// Enumeration for various panel modes.
    /// </summary>
    public enum PanelMode
    {
        /// <summary>
        /// Represents panel mode with single group plot
        /// </summary>
        Single = 0,

        /// <summary>
        /// Represents panel mode with two group plots
        /// </summary>
        Two,
        
        /// <summary>
        /// Represents panel mode with four group plots
        /// </summary>
        Four,
        
        /// <summary>
        /// Represents panel mode for re arraging group plots
        /// </summary>
        Rearrange,
    }
}
