/*
 * Names twelve hot spots in clockwise order from the top-left, with two at each corner and one on
 * each edge, then None last.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum HotSpot
    {
        TopLeft1,
        TopLeft2,
        Top,
        TopRight1,
        TopRight2,
        Right,
        BottomRight1,
        BottomRight2,
        Bottom,
        BottomLeft1,
        BottomLeft2,
        Left,
        None,
    }
}
