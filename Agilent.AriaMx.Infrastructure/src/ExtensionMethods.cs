/*
 * Adds string, view-model, WPF control and event-argument helpers used across the infrastructure.
 * They parse semicolon-separated experiment file records, resolve components while briefly routing
 * an experiment key through IExperimentService, flush the dispatcher queue, detect nested HRM
 * manual-call change events, and adjust file names, decimal-point input and first-match
 * replacement.
 */
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Agilent.AriaMx.Infrastructure
{
    public static class ExtensionMethods
    {
        public static ExperimentFileInfo ConvertToExperimentFileInfo(this string experimentFileInfoString)
        {
            // Expects exactly five fields: name, protocol, allele-discrimination flag, date and
            // user; a name containing ';' gives more fields and therefore null.
            string[] experimentFileInfoStringDetails = experimentFileInfoString.Split(';');
            if (experimentFileInfoStringDetails.Length != 5)
            {
                return null;
            }

            try
            {
                // Any parse failure in protocol, flag or date is caught below and yields null
                // instead of an exception.
                ExperimentFileInfo info = new ExperimentFileInfo(
                    experimentFileInfoStringDetails[0])
                {
                    Protocol = (ProtocolType)Enum.Parse(
                        typeof(ProtocolType), experimentFileInfoStringDetails[1]),
                    IsAlleleDiscriminationFluorescenceProbe = bool.Parse(experimentFileInfoStringDetails[2]),
                    Date = DateTime.Parse(experimentFileInfoStringDetails[3], LocalizationManager.EnUSCulture),
                    User = experimentFileInfoStringDetails[4]
                };
                return info;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// When the view model's key is neither the selected nor the current loading key,
        /// LoadComponentsExperimentKey holds it only for the duration of the GetInstance call and
        /// is reset to null afterwards.
        /// </summary>
        public static T GetInstanceWithSameKey<T>(this QPCRViewModelBase viewModel, IExperimentService experimentService)
        {
            bool assignIsNeeded = false;
            if (viewModel.Key != experimentService.SelectedExperimentKey && viewModel.Key != experimentService.LoadComponentsExperimentKey)
            {
                experimentService.LoadComponentsExperimentKey = viewModel.Key;
                assignIsNeeded = true;
            }
            var t = ServiceLocator.Current.GetInstance<T>();
            if (assignIsNeeded)
            {
                experimentService.LoadComponentsExperimentKey = null;
            }
            return t;
        }

        public static void RefreshDependencyObject(this DependencyObject obj)
        {
            try
            {
                // Invoking an empty delegate at ContextIdle blocks until the dispatcher has run
                // queued work of higher priority, such as layout and rendering; any exception is
                // swallowed.
                obj.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(delegate { }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// True only for a well change caused by an optical-path change that was itself caused by
        /// an HRM manual-call change; any other shape of nesting returns false.
        /// </summary>
        public static bool IsHRMManulCallChangedEventArgs(this ElementChangedEventArgs e)
        {
            var outEventArgs = e as ItemChangedEventArgs<IPlateProtocolWell>;
            if(outEventArgs != null)
            {
                var inEventArgs = outEventArgs.CauseEventArgs as ItemChangedEventArgs<IPlateProtocolOpticalPath>;
                if(inEventArgs != null)
                {
                    var manulCallEventArgs = inEventArgs.CauseEventArgs as HRMManulCallChangedEventArgs;
                    if (manulCallEventArgs != null)
                        return true;
                }   
            } 
            return false;
        }

        public static string AddDefaultFileExtension(this string filename, string fileExtension)
        {
            if (string.IsNullOrEmpty(filename))
                return filename;
            if (string.IsNullOrEmpty(fileExtension))
                return filename;

            // Adds the leading dot if absent, so "txt" and ".txt" behave the same; e.g. "run"
            // becomes "run.txt".
            if (fileExtension[0] != '.')
                fileExtension = fileExtension.Insert(0, ".");
            // Only the file name is lowercased for this check, so "RUN.TXT" with "txt" is left
            // unchanged.
            if (!filename.ToLower().EndsWith(fileExtension))
                filename += fileExtension;

            return filename;
        }

        public static void ReplaceInvariantFormatDecimalPoint(this TextBox textBox)
        {
            // With no point yet, a point is inserted at the caret, or the selection is replaced by
            // it, and the caret moves just past the point.
            if (!textBox.Text.Contains('.'))
            {
                if (string.IsNullOrEmpty(textBox.SelectedText))
                {
                    textBox.Text = textBox.Text.Insert(textBox.CaretIndex, ".");
                    if (textBox.Text.IndexOf('.') != -1)
                        textBox.CaretIndex = textBox.Text.IndexOf('.') + 1;
                }
                else
                {
                    // Only the selected range is swapped for the point.
                    textBox.Text = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, ".");
                    textBox.CaretIndex = textBox.Text.IndexOf('.') + 1;
                }
            }
            else
            {
                // With a point already present, a selection is replaced only when it contains the
                // existing point; e.g. "12.5" with ".5" selected becomes "12." and the caret goes
                // to 3. String.Replace replaces every occurrence of the selected text, not only
                // the selected range.
                if (!string.IsNullOrEmpty(textBox.SelectedText) &&
                    !textBox.Text.Replace(textBox.SelectedText, string.Empty).Contains('.'))
                {
                    textBox.Text = textBox.Text.Replace(textBox.SelectedText, ".");
                    textBox.CaretIndex = textBox.Text.IndexOf('.') + 1;
                }
            }
        }

        public static string ReplaceFirstMatchString(this string input, string match, string replacement)
        {
            // String.IndexOf(string) compares using the current culture; an empty match is found
            // at 0, so the replacement is prepended.
            int location = input.IndexOf(match);

            if (location >= 0)
            {
                // Rebuilds the string around the first hit only, e.g. "a-b-c" with "-" and "+"
                // gives "a+b-c".
                return string.Format("{0}{1}{2}", input.Substring(0, location),
                    replacement, input.Substring(location + match.Length));
            }
            else
            {
                return input;
            }
        }
    }
}
