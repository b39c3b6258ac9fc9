/*
 * Composes AutoPopulateExportedViewsBehavior with two ViewExport-ed test views in a MEF container
 * built from a type catalog, then asks it for the view registered under a region name. The views
 * differ only in creation policy, which the second test uses to tell a view made per lookup from
 * one the container keeps.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Agilent.AriaMx.Infrastructure;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The start's view lookup (025's AutoPopulateExportedViewsBehavior over [ViewExport]-ed views), which loads no
    /// WPF type. The rest of the start (part 001: App, the bootstrapper, the shell) is WPF and cannot run under Mono.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// NonShared: the container makes a new instance for every lookup.
        /// </summary>
        [ViewExport(RegionName = "TabRegion")]
        [PartCreationPolicy(CreationPolicy.NonShared)]
        public class TabView
        {
        }

        /// <summary>
        /// No creation policy is given; the test expects one instance per container.
        /// </summary>
        [ViewExport(RegionName = "MenuRegion")]
        public class MenuView
        {
        }

        private static CompositionContainer MakeContainer()
        {
            // Each call builds a new container, so any kept view instance belongs to that
            // container alone.
            return new CompositionContainer(new TypeCatalog(typeof(AutoPopulateExportedViewsBehavior), typeof(TabView), typeof(MenuView)));
        }

        [Fact]
        public void ARegionGetsTheViewExportedForItsName()
        {
            AutoPopulateExportedViewsBehavior views = MakeContainer().GetExportedValue<AutoPopulateExportedViewsBehavior>();

            Assert.IsType<MenuView>(views.GetRegisteredView("MenuRegion"));
            Assert.IsType<TabView>(views.GetRegisteredView("TabRegion"));
            Assert.Null(views.GetRegisteredView("StatusBarRegion"));
        }

        [Fact]
        public void EachLookupMakesANonSharedViewAfreshAndKeepsASharedViewOne()
        {
            CompositionContainer container = MakeContainer();
            AutoPopulateExportedViewsBehavior first = container.GetExportedValue<AutoPopulateExportedViewsBehavior>();
            AutoPopulateExportedViewsBehavior second = container.GetExportedValue<AutoPopulateExportedViewsBehavior>();

            Assert.NotSame(first.GetRegisteredView("TabRegion"), second.GetRegisteredView("TabRegion"));
            Assert.Same(first.GetRegisteredView("MenuRegion"), second.GetRegisteredView("MenuRegion"));
        }
    }
}
