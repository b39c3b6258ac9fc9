/*
 * Code-behind for the threshold fluorescence panel that turns button, checkbox and spinner events
 * into view model calls. In compliance mode with an audit trail service, it also writes audit
 * entries. The spinner lost-focus and value-updated handlers record the last edited target, its
 * pending preview value and whether that value differs from the committed one. The lock toggle
 * uses that record to commit the pending value before locking. After a recalculation or a change
 * of target selection, the item list is refreshed so its templates read the data again.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Analysis
{
	/// <summary>
	/// Interaction logic for ThresholdFluorescenceDataControl.xaml
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
	public partial class ThresholdFluorescenceDataControl : UserControl
    {
		/// <summary>
		/// This is a single record shared by all spinners, so only the most recent edit is kept.
		/// The toggle handler clears m_valueChanged after committing the value.
		/// </summary>
		private string m_selectedTarget;
		private double m_lostFocusThresholdValue = 0.0;
		private bool m_valueChanged = false;

        #region Constructor

        public ThresholdFluorescenceDataControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region IMPORTS

        [Import]
        public ThresholdFluorescenceDataControlViewModel ViewModel
        {
            get
            {
                return this.DataContext as ThresholdFluorescenceDataControlViewModel;
            }
            set
            {
                this.DataContext = value;

				// The view model asks for confirmation through this function. It returns true only
				// when the user picks OK in the warning box.
				value.ApplyThresholdToAllExperimentsFunc = (string message) =>
				{
					return this.ShowMessageBox(message, LocalizationManager.Title, MessageBoxCustomButton.OKCancel, MessageBoxCustomIcon.Warning)
						== MessageBoxCustomResult.OK;
				};
            }
        }

        #endregion

        #region EVENT HANDLERS

        private void Recalculate_Click(object sender, RoutedEventArgs e)
        {
			// The button's Tag holds the target name, and the audit entry is written after the
			// recalculation.
			string targetName = (sender as Button).Tag.ToString();
            ViewModel.RecalculateThresholdFluorescenceData(targetName);

			if (ApplicationConfigurations.InComplianceMode && ViewModel.AuditTrailService != null)
			{
				ViewModel.AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ModifyData, string.Format("{0}: {1} {2}", LocalizationManager.GetLocalizedString("AuditThresholdFluorescence"), targetName, LocalizationManager.AuditRecalculate)));
			}

			this.thresholdDataItemsControl.Items.Refresh();
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
			ToggleButton tb = sender as ToggleButton;
            string fluorescenceType = tb.Tag.ToString();

			// Example: target A's spinner lost focus at 120 while 100 was committed, so
			// m_valueChanged is true. Checking A's lock first commits 120 and then locks.
			// Unchecking, or toggling another target, leaves the pending value as it is.
			if (fluorescenceType == m_selectedTarget && m_valueChanged == true)
			{
				if (tb.IsChecked == true)
				{
					// Update data first
					ViewModel.UpdateThresholdValueChange(m_selectedTarget, m_lostFocusThresholdValue);
					m_valueChanged = false;
				}
			}

			ViewModel.UpdateLockUnLockThresholdData(fluorescenceType);

			if (ApplicationConfigurations.InComplianceMode && ViewModel.AuditTrailService != null)
			{
				// The audit entry records the toggle's new checked state.
				ViewModel.AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ModifyData, AuditPropertyType.ThresholdLock, fluorescenceType, tb.IsChecked.Value, TwoStateMode.SelectedOrUnselected));
			}
		}

        private void TargetSelector_Click(object sender, RoutedEventArgs e)
        {
			CheckBox cb = sender as CheckBox;
			ThresholdFluorescenceControlData thresholdFluorescenceControlData = cb.Tag as ThresholdFluorescenceControlData;

			// This audit entry is skipped when the control setting asks to ignore the audit trail,
			// and it is written before the selection changes.
			if (ApplicationConfigurations.InComplianceMode && ViewModel.AuditTrailService != null && ViewModel.ThresholdControlSetting != null && !this.ViewModel.ThresholdControlSetting.IsIgnoreAuditTrail)
			{
				ViewModel.AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ModifyData, AuditPropertyType.ThresholdLock, thresholdFluorescenceControlData.Target, cb.IsChecked.Value, TwoStateMode.ShowOrNot));
			}

			ViewModel.UpdateTargetSelection(thresholdFluorescenceControlData.Target, thresholdFluorescenceControlData.RType, cb.IsChecked.Value);
			this.thresholdDataItemsControl.Items.Refresh();
        }

		private void ThresholdValueSpinner_SameValueUpdated(object sender, EventArgs e)
		{
			Spinner s = sender as Spinner;
			// Pushes the spinner's value straight to the view model for its target when the same
			// value is confirmed again.
			ViewModel.UpdateThresholdValueChange((string)s.Tag, (double)s.Value);
		}

		private void ThresholdValueSpinner_LostFocus(object sender, RoutedEventArgs e)
		{
			Spinner s = sender as Spinner;
			m_selectedTarget = (string) s.Tag;
			m_lostFocusThresholdValue = (double)s.PreviewValue;
			// The comparison is exact, so any difference between the preview and committed values
			// counts as a change.
			m_valueChanged = !((double)(double)s.PreviewValue == (double)(double)s.Value);

			if (ApplicationConfigurations.InComplianceMode && ViewModel.AuditTrailService != null)
			{
				// Edits confirmed with Enter are not audited here; the entry records the committed
				// value and then the preview value.
				if (m_valueChanged && !s.IsEnterButtonClick)
				{
					ViewModel.AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ModifyData, AuditPropertyType.ThresholdLock, m_selectedTarget, s.Value.ToString(), s.PreviewValue.ToString()));
				}
			}
		}

		private void ThresholdValueSpinner_ValueUpdated(object sender, EventArgs e)
		{
			Spinner s = sender as Spinner;
			m_selectedTarget = (string)s.Tag;
			m_lostFocusThresholdValue = (double)s.PreviewValue;
			m_valueChanged = !((double)(double)s.PreviewValue == (double)(double)s.Value);

			if (ApplicationConfigurations.InComplianceMode && ViewModel.AuditTrailService != null)
			{
				if (m_valueChanged)
				{
					// Here the entry records the values at mouse down and at mouse up.
					ViewModel.AddAuditTrail(AuditTrailStringBuilder.Compose(AuditComponent.ModifyData, AuditPropertyType.ThresholdLock, m_selectedTarget, s.PreviewMouseDownValue.ToString(), s.PreviewMouseUpValue.ToString()));
				}
			}
		}

        #endregion
    }

}
