namespace Agilent.AriaMx.Module.Reports
{
    /// <summary>
    /// One picture slot on a slide, in the same units as the slide size in LayoutTemplate (720 by
    /// 420 by default). LeftOffset and TopOffset place the slot's top-left corner. Nothing checks
    /// that Width or Height are positive.
    /// </summary>
    public class ImageLayout
    {
        /// <summary>
        /// Gets or sets the left offset.
        /// </summary>
        /// <value>
        /// The left offset.
        /// </value>
        public float LeftOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the top offset.
        /// </summary>
        /// <value>
        /// The top offset.
        /// </value>
        public float TopOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public float Height
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public float Width
        {
            get;
            set;
        }
    }
}
