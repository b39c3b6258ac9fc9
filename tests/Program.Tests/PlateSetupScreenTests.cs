using System;
using System.Collections.Generic;
using System.Reflection;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The Import button of the plate setup's properties panel (part 024): its view model decides from the
    /// plate's run state whether a plate setup can be imported. The plate is made by the helpers of
    /// AnalysisTests (a plate layout proxy, as the real one holds WPF brushes).
    /// </summary>
    public class PlateSetupScreenTests
    {
        private static object Call(string name, params object[] args)
        {
            return typeof(AnalysisTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void ANewPlateTakesAnImportedPlateSetupUntilItsRunStarts()
        {
            TestSetup.UseExperimentService(new ActionManager<INotifyActionModel>());
            var wells = new List<IPlateProtocolWell> { (IPlateProtocolWell)Call("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { "FAM" }) };
            var run = (MultiPlateRunScreenSetModel)Call("Run", ProtocolType.ComparativeQuantitation, wells, new[] { new[] { (Func<int, double>)Call("Rising", 18) } });
            var panel = new PlateSetupConfigurationPanelViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null);
            panel.MultiPlateRunScreenSetModel = run;

            Assert.True(panel.ImportPlateSetupCommand.CanExecute(null));
            run[0].CurrentPlateRunState = PlateRunState.Started;
            Assert.False(panel.ImportPlateSetupCommand.CanExecute(null));
            // An instrument that is connected and idle leaves the plate open to an import.
            run[0].CurrentPlateRunState = PlateRunState.Idle;
            Assert.True(panel.ImportPlateSetupCommand.CanExecute(null));
        }
    }
}
