namespace Agilent.AriaMx.UndoRedo
{
    /// <summary>
    /// Marks a screen model whose changes an action manager records for undo and redo.
    /// </summary>
    public interface INotifyActionModel
    {
    }
}
