using System.Collections.Generic;
using System.Windows;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary> Data structure describing a wells appearance when rendered in graphical mode </summary>
    public struct WellDrawingData
    {
        /// <summary>
        /// Layout figures are computed by the renderer; this struct only carries them, and as a
        /// value type each copy is independent except for the shared point lists.
        /// </summary>
        public double FontSize { get; set; }
        public double EvenHeight { get; set; }
        public double EvenWidth { get; set; }

        /// <summary>
        /// Gets or sets list of coordinates for the drawing dye circles
        /// </summary>
        public List<Point> DyeCenterPoints { get; set; }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// Gets or sets the diameter.
        /// </summary>
        public double Diameter { get; set; }
            
        /// <summary>
        /// Gets or sets the max well text width.
        /// </summary>
        public double MaxWellTextWidth { get; set; }

        /// <summary>
        /// Presumably parallel to DyeCenterPoints, one text position per dye circle; both lists may
        /// be null since a default struct leaves them unset.
        /// </summary>
        public List<Point> DyeTextPostions { get; set; }

        /// <summary>
        /// Gets or sets well text position.
        /// </summary>
        public Point WellTextPosition { get; set; }

        /// <summary>
        /// Gets or sets max replicate text width
        /// </summary>
        public double MaxReplicateTextWidth { get; set; }

        /// <summary>
        /// Gets or sets replicate text position
        /// </summary>
        public Point ReplicateTextPosition { get; set; }
    }
}
