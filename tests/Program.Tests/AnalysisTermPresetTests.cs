using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.UndoRedo;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The analysis-term presets of part 004 (AnalysisTermSettingManager): a preset is saved to a file and selected as
    /// the user preference screen does it (SaveAnalysisTermTemplate, UpdateTemplateListFile; the screen itself is WPF),
    /// then applied to an opened experiment's analysis settings as the experiment screen does it. The manager is
    /// made with its fixed folders (its constructor writes an empty template list in the user's folder when there is
    /// none: a list found there is kept and put back) and then pointed at a folder of the test. The plate layout
    /// holds WPF brushes through its dyes, so it is a proxy answering 1 for its sizes.
    /// </summary>
    public class AnalysisTermPresetTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "AnalysisTermPresetTests-" + Path.GetRandomFileName());
        private readonly string m_userList = Path.Combine(string.Format("{0}\\{1}",
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), FileConstants.APP_DATA_FOLDER_PATH), "TemplateList.xml");
        private readonly byte[] m_keptUserList;

        private class Layout : RealProxy
        {
            public Layout() : base(typeof(IPlateProtocolModel))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object result = type == typeof(int) ? 1 : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        public AnalysisTermPresetTests()
        {
            TestSetup.UseExperimentService(new ActionManager<INotifyActionModel>());
            Directory.CreateDirectory(m_folder);
            if (File.Exists(m_userList))
            {
                m_keptUserList = File.ReadAllBytes(m_userList);
            }
        }

        public void Dispose()
        {
            File.Delete(m_userList);
            if (m_keptUserList != null)
            {
                File.WriteAllBytes(m_userList, m_keptUserList);
            }
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void ASavedPresetIsReadBackAndAppliedToAnOpenedExperiment()
        {
            var manager = new AnalysisTermSettingManager();
            manager.AnalysisTermSettingFullPath = m_folder;
            manager.UserConfigFileFullPath = m_folder;
            manager.AnalysisTermSettingTemplateCollectionList = Path.Combine(m_folder, "TemplateList.xml");

            var preset = new PreSetAnalysisTermSettings { ApplySetOnOpenedExperiments = true, BackgroundThresholdStartCycle = 4,
                BackgroundThresholdEndCycle = 15, SigmaMultiplier = 6.5, UseSmoothing = false, UseBaseline = true, SmoothingSavitzkyGolay = false };
            preset.BaselineCorrectionData[0][2].StartCycle = 8;
            preset.BaselineCorrectionData[0][2].EndCycle = 45;
            // Saved and made the selected preset: the preset file, the list naming it, the preset read back from its file.
            string file = Path.Combine(m_folder, "Mine.xml");
            manager.SerializeFile(m_folder, "Mine.xml", preset);
            AnalysisTermSettingTemplateCollectionList list = manager.AnalysisCollectionList;
            list.SelectedTemplateName = "Mine";
            list.SelectedTemplateFullPath = file;
            manager.SerializeFile(m_folder, list.TemplateListFileName, list);
            manager.SelectedAnalysisCriteriaTemplate = (PreSetAnalysisTermSettings)manager.DeserializeFile(file, typeof(PreSetAnalysisTermSettings));

            var plate = new SinglePlateRunScreenSetModel(new PlateSetupScreenModel((IPlateProtocolModel)new Layout().GetTransparentProxy()), new ThermalProfileSetupScreenModel(), null, new AnalysisSettings(), null);
            plate.ThermalProfileSetupScreenModel.AddSegment(0, new ThermalProfileProtocolSegment("Amplification", 40) { SegmentType = SegmentType.Amplification });
            var run = new MultiPlateRunScreenSetModel(plate);
            // Applied as ExperimentViewModel applies it to an experiment it opens.
            Assert.True(manager.LoadPreSetAnalysisTermSetting(ref run));

            IAnalysisCriteria criteria = run[0].AnalysisScreenModel.AnalysisCriteria;
            // The baseline cycles are kept below the experiment's 40 cycles.
            Assert.Equal(new object[] { 4, 15, 6.5, false, 8, 39 }, new object[] { criteria.BackgroundThresholdStartCycle, criteria.BackgroundThresholdEndCycle,
                criteria.SigmaMultiplier, criteria.UseSmoothing, criteria.BaselineCorrectionData[0][2].StartCycle, criteria.BaselineCorrectionData[0][2].EndCycle });
            Assert.Equal(false, run.AnalysisModel.ScreenSettings.ScreenSettings[FileConstants.ANALYSIS_CURVE_AREA + ENG_STR.KeyDelimiter + ENG_STR.ApplySavitzkyGolaySmoothing]);
        }

        [Fact]
        public void APresetAppliedToTwoOpenedPlatesKeepsEachBaselineBelowTheSmallestCycleCount()
        {
            var preset = new PreSetAnalysisTermSettings { UseBaseline = true };
            preset.BaselineCorrectionData[0][2].EndCycle = 45;
            var run = new MultiPlateRunScreenSetModel(Plate(40));
            Assert.True(run.Add(Plate(35)));

            bool applied = false;
            new AnalysisTermSettingManager().ApplyTemplateSetting(run, preset, ref applied);

            // 40 cycles keep the baseline end at 39; the second plate's 35 cycles keep it at 34.
            Assert.Equal(new[] { 39, 34 }, new[] { run[0].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData[0][2].EndCycle,
                run[1].AnalysisScreenModel.AnalysisCriteria.BaselineCorrectionData[0][2].EndCycle });
        }

        private static SinglePlateRunScreenSetModel Plate(int cycles)
        {
            var plate = new SinglePlateRunScreenSetModel(new PlateSetupScreenModel((IPlateProtocolModel)new Layout().GetTransparentProxy()), new ThermalProfileSetupScreenModel(), null, new AnalysisSettings(), null);
            plate.ThermalProfileSetupScreenModel.AddSegment(0, new ThermalProfileProtocolSegment("Amplification", cycles) { SegmentType = SegmentType.Amplification });
            return plate;
        }
    }
}
