/*
 * Prism event whose subscribers receive a single Boolean payload.
 */
using Microsoft.Practices.Prism.Events;
using System;

namespace Agilent.AriaMx.Module.MainExperiment.Events
{
    public class UpdateExperimentDisplayNameEvent : CompositePresentationEvent<Boolean>
    {
    }
}
