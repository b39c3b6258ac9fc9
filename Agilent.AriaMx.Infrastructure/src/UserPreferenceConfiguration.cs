/*
 * Holds user preferences for the export decimal separator and for the suggested names of new
 * experiments and projects. The constructor reads them at once from application settings through
 * AriaMxConfigurationManager.Current. GetSuggestedName combines the naming flags into one string,
 * and Save writes every value back and then persists the configuration.
 */
using System;
using System.Configuration;
using System.Linq;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Infrastructure
{
    public class UserPreferenceConfiguration
    {
        /// <summary>
        /// Loading here means each instance reflects the settings as they stand when it is created;
        /// later changes saved by another instance are not seen.
        /// </summary>
        public UserPreferenceConfiguration()
        {
            Load();
        }

        public bool IsExportDecimalPoint { get; set; }

        public bool IsCustomExperimentProjectName { get; set; }

        public bool IsCustomExperimentProjectNameType { get; set; }

        public bool IsCustomExperimentProjectDate { get; set; }

        /// <summary>
        /// Passed to DateTime.ToString as a custom format; Load defaults it to "MM-dd-yyyy" when
        /// the setting is missing.
        /// </summary>
        public string CustomExperimentProjectNameDateFormat { get; set; }

        public bool IsCustomExperimentProjectNameTime { get; set; }

        /// <summary>
        /// The suggested name of a new experiment or project before its tab number, as these
        /// preferences ask for it: the type given (when ticked), today's date and the time, for
        /// example "Project 01-31-2024 14h05m"; with the default name chosen, the default word.
        /// </summary>
        public string GetSuggestedName(string type, string defaultWord)
        {
            // With the master flag off, the type, date and time flags are ignored.
            if (!IsCustomExperimentProjectName)
            {
                return defaultWord;
            }
            DateTime now = DateTime.Now;
            // Parts that are unticked, null or empty are filtered out, so no double spaces appear.
            // For example, type "Experiment" with the date off and the time on at 9:05 gives
            // "Experiment 09h05m". With the master flag on and all three parts off, the result is
            // an empty string. HH gives a two-digit, 24-hour hour.
            return string.Join(" ", new[]
            {
                IsCustomExperimentProjectNameType ? type : null,
                IsCustomExperimentProjectDate ? now.ToString(CustomExperimentProjectNameDateFormat) : null,
                IsCustomExperimentProjectNameTime ? string.Format("{0:HH}h{0:mm}m", now) : null
            }.Where(part => !string.IsNullOrEmpty(part)));
        }

        public bool Save()
        {
            bool success = true;

            // Because && short-circuits, once any SetAppSetting returns false the later settings
            // are not written and the final Save is never called.
            success = success
                && AriaMxConfigurationManager.Current.SetAppSetting("IsExportDecimalPoint",
                IsExportDecimalPoint.ToString());

            success = success
                && AriaMxConfigurationManager.Current.SetAppSetting("IsCustomExperimentProjectName",
                IsCustomExperimentProjectName.ToString());

            success = success
                && AriaMxConfigurationManager.Current.SetAppSetting("IsCustomExperimentProjectNameType",
                IsCustomExperimentProjectNameType.ToString());

            success = success
                && AriaMxConfigurationManager.Current.SetAppSetting("IsCustomExperimentProjectDate",
                IsCustomExperimentProjectDate.ToString());

            // ToString needs a non-null format, which Load always provides.
            success = success
                && AriaMxConfigurationManager.Current.SetAppSetting("CustomExperimentProjectNameDateFormat",
                CustomExperimentProjectNameDateFormat.ToString());

            success = success
                && AriaMxConfigurationManager.Current.SetAppSetting("IsCustomExperimentProjectNameTime",
                IsCustomExperimentProjectNameTime.ToString());

            // Modified mode writes only the settings that have changed.
            success = success
                && AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);

            return success;
        }

        private void Load()
        {
            bool isExportDecimalPoint = false;
            bool isCustomExperimentProjectName = false;
            bool isCustomExperimentProjectNameType = false;
            bool isCustomExperimentProjectDate = false;
            bool isCustomExperimentProjectNameTime = false;

            // TryParse leaves false for a missing or unreadable value; the export decimal
            // separator then reads as the point, which exports wrote before it was ever saved.
            // Save writes "True" or "False" through bool.ToString, and TryParse reads those back
            // regardless of case.
            if (!bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("IsExportDecimalPoint"), out isExportDecimalPoint))
            {
                // Unlike the other flags, an absent or unparsable value makes this one true.
                isExportDecimalPoint = true;
            }

            // An absent or unparsable value stays false here, so suggested names fall back to the
            // default word.
            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("IsCustomExperimentProjectName"), out isCustomExperimentProjectName);

            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("IsCustomExperimentProjectNameType"), out isCustomExperimentProjectNameType);

            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("IsCustomExperimentProjectDate"), out isCustomExperimentProjectDate);

            bool.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("IsCustomExperimentProjectNameTime"), out isCustomExperimentProjectNameTime);


            IsExportDecimalPoint = isExportDecimalPoint;
            IsCustomExperimentProjectName = isCustomExperimentProjectName;
            IsCustomExperimentProjectNameType = isCustomExperimentProjectNameType;
            IsCustomExperimentProjectDate = isCustomExperimentProjectDate;
            // The ?? only replaces a missing (null) setting; any stored string, whatever it holds,
            // is kept as is.
            CustomExperimentProjectNameDateFormat = AriaMxConfigurationManager.Current.GetAppSetting("CustomExperimentProjectNameDateFormat") ?? "MM-dd-yyyy";
            IsCustomExperimentProjectNameTime = isCustomExperimentProjectNameTime;
        }
    }
}
