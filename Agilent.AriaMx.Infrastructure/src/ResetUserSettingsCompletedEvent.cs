/*
 * A Prism aggregator event that carries one Boolean, the same type as bool.
 */
using System;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class ResetUserSettingsCompletedEvent :
        CompositePresentationEvent<Boolean>
    {
    }

}
