/*
 * Hosts the home page view, whose imported view model becomes its DataContext. Two frames load
 * localized introduction and features HTML files from the view model's HtmlFilesPath, and a
 * checkbox switches the start-up setting through view model commands. Help state is set to the
 * getting-started page at construction, and again on load when the page is shown on start-up.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    [ViewExport(RegionName = "HomePageRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class HomePage : UserControl
    {

        public string INTRODUCTIONHTMLFILE = LocalizationManager.IntroductionHtmlFile;
        public string FEATURESHTMLFILE = LocalizationManager.FeaturesHtmlFile;

        public HomePage()
        {
            // Hooked before InitializeComponent, which ends initialization and raises Initialized;
            // attached afterwards, the handler would not run.
            this.Initialized += new EventHandler(HomePage_Initialized);
            this.InitializeComponent();

            HelpProvider.SetState(Pages.GettingStarted);
        }


        [Import]
        public HomePageViewModel ViewModel
        {
            get { return this.DataContext as HomePageViewModel; }
            set { DataContext = value; }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Runs the show command when IsHomePageShowOnStartUp is true and the close command
            // otherwise, each with a null parameter.
            if (ViewModel.IsHomePageShowOnStartUp)
                ViewModel.ShowHomePageOnStartUpCommand.Execute(null);
            else ViewModel.CloseHomePageOnStartUpCommand.Execute(null);
            return;
        }

        private void FrameIntro_Loaded(object sender, RoutedEventArgs e)
        {
            string url = string.Empty;
            string htmlName = INTRODUCTIONHTMLFILE;
            // Path.Combine joins the folder and the file name, for example "Html" and "intro.htm"
            // give "Html\intro.htm"; a rooted file name would be returned alone.
            url = System.IO.Path.Combine(this.ViewModel.HtmlFilesPath, htmlName);

            // A missing file or any exception leaves the frame's Source unchanged.
            try
            {
                if (File.Exists(url))
                    FrameIntro.Source = new Uri(url);
            }
            catch (Exception)
            {
            }
        }

        private void FrameFeatures_Loaded(object sender, RoutedEventArgs e)
        {
            string url = string.Empty;
            string htmlName = FEATURESHTMLFILE;
            url = System.IO.Path.Combine(this.ViewModel.HtmlFilesPath, htmlName);

            try
            {
                if (File.Exists(url))
                    FrameFeatures.Source = new Uri(url);
            }
            catch (Exception)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            showHomeOnStartUpCheckBox.Focus();
            if (ViewModel.IsHomePageShowOnStartUp)
            {
                HelpProvider.SetState(Pages.GettingStarted);
            }
        }

        private void HomePage_Initialized(object sender, EventArgs e)
        {
            // When the application version equals LocalizationManager.Dx, the features tab is
            // collapsed so only the other tabs show.
            if (ApplicationConfigurations.ApplicationVersion == LocalizationManager.Dx)
            {
                TabItem tabItemFeatures = (TabItem)this.FindName("FeaturesTab");
                tabItemFeatures.Visibility = Visibility.Collapsed;
            }
        }
    }
}
