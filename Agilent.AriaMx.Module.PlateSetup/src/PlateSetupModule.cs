/*
 * Defines a plain class with a parameterless constructor that does no work and holds no state, so
 * creating it has no side effects.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public class PlateSetupModule
    {
        public PlateSetupModule()
        {
        }
    }
}
