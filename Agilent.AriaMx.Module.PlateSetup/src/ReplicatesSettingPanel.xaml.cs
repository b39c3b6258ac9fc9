/*
 * Code-behind for the replicate settings panel that filters keystrokes in its two numeric inputs
 * and clears replicate assignments. The ViewModel setter gives the view model ClearReplicate as a
 * delegate, and the clear button also calls it. ClearReplicate wraps its view model changes in an
 * undo/redo action and adds an audit trail entry in compliance mode. A matching
 * UnsubscribeEventAggregatorEvents message detaches the delegates and ends the subscription.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using System.Windows.Controls.Primitives;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;


namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Interaction logic for ReplicatesSettingPanel.xaml
    /// </summary>
    [ViewExport(RegionName = "ReplicateSetttingsPanelRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ReplicatesSettingPanel : UserControl
    {
        private IEventAggregator m_eventAggregator;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;

        public ReplicatesSettingPanel()
        {
            InitializeComponent();
        }

        [Import]
        public IExperimentService ExperimentService { get; set; }

        [Import]
        public IEventAggregator EventAggregator
        {
            get
            {
                return m_eventAggregator;
            }
            set
            {
                m_eventAggregator = value;

                // Only messages whose payload equals the view model's Key pass the filter. The
                // UI-thread handler nulls both delegates, then unsubscribes itself, so it runs
                // once.
                m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(
                     n =>
                     {
                         if (ViewModel != null)
                         {
                             ViewModel.ShowErrorMessageAction = null;
                             ViewModel.ClearReplicateAction = null;
                         }
                         m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                         m_unsubscribeEventAggregatorToken = null;
                     }
                    , ThreadOption.UIThread
                    , true
                    , n => n == ViewModel.Key);
            }
        }

        [Import]
        public ReplicatesSettingPanelViewModel ViewModel
        {
            get
            {
                return DataContext as ReplicatesSettingPanelViewModel;
            }

            set
            {
                this.DataContext = value;
                // Only ClearReplicateAction is assigned here; ShowErrorMessageAction is only
                // cleared on teardown.
                value.ClearReplicateAction = ClearReplicate;
            }
        }

        /// <summary>
        /// Returns true when the key should be blocked. Any held modifier returns false at once.
        /// Otherwise top-row and numpad digits, Delete, Back, Decimal, OemPeriod, Tab and
        /// Enter/Return pass, and every other key, letters included, yields true.
        /// </summary>
        public bool CheckInt(Key inputKey)
        {
            if (Keyboard.Modifiers > 0)
            {
                return false;
            }
            if ((inputKey < Key.D0 || inputKey > Key.D9) && (inputKey < Key.NumPad0 || inputKey > Key.NumPad9)
                    && inputKey != Key.Delete 
                    && inputKey != Key.Back 
                    && inputKey != Key.Decimal 
                    && inputKey != Key.Enter 
                    && inputKey != Key.OemPeriod
                    && inputKey != Key.Tab
                    && inputKey != Key.Return
                    )      
            {
                return true;
            }
            return false;
        }

        public void ClearReplicate()
        {
            try
            {
                // StartAction here and EndAction in the finally block bracket the audit entry and
                // both view model changes on the experiment's PlateSetup manager. The finally
                // block also resets the wait cursor even if a step throws.
                ExperimentService.
                GetUndoRedoManager(ViewModel.Key, "PlateSetup").StartAction();
                if (ApplicationConfigurations.InComplianceMode && ViewModel.AuditTrailService != null)
                {
                    string description = AuditTrailStringBuilder.Compose(AuditComponent.PlateSetup, LocalizationManager.GetLocalizedString("AuditClearReplicate"));

                    ViewModel.AddAuditTrail(description);
                }
                Mouse.OverrideCursor = Cursors.Wait;
				ViewModel.ChangeReplicate(-1);
				ViewModel.WellPerReplicateSet = null;
            }
            finally
			{
				Mouse.OverrideCursor = null;
				ExperimentService.
                    GetUndoRedoManager(ViewModel.Key, "PlateSetup").EndAction();
			}
        }

        private void ClearReplicateButton_Click(object sender, RoutedEventArgs e)
        {
            ClearReplicate();
        }

        private void WellPerReplicateSetNumericUpDown_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift alone is swallowed first, which blocks shifted digits and symbols. Other
            // modifiers such as Ctrl make CheckInt return false, so those combinations pass.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                e.Handled = true;
                return;
            }
            if (CheckInt(e.Key) || (Keyboard.Modifiers == ModifierKeys.Shift && (e.Key >= Key.D0 && e.Key <= Key.D9)))
            {
                e.Handled = true;
            }
        }

        private void ReplicateNumberNumericUpDown_KeyDown(object sender, KeyEventArgs e)
        {
            // Also blocks both decimal keys so only whole numbers can be typed; with a modifier
            // held, these two keys are the only ones blocked.
            if (CheckInt(e.Key) || e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                e.Handled = true;
            }
        }
    }
}
