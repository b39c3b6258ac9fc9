using System.Windows;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// This event is used to FileDrag from the InstrumentFileTreeView custom control
    /// </summary>
    /// <status>@Reviewed</status>
    public class OpenDragFileEvent : CompositePresentationEvent<DragEventArgs>
    {
    }
}
