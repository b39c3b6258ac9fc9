using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Model.Analysis.QuickstartAnalysis;
using Agilent.AriaMx.Model.Analysis.Results;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Reports;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The relative-quantity chart of part 011 as its view sets it up and refreshes it, on a plot made by the helpers of
    /// AnalysisJobTests (reached by reflection).
    /// </summary>
    public class RelativeQuantityChartTests
    {
        public RelativeQuantityChartTests()
        {
            new AnalysisJobTests();
        }

        private static object Job(string name, params object[] args)
        {
            MethodInfo method = typeof(AnalysisJobTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return (method.IsGenericMethod ? method.MakeGenericMethod(typeof(RelativeQuantityAnalysisResult)) : method).Invoke(null, args);
        }

        [Fact]
        public void ARefreshWithBothAxesFixedAndNoFoldChangeKeepsThePointsLabels()
        {
            // A calibrator and an unknown two cycles earlier, on FAM; the plate's plot holds the unknown's point.
            var wells = new List<IPlateProtocolWell> { (IPlateProtocolWell)Job("Well", QpcrWellType.CALIBRATOR, double.NaN, new[] { "FAM" }),
                (IPlateProtocolWell)Job("Well", QpcrWellType.UNKNOWN, double.NaN, new[] { "FAM" }) };
            MultiPlateRunScreenSetModel run = null;
            object quantities = Job("Analyse", ProtocolType.ComparativeQuantitation, wells, (Func<MultiPlateRunScreenSetModel, IPlateAnalysis>)(r => new ComparativeQuantitationAnalysis(r)),
                AnalysisResultType.RelativeQuantityAnalysisResult, new[] { new[] { (Func<int, double>)Job("Rising", 20) }, new[] { (Func<int, double>)Job("Rising", 18) } },
                (Action<MultiPlateRunScreenSetModel>)(r => run = r));
            var plot = (RelativeQuantityPlotViewModel)Job("RelativeQuantityPlot", run, quantities, new[] { 1 }, new[] { "FAM" });

            // The chart as its view sets it up (RelativeQuantityPlotView.InitializeCurrentScreen), both axes fixed, and the
            // fluorescence term the threshold term, as the plot sets it when it becomes active.
            run.AnalysisModel.TermSettings.FluorescenceTerm = AnalysisTerm.dR;
            plot.RqScreenHelper = new RelativeQuantityPlotScreenHelper(0, run);
            plot.MultiPlateModel = run;
            plot.VMCurrentChartSetting = run.AnalysisModel.ChartSettings[ChartSettingKey.RelativeChart, 0];
            plot.VMCurrentChartSetting.AxisSettings[0].IsAutoLimit = false;
            plot.VMCurrentChartSetting.AxisSettings[1].IsAutoLimit = false;

            var labels = plot.XAxisLabel.ToList();

            plot.PopulateGraph();

            // The kept point keeps its label, and the export of the page writes its row.
            string csv = new ExportManager().GetExportDataAsString(plot.GetPlotsExportData(PageType.RelativeQuantityPlots), ",", true);
            Assert.Equal(new[] { "FAM,,,", "," + labels.Single().Key + ",4,", "", "" }, csv.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }
    }
}
