/*
 * Maps the four combinations of compliance mode and the HRM feature flag to one of four localized
 * licensing texts for display, and supports conversion in one direction only.
 */
using Agilent.AriaMx.Localization;
using System;
using System.Windows.Data;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Picks the licensing text from the global compliance and HRM settings; the bound value is
    /// ignored.
    /// </summary>
    public class LicenseStatusConverter : IValueConverter
    {


        /// <summary>
        /// Reads both flags on every call, so the text reflects the settings in force when the
        /// binding is evaluated.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            var inCompliance = ApplicationConfigurations.InComplianceMode;
            var opt = ApplicationConfigurations.EnableHRMFeature;

            // Compliance on with HRM off gives the ET text; both flags on reach the final branch
            // and give the combined text.
            if (inCompliance && !opt)
                return LocalizationManager.LicensingFeatureActivatedET;
            else if (!inCompliance && opt)
                return LocalizationManager.LicensingFeatureActivatedHRM;
            else if (!inCompliance && !opt)
                return LocalizationManager.GetLocalizedString("QualificationStandardLicense");
            else

                return LocalizationManager.LicensingFeatureActivatedETandHRM;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any binding that tries to write a value back through this converter throws here, so
            // bindings using it must be one-way.
            throw new NotSupportedException();
        }
    }
}
