/*
 * Tests the preferences view model against a temporary .config that the constructor installs as
 * the current configuration and Dispose replaces with the previous one. xUnit builds a new
 * instance for each test, so each test gets its own file. Services come from a dictionary-backed
 * locator. One test checks that the naming options chosen in the preferences reach the suggested
 * experiment names of three open pages; the other saves an analysis preset into a temporary folder
 * and reads the template list back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.Module.NewExperiment;
using Agilent.AriaMx.Module.NewExperiment.ViewModels;
using Agilent.AriaMx.Module.Templates;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// File > Preferences (part 004's view model; the dialog is WPF) with the getting-started pages of a tab open: the
    /// types page (045), the templates page (017) and the project page (045). The preferences are kept in a .config of
    /// the test; the analysis presets the dialog also lists are none (a manager answering null).
    /// </summary>
    public class UserPreferenceTests : IDisposable
    {
        /// <summary>
        /// The random file name keeps instances and runs from sharing one configuration file.
        /// </summary>
        private readonly string m_config = Path.Combine(Path.GetTempPath(), "UserPreferenceTests-" + Path.GetRandomFileName() + ".config");
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the configuration in
        /// effect before the test replaced it.
        /// </summary>
        private readonly AriaMxConfigurationManager m_keptConfiguration = AriaMxConfigurationManager.Current;

        /// <summary>
        /// Transparent proxy for the analysis preset manager: every call returns the default of its
        /// return type, for example false for a bool and null for a list, so the dialog sees no
        /// presets.
        /// </summary>
        private class NoPresets : RealProxy
        {
            public NoPresets() : base(typeof(IAnalysisTermSettingManager))
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                // void is excluded because Activator.CreateInstance cannot create it; the
                // ReturnMessage has no out arguments, so the count is 0.
                return new ReturnMessage(type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Locator : IServiceLocator
        {
            public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

            public TService GetInstance<TService>()
            {
                // Resolves by exact type only; a type that was never added throws
                // KeyNotFoundException from the dictionary indexer.
                return (TService)Services[typeof(TService)];
            }
        }

        public UserPreferenceTests()
        {
            File.WriteAllText(m_config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"ApplicationVersion\" value=\"AriaMx\" /></appSettings></configuration>");
            AriaMxConfigurationManager.Current = new AriaMxConfigurationManager(m_config);
        }

        public void Dispose()
        {
            AriaMxConfigurationManager.Current = m_keptConfiguration;
            File.Delete(m_config);
        }

        [Fact]
        public void TheOpenPagesSuggestTheNameThePreferencesAskFor()
        {
            var events = TestSetup.PublisherThreadEvents();
            var service = new ExperimentService { SelectedExperimentKey = "1" };
            var locator = new Locator();
            locator.Services[typeof(IExperimentService)] = service;
            locator.Services[typeof(IEventAggregator)] = events;
            locator.Services[typeof(IAnalysisTermSettingManager)] = new NoPresets().GetTransparentProxy();
            locator.Services[typeof(IUserConfigStorage)] = new UserConfigurationManager();
            ServiceLocator.SetLocatorProvider(() => locator);
            var types = new StartUpViewModel(events, service);
            var templates = new TemplatesViewModel(events, service, new StorageManager { Package = new PGPPackage(), EventAggregator = events, m_experimentService = service });
            var project = new NewProjectViewModel(events, service);
            // Before the preferences change, the templates page suggests the default name with
            // counter 1.
            Assert.Equal("Experiment 1", templates.ExperimentName);

            // Custom naming instead of the default (the type is ticked with it) with the date, then OK.
            var preferences = new UserPreferenceViewModel("QuantitativePCR") { IsDefaultExperimentProjectName = false, IsDate = true };
            preferences.OkCloseCommand.Execute(null);

            // After OK, each page's name is expected to be its prefix, the current date as
            // MM-dd-yyyy and the counter, separated by spaces.
            string date = DateTime.Now.ToString("MM-dd-yyyy");
            Assert.Equal(types.SelectedExperiment.Name + " " + date + " 1", types.ExperimentName);
            Assert.Equal("Experiment " + date + " 1", templates.ExperimentName);
            Assert.Equal("Project " + date + " 1", project.ExperimentName);
        }

        /// <summary>
        /// An analysis preset added in the dialog (its Add button saves it as SaveAnalysisTermTemplate does; the
        /// confirmation is WPF): the saved template list names it, so it is listed again after a restart. The manager
        /// is pointed at a folder of the test, as in AnalysisTermPresetTests.
        /// </summary>
        [Fact]
        public void AnAddedPresetIsInTheSavedTemplateList()
        {
            string folder = Path.Combine(Path.GetTempPath(), "UserPreferenceTests-" + Path.GetRandomFileName());
            // The user's own TemplateList.xml is backed up because the finally block deletes this
            // path and writes the saved bytes back only if the file existed before.
            string userList = Path.Combine(string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), FileConstants.APP_DATA_FOLDER_PATH), "TemplateList.xml");
            byte[] keptUserList = File.Exists(userList) ? File.ReadAllBytes(userList) : null;
            Directory.CreateDirectory(folder);
            try
            {
                // Both paths point the manager at the test's folder, so the save writes there and
                // not into the real settings.
                var manager = new AnalysisTermSettingManager { AnalysisTermSettingFullPath = folder, UserConfigFileFullPath = folder };
                var locator = new Locator();
                locator.Services[typeof(IExperimentService)] = new ExperimentService();
                locator.Services[typeof(IEventAggregator)] = TestSetup.PublisherThreadEvents();
                locator.Services[typeof(IAnalysisTermSettingManager)] = manager;
                locator.Services[typeof(IUserConfigStorage)] = new UserConfigurationManager();
                ServiceLocator.SetLocatorProvider(() => locator);

                new UserPreferenceViewModel("QuantitativePCR").SaveAnalysisTermTemplate("Mine", true);

                var saved = (AnalysisTermSettingTemplateCollectionList)manager.DeserializeFile(Path.Combine(folder, "TemplateList.xml"), typeof(AnalysisTermSettingTemplateCollectionList));
                // The saved list must contain exactly one template, named "Mine".
                Assert.Equal(new[] { "Mine" }, saved.ListTemplate.ConvertAll(template => template.FileName));
            }
            finally
            {
                File.Delete(userList);
                if (keptUserList != null)
                {
                    File.WriteAllBytes(userList, keptUserList);
                }
                // Recursive delete removes the folder together with everything the save wrote into
                // it.
                Directory.Delete(folder, true);
            }
        }
    }
}
