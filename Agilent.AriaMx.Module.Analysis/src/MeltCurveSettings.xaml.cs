/*
 * Hosts the melt-curve settings view. MEF creates a new instance for each import and injects the
 * view model, which becomes the binding context and gets a callback that asks the user a yes/no
 * question.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for MeltCurveSettings.xaml
    /// </summary>
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [Export]
    public partial class MeltCurveSettings : UserControl
    {
        public MeltCurveSettings()
        {
            InitializeComponent();
        }

        [Import]
        public MeltCurveSettingsViewModel ViewModel
        {
            get { return DataContext as MeltCurveSettingsViewModel; }
            set
            {
                DataContext = value;
                // The callback returns true only for Yes. No, or any other result, gives false, so
                // the view model can drop the removal of manual settings.
                value.RemovedManualSettingMessage = () =>
                {
                    return this.ShowMessageBox(LocalizationManager.GetLocalizedString("GenotypeCallRemoveMessage"), LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes;

                };
            }
        }
    }
}
