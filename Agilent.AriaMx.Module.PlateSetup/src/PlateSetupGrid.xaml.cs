/*
 * Turns mouse and keyboard input on the plate grid into well selections: drags over the wells
 * panel, drags or clicks on the row and column headers, and arrow keys that move the active well
 * or stretch the selected block. Zoom events shrink the wells grid and both header grids to one
 * block of wells. The selecting keyboard and header paths group their changes into undo actions of
 * the "PlateSetup" undo manager and, in compliance mode, write audit entries. When the data
 * context changes, the view picks an event aggregator and an experiment key, then subscribes to
 * print, image, cursor, zoom and clean-up events filtered by that key. Changes mark the report
 * images stale, so the next plot-image request sends the grid and its legend again; CleanUp
 * removes the subscriptions and view-model hooks.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Markup;
    using System.Windows.Shapes;

    using Agilent.AriaMx.CommonControls;
    using Agilent.AriaMx.Configuration;
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Infrastructure.AuditTrailServices;
    using Agilent.AriaMx.Infrastructure.ReportServices;
    using Agilent.AriaMx.Localization;
    using Agilent.AriaMx.ModelNew.Generic.Plate;
    using Agilent.AriaMx.ModelNew.PlateRun;
    using Agilent.AriaMx.Module.PlateSetup.Behaviours;
    using Agilent.AriaMx.Module.PlateSetup.Events;
    using Agilent.AriaMx.Module.PlateSetup.Models;
    using Agilent.AriaMx.Util;

    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Practices.ServiceLocation;

    using MouseButtonState = System.Windows.Input.MouseButtonState;

    #endregion

    /// <summary>
    /// Interaction logic for PlateSetupGrid.xaml
    /// </summary>
    [ViewExport(RegionName = "PlateSetupGridRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PlateSetupGrid : UserControl, ICleanable
    {
        #region Fields

        /// <summary>
        /// Current selected block in zero-based well units: X is the first column, Y the first row,
        /// and Width and Height are the spans, so the last column is X + Width. It is refreshed
        /// after mouse selection and keyboard moves, and it is the starting block that Shift+arrow
        /// grows or shrinks.
        /// </summary>
        private Rect m_activeWellBlock = new Rect(-1, -1, 0, 0);
        /// <summary>
        /// Rubber-band rectangle for a drag over the wells. It is added to MainPanel on the first
        /// move of a drag and removed on mouse up, mouse leave and CleanUp.
        /// </summary>
        private Path m_selectWellPath = new Path();
        /// <summary>
        /// Press point in MainPanel coordinates; every rubber-band rectangle is drawn from it to
        /// the pointer.
        /// </summary>
        private Point m_initialMouseDownPoint;
        /// <summary>
        /// True only while a drag that began inside the wells container is in progress. MouseUp and
        /// MouseLeave both clear it, so only one of them ever ends a given drag.
        /// </summary>
        private bool m_isMouseDown;
        /// <summary>
        /// Mirrors the auto-increment replicate setting. It switches the replicate cursor on in
        /// MouseMove and makes MouseUp assign the next replicate number.
        /// </summary>
        private bool m_isAutoIncrement;
        /// <summary>
        /// Subscription tokens. They are filled in PlateSetupGrid_DataContextChanged and released,
        /// then nulled, in UnsubsribeEventAggregatorEvents.
        /// </summary>
        private SubscriptionToken m_getPrintDataEventToken;
        private SubscriptionToken m_getPlotImageToken;
        private SubscriptionToken m_generateImageToken;
        private SubscriptionToken m_changeMouseCursorToken;
        private SubscriptionToken m_unsubscribeEventAggregatorToken;
        private SubscriptionToken m_updateDisplayPlateToken;

        /// <summary>
        /// Items panels captured on their first Loaded. Only the zoom handler uses them, and it
        /// does nothing while the plate grid is still null.
        /// </summary>
        private UniformGrid m_plateUniformGrid;
        private UniformGrid m_rowHeaderUniformGrid;
        private UniformGrid m_columnHeaderUniformGrid;

        /// <summary>
        /// Header press point in the coordinates of the pressed header grid. It anchors the header
        /// selection rectangle, and a release at exactly this point counts as a click.
        /// </summary>
        private Point m_headerInitialMouseDownPoint;
        /// <summary>
        /// Press point pulled inside the plate by PLATE_SELECTION_OFFSET. The view model maps it to
        /// the start well of a header drag.
        /// </summary>
        private Point m_headerInitialAdjustedMouseDownPoint;
        private Point m_headerFinalMouseDownPoint;
        /// <summary>
        /// Shared by header MouseMove, which uses it as the clamped corner of the drawn rectangle,
        /// and MouseUp, which overwrites it with the end point before mapping it to a well.
        /// </summary>
        private Point adjustedPoint;
        /// <summary>
        /// Set on each header press. It must not change between capture and release, because
        /// HeaderMouseCaptured uses it to add and then remove the path from the same header grid.
        /// </summary>
        private bool m_isColumnSelected;
        /// <summary>
        /// Inset in pixels that keeps header drag points off the plate's outer edge. This way they
        /// map to a well in the first or last row or column and not past it.
        /// </summary>
        private double PLATE_SELECTION_OFFSET = 10;
        /// <summary>
        /// Inset in pixels that keeps the drawn header rectangle inside the header grid's bounds.
        /// </summary>
        private double HEADER_PATH_OFFSET = 2;
        private Path headerSelectionPath = new Path();
        private bool m_headerMouseCaptured;
        /// <summary>
        /// Experiment key that every event subscription filter compares against. It comes from the
        /// view model, or from the selected experiment when there is no view model.
        /// </summary>
        private string m_key;
        /// <summary>
        /// Stays null until the first zoom event. The zoom handler then uses it only as a marker
        /// that the template selector has already been cleared.
        /// </summary>
        private WellItemDataTemplateSelector m_wellItemDataTemplateSelector;

        /// <summary>
        /// The well template selector the markup declares among this view's resources.
        /// </summary>
        private WellItemDataTemplateSelector wellItemDataTemplateSelector
        {
            get
            {
                return (WellItemDataTemplateSelector)this.Resources["wellItemDataTemplateSelector"];
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// InitializeComponent creates the named elements every handler below relies on. The help
        /// context is then set to the plate setup page.
        /// </summary>
        public PlateSetupGrid()
        {
            InitializeComponent();
            HelpProvider.SetState(Pages.PlateSetupPage);
        }
        #endregion
        #region Properties

        /// <summary>
        /// Getter reads DataContext, so it returns null whenever DataContext holds something else.
        /// Setter makes the view model the DataContext and wires it back to this view.
        /// </summary>
        [Import]
        public PlateSetupGridViewModel ViewModel
        {
            get
            {
                return DataContext as PlateSetupGridViewModel;
            }
            set
            {
                DataContext = value;
                // Only the grid of the plate setup page is imported; the run and analysis screens
                // bind their own grids, on which the editing commands stay disabled.
                value.IsPlateSetupPageSelected = true;
                // Every view-model property change marks the report images stale. CleanUp removes
                // this handler again.
                value.PropertyChanged += ViewModel_PropertyChanged;
                // Lets the view model ask the user a yes/no question through this view. CleanUp
                // clears it.
                value.ShowMessageBoxFunc = ShowYesNoMessage;
            }
        }

        /// <summary>
        /// May still be null after composition. PlateSetupGrid_DataContextChanged then takes the
        /// view model's aggregator or the one from the service locator.
        /// </summary>
        [Import]
        public IEventAggregator EventAggregator
        { get; set; }

        /// <summary>
        /// Setting the property to true shows the header selection rectangle in the header grid
        /// that m_isColumnSelected names, and setting it to false removes it. The equal-value check
        /// stops the path from being added twice or removed when it was never added.
        /// </summary>
        private bool HeaderMouseCaptured
        {
            get { return m_headerMouseCaptured; }
            set
            {
                if (m_headerMouseCaptured == value) return;
                m_headerMouseCaptured = value;
                if (m_headerMouseCaptured)
                {
                    // The path is a resource of the main grid, so each capture reuses the same
                    // instance. It gets a zero-size rectangle at the press point, which header
                    // MouseMove then stretches.
                    headerSelectionPath =
                        plateSetupGridMainGrid.Resources["headerSelectionPath"] as Path;
                    headerSelectionPath.Data =
                        new RectangleGeometry(new Rect(m_headerInitialMouseDownPoint, m_headerInitialMouseDownPoint));
                    if (m_isColumnSelected)
                        columnHeaderButtonsGrid.Children.Add(headerSelectionPath);
                    else
                        rowHeaderButtonsGrid.Children.Add(headerSelectionPath);

                }
                else
                {
                    if (m_isColumnSelected)
                        columnHeaderButtonsGrid.Children.Remove(headerSelectionPath);
                    else
                        rowHeaderButtonsGrid.Children.Remove(headerSelectionPath);
                    // Releases the resource instance and leaves a detached path in the field until
                    // the next capture.
                    headerSelectionPath = new Path();
                }
            }
        }
        #endregion
        /// <summary>
        /// Runs on ChangeMouseCursorEvent. It keeps the local flag, the view model's auto-assign
        /// flag and its current replicate number in step.
        /// </summary>
        private void ChangeReplicateClick(ReplicatesSettingInfo replicateInfo)
        {
            m_isAutoIncrement = replicateInfo.IsAutoIncrementActivated;
            ViewModel.IsAutoAssignReplicateNumber = replicateInfo.IsAutoIncrementActivated;
            ViewModel.CurrentReplicateNumber = replicateInfo.CurrentReplicateNumber;
        }

        /// <summary>
        /// Unsubscribes the event aggregator events.
        /// </summary>
        public void UnsubsribeEventAggregatorEvents()
        {
            // Returns when there is no aggregator. Each token is nulled after unsubscribing, so
            // repeat calls do nothing and PlateSetupGrid_DataContextChanged can subscribe again
            // afresh.
            if (this.EventAggregator == null) return;
            if (m_getPrintDataEventToken != null)
            {
                EventAggregator.GetEvent<GetPrintDataEvent>().Unsubscribe(m_getPrintDataEventToken);
                m_getPrintDataEventToken = null;
            }

            if (m_generateImageToken != null)
            {
                EventAggregator.GetEvent<GenerateImageEvent>().Unsubscribe(m_generateImageToken);
                m_generateImageToken = null;
            }

            if (m_changeMouseCursorToken != null)
            {
                EventAggregator.GetEvent<ChangeMouseCursorEvent>().Unsubscribe(m_changeMouseCursorToken);
                m_changeMouseCursorToken = null;
            }

            if (m_unsubscribeEventAggregatorToken != null)
            {
                EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
                m_unsubscribeEventAggregatorToken = null;
            }
            if (m_getPlotImageToken != null)
            {
                EventAggregator.GetEvent<GetPlotImageEvent>().Unsubscribe(m_getPlotImageToken);
                m_getPlotImageToken = null;
            }

            if (m_updateDisplayPlateToken != null)
            {
                EventAggregator.GetEvent<UpdateDisplayPlateEvent>().Unsubscribe(m_updateDisplayPlateToken);
                m_updateDisplayPlateToken = null;
            }
        }

        /// <summary>
        /// Publishes no event; it only sets IsModified_Report. The plot-image handler resends
        /// images only while that flag is set, and then clears it.
        /// </summary>
        private void PublishPlotImageModifiedEvent()
        {
            if (null != ViewModel)
                ViewModel.IsModified_Report = true;
        }
        /// <summary>
        /// Children are laid out row by row, so the cell at row i and column j sits at child i *
        /// column + j. The boundary is inclusive on all four sides. Example with 12 columns and a
        /// boundary of rows 1–2 and columns 3–4: children 15, 16, 27 and 28. Indices beyond
        /// Children.Count are skipped and do not throw.
        /// </summary>
        private List<UIElement> GetElementsWithinBoundary(UniformGrid uniformGrid, ShallowPlateBoundary boundary, int row, int column)
        {
            var elements = new List<UIElement>();
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < column; j++) { 
                    if (i >= boundary.StartRowBoundIndex && i <= boundary.EndRowBoundIndex
                        && j >= boundary.StartColumnBoundIndex && j <= boundary.EndColumnBoundIndex)
                    {
                        var rowIndex = i * column + j;
                        if (uniformGrid.Children.Count > rowIndex)
                            elements.Add(uniformGrid.Children[rowIndex]);
                    }
                }
                
            }
            return elements;
        }
        /// <summary>
        /// Header grids hold one child per row, so child i is row i. Children is indexed directly,
        /// so the grid must have a child for every row inside the boundary.
        /// </summary>
        private List<UIElement> GetRowElementsWithinBoundary(UniformGrid uniformGrid, ShallowPlateBoundary boundary, int row)
        {
            var elements = new List<UIElement>();
            for (int i = 0; i < row; i++)
            {
                if (i >= boundary.StartRowBoundIndex && i <= boundary.EndRowBoundIndex)
                {
                    elements.Add(uniformGrid.Children[i]);
                }
            }
            return elements;
        }

        /// <summary>
        /// Same as the row version: one child per column, inclusive bounds, and a child must exist
        /// for every column inside the boundary.
        /// </summary>
        private List<UIElement> GetColumnElementsWithinBoundary(UniformGrid uniformGrid, ShallowPlateBoundary boundary, int column)
        {
            var elements = new List<UIElement>();
             for (int i=0; i < column; i++)
            {
               if (i >= boundary.StartColumnBoundIndex && i <= boundary.EndColumnBoundIndex)
               {
                 elements.Add(uniformGrid.Children[i]);
               }
            }
             return elements;
        }
        /// <summary>
        /// Shows exactly the listed children and collapses the others. Collapsed children take no
        /// UniformGrid cell, so once Rows and Columns match the boundary, only the zoomed block
        /// fills the grid.
        /// </summary>
        private void ShowUniformElements(UniformGrid uniformGrid, List<UIElement> elements)
        {
            foreach (UIElement child in uniformGrid.Children)
            {
                child.Visibility = elements.Contains(child) ? Visibility.Visible : Visibility.Collapsed;
            }

        }
        #region ICleanable Implementation

        public void CleanUp()
        {
            // Unsubscribe from all events
            UnsubsribeEventAggregatorEvents();
            // Takes a rubber band that is still showing off the panel.
            if (m_selectWellPath != null)
                MainPanel.Children.Remove(m_selectWellPath);

            // Drops the captured panels, so a zoom event reaching this view after clean-up changes
            // no grid.
            m_plateUniformGrid = null;
            m_rowHeaderUniformGrid = null;
            m_columnHeaderUniformGrid = null;
            // Detaches every hook the ViewModel setter and the data-context handler put on the
            // view model, so the view model stops calling back into this view.
            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                this.ViewModel.ShowErrorMessageAction = null;
                this.ViewModel.ShowMessageBoxFunc = null;
                this.ViewModel.DisposeAction = null;
            }
        }

        #endregion ICleanable Implementation
        
        /// <summary>
        /// Gets the name of the selected well position string.
        /// </summary>
        /// <param name="topLeft">The top left.</param>
        /// <param name="bottomRight">The bottom right.</param>
        /// <returns></returns>
        public string GetSelectedWellPositionString(Point topLeft, Point bottomRight)
        {
            // Y is a zero-based row and X a zero-based column; fractions are cut off. Example:
            // topLeft (2,1) and bottomRight (5,3) give "B3:D6".
            string well1 = GetAlpahbet(((int)topLeft.Y)) + ((int)topLeft.X + 1).ToString();
            string well2 = GetAlpahbet(((int)bottomRight.Y)) + ((int)bottomRight.X + 1).ToString();
            return well1 + ":" + well2;
        }

        private string GetAlpahbet(int index)
        {
            // Adds the index to the code of 'A', so 0 gives "A", 1 gives "B", 7 gives "H", and so
            // on up the character table.
            return ((char)(index + 65)).ToString();
        }
        /// <summary>
        /// Handles the MouseDown event of the MainPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void MainPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Double clicks and right-button presses never start a drag. The drag flag is set only
            // when the view model finds the press inside the wells container, so presses on
            // margins are ignored by MouseMove and MouseUp.
            if (this.ViewModel != null
              && this.ViewModel.ShallowPlateSelectionModel != null
              && e != null
              && e.ClickCount != 2
              && e.RightButton != MouseButtonState.Pressed)
            {
                m_initialMouseDownPoint = e.GetPosition(MainPanel);
                this.m_isMouseDown = this.ViewModel.IsMouseDownInContainer(m_initialMouseDownPoint, MainPanel.ActualHeight, MainPanel.ActualWidth);
                // Gives the wells items control keyboard focus, so arrow keys go to
                // ItemsControl_KeyDown after a click.
                wellsItemsControl.Focus();
            }
        }

        /// <summary>
        /// Handles the MouseUp event of the MainPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void MainPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ViewModel != null && this.ViewModel.OriginalWellDisplayMode == WellDisplayMode.AnalysisData && this.ViewModel.IsMultipleExperimentsType) //fix mouse focus issue
            {
                wellsItemsControl.Focus();
            }
            // A release with no drag in progress, for example after MouseLeave cancelled it,
            // changes nothing.
            if (!this.m_isMouseDown || e == null)
                return;
            // Cleared before the disabled check, so a drag also ends when well selection is
            // disabled.
            this.m_isMouseDown = false;
            if (this.ViewModel.WellSelectionDisabled)
                return;
            // The selection is kept only when Ctrl is the sole modifier; Ctrl+Shift or no modifier
            // clears it first.
            bool clearExistingSelection = Keyboard.Modifiers != ModifierKeys.Control;
            // Hands the release point to the view model before any selection call below runs.
            this.ViewModel.AssignMouseUpWellIndex(e.GetPosition(MainPanel), MainPanel.ActualHeight, MainPanel.ActualWidth);
            // In simple-name batch input mode the release only records the point, with no
            // selection change.
            if (this.ViewModel.IsInSimpleNameBatchInputMode) return;
            this.ViewModel.ToggleSelection(clearExistingSelection);
            // With auto-increment on, each completed selection gets the next replicate number.
            if (m_isAutoIncrement)
                this.ViewModel.AssignNextReplicateNumber(); 
            if (m_selectWellPath != null)
                MainPanel.Children.Remove(m_selectWellPath);
            this.ViewModel.CheckSelectedWells();
            this.InvalidateVisual();
            // Marks the experiment's undo history as changed, except for a dummy plate setup.
            if (this.ViewModel.ExperimentService != null && !this.ViewModel.IsDummyPlateSetup)
            {
                this.ViewModel.ExperimentService.GetUndoRedoManager(ViewModel.Key, "PlateSetup").IsChanged = true;
            }
            // The selected block becomes the base that Shift+arrow keys resize.
            this.m_activeWellBlock = this.ViewModel.GetMouseUpActiveWellBlock();
            if (ApplicationConfigurations.InComplianceMode && this.ViewModel.AuditTrailService != null)
            {
                // The audit text names the block by its corner wells. The Ctrl wording is used
                // when Ctrl is tracked as held, which PlateSetupGrid_KeyDown and KeyUp keep up to
                // date.
                string wellPosString = GetSelectedWellPositionString(m_activeWellBlock.TopLeft, m_activeWellBlock.BottomRight);
                if (ViewModel.IsCtrlKeyPress)
                {
                    ViewModel.AddAuditTrail(
                    AuditTrailStringBuilder.Compose(
                        AuditComponent.PlateSetup,
                        string.Format(LocalizationManager.GetLocalizedString("AuditWellSelectCTRL"), wellPosString)));
                }
                else
                {
                    ViewModel.AddAuditTrail(
                    AuditTrailStringBuilder.Compose(
                        AuditComponent.PlateSetup,
                        string.Format(LocalizationManager.GetLocalizedString("AuditWellSelect"), wellPosString)));
                }
            }
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Any view-model property change makes the stored report images stale.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Handles the MouseMove event of the MainPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void MainPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // The replicate cursor appears only outside the analysis and run data displays. The
            // border follows the pointer 20 pixels to the left and 15 below it.
            if (ViewModel.OriginalWellDisplayMode != WellDisplayMode.AnalysisData
                && ViewModel.OriginalWellDisplayMode != WellDisplayMode.RunData)
            {
                if (m_isAutoIncrement)
                {
                    this.Cursor = Cursors.Hand;
                    var pointMouseMove = e.GetPosition(this);
                    var mouseX = pointMouseMove.X;
                    var mouseY = pointMouseMove.Y;
                    replicateMouseCursorBorder.SetValue(Canvas.LeftProperty, mouseX - 20);
                    replicateMouseCursorBorder.SetValue(Canvas.TopProperty, mouseY + 15);
                    replicateMouseCursorBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                    replicateMouseCursorBorder.Visibility = Visibility.Collapsed;
                }
            }

            // From here on, only a drag that is in progress and allowed redraws the rubber band.
            if (!this.m_isMouseDown || e == null || this.ViewModel.WellSelectionDisabled)
                return;
            // Rect built from two points takes the smaller coordinates as its corner, so dragging
            // up or left still gives a valid rectangle.
            RectangleGeometry selectArea = new RectangleGeometry(new Rect(m_initialMouseDownPoint, e.GetPosition(MainPanel)));
            m_selectWellPath.Data = selectArea;
            // The style is set once, when the path first joins the panel; later moves only replace
            // its geometry.
            if (!MainPanel.Children.Contains(m_selectWellPath))
            {
                m_selectWellPath.Fill = System.Windows.Media.Brushes.LightBlue;
                m_selectWellPath.Stroke = System.Windows.Media.Brushes.Black;
                m_selectWellPath.StrokeThickness = 2;
                m_selectWellPath.Opacity = 0.5;
                MainPanel.Children.Add(m_selectWellPath);
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Handles the MouseLeave event of the MainPanel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void MainPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the panel always hides the replicate cursor. A drag in progress is cancelled
            // without any selection change, because MouseUp then finds no drag.
            this.Cursor = Cursors.Arrow;
            replicateMouseCursorBorder.Visibility = Visibility.Collapsed;
            if (!this.m_isMouseDown || e == null)
                return;
            if (m_selectWellPath != null)
            {
                this.m_isMouseDown = false;
                MainPanel.Children.Remove(m_selectWellPath);
            }
            this.InvalidateVisual();
        }

        private void ItemsControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.ViewModel == null || this.ViewModel.PlateProtocolModel == null)
                return;
            // Only plain arrow keys are handled. Other keys, and any arrow key with Alt, go on to
            // other handlers because e.Handled stays false.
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
            bool isAlt = (Keyboard.Modifiers & ModifierKeys.Alt) > 0;
            bool isCtrl = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
            bool isShift = (Keyboard.Modifiers & ModifierKeys.Shift) > 0;
            if (isAlt)
            {
                return;
            }
            // A negative value means there is no active well to move from.
            int currentWell = ViewModel.GetActiveWell();
            if (currentWell < 0)
            {
                return;
            }
            // The boundary is the visible block of wells, which a zoom narrows. The B* values turn
            // its inclusive indices into the one-based positions that GetWellPosition returns.
            ShallowPlateBoundary plateSelectionBoundary = ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.Boundaries;
            int BA_x = plateSelectionBoundary.StartColumnBoundIndex + 1;
            int BA_y = plateSelectionBoundary.StartRowBoundIndex + 1;
            int BB_x = plateSelectionBoundary.EndColumnBoundIndex + 1;
            int BB_y = plateSelectionBoundary.EndRowBoundIndex + 1;
            // With selection disabled, arrows move only the active well and stop at the block's
            // edge instead of wrapping. Example: on row 1 of a block starting at row 1, Up stays
            // on row 1.
            if (ViewModel.WellSelectionDisabled)
            {
                var nextWell = ViewModel.GetWellPosition(currentWell);
                if (e.Key == Key.Up)
                    nextWell.Y = nextWell.Y > BA_y ? nextWell.Y - 1 : BA_y;
                else if (e.Key == Key.Down)
                    nextWell.Y = nextWell.Y < BB_y ? nextWell.Y + 1 : BB_y;
                else if (e.Key == Key.Left)
                    nextWell.X = nextWell.X > BA_x ? nextWell.X - 1 : BA_x;
                else if (e.Key == Key.Right)
                    nextWell.X = nextWell.X < BB_x ? nextWell.X + 1 : BB_x;
                // Turns the one-based position back into a row-major index. Example with 12
                // columns: X=3, Y=2 gives (2-1)*12 + 3-1 = 14.
                var index = (int)(nextWell.Y - 1) * ViewModel.Columns + (int)nextWell.X - 1;
                ViewModel.PlateProtocolModel.ActiveWellIndex = index;
                ViewModel.SetActiveWellOnShallowSelectionChange(index);
                this.m_activeWellBlock = ViewModel.GetActiveWellBlock();
                e.Handled = true;
                PublishPlotImageModifiedEvent();
                return;
            }
            // Without Shift, the arrow moves to a single new well. Ctrl jumps to the block's edge,
            // and a plain arrow wraps: Up on the first row goes to the last row, Right on the last
            // column goes to the first.
            if (!isShift)
            {
                ViewModel.CanZoomOut();
                var nextWell = ViewModel.GetWellPosition(currentWell);
                if (e.Key == Key.Up)
                    nextWell.Y = isCtrl ? BA_y : (nextWell.Y > BA_y ? nextWell.Y - 1 : BB_y);
                else if (e.Key == Key.Down)
                    nextWell.Y = isCtrl ? BB_y : (nextWell.Y < BB_y ? nextWell.Y + 1 : BA_y);
                else if (e.Key == Key.Left)
                    nextWell.X = isCtrl ? BA_x : (nextWell.X > BA_x ? nextWell.X - 1 : BB_x);
                else if (e.Key == Key.Right)
                    nextWell.X = isCtrl ? BB_x : (nextWell.X < BB_x ? nextWell.X + 1 : BA_x);                
                // Example with 12 columns: position X=5, Y=1 gives index 4.
                var index = (int)(nextWell.Y - 1) * ViewModel.PlateProtocolModel.ColumnCount + (int)nextWell.X - 1;
                if (ApplicationConfigurations.InComplianceMode && 
                    this.ViewModel.AuditTrailService != null)
                {    
                    // The well name for the audit is derived with the same ColumnCount as the
                    // index.
                    int r = index / ViewModel.PlateProtocolModel.ColumnCount;
                    // Example: index 14 with 12 columns gives r=1 and c=3, so the audit names the
                    // well "B3:B3".
                    int c = (index % ViewModel.PlateProtocolModel.ColumnCount) + 1;
                    string well = String.Format(
                        "{0}{1}:{0}{1}",
                        GetAlpahbet(r),c.ToString());
                    ViewModel.AddAuditTrail(
                    AuditTrailStringBuilder.Compose(
                        AuditComponent.PlateSetup,
                        string.Format(LocalizationManager.GetLocalizedString("AuditWellSelectKey"), e.Key.ToString(),well)));
                }
                // The clear and the single-well select are grouped into one undo action.
                ViewModel.ExperimentService.GetUndoRedoManager(ViewModel.Key, "PlateSetup").StartAction();
                // The old selection is cleared and the single well selected. The new well becomes
                // the active well in both the protocol model and the selection model, and it
                // starts the block that Shift+arrow later resizes.
                ViewModel.ClearSelection();
                ViewModel.ShallowPlateSelectionModel.Select(index, index);
                ViewModel.PlateProtocolModel.ActiveWellIndex = index;
                ViewModel.SetActiveWellOnShallowSelectionChange(index);
                this.m_activeWellBlock = ViewModel.GetActiveWellBlock();
                ViewModel.ExperimentService.GetUndoRedoManager(ViewModel.Key, "PlateSetup").EndAction();
                e.Handled = true;
                PublishPlotImageModifiedEvent();
                return;
            }
            // Shift path: A_x and A_y are the active well's zero-based column and row and serve as
            // the anchor. The block corners come from m_activeWellBlock and are inclusive.
            var A_x = (int)ViewModel.GetWellPosition(currentWell).X - 1;
            var A_y = (int)ViewModel.GetWellPosition(currentWell).Y - 1;
            var BA_X = (int)this.m_activeWellBlock.X;
            var BA_Y = (int)this.m_activeWellBlock.Y;
            var BB_X = (int)this.m_activeWellBlock.X + (int)this.m_activeWellBlock.Width;
            var BB_Y = (int)this.m_activeWellBlock.Y + (int)this.m_activeWellBlock.Height;
            // Pulls the corners back inside the visible block's last row and column, BB_y - 1 and
            // BB_x - 1 in zero-based terms.
            if (BA_Y >= BB_y) BA_Y = BB_y - 1;
            if (BB_Y >= BB_y) BB_Y = BB_y - 1;
            if (BA_X >= BB_x) BA_X = BB_x - 1;
            if (BB_X >= BB_x) BB_X = BB_x - 1;
            // The old block is deselected first, so that shrinking the block removes wells that
            // fall outside the new one. The deselect and the select are one undo action.
            ViewModel.ExperimentService.GetUndoRedoManager(ViewModel.Key, "PlateSetup").StartAction();
            ViewModel.ShallowPlateSelectionModel.DeselectBlock(BA_Y, BA_X, BB_Y, BB_X);
            // Up: Ctrl stretches from row 0 to the anchor. If the anchor is on the top edge of a
            // block taller than one row, the bottom edge moves up and the block shrinks; otherwise
            // the top edge moves up, stopping at row 0. Example with rows 2–5 and the anchor on
            // row 2: the block becomes rows 2–4.
            if (e.Key == Key.Up)
            {
                if (isCtrl) {
                    BA_Y = 0;
                    BB_Y = A_y;
                }
                else if (BA_Y != BB_Y && A_y == BA_Y)
                    BB_Y = BB_Y - 1;
                else
                    BA_Y = BA_Y > 0 ? BA_Y - 1 : 0;
            }
            else if (e.Key == Key.Down)
            {
                // Down: a one-row block grows at the bottom. With the anchor on the top edge the
                // bottom grows; with the anchor on the bottom edge the top moves down and the
                // block shrinks. With the anchor on neither edge, neither edge moves. Example with
                // rows 2–5 and the anchor on row 5: rows 3–5.
                bool flagBAMove = false, flagBBMove = false;
                if (BA_Y == BB_Y)
                    flagBBMove = true;
                else if (A_y == BA_Y)
                { 
                    flagBBMove = true;
                }
                else if (A_y == BB_Y)
                {
                    flagBAMove = true;
                }

                // Ctrl stretches from the anchor to the last visible row. Each moved edge stops at
                // the last visible row.
                if (isCtrl)
                {
                    BB_Y = BB_y - 1;
                    BA_Y = A_y;
                }
                else
                {
                    if (flagBAMove)
                        BA_Y = BA_Y < BB_y - 1 ? BA_Y + 1 : BB_y - 1;
                    if (flagBBMove)
                        BB_Y = BB_Y < BB_y - 1 ? BB_Y + 1 : BB_y - 1;
                }
            }
            else if (e.Key == Key.Left)
            {
                // Left mirrors Up along columns: Ctrl spans from column 0 to the anchor. An anchor
                // on the left edge of a wider block pulls the right edge in; otherwise the left
                // edge moves out, stopping at column 0.
                if (isCtrl)
                {
                    BA_X = 0;
                    BB_X = A_x;
                }
                else if (BA_X != BB_X && A_x == BA_X)
                    BB_X = BB_X - 1;
                else
                    BA_X = BA_X > 0 ? BA_X - 1 : 0;
            }
            else if (e.Key == Key.Right)
            {
                // Right mirrors Down along columns. A one-column block grows at the right. An
                // anchor on the right edge moves the left edge in, and an anchor on the left edge
                // moves the right edge out. Moved edges stop at the last visible column.
                bool flagBAMove = false, flagBBMove = false;
                if (BA_X == BB_X)
                    flagBBMove = true;
                else if (A_x == BB_X)
                {
                    flagBAMove = true;
                }
                else if (A_x == BA_X)
                {
                    flagBBMove = true;
                }

                if (isCtrl)
                {
                    BA_X = A_x;
                    BB_X = BB_x - 1;
                }
                else
                {
                    if (flagBAMove)
                        BA_X = BA_X < BB_x - 1 ? BA_X + 1 : BB_x - 1;
                    if (flagBBMove)
                        BB_X = BB_X < BB_x - 1 ? BB_X + 1 : BB_x - 1;
                }
            }
            // The Shift flag is set before SelectBlock runs. The anchor stays the active well in
            // both protocol models, and the new block is stored for the next Shift+arrow press.
            ViewModel.IsShiftKeyPress = true;
            ViewModel.ShallowPlateSelectionModel.SelectBlock(BA_Y, BA_X, BB_Y, BB_X);
            ViewModel.PlateProtocolModel.ActiveWellIndex = currentWell;
            ViewModel.PlateSetupScreenModel.PlateProtocol.ActiveWellIndex = currentWell;
            // Width and Height are spans, so the last column is BB_X and the last row is BB_Y.
            m_activeWellBlock = new Rect(BA_X, BA_Y, BB_X - BA_X, BB_Y - BA_Y);
            ViewModel.ExperimentService.GetUndoRedoManager(ViewModel.Key, "PlateSetup").EndAction();
            e.Handled = true;
            PublishPlotImageModifiedEvent();
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hovered well is computed once, when the pointer enters. It uses the pointer's
            // place over the wells items control and the current selection boundaries.
            if (this.ViewModel != null && this.ViewModel.PlateRunScreenSetModel != null &&
                this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel != null &&
                this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection != null)
            {
                this.ViewModel.MouseOverWellIndex = this.ViewModel.GetWellIndex(
                    e.GetPosition(this.wellsItemsControl), this.MainPanel.ActualHeight, this.MainPanel.ActualWidth,
                    this.ViewModel.ShallowPlateSelectionModel.Boundaries);
            }
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            // -1 marks that no well is under the pointer.
            if (this.ViewModel != null)
                this.ViewModel.MouseOverWellIndex = -1;
        }

        private void PlateSetupGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The aggregator comes from the import, else from the view model, else from the
            // service locator.
            if (EventAggregator == null && this.ViewModel != null && this.ViewModel.EventAggregator != null)
            {
                this.EventAggregator = this.ViewModel.EventAggregator;
            }
            else if (this.EventAggregator == null)
            {
                if (this.ViewModel == null || this.ViewModel.EventAggregator == null)
                {
                    this.EventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                }
            }
            if (this.ViewModel != null)
            {
                // Every subscription filter below compares event keys against this key.
                m_key = ViewModel.Key;
            }
            else
            {
                m_key = ServiceLocator.Current.GetInstance<IExperimentService>().SelectedExperimentKey;
            }
            if (this.ViewModel != null)
                this.ViewModel.DisposeAction = () => this.CleanUp();
            if (EventAggregator != null)
            {
                // Releasing old tokens first means a second data-context change never leaves
                // duplicate subscriptions. Each subscription passes true for keeping the
                // subscriber alive, so the aggregator holds this view until the tokens are
                // released.
                UnsubsribeEventAggregatorEvents();
                m_getPrintDataEventToken = EventAggregator.GetEvent<GetPrintDataEvent>().Subscribe(
                    x =>
                    {
                        // Payload: the experiment key, then a pair of the page type and a callback
                        // that receives the print data. Data is produced only when this view's
                        // major screen matches the requested page.
                        var pageType = x.Value.Key;
                        // Analysis criteria printing is served only on the Analysis screen, and
                        // plate setup printing only on Plate Setup.
                        if (pageType == PageType.AnalysisCriteria && this.ViewModel.MajorScreen != MajorScreen.Analysis)
                        {
                            return;
                        }
                        if (pageType == PageType.PlateSetup && this.ViewModel.MajorScreen != MajorScreen.PlateSetup)
                        {
                            return;
                        }
                        var data = this.ViewModel.GetDataForPrint(this, this.LegendPanel, x.Value.Key);
                        if (data != null)
                            x.Value.Value(data);
                    },
                    ThreadOption.PublisherThread,
                    true,
                    x => x.Key == this.m_key && (x.Value.Key == PageType.PlateSetup || x.Value.Key == PageType.AnalysisCriteria));
                // Images are added only while the view is shown. The legend is kept at opacity 0
                // on screen; it is made opaque and laid out just long enough to be captured after
                // the grid, then hidden again.
                m_generateImageToken = EventAggregator.GetEvent<GenerateImageEvent>().Subscribe(
                    x =>
                    {
                        // The filter matches this experiment, this view's major screen and this
                        // plate's index as the plot key.
                        if (!this.IsVisible) return;
                        this.ViewModel.AddToPowerPoint(this);
                        LegendPanel.Opacity = 1;
                        LegendPanel.UpdateLayout();
                        this.ViewModel.AddToPowerPoint(LegendPanel);
                        LegendPanel.Opacity = 0;
                    },
                    ThreadOption.PublisherThread,
                    true,
                    x => x.Key == this.m_key && x.MajorScreen == this.ViewModel.MajorScreen
                    && x.PlotKey == this.ViewModel.PlateIndex.ToString());

                // Skipped unless something changed since the last send. Here the page type is the
                // pair's value and the pair's key goes along to SendImageToReport, the reverse of
                // the print event's layout. It runs on the UI thread because it renders the grid
                // and the legend.
                m_getPlotImageToken = EventAggregator.GetEvent<GetPlotImageEvent>().Subscribe(
                    x =>
                    {
                        if (!this.ViewModel.IsModified_Report)
                        {
                            return;
                        }

                        var pageType = x.Value.Value;
                        if (pageType == PageType.AnalysisCriteria && this.ViewModel.MajorScreen != MajorScreen.Analysis)
                        {
                            return;
                        }
                        if (pageType == PageType.PlateSetup && this.ViewModel.MajorScreen != MajorScreen.PlateSetup)
                        {
                            return;
                        }

                        // The legend goes with the plot, so the report page gets both and the
                        // grid's plot/legend turns stay in pairs.
                        this.ViewModel.SendImageToReport(this, x.Value.Value, x.Value.Key);
                        LegendPanel.Opacity = 1;
                        LegendPanel.UpdateLayout();
                        this.ViewModel.SendImageToReport(this.LegendPanel, x.Value.Value, x.Value.Key);
                        LegendPanel.Opacity = 0;
                        // Cleared after sending, so repeated requests resend only after a new
                        // change.
                        this.ViewModel.IsModified_Report = false;
                    },
                    ThreadOption.UIThread,
                    true,
                    x => x.Key == this.m_key && (x.Value.Value == PageType.PlateSetup || x.Value.Value == PageType.AnalysisCriteria));

                m_changeMouseCursorToken = this.EventAggregator.GetEvent<ChangeMouseCursorEvent>().Subscribe(
                    x =>
                    {
                        this.ChangeReplicateClick(x.Value);
                    },
                    ThreadOption.UIThread,
                    true,
                    x => x.Key == this.m_key);

                // The payload is the experiment key itself; a match runs the full CleanUp.
                m_unsubscribeEventAggregatorToken = this.EventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(
                    x =>
                    {
                        this.CleanUp();
                    },
                    ThreadOption.UIThread,
                    true,
                    x => x == this.m_key);

                // Zoom: the filter ignores analysis and run data displays. The handler sets the
                // view model's zoom mode, switches the well template, and narrows the grids to the
                // zoom boundary.
                m_updateDisplayPlateToken = this.EventAggregator.GetEvent<UpdateDisplayPlateEvent>().Subscribe(
                    x =>
                    {
                        var zoomModeSettingInfo = x.Value;
                        this.ViewModel.PlateDisplayZoomMode = zoomModeSettingInfo.ZoomMode;
                        var uniformGrid = m_plateUniformGrid;
                        // The first zoom clears the template selector, so the explicit
                        // ItemTemplate set below decides the well template from then on.
                        if (m_wellItemDataTemplateSelector == null)
                        {
                            m_wellItemDataTemplateSelector = this.wellItemDataTemplateSelector;
                            this.wellsItemsControl.ItemTemplateSelector = null;
                        }

                        // Block_24Wells uses the zoom template and every other mode the plain well
                        // template. Each template is assigned only when it differs from the
                        // current one.
                        if (zoomModeSettingInfo.ZoomMode == ZoomModes.Block_24Wells)
                        {
                            if (this.wellsItemsControl.ItemTemplate != this.wellItemDataTemplateSelector.ZoomPathDataDataTemplate)
                                this.wellsItemsControl.ItemTemplate = this.wellItemDataTemplateSelector.ZoomPathDataDataTemplate;
                        }
                        else if (this.wellsItemsControl.ItemTemplate != this.wellItemDataTemplateSelector.WellPathDataTemplate)
                        {
                            this.wellsItemsControl.ItemTemplate = this.wellItemDataTemplateSelector.WellPathDataTemplate;
                        }
                        // Nothing is resized until the wells panel has loaded, or when the
                        // boundary's end indices are negative.
                        if (uniformGrid != null)
                        {
                            var boundary = zoomModeSettingInfo.ZoomBoundary;
                            if (boundary.EndColumnBoundIndex >= 0 && boundary.EndRowBoundIndex >= 0)
                            {
                                var elements = this.GetElementsWithinBoundary(uniformGrid, boundary, this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.RowCount, this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ColumnCount);
                                ShowUniformElements(uniformGrid, elements);
                                // Example: a boundary of rows 0–3 and columns 0–5 leaves 24
                                // visible wells in a 4-row, 6-column grid, with 4 row headers and
                                // 6 column headers.
                                uniformGrid.Columns = boundary.EndColumnBoundIndex - boundary.StartColumnBoundIndex + 1;
                                uniformGrid.Rows = boundary.EndRowBoundIndex - boundary.StartRowBoundIndex + 1;

                                var rowelements = this.GetRowElementsWithinBoundary(m_rowHeaderUniformGrid, boundary, this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.RowCount);
                                ShowUniformElements(m_rowHeaderUniformGrid, rowelements);
                                m_rowHeaderUniformGrid.Rows = boundary.EndRowBoundIndex - boundary.StartRowBoundIndex + 1;

                                var colelements = this.GetColumnElementsWithinBoundary(m_columnHeaderUniformGrid, boundary, this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.PlateProtocol.ColumnCount);
                                ShowUniformElements(m_columnHeaderUniformGrid, colelements);
                                m_columnHeaderUniformGrid.Columns = boundary.EndColumnBoundIndex - boundary.StartColumnBoundIndex + 1;
                                // Storing the zoom boundary in the selection model confines
                                // keyboard moves and hover lookups to the visible block.
                                this.ViewModel.PlateRunScreenSetModel.PlateSetupScreenModel.ShallowPlateSelection.Boundaries =
                                    zoomModeSettingInfo.ZoomBoundary;

                                this.ViewModel.UpdateHeaderButtonsStates();
                            }
                        }
                    },
                    ThreadOption.UIThread,
                    true,
                    x => x.Key == this.m_key && (this.ViewModel.OriginalWellDisplayMode != WellDisplayMode.AnalysisData
                    && this.ViewModel.OriginalWellDisplayMode != WellDisplayMode.RunData));
            }
        }

        private void PlateSetupGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Tracks Ctrl for the audit wording in MainPanel_MouseUp.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                if (this.ViewModel != null)
                {
                    this.ViewModel.IsCtrlKeyPress = true;                    
                }
            }
            // Delete is ignored for thermal protocols. Otherwise it closes the well pop-up and
            // clears the selected wells when the command allows it.
            if (e.Key == Key.Delete && ViewModel.PlateRunScreenSetModel.CurrentProtocolType !=
                ProtocolType.Thermal)
            {               
                var tooltip = (ToolTip)this.FindResource("PopUpWell");
                if (tooltip != null)
                {
                    tooltip.IsOpen = false;
                }
                if (this.ViewModel.MenuClearSelectedWellCommand.CanExecute(null))
                    this.ViewModel.MenuClearSelectedWellCommand.Execute(null);
                
            }         
        }

        private void PlateSetupGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key release, Ctrl or not, marks the report images stale.
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                if (this.ViewModel != null)
                    this.ViewModel.IsCtrlKeyPress = false;
            }
            PublishPlotImageModifiedEvent();
        }

        private void PlateUniformGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Keeps the first panel that loads and unhooks the handler, so reloading the template
            // does not replace the reference.
            m_plateUniformGrid = sender as UniformGrid;
            if (m_plateUniformGrid != null)
                m_plateUniformGrid.Loaded -= PlateUniformGrid_Loaded;
        }

        private void RowHeaderUniformGrid_Loaded(object sender, RoutedEventArgs e)
        {
            m_rowHeaderUniformGrid = sender as UniformGrid;
            if (m_rowHeaderUniformGrid != null)
                m_rowHeaderUniformGrid.Loaded -= RowHeaderUniformGrid_Loaded;
        }

        private void ColumnHeaderUniformGrid_Loaded(object sender, RoutedEventArgs e)
        {
            m_columnHeaderUniformGrid = sender as UniformGrid;
            if (m_columnHeaderUniformGrid != null)
                m_columnHeaderUniformGrid.Loaded -= ColumnHeaderUniformGrid_Loaded;
        }

        private void HeaderButtonsGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a header drag. The sender decides whether the column
            // or the row header is active.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            m_isColumnSelected = sender == columnHeaderButtonsGrid;
            if (m_isColumnSelected)
            {
                m_headerInitialMouseDownPoint = e.GetPosition(columnHeaderButtonsGrid);
                // Column drag: X is clamped into [offset, width - offset] and Y fixed at the
                // offset, so the start maps to a well in the top row. Example: a width of 600 and
                // a press at X=3 gives (10,10). The header's point is used with MainPanel's size,
                // so the header must line up with the panel along its axis.
                m_headerInitialAdjustedMouseDownPoint = new Point(
                         Math.Max(Math.Min(m_headerInitialMouseDownPoint.X, columnHeaderButtonsGrid.ActualWidth - this.PLATE_SELECTION_OFFSET), this.PLATE_SELECTION_OFFSET),
                      this.PLATE_SELECTION_OFFSET);
            }
            else
            {
                m_headerInitialMouseDownPoint = e.GetPosition(rowHeaderButtonsGrid);
                // Row drag: Y is clamped the same way and X fixed at the offset, which places the
                // start in the first column.
                m_headerInitialAdjustedMouseDownPoint = new Point(
                    this.PLATE_SELECTION_OFFSET,
                     Math.Max(Math.Min(m_headerInitialMouseDownPoint.Y, rowHeaderButtonsGrid.ActualHeight - this.PLATE_SELECTION_OFFSET), this.PLATE_SELECTION_OFFSET));
            }

            // Set only after m_isColumnSelected, because the setter uses it to pick the grid for
            // the rectangle.
            HeaderMouseCaptured = true;
        }

        private void HeaderButtonsGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Capture is released first, while m_isColumnSelected still names the grid that holds
            // the rectangle.
            if (e.LeftButton != MouseButtonState.Released || !HeaderMouseCaptured)
                return;

            HeaderMouseCaptured = false;
            ViewModel.IsHeaderMouseClicked = false;
            if (m_isColumnSelected)
            {
                m_headerFinalMouseDownPoint = e.GetPosition(columnHeaderButtonsGrid);
                // A press and release at the same point counts as a click: the clicked header's
                // command selects or clears its whole column, and no block is selected here.
                if (m_headerFinalMouseDownPoint.Equals(m_headerInitialMouseDownPoint))
                {
                    ViewModel.IsHeaderMouseClicked = true;
                    ExecuteHeaderCommand(columnHeaderButtonsGrid, ViewModel.SelectColumnCommand);
                    return;
                }
                // A column drag ends in the last row (panel height minus the offset), so the block
                // covers whole columns. Example: starting over column 2 and releasing over column
                // 5 selects every row of columns 2–5.
                adjustedPoint = new Point(
                      Math.Max(Math.Min(m_headerFinalMouseDownPoint.X, columnHeaderButtonsGrid.ActualWidth - this.PLATE_SELECTION_OFFSET), this.PLATE_SELECTION_OFFSET),
                      this.MainPanel.ActualHeight - this.PLATE_SELECTION_OFFSET);
            }
            else
            {
                m_headerFinalMouseDownPoint = e.GetPosition(rowHeaderButtonsGrid);
                if (m_headerFinalMouseDownPoint.Equals(m_headerInitialMouseDownPoint))
                {
                    ViewModel.IsHeaderMouseClicked = true;
                    ExecuteHeaderCommand(rowHeaderButtonsGrid, ViewModel.SelectRowCommand);
                    return;
                }
                // A row drag ends in the last column, so the block covers whole rows.
                adjustedPoint = new Point(
                     this.MainPanel.ActualWidth - this.PLATE_SELECTION_OFFSET,
                      Math.Max(Math.Min(m_headerFinalMouseDownPoint.Y, rowHeaderButtonsGrid.ActualHeight - this.PLATE_SELECTION_OFFSET), this.PLATE_SELECTION_OFFSET));
            }

            var startIndex = ViewModel.GetWellIndex(m_headerInitialAdjustedMouseDownPoint, MainPanel.ActualHeight, MainPanel.ActualWidth, ViewModel.ShallowPlateSelectionModel.Boundaries);
            var endIndex = ViewModel.GetWellIndex(adjustedPoint, MainPanel.ActualHeight, MainPanel.ActualWidth, ViewModel.ShallowPlateSelectionModel.Boundaries);

            int row1 = ViewModel.GetRow(startIndex);
            int column1;
            int row2 = ViewModel.GetRow(endIndex);
            column1 = ViewModel.GetColumn(startIndex);
            int column2 = ViewModel.GetColumn(endIndex);

            // As with well drags, the selection is kept only when Ctrl is the sole modifier; then
            // the block is toggled instead of replacing the selection.
            var clearExistingSelection = Keyboard.Modifiers != ModifierKeys.Control;

            // The clear and the block select are one undo action, ended before the well-type check
            // so that its undo takes back the whole drag.
            ViewModel.ExperimentService.GetUndoRedoManager(ViewModel.Key, "PlateSetup").StartAction();
            if (m_isColumnSelected)
            {
                if (clearExistingSelection)
                {
                    ViewModel.ClearSelection();
                    // Min and Max put the corners in order, so dragging left or up selects the
                    // same block as dragging the other way.
                    ViewModel.ShallowPlateSelectionModel.SelectBlock(Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2));
                }
                else
                {
                    ViewModel.ShallowPlateSelectionModel.ToggleBlock(Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2));
                }
                if (ApplicationConfigurations.InComplianceMode && this.ViewModel.AuditTrailService != null)
                {
                    this.ViewModel.AddAuditTrail(
                        AuditTrailStringBuilder.Compose(
                            AuditComponent.PlateSetup,
                            string.Format(LocalizationManager.GetLocalizedString("AuditWellSelectColumns"), column1 + 1, column2 + 1)));
                }
            }
            else
            {
                if (clearExistingSelection)
                {
                    ViewModel.ClearSelection();
                    ViewModel.ShallowPlateSelectionModel.SelectBlock(Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2));
                }
                else
                {
                    ViewModel.ShallowPlateSelectionModel.ToggleBlock(Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2));
                }
                if (ApplicationConfigurations.InComplianceMode && this.ViewModel.AuditTrailService != null)
                {
                    this.ViewModel.AddAuditTrail(
                        AuditTrailStringBuilder.Compose(
                            AuditComponent.PlateSetup,
                            string.Format(LocalizationManager.GetLocalizedString("AuditWellSelectRows"), GetAlpahbet(row1).ToString(), GetAlpahbet(row2).ToString())));
                }
            }
            
            // The active well is reapplied so the selection model follows the new selection.
            ViewModel.SetActiveWellOnShallowSelectionChange(ViewModel.PlateSetupScreenModel.PlateProtocol.ActiveWellIndex);
            ViewModel.ExperimentService.GetUndoRedoManager(ViewModel.Key, "PlateSetup").EndAction();
            ViewModel.CheckSelectedWells();
        }

        /// <summary>
        /// Runs a header command for the header cell under the click, whose data is the
        /// <see cref="GenericPlateHeaderButtonInfo"/> the command expects.
        /// </summary>
        private void ExecuteHeaderCommand(Grid headerButtonsGrid, ICommand command)
        {
            // The hit test uses the release point in the header grid's coordinates. It may hit an
            // element inside the header cell, whose inherited DataContext is still the cell's
            // header info.
            var element = headerButtonsGrid.InputHitTest(m_headerFinalMouseDownPoint) as FrameworkElement;
            var header = element == null ? null : element.DataContext as GenericPlateHeaderButtonInfo;
            if (header != null && command.CanExecute(header))
            {
                command.Execute(header);
            }
        }

        private void HeaderButtonsGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a header drag in progress redraws the rectangle.
            if (!HeaderMouseCaptured)
                return;

            if (m_isColumnSelected)
            {
                adjustedPoint = e.GetPosition(columnHeaderButtonsGrid);
                // Both axes are clamped inside the header grid by HEADER_PATH_OFFSET, so the
                // rectangle never spills over the grid's edge.
                adjustedPoint.X = Math.Max(Math.Min(adjustedPoint.X, columnHeaderButtonsGrid.ActualWidth - HEADER_PATH_OFFSET), HEADER_PATH_OFFSET);
                adjustedPoint.Y = Math.Max(Math.Min(adjustedPoint.Y, columnHeaderButtonsGrid.ActualHeight - HEADER_PATH_OFFSET), HEADER_PATH_OFFSET);
            }
            else
            {
                adjustedPoint = e.GetPosition(rowHeaderButtonsGrid);
                adjustedPoint.X = Math.Max(Math.Min(adjustedPoint.X, rowHeaderButtonsGrid.ActualWidth - HEADER_PATH_OFFSET), HEADER_PATH_OFFSET);
                adjustedPoint.Y = Math.Max(Math.Min(adjustedPoint.Y, rowHeaderButtonsGrid.ActualHeight - HEADER_PATH_OFFSET), HEADER_PATH_OFFSET);
            }

            headerSelectionPath.Data = new RectangleGeometry(new Rect(m_headerInitialMouseDownPoint, adjustedPoint));
        }

        private void CopyCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.CopyWells();
        }

        private void PasteCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ViewModel.PasteWells();
        }

        private void CopyCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is offered only while the plate setup page is selected.
            e.CanExecute = this.ViewModel.IsPlateSetupPageSelected;
        }

        private void PasteCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste also needs wells on the clipboard and a protocol other than thermal.
            e.CanExecute = this.ViewModel.IsPlateSetupPageSelected
                           && !WellCopyPaste.IsClipboardEmpty()
                           && ViewModel.PlateRunScreenSetModel.CurrentProtocolType != ProtocolType.Thermal;
        }

        private bool ShowYesNoMessage(string message)
        {
            // Returns true only when the user picks Yes.
            return this.ShowMessageBox(
                message,
                LocalizationManager.Title,
                MessageBoxCustomButton.YesNo,
                MessageBoxCustomIcon.Question) == MessageBoxCustomResult.Yes;
        }

        /// <summary>
        /// Hands a run-data well the size of its curves' area whenever layout changes it, the width before the
        /// height, as the well's setters expect; the height setter then redraws the curves.
        /// </summary>
        private void WellRunDataCurves_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Senders whose DataContext is not a Well are ignored.
            var well = ((FrameworkElement)sender).DataContext as Well;
            if (well != null)
            {
                well.ActualWidthInPlate = e.NewSize.Width;
                well.ActualHeightInPlate = e.NewSize.Height;
            }
        }
    }
}
