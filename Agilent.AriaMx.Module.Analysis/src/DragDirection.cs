/*
 * Names the edge or corner being dragged. None is minus one, so the eight directions run from zero
 * to seven.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    public enum DragDirection
    {
        None = -1,
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
        TopLeft = 4,
        TopRight = 5,
        BottomLeft = 6,
        BottomRight = 7
    }
}
