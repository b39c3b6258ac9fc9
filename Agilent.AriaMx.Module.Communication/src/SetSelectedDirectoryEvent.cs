/*
 * Prism event with the same integer and boolean payload as SetExpandDirectoryEvent.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Communication
{
    public class SetSelectedDirectoryEvent : CompositePresentationEvent<KeyValuePair<int, bool>>
    { 
    }
}
