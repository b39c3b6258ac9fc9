namespace Agilent.AriaMx
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    using Agilent.AriaMx.Infrastructure;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.ServiceLocation;

    /// <summary>
    /// Starts the program: composes the parts of this assembly and of every assembly in the program's
    /// folder, makes the service locator and the regions use them, and shows the shell.
    /// </summary>
    public class AriaMxBootStrapper
    {
        private CompositionContainer m_container;

        /// <summary>
        /// Runs the start. Call it on the UI thread: the event aggregator made here posts UI-thread
        /// handlers to that thread.
        /// </summary>
        public void Run()
        {
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            AggregateCatalog catalog = new AggregateCatalog(
                new AssemblyCatalog(Assembly.GetExecutingAssembly()),
                new DirectoryCatalog(folder));
            m_container = new CompositionContainer(catalog);

            // Parts call the service locator in their constructors, so it is set before any part is made.
            ServiceLocator.SetLocatorProvider(() => new MefServiceLocator(m_container));

            CompositionBatch batch = new CompositionBatch();
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            m_container.Compose(batch);

            RegionManager.ViewResolver = regionName => m_container.GetExportedValue<AutoPopulateExportedViewsBehavior>().GetRegisteredView(regionName);

            AriaMxShell shell = m_container.GetExportedValue<AriaMxShell>();
            AutoPopulateExportedViewsBehavior views = m_container.GetExportedValue<AutoPopulateExportedViewsBehavior>();
            shell.mainMenuContentControl.Content = views.GetRegisteredView(RegionNames.MAIN_MENU_REGION);
            shell.mainContentControl.Content = views.GetRegisteredView(RegionNames.MAIN_CONTENT_REGION);

            // The main content view holds the status bar's place under its name.
            FrameworkElement mainContent = shell.mainContentControl.Content as FrameworkElement;
            ContentControl statusBarHost = mainContent == null ? null : mainContent.FindName("statusBarView") as ContentControl;
            if (statusBarHost != null)
            {
                statusBarHost.Content = views.GetRegisteredView(RegionNames.STATUS_BAR_REGION);
            }

            Application.Current.MainWindow = shell;
            shell.Show();
        }

        /// <summary>
        /// A service locator over the MEF container.
        /// </summary>
        private class MefServiceLocator : IServiceLocator
        {
            private readonly CompositionContainer m_container;

            /// <summary>
            /// Initializes a new instance of the <see cref="MefServiceLocator"/> class.
            /// </summary>
            /// <param name="container">The container.</param>
            public MefServiceLocator(CompositionContainer container)
            {
                m_container = container;
            }

            /// <summary>
            /// Returns the exported value of <typeparamref name="TService"/>.
            /// </summary>
            /// <exception cref="ActivationException">The container cannot give one instance.</exception>
            public TService GetInstance<TService>()
            {
                try
                {
                    return m_container.GetExportedValue<TService>();
                }
                catch (Exception ex)
                {
                    throw new ActivationException(string.Format("No instance of {0} could be made.", typeof(TService).FullName), ex);
                }
            }
        }
    }
}
