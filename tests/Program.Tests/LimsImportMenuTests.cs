using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.MainExperiment;
using Agilent.AriaMx.Storage;
using Microsoft.Practices.Prism.Events;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// File > Import from LIMS: the menu's request is taken by the getting-started page of the selected tab (the tab
    /// hub selects the tab it adds for it, whose page is made with it, before it sends the request on).
    /// </summary>
    public class LimsImportMenuTests
    {
        [Fact]
        public void ImportFromLimsOpensTheImportPageOfTheSelectedTabOnly()
        {
            var events = TestSetup.PublisherThreadEvents();
            var service = new ExperimentService { SelectedExperimentKey = "1" };
            var other = new GettingStartedPageViewModel(events, service, null, new UserConfigurationManager());
            service.SelectedExperimentKey = "2";
            var selected = new GettingStartedPageViewModel(events, service, null, new UserConfigurationManager());

            events.GetEvent<AddRemoveExperimentEvent>().Publish(ExperimentAction.Add);
            Assert.False(selected.IsImportFromLimsFileSelected);
            events.GetEvent<AddRemoveExperimentEvent>().Publish(ExperimentAction.ImportFromLimsDataFile);

            Assert.True(selected.IsImportFromLimsFileSelected);
            Assert.True(selected.IsNewExperimentSelected);
            Assert.False(other.IsImportFromLimsFileSelected);
        }
    }
}
