using Agilent.AriaMx.Infrastructure;
using System.Windows;

namespace Agilent.AriaMx.Module.RecentExperiments
{
    /// <summary>
    /// Recent Experiments module
    /// </summary>
    public class RecentExperimentsModule
    {
    }
}
