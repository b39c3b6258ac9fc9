using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Validator class used to check the name of an experiment file.
    /// For System.Windows.Controls.ValidationRule
    /// </summary>
    public class ExperimentFileNameValidator : ValidationRule, INotifyPropertyChanged
    {
        /// <summary>
        /// Kept in step with the outcome of the last Validate call so the view can bind to it as
        /// well as to the rule result.
        /// </summary>
        private bool m_isValid;
        /// <summary>
        /// Counted in UTF-16 chars. -1 turns the length check off.
        /// </summary>
        public int MaxFileNameLength { get; set; }

        /// <summary>
        /// property for showing experiment name with red border and error message if validation fails in experiment name
        /// </summary>
        public bool IsValid
        {
            get { return m_isValid; }
            set
            {
                // PropertyChanged is raised only on a real change, so repeated validations with
                // the same outcome do not notify bindings.
                if (m_isValid != value)
                {
                    m_isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }

        public ExperimentFileNameValidator()
        {
            // Only -1 turns the length check off. Any other value is enforced, so with 0 every
            // non-empty name fails.
            MaxFileNameLength = -1;
        }
        /// <summary>
        /// rule to validate the experiment name based on the conditions valid, only white spaces found,
        /// file name longer than MaxFileNameLength and illegal characters
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Values that are not strings become null here and take the empty-name path.
            var fileName = value as string;

            // Zero length file names are treated as valid which means that the 
            //  temporary file name is used.
            if (string.IsNullOrEmpty(fileName))
            {
                // The rule passes but IsValid is cleared, so bindings to IsValid treat an empty
                // name as not valid.
                IsValid = false;
                return new ValidationResult(true, null);
            }

            // Only white spaces are illegal
            if (fileName.TrimStart().Length == 0)
            {
                // TrimStart leaves length 0 only when every char is white space, e.g. "   ".
                IsValid = false;
                return new ValidationResult(false, LocalizationManager.GetLocalizedString("ExperimentFileNameZeroLengthError"));
            }

            //File length error

            if (MaxFileNameLength != -1 && fileName.Length > MaxFileNameLength)
            {
                // With MaxFileNameLength 10, "Experiment1" (11 chars) fails here.
                IsValid = false;
                return new ValidationResult(false, string.Format(LocalizationManager.GetLocalizedString("ExperimentFileNameLengthError"), MaxFileNameLength));
            }

            // This check runs after the length check, so a name that is too long reports only the
            // length error even if it also has bad chars. Path separators count as invalid, so the
            // name cannot contain a folder.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                IsValid = false;
                return new ValidationResult(false, LocalizationManager.GetLocalizedString("ExperimentFileNameCharacterError"));
            }

            IsValid = true;
            return new ValidationResult(true, null);
        }

        /// <summary>
        /// Implementing property for INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// calls PropertyChanged property for control related changes
        /// </summary>
        /// <param name="propName"></param>
        private void OnPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
