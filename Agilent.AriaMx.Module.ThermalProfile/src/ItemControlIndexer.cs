/*
 * Labels an item's position: first, middle, last, or the only one.
 */
namespace Agilent.AriaMx.Module.ThermalProfile
{
    public enum ItemControlIndexer
    {
        First,
        Middle,
        Last,
        OnlyOne
    }
}
