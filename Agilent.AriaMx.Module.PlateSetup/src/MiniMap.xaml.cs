/*
 * Shows a plate minimap with a draggable thumb that marks the zoomed block of wells, and reports
 * which block the thumb covers. The imported view model receives delegates from this view, so it
 * can ask the view to resize the thumb, recompute the zoomed region, or release those delegates.
 * Drags and arrow keys move the thumb, kept inside the canvas. UpdatePlate then snaps the thumb to
 * the nearest well-grid line and turns its position into a row/column boundary. It publishes that
 * boundary with the selected experiment key when it changed, and sets the zoom font size.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.PlateSetup.Models;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.PlateSetup;

namespace Agilent.AriaMx.Module.PlateSetup
{
    [ViewExport(RegionName = RegionNames.PLATE_SETUP_MINIMAP_REGION), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class MiniMap : UserControl
    {
        #region --- Construction ---

        public MiniMap()
        {
            InitializeComponent();
        }

        #endregion --- Construction ---

        #region --- Properties and Commanding ---

        /// <summary>
        /// Setting the view model wires three delegates back into this view, which the view model
        /// calls to resize the thumb, refresh the zoom region and tear down.
        /// </summary>
        [Import]
        public MiniMapViewModel ViewModel
        {
            get { return this.DataContext as MiniMapViewModel; }
            set
            {
                this.DataContext = value;

                // After resizing, a zero-delta move clamps the thumb again, so the new size cannot
                // leave it past the canvas edge.
                value.UpdatePartZoomThumbSizeAction = (column, row, zoomMode) =>
                {
                    UpdateZoomThumbSize(column, row, zoomMode);
                    UpdatePartZoomThumbPosition(0, 0);
                };
                value.UpdatePlate = () => { UpdatePlate(); };
                // Clears the canvas and nulls the delegates, so the view model no longer holds
                // callbacks into this view.
                value.DisposeAction = () =>
                {
                    this.minimapCanvas.Children.Clear();

                    ViewModel.UpdatePartZoomThumbSizeAction = null;
                    ViewModel.UpdatePlate = null;
                    ViewModel.DisposeAction = null;
                };
            }
        }

        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public IExperimentService ExperimentService { get; set; }

        /// <summary>
        /// Last zoom mode and boundary built by UpdatePlate; starts null and is compared with new
        /// results to avoid republishing an unchanged region.
        /// </summary>
        public ZoomModeSettingInfo ZoomModeSettingInfo { get; set; }

        #endregion --- Properties and Commanding ---

        #region --- Methods ---

        /// <summary>
        /// Returns the zoom block size as {rows, columns}: 4x6, 6x8, 16x24, or 8x12 for any other
        /// mode. Index 0 sizes the thumb height and index 1 its width.
        /// </summary>
        private int[] GetMinimapColumn(ZoomModes zoomMode)
        {
            int[] result = new int[2];

            switch (zoomMode)
            {
                case ZoomModes.Block_24Wells:
                    result[0] = 4;
                    result[1] = 6;
                    break;
                case ZoomModes.Block_48Wells:
                    result[0] = 6;
                    result[1] = 8;
                    break;
                case ZoomModes.Block_384Wells:
                    result[0] = 16;
                    result[1] = 24;
                    break;
                default:
                    result[0] = 8;
                    result[1] = 12;
                    break;
            }

            return result;
        }

        private void UpdatePartZoomThumbPosition(double horizontalChange, double verticalChange)
        {
            Canvas.SetLeft(this.zoomThumb, GetNewZoomAreaPosition(Canvas.GetLeft(this.zoomThumb), this.minimapCanvas.ActualWidth, this.zoomThumb.Width, horizontalChange));
            Canvas.SetTop(this.zoomThumb, GetNewZoomAreaPosition(Canvas.GetTop(this.zoomThumb), this.minimapCanvas.ActualHeight, this.zoomThumb.Height, verticalChange));
        }

        /// <summary>
        /// Clamps a move along one axis to [0, totalLength - length], and an unset Canvas position
        /// reads as NaN and is taken as 0. Example: current 100, length 50, total 134 and delta 10
        /// give 160 &gt; 134, so the result is 84.
        /// </summary>
        private double GetNewZoomAreaPosition(double currentPosition, double totalLength, double length, double delta)
        {
            if (double.IsNaN(currentPosition))
                currentPosition = 0;

            double result;
            if (currentPosition + delta < 0)
                result = 0;
            else if (currentPosition + length + delta > totalLength)
                result = totalLength - length;
            else
                result = currentPosition + delta;

            return result;
        }

        private void UpdateZoomThumbSize(int column, int row, ZoomModes zoomMode)
        {
            int[] minimapColumn = GetMinimapColumn(zoomMode);

            // The thumb spans the block's share of the plate: a 134-wide canvas, 24 plate columns
            // and a 12-column block give 134 / 24 * 12 = 67.
            this.zoomThumb.Width = (this.minimapCanvas.ActualWidth / column) * minimapColumn[1];
            this.zoomThumb.Height = (this.minimapCanvas.ActualHeight / row) * minimapColumn[0];

            // A zero result, as when the canvas is not laid out yet and ActualWidth is 0, falls
            // back to a fixed default size.
            this.zoomThumb.Width = this.zoomThumb.Width == 0 ? 134 : this.zoomThumb.Width;
            this.zoomThumb.Height = this.zoomThumb.Height == 0 ? 89 : this.zoomThumb.Height;
        }

        private void UpdatePlate()
        {
            // One well's size on the canvas; fixed fallbacks apply when the canvas has zero size.
            double unitWidth = this.minimapCanvas.ActualWidth / ViewModel.PlateProtocolModel.ColumnCount;
            double unitHeight = this.minimapCanvas.ActualHeight / ViewModel.PlateProtocolModel.RowCount;

            unitWidth = unitWidth == 0 ? 11.166666666666666 : unitWidth;
            unitHeight = unitHeight == 0 ? 11.125 : unitHeight;

            double left = Canvas.GetLeft(this.zoomThumb) < 0 ? 0 : Canvas.GetLeft(this.zoomThumb);
            double top = Canvas.GetTop(this.zoomThumb) < 0 ? 0 : Canvas.GetTop(this.zoomThumb);

            #region Adjust
            double leftUnitNum = System.Math.Floor(left / unitWidth);
            double topUnitNum = System.Math.Floor(top / unitHeight);

            double leftValue = leftUnitNum * unitWidth;
            double rightValue = leftValue + unitWidth;

            double topValue = topUnitNum * unitHeight;
            double bottomValue = topValue + unitHeight;

            // Snaps to the nearer grid line, and ties go to the right or lower line. Example: with
            // a unit of 10, left 23 lies between 20 and 30, and 3 < 7 gives 20; left 25 gives 30.
            if ((left - leftValue) < (rightValue - left))
            {
                left = leftValue;
            }
            else
            {
                left = rightValue;
            }

            if ((top - topValue) < (bottomValue - top))
            {
                top = topValue;
            }
            else
            {
                top = bottomValue;
            }

            Canvas.SetLeft(this.zoomThumb, left);
            Canvas.SetTop(this.zoomThumb, top);
            #endregion

            int[] columns = GetMinimapColumn(ViewModel.ZoomModes);

            ShallowPlateBoundary zoomBound = new ShallowPlateBoundary();
            // The snapped position divided by the unit, truncated, is the first covered column,
            // and the block width from GetMinimapColumn gives the last. Example: left 20, unit 10
            // and 96-well mode give columns 2 to 13.
            zoomBound.StartColumnBoundIndex = (int)(left / unitWidth);
            zoomBound.EndColumnBoundIndex = zoomBound.StartColumnBoundIndex + columns[1] - 1;
            zoomBound.StartRowBoundIndex = (int)(top / unitHeight);
            zoomBound.EndRowBoundIndex = zoomBound.StartRowBoundIndex + columns[0] - 1;

            ZoomModeSettingInfo info = new ZoomModeSettingInfo { ZoomMode = ViewModel.ZoomModes, ZoomBoundary = zoomBound };

            // Publishes only when the new info is not Equal to the stored one, keyed by the
            // selected experiment. Without an event aggregator, the info is still stored but
            // nothing is sent.
            if (!info.Equals(this.ZoomModeSettingInfo))
            {
                this.ZoomModeSettingInfo = info;

                if (this.EventAggregator != null)
                    this.EventAggregator.GetEvent<UpdateDisplayPlateEvent>().Publish(new KeyValuePair<string, ZoomModeSettingInfo>(this.ExperimentService.SelectedExperimentKey, info));
            }

            // Smaller blocks get a larger zoom font, from 10.5 at 384 wells to 15 at 24 wells.
            switch (ViewModel.ZoomModes)
            {
                case ZoomModes.Block_384Wells:
                    ViewModel.ZoomFontSize = 10.5;
                    break;
                case ZoomModes.Block_96Wells:
                    ViewModel.ZoomFontSize = 12;
                    break;
                case ZoomModes.Block_48Wells:
                    ViewModel.ZoomFontSize = 13.5;
                    break;
                case ZoomModes.Block_24Wells:
                    ViewModel.ZoomFontSize = 15;
                    break;
                default:
                    ViewModel.ZoomFontSize = 12;
                    break;
            }
        }

        #endregion --- Methods ---

        #region --- Event Handlers ---

        /// <summary>
        /// During a drag the thumb only moves within the canvas; snapping and publishing wait for
        /// DragCompleted.
        /// </summary>
        private void ZoomThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdatePartZoomThumbPosition(e.HorizontalChange, e.VerticalChange);
        }

        private void ZoomThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            UpdatePlate();
        }

        private void MiniMapBorder_KeyDown(object sender, KeyEventArgs e)
        {
            // Only arrow keys are handled; other keys return before Handled is set, so they keep
            // routing.
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                    break;
                default:
                    return;
            }

            e.Handled = true;

            // Each arrow press moves the thumb by one well, then UpdatePlate snaps it and
            // publishes the new region.
            double unitWidth = this.minimapCanvas.ActualWidth / ViewModel.PlateProtocolModel.ColumnCount;
            double unitHeight = this.minimapCanvas.ActualHeight / ViewModel.PlateProtocolModel.RowCount;

            switch (e.Key)
            {
                case Key.Up:
                    UpdatePartZoomThumbPosition(0, -unitHeight);
                    break;
                case Key.Down:
                    UpdatePartZoomThumbPosition(0, unitHeight);
                    break;
                case Key.Left:
                    UpdatePartZoomThumbPosition(-unitWidth, 0);
                    break;
                case Key.Right:
                    UpdatePartZoomThumbPosition(unitWidth, 0);
                    break;
            }

            UpdatePlate();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			// Assigning SliderValue to itself runs its setter again; the handler then
			// unsubscribes, so this happens only on the first visibility change.
			ViewModel.SliderValue = ViewModel.SliderValue;
			this.IsVisibleChanged -= UserControl_IsVisibleChanged;
		}

		#endregion --- Event Handlers ---
	}
}
