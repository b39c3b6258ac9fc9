/*
 * Sets the plate zoom levels as fixed integers: block sizes 0 to 3, smallest first, and Maximum at
 * -1.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Plate is either this size (in number of wells) or 4 of these blocks
    /// </summary>
    public enum ZoomModes
    {
        Maximum = -1,
        Block_24Wells = 0,
        Block_48Wells = 1,
        Block_96Wells = 2,
        Block_384Wells = 3,
    }
}
