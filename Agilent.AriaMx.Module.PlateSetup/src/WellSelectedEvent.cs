/*
 * Prism event whose payload pairs a string with an integer.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public class WellSelectedEvent : CompositePresentationEvent<KeyValuePair<string, int>>
    {

    }
}
