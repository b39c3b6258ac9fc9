/*
 * Pairs an INotifyAction target with an arbitrary value object for one act.
 */
namespace Agilent.AriaMx.UndoRedo
{
    public interface IAct
    {
        INotifyAction Target { get; set; }

        object Value { get; set; }
    }
}
