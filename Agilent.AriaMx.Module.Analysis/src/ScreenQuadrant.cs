/*
 * Names the four screen quadrants, listing both left quadrants before the right ones.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum ScreenQuadrant
    {
        TopLeft,
        BottomLeft,
        TopRight,
        BottomRight
    }
}
