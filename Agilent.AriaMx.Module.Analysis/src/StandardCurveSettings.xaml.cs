/*
 * Hosts the standard-curve settings view and puts it together from injected parts. The view model
 * becomes the DataContext and gets dialog callbacks. The threshold-fluorescence and
 * target-information controls are imported separately and placed into named content controls
 * declared in the XAML.
 */
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Interaction logic for StandardCurveSettings.xaml
    /// </summary>
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [Export]
    public partial class StandardCurveSettings : UserControl
    {
        public StandardCurveSettings()
        {
            InitializeComponent();
        }

        [Import]
        public StandardCurveSettingsViewModel ViewModel
        {
            set
            {
                DataContext = value;
                // Unlike the other callbacks, this one returns the raw MessageBoxCustomResult
                // instead of a bool, so the view model reads the answer itself.
                value.ShowMessageBoxFunction = (message) =>
                {
                    return this.ShowMessageBox(message, LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question);
                };
                value.RemovedManualSettingMessage = () =>
                {
                    return this.ShowMessageBox(LocalizationManager.GetLocalizedString("GenotypeCallRemoveMessage"), LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes;

                };
            }
        }

        [Import]
        public ThresholdFluorescenceDataControl ThresholdFluorescenceDataControl
        {
            set
            {
                // The imported control fills the placeholder content control, which is why the
                // setter must run after InitializeComponent has created it.
                thresholdDataContentControl.Content = value;
            }
        }

        [Import]
        public TargetInformationDataControl TargetInformation
        {
            set
            {
                // The flag is set before the control is shown, so it can adjust its behaviour for
                // the standard-curve view.
                value.IsStandardCurveView = true;
                targetInformationContentControl.Content = value;
            }
        }
    }
}
