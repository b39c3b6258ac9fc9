using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Interaction logic for PlateauView.xaml
    /// </summary>
    public partial class PlateauView
    {
        public PlateauView()
        {
            InitializeComponent();
        }

        #region Private Properties
        
        /// <summary>
        /// Current point of the mouse
        /// </summary>
        private Point m_currentPoint = new Point();

        /// <summary>
        /// Flag indicating whether the mouse is captured in the plateau line
        /// </summary>
        private bool m_isMouseCaptured = false;

        /// <summary>
        /// Flag indicating whether the plateau line is dragged.
        /// </summary>
        private bool m_isPlateauDragged = false;

        /// <summary>
        /// Flag indicating whether the plateau line is selected
        /// </summary>
        private bool m_isPlateauSelected = false;

        /// <summary>
        /// Content of current segment, used to reset the zindex of this 
        /// segment and its plateau.
        /// </summary>
        private ContentPresenter m_segmentContent;

        /// <summary>
        /// Content of current plateau, used to reset the zindex of this 
        /// segment and its plateau.
        /// </summary>
        private ContentPresenter m_plateauContent;
        #endregion

        #region Constructor

        #endregion

        #region Public Properties

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets or sets the <see cref="PlateauViewModel"/>.
        /// </summary>
        [Import]
        public PlateauViewModel ViewModel
        {
            get { return DataContext as PlateauViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Checks whether user right-clicked on selected plateau
        /// </summary>
        /// <param name="e">MouseButtonEventArg is the button click information</param>
        /// <returns>boolean showing whether user right-clicked on selected plateau</returns>
        private bool IsMouseRightClickOnSelectedPlateau(MouseButtonEventArgs e)
        {
            // A right click on an already selected plateau must leave it selected so a context
            // action can apply to it, instead of toggling it off.
            return e.ChangedButton == MouseButton.Right && ViewModel.IsSelected;
        }

        /// <summary>
        /// Sets Z order of current segment and its plateau to the top
        /// </summary>
        private void SetCurrentSegmentPlateauAsTopMost()
        {
            //Get current segment content
            var currentSegmentUserControl = TreeHelper.GetAncestor<UserControl>(this);
            // The segment's ContentPresenter is found through the enclosing UserControl; the
            // StackPanel above it must hold only ContentPresenter children, or the foreach cast
            // throws.
            m_segmentContent = TreeHelper.GetAncestor<ContentPresenter>(currentSegmentUserControl);
            var parent = TreeHelper.GetAncestor<StackPanel>(m_segmentContent);
            foreach (ContentPresenter element in parent.Children)
            {
                if (m_segmentContent == element)
                {
                    // The edited segment is raised to 5 and every sibling reset to 0, so only one
                    // segment at a time overlaps its neighbours and the open spinner is not hidden
                    // behind them.
                    Panel.SetZIndex(m_segmentContent, 5);
                }
                else
                {
                    Panel.SetZIndex(element, 0);
                }
            }
            //Get current plateau content
            m_plateauContent = TreeHelper.GetAncestor<ContentPresenter>(this);
            // The same raise is repeated one level in, for the plateau within its own panel, since
            // Z order only applies among siblings.
            var grandparent = TreeHelper.GetAncestor<StackPanel>(m_plateauContent);
            foreach (ContentPresenter element in grandparent.Children)
            {
                if (m_plateauContent == element)
                {
                    Panel.SetZIndex(m_plateauContent, 5);
                }
                else
                {
                    Panel.SetZIndex(element, 0);
                }
            }
        }

        #endregion

        #region Event Handlers

        #region Plateau Line Events

        /// <summary>
        /// PlateauLine Mouse Down event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void PlateauLine_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Read-only plateaus ignore dragging entirely; the same check in MouseUp keeps the
            // pair balanced so capture is never left set.
            if (ViewModel == null || ViewModel.IsReadOnly)
                return;

            //Set IsPlateauSelected and mouse capatured flag
            m_isPlateauSelected = ViewModel.IsSelected;
            ViewModel.IsSelected = true;
            ViewModel.IsPlateauDragged = true;
            var currentSender = sender as Polyline;
            // Capturing the mouse keeps MouseMove and MouseUp arriving on this line even when the
            // pointer leaves it mid-drag.
            currentSender.CaptureMouse();
            m_isMouseCaptured = true;
        }

        /// <summary>
        /// PlateauLine Mouse Up event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void PlateauLine_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel == null || ViewModel.IsReadOnly)
                return;

            //Set IsPlateauSelected and mouse captured flag
            (sender as Polyline).ReleaseMouseCapture();
            // Capture is released first so later moves stop changing the temperature, whatever
            // branch follows.
            m_isMouseCaptured = false;
            if (m_isPlateauDragged)
            {
                m_isPlateauDragged = false;
                ViewModel.IsPlateauDragged = false;

                //Update data collection
                ViewModel.UpdateDataCollection();
            }
            else
            {
                //If mouse is not right-clicked on selected segment, then only the IsSelected flag is updated
                if (!IsMouseRightClickOnSelectedPlateau(e))
                {
                    // A click without a drag toggles selection against the state saved on mouse
                    // down, since MouseDown already forced IsSelected to true.
                    ViewModel.IsSelected = !m_isPlateauSelected;
                }
            }
        }

        /// <summary>
        /// PlateauLine Mouse Enter event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void PlateauLine_MouseEnter(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsPlateauDragged = true;
        }

        /// <summary>
        /// PlateauLine Mouse Move event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void PlateauLine_MouseMove(object sender, MouseEventArgs e)
        {
            if (ViewModel != null && m_isMouseCaptured)
            {
                // Any move while captured marks the gesture as a drag, so MouseUp will not treat
                // it as a click.
                m_isPlateauDragged = true;
                // The position is taken relative to this view so the Y value matches the scale
                // GetTemperature expects.
                m_currentPoint = e.GetPosition(this);
                ViewModel.MovePlateauToSpecificTemperature(ViewModel.GetTemperature(m_currentPoint.Y));
            }
        }
        #endregion 

        #region User Control Events

        /// <summary>
        /// Hands the view's size to the view model, which lays the ramp and the plateau out on it.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">SizeChangedEventArgs</param>
        private void PlateauControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.ActualWidth = ActualWidth;
                ViewModel.ActualHeight = ActualHeight;
            }
        }

        /// <summary>
        /// PlateauControl Mouse Leave event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void PlateauControl_MouseLeave(object sender, MouseEventArgs e)
        {
            //Set IsMouseOver flag
            if (ViewModel != null)
            {
                ViewModel.IsMouseOver = false;
            }
        }

        /// <summary>
        /// PlateauView Mouse enter event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void PlateauControl_MouseEnter(object sender, MouseEventArgs e)
        {
            //Set Ismouseover flag
            if (ViewModel != null)
            {
                ViewModel.IsMouseOver = true;
            }
        }        

        #endregion

        #region Segment Events

        /// <summary>
        /// Durationl label mouse left button down event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void Duration_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Ignore the event if the plateau is read-only.
            if (ViewModel.IsReadOnly)
                return;

            //Set this segment as topmost
            SetCurrentSegmentPlateauAsTopMost();

            //Show the spinner and hide the textblock
            durationTextBlock.Visibility=(Visibility.Hidden);
            // The spinner sits in place of the label; LostFocus swaps them back.
            durationSpinner.Visibility=(Visibility.Visible);

            //Set IsPlateauSelected flag
            m_isPlateauSelected = ViewModel.IsSelected;            
            ViewModel.IsSelected = true;
        }

        /// <summary>
        /// Duration NumericUpDown LostFocus event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void DurationNumericUpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsReadOnly)
            {
                return;
            }

            //Hide the spinner and show the textblock
            durationTextBlock.Visibility = (Visibility.Visible);
            // Unlike temperature, a duration change does not refresh the data markers here.
            durationSpinner.Visibility = (Visibility.Hidden);
        }

        /// <summary>
        /// Temperature label mouse left button down event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void Temperature_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Ignore the event if the plateau is read-only.
            if (ViewModel.IsReadOnly)
                return;

            //Set this segment as topmost
            SetCurrentSegmentPlateauAsTopMost();

            //Show the spinner and hide the textblock
            temperatureTextBlock.Visibility=(Visibility.Hidden);            
            temperatureSpinner.Visibility=(Visibility.Visible);

            //Set temperature spinner min and max value
            if (ViewModel.ParentSegment.SegmentType == ModelNew.ThermalProfileSetup.SegmentType.TemperatureExchange)
            {
                // TemperatureExchange segments use the narrower 40 to 99 range; all other segment
                // types allow 25 to 99.9. The limits are set on every open because the same
                // spinner serves both kinds.
                temperatureSpinner.MinValue = 40m;
                temperatureSpinner.MaxValue = 99m;
            }
            else
            {
                temperatureSpinner.MinValue = 25m;
                temperatureSpinner.MaxValue = 99.9m;
            }

            //Set IsPlateauSelected flag
            m_isPlateauSelected = ViewModel.IsSelected;                
            ViewModel.IsSelected = true;
        }

        /// <summary>
        /// Temperature NumericUpDown LostFocus event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void TemperatureNumericUpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsReadOnly)
            {
                return;
            }

            //Hide the spinner and show the textblock
            temperatureTextBlock.Visibility=(Visibility.Visible);
            // The markers follow the plateau height, so they are refreshed after a typed
            // temperature just as after a drag.
            temperatureSpinner.Visibility=(Visibility.Hidden);

            //Update the datamarkercontrol locations
            ViewModel.UpdateDataCollection();
        }

        /// <summary>
        /// PlateauLine Mouse Enter event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void PlateauLine_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ViewModel.IsPlateauDragged = true;
        }

        /// <summary>
        /// PlateauLine Mouse Leave event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void PlateauLine_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ViewModel.IsPlateauDragged = false;
        }

        /// <summary>
        /// Temperature UpDown MouseEnter event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void TemperatureNumericUpDown_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Set while the pointer is over either spinner or the duration label, so the view
            // model can tell the user is about to edit a value.
            ViewModel.IsSpinnerFocused = true; 
        }

        /// <summary>
        /// Temperature UpDown MouseLeave event handler
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void TemperatureNumericUpDown_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ViewModel.IsSpinnerFocused = false;
        }
        #endregion
        #endregion
    }
}
