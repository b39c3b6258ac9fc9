namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Image Types for Export options
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// Values start at 0 in declaration order. Inserting a member renumbers those after it.
        /// </summary>
        Jpeg,
        Png,
        Gif,
        Tiff,
        Wmp,
        Bmp
    }
}
