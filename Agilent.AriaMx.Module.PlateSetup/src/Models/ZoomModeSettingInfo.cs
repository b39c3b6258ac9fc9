using Agilent.AriaMx.ModelNew.Generic.Plate;
using System;

namespace Agilent.AriaMx.Module.PlateSetup.Models
{
    /// <summary>
    /// Struct to hold and save model settings.
    /// </summary>
    public struct ZoomModeSettingInfo : IEquatable<ZoomModeSettingInfo>
    {
        /// <summary>
        /// Gets or sets the zoom mode.
        /// </summary>
        public ZoomModes ZoomMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the zoom boundary.
        /// </summary>
        public ShallowPlateBoundary ZoomBoundary
        {
            get;
            set;
        }
        /// <summary>
        /// Compares this to other and returns true if they are equal otherwise it returns false. 
        /// </summary>
        /// <param name="other">One to compare this to.</param>
        /// <returns>True if equal otherwise false.</returns>
        public bool Equals(ZoomModeSettingInfo other)
        {
            // Equality looks only at the four boundary indexes; ZoomMode is ignored, so two
            // settings with different modes but the same boundary compare equal. Object.Equals and
            // GetHashCode are not overridden, so boxed comparisons and hashed collections use the
            // default struct behaviour.
            var plateBoundary = other.ZoomBoundary;
            return ZoomBoundary.StartColumnBoundIndex == plateBoundary.StartColumnBoundIndex &&
                   ZoomBoundary.StartRowBoundIndex == plateBoundary.StartRowBoundIndex &&
                   ZoomBoundary.EndColumnBoundIndex == plateBoundary.EndColumnBoundIndex &&
                   ZoomBoundary.EndRowBoundIndex == plateBoundary.EndRowBoundIndex;
        }
    }
}
