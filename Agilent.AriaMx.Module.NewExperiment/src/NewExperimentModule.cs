/*
 * Supplies the list of experiment types offered at start-up; each entry builds its own localized
 * name, subtype and description from its protocol when it is constructed.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Events;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
namespace Agilent.AriaMx.Module.NewExperiment
{
    public class StartUpExperiment
    {
        public StartUpExperiment()
        {
            // The six protocols are added in this fixed order, which is the order seen when the
            // list is iterated; Name stays null unless it is set afterwards.
            AvalailbleTypes = new List<ExperimentType>
            {
                new ExperimentType(ProtocolType.AlleleDiscriminationDyeBased),
                new ExperimentType(ProtocolType.AbsoluteQuantitation),
                new ExperimentType(ProtocolType.GenotypingDyeBased),
                new ExperimentType(ProtocolType.AlleleDiscriminationFluorescenceProbe),
                new ExperimentType(ProtocolType.ComparativeQuantitation),
                new ExperimentType(ProtocolType.UserDefined)
            };
        }

        public string Name { get; set; }
        public List<ExperimentType> AvalailbleTypes { get; set; }
    }
    public class NewExperimentModule
    {
        public NewExperimentModule()
        {

        }
    }
}
