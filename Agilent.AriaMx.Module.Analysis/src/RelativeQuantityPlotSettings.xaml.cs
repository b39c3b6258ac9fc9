/*
 * Hosts the relative-quantity plot settings view. After MEF injects the view model, the setter
 * makes it the DataContext and hands it three dialog callbacks. Each callback captures this
 * control, so the boxes it raises come from this view while the model stays free of UI types.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for RelativeQuantityPlotSettings.xaml
    /// </summary>
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [Export]
    public partial class RelativeQuantityPlotSettings : UserControl
    {
        public RelativeQuantityPlotSettings()
        {
            InitializeComponent();
        }

        [Import]
        public RelativeQuantityPlotSettingsViewModel ViewModel
        {
            // Write-only property, so MEF can inject the view model but other code cannot read it
            // back from here.
            set 
            {
                DataContext = value;

                // Passes the caller's message, title, buttons and icon straight through and
                // discards the result, for notices that need no answer.
                value.ShowMessageBoxAction = (message, title, buttons, icons) =>
                {
                    this.ShowMessageBox(message, title, buttons, icons);
                };
                // Fixes the title, the Yes/No buttons and the Information icon, and turns the
                // answer into a bool that is true only for Yes.
                value.ShowMessageBoxFunc = (message) =>
                {
                    return (this.ShowMessageBox(message, "Relative Quantity", MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Information) == MessageBoxCustomResult.Yes);
                };
                value.RemovedManualSettingMessage = () =>
                {
                    return this.ShowMessageBox(LocalizationManager.GetLocalizedString("GenotypeCallRemoveMessage"), LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes;

                };
            }
        }
    }
}
