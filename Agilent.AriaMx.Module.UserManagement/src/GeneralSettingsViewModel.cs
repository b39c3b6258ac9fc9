/*
 * Backs a general-settings panel whose values live in the application configuration read and
 * written through AriaMxConfigurationManager. The constructor copies the stored values straight
 * into the fields, so loading writes nothing back. After that, each property setter writes its
 * setting group, saves the file and shows a warning through ShowMessageBoxAction if any step
 * fails. HasError and AutoLockValueError publish add and remove close-dialog constraint events
 * under the keys "HasError" and "AutoLockValueError", and UserManagementViewModel subscribes to
 * those events. RestoreDefaultSettings sets each toggle before its numeric value, because Days and
 * Minutes discard values while their toggle is off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Linq.Expressions;
using System.Windows;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.UserManagement
{
    /// <summary>
    /// NonShared gives every MEF import a new instance, and each new instance reloads its values
    /// from the configuration in the constructor.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GeneralSettingsViewModel : NotificationObject
    {
        /// <summary>
        /// Defaults that RestoreDefaultSettings applies: 60 is written to AutoLockoutMinutes, and
        /// 90 below is written to PasswordChangeDays.
        /// </summary>
        private const int LOCK_TIMEOUT = 60;
        private const int PASSWORD_EXPIRY_DAYS = 90;
        private IEventAggregator m_eventAggregator;
        private bool m_shouldPromptPasswordChange;
        private bool m_shouldEnableSignature;
        private bool m_shouldEnableRestoreAutoRename;
        private int m_days;
        private bool m_shouldAutoLockOut;
        private int m_minutes;
        private bool m_hasError;
        private bool m_autoLockValueError;
        /// <summary>
        /// These two flags record that an add-constraint event was published and not yet removed,
        /// so each removal event is published once per add.
        /// </summary>
        private bool m_errorMessageSet;
        private bool m_autoLockValueErrorMessageSet;

        /// <summary>
        /// The update methods invoke this with no null check, so the view must assign it before any
        /// setting change whose write or save can fail.
        /// </summary>
        public Action<string, string, MessageBoxCustomButton, MessageBoxCustomIcon> ShowMessageBoxAction { get; set; }

        public bool ShouldPromptPasswordChange
        {
            get { return m_shouldPromptPasswordChange; }
            set
            {
                m_shouldPromptPasswordChange = value;
                // The write happens before the error cleanup, so turning the prompt off persists
                // "False" even while the Days field is in error.
                UpdateChangePasswordSetting();
                if ((!m_shouldPromptPasswordChange) && (m_errorMessageSet))
                {
                    // This leaves m_days unchanged, because the Days setter ignores values while
                    // the prompt is off. It only raises PropertyChanged for Days so the bound
                    // field shows the stored number again.
                    Days = m_days;
                    m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Publish("HasError");
                    m_errorMessageSet = false;
                }
                RaisePropertyChanged(() => ShouldPromptPasswordChange);
            }
        }

        public int Days
        {
            get { return m_days; }
            set
            {
                // When the prompt is off, the value is dropped and nothing is written. For
                // example, with m_days 90, setting Days to 30 keeps 90, and the change
                // notification makes the view revert to 90.
                if (m_shouldPromptPasswordChange)
                {
                    m_days = value;
                    UpdateChangePasswordSetting();
                }
                RaisePropertyChanged(() => Days);
            }
        }

        public bool AutoLockValueError
        {
            get { return m_autoLockValueError; }
            set
            {
                m_autoLockValueError = value;
                // A repeated true publishes the add again, but the subscriber keeps only the first
                // entry per key. False publishes a removal only when an add is still outstanding.
                if (m_autoLockValueError)
                {
                    m_eventAggregator.GetEvent<AddCloseDialogConstraintEvent>().Publish(new KeyValuePair<string, Tuple<string, bool>>("AutoLockValueError", new Tuple<string, bool>(LocalizationManager.NonZeroErrorMessage, false)));
                    m_autoLockValueErrorMessageSet = true;
                }
                else if (m_autoLockValueErrorMessageSet)
                {
                    m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Publish("AutoLockValueError");
                    m_autoLockValueErrorMessageSet = false;
                }
                RaisePropertyChanged(() => AutoLockValueError);
            }
        }

        public bool HasError
        {
            get { return m_hasError; }
            set
            {
                m_hasError = value;
                if (m_hasError)
                {
                    m_eventAggregator.GetEvent<AddCloseDialogConstraintEvent>().Publish(new KeyValuePair<string, Tuple<string,bool>>("HasError", new Tuple<string, bool>(LocalizationManager.NonZeroErrorMessage, false)));
                    m_errorMessageSet = true;
                }
                else if (m_errorMessageSet)
                {
                    m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Publish("HasError");
                    m_errorMessageSet = false;
                }
                RaisePropertyChanged(() => HasError);
            }
        }

        /// <summary>
        /// Mirrors ShouldPromptPasswordChange for the lockout pair: it persists both lockout keys,
        /// and turning the toggle off clears an outstanding "AutoLockValueError" constraint and
        /// refreshes Minutes.
        /// </summary>
        public bool ShouldAutoLockout
        {
            get { return m_shouldAutoLockOut; }
            set
            {
                m_shouldAutoLockOut = value;
                UpdateAutoLockoutSetting();
                if ((!m_shouldAutoLockOut) && (m_autoLockValueErrorMessageSet))
                {
                    Minutes = m_minutes;
                    m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Publish("AutoLockValueError");
                    m_autoLockValueErrorMessageSet = false;
                }
                RaisePropertyChanged(() => ShouldAutoLockout);
            }
        }

        public int Minutes
        {
            get { return m_minutes; }
            set 
            {
                // This checks the property, which reads the same field as ShouldAutoLockout.
                // Values set while lockout is off are dropped, and only the change notification is
                // raised.
                if (ShouldAutoLockout)
                {
                    m_minutes = value;
                    UpdateAutoLockoutSetting();
                }
                RaisePropertyChanged(() => Minutes);
            }
        }

        public bool ShouldEnableSignature
        {
            get { return m_shouldEnableSignature; }
            set
            {
                m_shouldEnableSignature = value;
                EnableESignature();
                RaisePropertyChanged(() => ShouldEnableSignature);
            }
        }

        public bool ShouldEnableRestoreAutoRename
        {
            get { return m_shouldEnableRestoreAutoRename; }
            set
            {
                m_shouldEnableRestoreAutoRename = value;
                EnableRestoreAutoRename();
                RaisePropertyChanged(() => ShouldEnableRestoreAutoRename);
            }
        }

        /// <summary>
        /// Fields are assigned directly rather than through the setters. This avoids writing back,
        /// publishing events or calling the still-unset ShouldPromptPasswordChange action during
        /// construction.
        /// </summary>
        [ImportingConstructor]
        public GeneralSettingsViewModel(IEventAggregator eventAggregator)
        {
            m_eventAggregator = eventAggregator;
            LoadChangePasswordSettings();
            LoadESignatureSettings();
            LoadAutoLockoutSettings();
            LoadRestoreAutoRenameSettings();
        }

        private void LoadChangePasswordSettings()
        {
            string enablePasswordChangeString = AriaMxConfigurationManager.Current.GetAppSetting("EnablePromptPasswordChange");
            if (enablePasswordChangeString != null)
            {
                bool enablePasswordChange;
                // A missing key leaves the field at false. An unparsable value makes TryParse
                // output false, and that false is still assigned.
                bool.TryParse(enablePasswordChangeString, out enablePasswordChange);
                m_shouldPromptPasswordChange = enablePasswordChange;
            }

            string passwordChangeDaysString = AriaMxConfigurationManager.Current.GetAppSetting("PasswordChangeDays");
            if (passwordChangeDaysString != null)
            {
                int passwordChangeDays;
                // For example, "abc" or an empty value gives 0, which is stored as the days value.
                int.TryParse(passwordChangeDaysString, out passwordChangeDays);
                m_days = passwordChangeDays;
            }
        }

        private void LoadAutoLockoutSettings()
        {
            string enableAutoLockString = AriaMxConfigurationManager.Current.GetAppSetting("EnableAutoLockout");
            if (enableAutoLockString != null)
            {
                bool enableAutoLock;
                bool.TryParse(enableAutoLockString, out enableAutoLock);
                m_shouldAutoLockOut = enableAutoLock;
            }

            string autoLockMinutes = AriaMxConfigurationManager.Current.GetAppSetting("AutoLockoutMinutes");
            if (autoLockMinutes != null)
            {
                int autoLockMin;
                // The same rule applies here: any value that is not an integer, such as "1.5",
                // loads as 0 minutes.
                int.TryParse(autoLockMinutes, out autoLockMin);
                m_minutes = autoLockMin;
            }
        }

        private void LoadESignatureSettings()
        {
            string enableESignatureString = AriaMxConfigurationManager.Current.GetAppSetting("EnableSignature");
            if (enableESignatureString != null)
            {
                bool enableESignature;
                bool.TryParse(enableESignatureString, out enableESignature);
                m_shouldEnableSignature = enableESignature;
            }
        }

        private void LoadRestoreAutoRenameSettings()
        {
            string enableRestoreAutoRename = AriaMxConfigurationManager.Current.GetAppSetting("AutoRenameRestore");
            if (enableRestoreAutoRename != null)
            {
                bool enableAutoRename;
                bool.TryParse(enableRestoreAutoRename, out enableAutoRename);
                m_shouldEnableRestoreAutoRename = enableAutoRename;
            }
        }

        private void UpdateChangePasswordSetting()
        {
            bool result = true;
            // The && chain stops at the first false result. A failed SetAppSetting therefore skips
            // the remaining writes and the Save, and only one warning is shown.
            result = result && AriaMxConfigurationManager.Current.SetAppSetting("EnablePromptPasswordChange", m_shouldPromptPasswordChange.ToString());
            // Days is stored as its decimal string, for example 90 becomes "90", and
            // LoadChangePasswordSettings reads it back.
            result = result && AriaMxConfigurationManager.Current.SetAppSetting("PasswordChangeDays", Convert.ToString(Days));
            result = result && AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);


            // The message is the localized "FailedToUpdateConfig" format filled with the localized
            // name "GeneralSettingsAppConfig".
            if (result == false)
            {
                ShowMessageBoxAction.Invoke(String.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"), LocalizationManager.GetLocalizedString("GeneralSettingsAppConfig")), 
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
            }
        }

        private void UpdateAutoLockoutSetting()
        {
            bool result = true;
            result = result && AriaMxConfigurationManager.Current.SetAppSetting("EnableAutoLockout", m_shouldAutoLockOut.ToString());
            result = result && AriaMxConfigurationManager.Current.SetAppSetting("AutoLockoutMinutes", Convert.ToString(Minutes));
            result = result && AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);


            if (result == false)
            {
                ShowMessageBoxAction.Invoke(String.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"), LocalizationManager.GetLocalizedString("GeneralSettingsAppConfig")),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
            }

            // This is published even when the write or save failed, and it names both lockout keys
            // so listeners can reread them.
            m_eventAggregator.GetEvent<GeneralSettingChangedEvent>().Publish(new List<string> { "EnableAutoLockout", "AutoLockoutMinutes" });
        }

        private void EnableESignature()
        {
            bool result = true;
            // Signature and restore-auto-rename each own one key, so their update methods write it
            // and save without a change event.
            result = result && AriaMxConfigurationManager.Current.SetAppSetting("EnableSignature", Convert.ToString(ShouldEnableSignature));
            result = result && AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);

            if (result == false)
            {
                ShowMessageBoxAction.Invoke(String.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"), LocalizationManager.GetLocalizedString("GeneralSettingsAppConfig")),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
            }
        }

        private void EnableRestoreAutoRename()
        {
            bool result = true;
            result = result && AriaMxConfigurationManager.Current.SetAppSetting("AutoRenameRestore", Convert.ToString(ShouldEnableRestoreAutoRename));
            result = result && AriaMxConfigurationManager.Current.Save(ConfigurationSaveMode.Modified);

            if (result == false)
            {
                ShowMessageBoxAction.Invoke(String.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"), LocalizationManager.GetLocalizedString("GeneralSettingsAppConfig")),
                    LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Warning);
            }
        }

        /// <summary>
        /// Every assignment goes through a setter, so each group is written and saved as it
        /// changes. ShouldEnableSignature sets true, and ShouldEnableRestoreAutoRename sets false.
        /// Toggles come before Days and Minutes: if the prompt were off, Days = 90 would be
        /// discarded, and the same holds for Minutes with lockout off.
        /// </summary>
        internal void RestoreDefaultSettings()
        {
            ShouldEnableSignature = true;
            ShouldPromptPasswordChange = true;
            Days = PASSWORD_EXPIRY_DAYS;
            ShouldAutoLockout = true;
            Minutes = LOCK_TIMEOUT;
            ShouldEnableRestoreAutoRename = false;
        }
    }
}
