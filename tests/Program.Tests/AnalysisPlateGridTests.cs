using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.ThermalProfile;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The plate grid of the analysis screen's criteria page (part 011 SetAnalysisCriteriaViewModel, part 024 grid) on a
    /// new experiment (made as in ExperimentJobsTests, whose dye configuration has two optic modules) with run data
    /// filed under its amplification marker and analysed by the helpers of AnalysisTests. The grid's view is WPF.
    /// </summary>
    public class AnalysisPlateGridTests
    {
        [Fact]
        public void TheAnalysisGridsWellsCarryTheirCqAndShowItOnDisplayCqValues()
        {
            using (new ExperimentJobsTests())
            {
                var run = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                var plate = run[0];
                plate.PlateSetupScreenModel.PlateProtocol.SetWells(new[] { 0, 1 }, well => { well.WellType = QpcrWellType.UNKNOWN; well[0].AssignedDyeName = "FAM"; });
                var marker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(plate.ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.First, false);
                IAnalysisCriteria criteria = plate.AnalysisScreenModel.AnalysisCriteria;
                criteria.SetSegmentData(marker.SegmentNumber, marker.SegmentElementIndex, marker.SegmentElementType);
                criteria.UseSmoothing = false;
                plate.AnalysisScreenModel.ThresholdFluorescenceDataCollection.Add(new ThresholdFluorescenceControlData(AnalysisTerm.dR, "FAM") { ThresholdValue = 100, IsLocked = true });

                // Wells A1 and A2 rise from cycles 18 and 24 (dR doubles each cycle and passes 100 six cycles and
                // log2(100 / 64) later; the grid counts cycles from 1); the other wells have no data.
                var element = new SegmentElementData();
                foreach (int well in new[] { 0, 1 })
                {
                    plate.PlateSetupScreenModel.ShallowPlateSelection[well] = true;
                    var step = new StepData();
                    for (int cycle = 0; cycle < 40; cycle++)
                    {
                        step.FluorescentStepData[cycle] = new FluorescentData { FluorescentValue = (ushort)(1000 + (cycle >= 18 + 6 * well ? Math.Pow(2, cycle - 18 - 6 * well) : 0)) };
                    }
                    element.WellData[well] = new WellData();
                    element.WellData[well].PathData[0] = new OpticPathData();
                    element.WellData[well].PathData[0].PlateauStepData[0] = step;
                    criteria.BaselineCorrectionData[well][0].IsFromAnalysisTemplate = true;
                }
                plate.PlateRunInstrumentData.SegmentDataList[marker.SegmentNumber] = new Agilent.AriaMx.Model.PlateRunData.SegmentData();
                plate.PlateRunInstrumentData.SegmentDataList[marker.SegmentNumber].SegmentElementData[marker.SegmentElementIndex] = element;
                typeof(AnalysisTests).GetMethod("Analyse", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(ThresholdAnalysisResult))
                    .Invoke(null, new object[] { run, (Func<MultiPlateRunScreenSetModel, IPlateAnalysis>)(r => new FluorescentProbeAnalysis(r)), AnalysisResultType.ThresholdAnalysisResult });

                // The page as the analysis screen has it, its events delivered on the publishing thread.
                var events = TestSetup.PublisherThreadEvents();
                var locator = new AlleleCallTests.Locator();
                locator.Services.Add(typeof(IExperimentService), ServiceLocator.Current.GetInstance<IExperimentService>());
                locator.Services.Add(typeof(IPowerPoint), null);
                ServiceLocator.SetLocatorProvider(() => locator);
                var page = new SetAnalysisCriteriaViewModel(events, locator.GetInstance<IExperimentService>(), null, null);
                page.MultiPlateRunScreenSetModel = run;

                var wells = page.PlateGridViewModel.WellCollection;
                Assert.Equal(new[] { "25.64", "31.64", "No Cq" }, wells.Take(3).Select(well => well.Dyes[0].Cq));
                Assert.False(wells[0].ShowCq);
                // Display Cq values of the analysis filter panel.
                events.GetEvent<ShowCqChangedEvent>().Publish(new KeyValuePair<string, bool>(page.Key, true));
                Assert.All(wells, well => Assert.True(well.ShowCq));
            }
        }
    }
}
