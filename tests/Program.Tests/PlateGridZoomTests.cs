using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.PlateRunData;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup;
using Agilent.AriaMx.Module.ThermalProfile;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Zoom in of the plate grid's context menu (part 024): a new experiment's plate shows all its wells, so the
    /// grid can zoom in before the minimap has sent a zoom. The experiment is made as in ExperimentJobsTests,
    /// whose set-up (the dye configuration and the services of the start) it borrows.
    /// </summary>
    public class PlateGridZoomTests
    {
        [Fact]
        public void ANewPlateShowsAllItsWellsAndCanZoomIn()
        {
            using (new ExperimentJobsTests())
            {
                var model = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
                var grid = new PlateSetupGridViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null, null);
                grid.MultiPlateRunScreenSetModel = model;

                Assert.True(grid.MenuZoomInCommand.CanExecute(null));
            }
        }

        /// <summary>
        /// A new experiment whose well A1 (unknown, FAM) has the given readings at the protocol's first data marker.
        /// </summary>
        internal static MultiPlateRunScreenSetModel ExperimentWithA1Readings(out MiniThermalProfileDataMarker marker, params ushort[] readings)
        {
            var model = ExperimentJobsTests.NewExperiment(ProtocolType.QPCRFluorescentProbe);
            model[0].PlateSetupScreenModel.PlateProtocol.SetWells(new[] { 0 }, well => { well.WellType = QpcrWellType.UNKNOWN; well[0].AssignedDyeName = "FAM"; });
            marker = MiniThermalProfileDataMarkerUtil.GetFirstDataMarker(model[0].ThermalProfileSetupScreenModel.ThermalProfileProtocol, DataMarkerSelectionType.First, false);
            var element = new SegmentElementData();
            element.WellData[0] = new WellData();
            element.WellData[0].PathData[0] = new OpticPathData();
            element.WellData[0].PathData[0].PlateauStepData[0] = new StepData();
            for (int cycle = 0; cycle < readings.Length; cycle++)
            {
                element.WellData[0].PathData[0].PlateauStepData[0].FluorescentStepData[cycle] = new FluorescentData { FluorescentValue = readings[cycle] };
            }
            model[0].PlateRunInstrumentData.SegmentDataList[marker.SegmentNumber] = new Agilent.AriaMx.Model.PlateRunData.SegmentData();
            model[0].PlateRunInstrumentData.SegmentDataList[marker.SegmentNumber].SegmentElementData[marker.SegmentElementIndex] = element;
            return model;
        }

        /// <summary>
        /// The run screen's plate (036 RawDataPlotsViewModel makes the grid in run-data mode, and on a data marker sets its
        /// x range and puts the marker's readings into the wells): the wells get the fluorescence range of the readings.
        /// </summary>
        [Fact]
        public void TheRunDataWellsGetTheFluorescenceRangeOfTheirReadings()
        {
            using (new ExperimentJobsTests())
            {
                MiniThermalProfileDataMarker marker;
                var model = ExperimentWithA1Readings(out marker, Enumerable.Range(0, 40).Select(cycle => (ushort)(1000 + 50 * cycle)).ToArray());
                var grid = new PlateSetupGridViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null, null);
                grid.OriginalWellDisplayMode = WellDisplayMode.RunData;
                grid.MultiPlateRunScreenSetModel = model;

                grid.SetSelectedDataMarker(marker.SegmentElementType, 0, 40);
                grid.UpdateRawDataPlots(marker.SegmentNumber, marker.SegmentElementIndex, marker.SegmentElementType);
                Assert.All(grid.WellCollection, well => Assert.Equal(new[] { 1000, 2950 }, new[] { well.RunDataMinFluorescenceValue, well.RunDataMaxFluorescenceValue }));
            }
        }

        /// <summary>
        /// The run screen's plate with the x range 036 takes from the data marker: a reading for each cycle of the
        /// marker's segment in A1, whose curves' area layout sizes 60 x 40 (width, then height), runs from the well's
        /// left edge to its right edge.
        /// </summary>
        [Fact]
        public void TheRunDataCurvesRunFromTheWellsLeftEdgeToItsRightEdge()
        {
            using (new ExperimentJobsTests())
            {
                MiniThermalProfileDataMarker marker;
                var model = ExperimentWithA1Readings(out marker, Enumerable.Range(0, 40).Select(cycle => (ushort)(1000 + 50 * cycle)).ToArray());
                Assert.Equal(40, marker.ThermalProfileProtocolSegment.NumberOfCyclesRequested);
                var grid = new PlateSetupGridViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null, null);
                grid.OriginalWellDisplayMode = WellDisplayMode.RunData;
                grid.MultiPlateRunScreenSetModel = model;
                double xStart = 0;
                double xEnd = 0;
                MiniThermalProfileDataMarkerUtil.GetXRange(marker, model[0].ThermalProfileSetupScreenModel, ref xStart, ref xEnd);
                grid.SetSelectedDataMarker(marker.SegmentElementType, xStart, xEnd);
                grid.UpdateRawDataPlots(marker.SegmentNumber, marker.SegmentElementIndex, marker.SegmentElementType);

                grid.WellCollection[0].ActualWidthInPlate = 60;
                grid.WellCollection[0].ActualHeightInPlate = 40;
                var points = grid.WellCollection[0].Dyes[0].FluorescenceValuesPoints;
                Assert.Equal(new[] { 0d, 60d }, new[] { points.First().X, points.Last().X });
            }
        }

        /// <summary>
        /// The run screen's plate laid out as in TheRunDataCurvesRunFromTheWellsLeftEdgeToItsRightEdge, then the window
        /// widened: A1's curves' area becomes 90 x 42, and its curves run to its new right edge.
        /// </summary>
        [Fact]
        public void TheRunDataCurvesFollowAWiderWell()
        {
            using (new ExperimentJobsTests())
            {
                MiniThermalProfileDataMarker marker;
                var model = ExperimentWithA1Readings(out marker, Enumerable.Range(0, 40).Select(cycle => (ushort)(1000 + 50 * cycle)).ToArray());
                var grid = new PlateSetupGridViewModel(new EventAggregator(), ServiceLocator.Current.GetInstance<IExperimentService>(), null, null);
                grid.OriginalWellDisplayMode = WellDisplayMode.RunData;
                grid.MultiPlateRunScreenSetModel = model;
                double xStart = 0;
                double xEnd = 0;
                MiniThermalProfileDataMarkerUtil.GetXRange(marker, model[0].ThermalProfileSetupScreenModel, ref xStart, ref xEnd);
                grid.SetSelectedDataMarker(marker.SegmentElementType, xStart, xEnd);
                grid.UpdateRawDataPlots(marker.SegmentNumber, marker.SegmentElementIndex, marker.SegmentElementType);
                grid.WellCollection[0].ActualWidthInPlate = 60;
                grid.WellCollection[0].ActualHeightInPlate = 40;

                grid.WellCollection[0].ActualWidthInPlate = 90;
                grid.WellCollection[0].ActualHeightInPlate = 42;
                var points = grid.WellCollection[0].Dyes[0].FluorescenceValuesPoints;
                Assert.Equal(new[] { 0d, 90d }, new[] { points.First().X, points.Last().X });
            }
        }
    }
}
