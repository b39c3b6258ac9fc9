/*
 * A Prism aggregator event whose payload pairs a string key with one bool.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class UpdateIsPromptHCPDialogEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
