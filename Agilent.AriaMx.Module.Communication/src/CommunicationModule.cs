/*
 * Declares the class for the communication module. It has only a public parameterless constructor
 * and holds no state or behaviour.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Prism.Modularity;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Regions;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Microsoft.Practices.Prism.Events;
using System.Windows.Threading;
using Agilent.AriaMx.Storage;
using System.Windows;

namespace Agilent.AriaMx.Module.Communication
{
    public class CommunicationModule
    {
        /// <summary>
        /// Being public and parameterless, it can be created by a container or caller without
        /// arguments.
        /// </summary>
        public CommunicationModule()
        {
        }
    }
}
