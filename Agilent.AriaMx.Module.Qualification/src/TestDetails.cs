/*
 * Holds one qualification test's selection, input requirement and run status for a bound view,
 * raising change notifications so the view updates. Setting Status recomputes the localized status
 * text and icon color, and setting RequiresInput recomputes a fixed English label. The static
 * helpers walk a set of tests and assign each one's Status, so bulk changes go through the same
 * refresh path as single ones. Plain auto-properties such as Id, DisplayName and EstimatedTime
 * raise no notification, so later changes to them are not announced to the view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Qualification
{
    public class TestDetails : NotificationObject
    {
        /// <summary>
        /// Three-state selection, as from a tri-state check box; a notification is raised only when
        /// the value actually changes.
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {

                if (value != m_isChecked)
                {
                    m_isChecked = value;
                    RaisePropertyChanged("IsChecked");
                }
            }
        }

        public string Id { get; set;  }

        public string ClassName { get; set; }

        public string BatchClassName { get; set; }

        public string DisplayName { get; set; }

        public bool IsInstrumentTest { get; set; }

        public string Description { get; set; }

        public int EstimatedTime { get; set; }

        public int OrderNo { get; set; }

        public TestInputType RequiresInput
        {
            get
            {
                return m_requiresInput;
            }
            set
            {
                // Fills the label on the first assignment even when the value equals the current
                // one. Without this, assigning the value the field already holds on a fresh
                // instance would return early and leave the label null.
                if (string.IsNullOrEmpty(RequiresInputString))
                {
                    UpdateRequiresInputString();
                }

                if (value == RequiresInput)
                {
                    return;
                }

                m_requiresInput = value;
                UpdateRequiresInputString();
                RaisePropertyChanged("RequiresInput");
            }
        }

        /// <summary>
        /// Its own setter raises nothing; UpdateRequiresInputString sets it and raises the
        /// notification.
        /// </summary>
        public string RequiresInputString { get; set; }

        public TestStatus Status
        {
           
            get
            {
                return m_status;
            }
            set
            {
                if (value == m_status)
                {
                    return;
                }

                m_status = value;
                UpdateStatusStringAndStatusIconColor();
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Written only by UpdateStatusStringAndStatusIconColor, which also raises its
        /// notification; it stays null until Status is first changed.
        /// </summary>
        public string StatusString { get; set; }

        public Color StatusIconColor { get; set; }
        public static void SetAllCheckedTestsStatusToSelectedAndUncheckedToNotSelected(IEnumerable<TestDetails> tests)
        {
            var testDetais = tests;

            // A null collection leaves everything unchanged.
            if (testDetais == null)
            {
                return;
            }

            foreach (var testDetail in testDetais)
            {
                // GetValueOrDefault treats null as false. So true becomes Selected, false becomes
                // NotSelected, and null matches neither branch, leaving Status as it was.
                if (testDetail.IsChecked.GetValueOrDefault())
                {
                    testDetail.Status = TestStatus.Selected;
                }
                else if (testDetail.IsChecked == false)
                {
                    testDetail.Status = TestStatus.NotSelected;
                }
            }
        }

        /// <summary>
        /// Every test becomes Pending, whether or not it is checked.
        /// </summary>
        public static void SetAllTestsStatusToPending(IEnumerable<TestDetails> tests)
        {
            foreach (var testDetail in tests)
            {
                testDetail.Status = TestStatus.Pending;
            }
        }

        public static void SetAllTestsPendingStatusToAborted(IEnumerable<TestDetails> tests)
        {
            foreach (var testDetail in tests)
            {
                // Only Pending tests become Aborted; tests already InProgress or completed keep
                // their status.
                if (testDetail.Status == TestStatus.Pending)
                {
                    testDetail.Status = TestStatus.Aborted;
                }
            }
        }

        public static void SetAllTestsStatusToSelected(IEnumerable<TestDetails> tests)
        {
            foreach (var testDetail in tests)
            {
                testDetail.Status = TestStatus.Selected;
            }
        }

        private void UpdateRequiresInputString()
        {
            // A value outside the three cases keeps the previous label, but the notification below
            // is still raised.
            switch (RequiresInput)
            {
                case TestInputType.NotRequired:
                    {
                        RequiresInputString = "Not Required";
                        break;
                    }
                case TestInputType.Software:
                    {
                        RequiresInputString = "Software";
                        break;
                    }
                case TestInputType.Instrument:
                    {
                        RequiresInputString = "Instrument";
                        break;
                    }
            }

            RaisePropertyChanged("RequiresInputString");
        }

        private void UpdateStatusStringAndStatusIconColor()
        {
            // Gray is shared by Selected and Pending, and red by Aborted and CompletedWithError. A
            // status not listed here keeps the previous text and color.
            if (m_status == TestStatus.InProgress)
            {
                StatusIconColor = Colors.Orange;
                StatusString = LocalizationManager.QualificationUITestStatusInProgress;
            }
            else if (m_status == TestStatus.NotSelected)
            {
                StatusIconColor = Colors.Transparent;
                StatusString = LocalizationManager.QualificationUITestStatusNotSelected;
            }
            else if (m_status == TestStatus.Selected)
            {
                StatusIconColor = Colors.Gray;
                StatusString = LocalizationManager.Selected;
            }
            else if (m_status == TestStatus.Pending)
            {
                StatusIconColor = Colors.Gray;
                StatusString = LocalizationManager.QualificationUITestStatusPending;
            }
            else if (m_status == TestStatus.Aborted)
            {
                StatusIconColor = Colors.Red;
                StatusString = LocalizationManager.QualificationUITestStatusAborted;
            }
            else if (m_status == TestStatus.CompletedPassed)
            {
                StatusIconColor = Colors.Green;
                StatusString = LocalizationManager.QualificationUITestStatusCompletedAndPassed;
            }
            else if (m_status == TestStatus.CompletedWithError)
            {
                StatusIconColor = Colors.Red;
                StatusString = LocalizationManager.QualificationUITestStatusCompletedWithError;
            }

           
            // Both notifications are raised after both values are assigned, so listeners never see
            // a new text with an old color.
            RaisePropertyChanged("StatusString");
            RaisePropertyChanged("StatusIconColor");
        }

        /// <summary>
        /// These back the notifying properties. Writing a field directly skips the label refresh
        /// and the notifications.
        /// </summary>
        private bool? m_isChecked;

        private TestInputType m_requiresInput;

        private TestStatus m_status;
    }
}
