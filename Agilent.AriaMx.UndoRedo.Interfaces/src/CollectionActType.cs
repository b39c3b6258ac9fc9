/*
 * Names the kinds of collection change that a NotifyActionEventArgs can report.
 */
namespace Agilent.AriaMx.UndoRedo
{
    public enum CollectionActType
    {
        Add,
        Remove,
        Insert,
        RemoveAt,
        Clear,
        AddRange,
        CopyToList
    }
}
