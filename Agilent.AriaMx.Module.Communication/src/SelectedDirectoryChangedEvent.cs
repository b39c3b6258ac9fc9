/*
 * Prism event carrying a string key paired with a DirectoryViewModel.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Communication
{
    public class SelectedDirectoryChangedEvent : CompositePresentationEvent<KeyValuePair<string, DirectoryViewModel>>
    {
    }
}
