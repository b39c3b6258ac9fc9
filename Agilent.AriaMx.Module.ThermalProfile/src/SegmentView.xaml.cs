/*
 * Code-behind for a single thermal-profile segment control. It forwards mouse, wheel and click
 * events to an imported SegmentViewModel that is also the control's DataContext. Hovering the
 * preview buttons fades the other buttons and tells the view model which segment type to preview.
 * Clicking the cycle count swaps a text block for a spinner, and losing focus swaps them back. A
 * right-click looks up the enclosing profile views in the visual tree to open a shared context
 * menu.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.ThermalProfile
{
	/// <summary>
	/// SegmentView.xaml 的交互逻辑
	/// </summary>
	public partial class SegmentView : UserControl
	{
		/// <summary>
		/// The imported view model is stored only as the DataContext, so the getter returns null
		/// whenever the DataContext is some other type or unset.
		/// </summary>
		[Import]
		public SegmentViewModel ViewModel
		{
			get { return DataContext as SegmentViewModel; }
			set { DataContext = value; }
		}

		public SegmentView()
		{
			this.InitializeComponent();
		}

		private void Mouse_Enter(object sender, MouseEventArgs e)
		{
			if (ViewModel != null)
				ViewModel.HandleSelectedSegment();
		}

		private void Mouse_Leave(object sender, MouseEventArgs e)
		{
			if (ViewModel != null)
				ViewModel.HandleUnselectSegment();
		}

		private void CloseGrid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel != null)
				ViewModel.HandleRemoveSegment();
		}

		/// <summary>
		/// Each other child of previewGrid animates to 0.30 opacity over 0.3 s, while the hovered
		/// button keeps its current opacity. The view model then gets the display label derived
		/// from the button's name.
		/// </summary>
		private void Preview_Mouse_Enter(object sender, MouseEventArgs e)
		{
			Button curBtn = sender as Button;

			// control effects
			// set all buttons not focused
			DoubleAnimation daAnother = new DoubleAnimation();
			daAnother.To = 0.30;
			daAnother.Duration = new Duration(TimeSpan.FromSeconds(0.3));
			foreach (Button btn in previewGrid.Children)
			{
				if (btn == curBtn)
					continue;
				btn.BeginAnimation(UserControl.OpacityProperty, daAnother);
			}
			// control real status
			if (ViewModel != null)
			{
				ViewModel.IsPlateauPreviewShown = true;
				ViewModel.HandlePreviewChanged(MatchSegmentType(curBtn.Name));
			}
		}

		/// <summary>
		/// A fresh animation to 1.0 replaces any running fade on every child, including the button
		/// that was hovered.
		/// </summary>
		private void Preview_Mouse_Leave(object sender, MouseEventArgs e)
		{
			// control effects
			// set all buttons focused
			DoubleAnimation daAnother = new DoubleAnimation();
			daAnother.To = 1.0;
			daAnother.Duration = new Duration(TimeSpan.FromSeconds(0.3));
			foreach (UIElement btn in previewGrid.Children)
				btn.BeginAnimation(UserControl.OpacityProperty, daAnother);

			// control real status
			if (ViewModel != null)
				ViewModel.IsPlateauPreviewShown = false;
		}

		private void NewSegmentSelection_MouseClick(object sender, RoutedEventArgs e)
		{
			if (ViewModel != null)
				ViewModel.HandleApplyNewSegment();
		}

		private void HRM_Subtitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel.IsReadOnly)
				return;

			if (ViewModel != null)
				ViewModel.HandleOpenRampModeDialog();
		}

		/// <summary>
		/// UDG, RT, HotStart and Melt segments, and read-only segments, keep the plain text block,
		/// so their cycle count cannot be edited here.
		/// </summary>
		private void CycleNumber_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ViewModel.IsReadOnly || ViewModel.SegmentType == SegmentType.UDG || ViewModel.SegmentType == SegmentType.RT
				|| ViewModel.SegmentType == SegmentType.HotStart || ViewModel.SegmentType == SegmentType.Melt)
			{
				return;
			}
			cycleTextBlock.Visibility = Visibility.Collapsed;
			cycleSpinner.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The same type and read-only checks as the click handler keep the two visibility swaps
		/// paired.
		/// </summary>
		private void CycleNumericUpDown_LostFocus(object sender, RoutedEventArgs e)
		{
			if (ViewModel.IsReadOnly || ViewModel.SegmentType == SegmentType.UDG || ViewModel.SegmentType == SegmentType.RT
				|| ViewModel.SegmentType == SegmentType.HotStart || ViewModel.SegmentType == SegmentType.Melt)
			{
				return;
			}
			cycleTextBlock.Visibility = Visibility.Visible;
			cycleSpinner.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// The spinner and HRM subtitle handlers only mirror hover state into view-model flags.
		/// </summary>
		private void Spinner_MouseEnter(object sender, MouseEventArgs e)
		{
			ViewModel.IsSpinnerFocused = true;
		}

		private void Spinner_MouseLeave(object sender, MouseEventArgs e)
		{
			ViewModel.IsSpinnerFocused = false;
		}

		private void HRM_Subtitle_MouseEnter(object sender, MouseEventArgs e)
		{
			ViewModel.IsHRMSubtitleFocused = true;
		}

		private void HRM_Subtitle_MouseLeave(object sender, MouseEventArgs e)
		{
			ViewModel.IsHRMSubtitleFocused = false;
		}

		/// <summary>
		/// The raw wheel event goes to the view model, which decides how the segment scrolls.
		/// </summary>
		private void SegmentGrid_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			ViewModel.HandleWheelScrollSegment(e);
		}

		/// <summary>
		/// In a read-only Analysis profile, the menu opened is the one on the ThermalProfileView
		/// above the control view, not a segment-specific one.
		/// </summary>
		private void SegmentGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// we have to find parent view
			ThermalProfileControlView parent = TreeHelper.FindParent<ThermalProfileControlView>(this);
			if (parent.ViewModel.IsReadOnly && parent.ViewModel.Type == ThermalProfileType.Analysis)
			{
				ThermalProfileView grandParent = TreeHelper.FindParent<ThermalProfileView>(parent);
				grandParent.DefaultContextMenu.IsOpen = true;
			}
		}

		private void SegmentControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Every "Button" substring is removed before matching, so "amp2StepButton" becomes
		/// "amp2Step" and maps to "Amp. 2-Step". Any unlisted name yields an empty string.
		/// </summary>
		private string MatchSegmentType(string name)
		{
			name = name.Replace("Button", "");
			switch (name)
			{
				case "RT":
					return "RT";
				case "UDG":
					return "UDG (DNA)";
				case "HotStart":
					return "Hot Start";
				case "amp2Step":
					return "Amp. 2-Step";
				case "amp3Step":
					return "Amp. 3-Step";
				case "melt":
					return "Melt";
				default:
					return string.Empty;
			}
		}
	}
}
