namespace Agilent.AriaMx.Module.Analysis
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Agilent.AriaMx.Infrastructure;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for PlotsChildControl.xaml
    /// This class is used as plot child control.
    /// </summary>
    public partial class PlotsChildControl : UserControl
    {
        public static readonly DependencyProperty IsDraggableProperty =
        DependencyProperty.RegisterAttached(
          "IsDraggable",
          typeof(bool),
          typeof(PlotsChildControl),
          new FrameworkPropertyMetadata(false));
        
        public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.RegisterAttached(
          "IsActive",
          typeof(bool),
          typeof(PlotsChildControl),
          new FrameworkPropertyMetadata(false));

        //IsSelected dependency property
        public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register(
          "IsSelected",
          typeof(bool),
          typeof(PlotsChildControl),
          new PropertyMetadata(false));

        public static readonly DependencyProperty IsSwappingProperty =
        DependencyProperty.Register(
          "IsSwapping",
          typeof(bool),
          typeof(PlotsChildControl),
          new PropertyMetadata(false));

        public static readonly DependencyProperty IsChangedProperty =
        DependencyProperty.Register(
          "IsChanged",
          typeof(bool),
          typeof(PlotsChildControl),
          new PropertyMetadata(false));

        public static readonly DependencyProperty IsDisplayedProperty =
        DependencyProperty.Register(
          "IsDisplayed",
          typeof(bool),
          typeof(PlotsChildControl),
          new PropertyMetadata(false));

        public static readonly DependencyProperty IsClosingProperty =
        DependencyProperty.Register(
          "IsClosing",
          typeof(bool),
          typeof(PlotsChildControl),
          new PropertyMetadata(false));

        public static readonly DependencyProperty SwaXpositionPointProperty =
        DependencyProperty.Register(
          "SwapXpositionPoint",
          typeof(double),
          typeof(PlotsChildControl),
          new PropertyMetadata(0.0));

        public static readonly DependencyProperty SwapYpositionPointProperty =
        DependencyProperty.Register(
          "SwapYpositionPoint",
          typeof(double),
          typeof(PlotsChildControl),
          new PropertyMetadata(0.0));

        Storyboard sb = new Storyboard();

        // adorner used in dragging plot
        private ResizeAdorner m_resizeAdorner;
        private AdornerLayer m_adornerLayer;

        public PlotsChildControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MEF supplies the view model, which becomes the DataContext. The getter returns null if
        /// the DataContext was set to anything else.
        /// </summary>
        [Import]
        public PlotsChildControlViewModel PlotChildControlViewModel
        {
            get
            {
                return this.DataContext as PlotsChildControlViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        //New property. This is where we set the Minimu Control Size to be respected by the resizing adorner.  Implemented as a read-only property
        public Size MinSize
        {
            get
            {
                return new Size(300,300);
            }
        }

        public static void SetIsDraggable(UIElement element, bool value)
        {
            element.SetValue(IsDraggableProperty, value);
        }

        public static bool GetIsDraggable(UIElement element)
        {
            return (bool)element.GetValue(IsDraggableProperty);
        }

        public static void SetIsActive(UIElement element, bool value)
        {
            element.SetValue(IsActiveProperty, value);
        }

        public static bool GetIsActive(UIElement element)
        {
            return (bool)element.GetValue(IsActiveProperty);
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        public bool IsSwapping
        {
            get { return (bool)GetValue(IsSwappingProperty); }
            set { SetValue(IsSwappingProperty, value); }
        }

        public bool IsChanged
        {
            get { return (bool)GetValue(IsChangedProperty); }
            set { SetValue(IsChangedProperty, value); }
        }

        public bool IsDisplayed
        {
            get { return (bool)GetValue(IsDisplayedProperty); }
            set { SetValue(IsDisplayedProperty, value); }
        }

        public bool IsClosing
        {
            get { return (bool)GetValue(IsClosingProperty); }
            set { SetValue(IsClosingProperty, value); }
        }

        public double SwapXpositionPoint
        {
            get { return (double)GetValue(SwaXpositionPointProperty); }
            set { SetValue(SwaXpositionPointProperty, value); }
        }

        public double SwapYpositionPoint
        {
            get { return (double)GetValue(SwapYpositionPointProperty); }
            set { SetValue(SwapYpositionPointProperty, value); }
        }

        /// <summary>
        /// Only marks the report image as modified. It does nothing when there is no view model or
        /// parent view model, or when the parent view model is not a PlotsControlViewModelBase.
        /// </summary>
        private void PublishPlotImageModifiedEvent()
        {
            if (PlotChildControlViewModel == null)
            {
                return;
            }

            if (PlotChildControlViewModel.PlotsParentControlVM == null)
            {
                return;
            }

            PlotsControlViewModelBase plotsControlViewModelBase = PlotChildControlViewModel.PlotsParentControlVM;
            if (plotsControlViewModelBase != null)
            {
                plotsControlViewModelBase.IsModified_Report = true;
            }
        }

        #region Override Methods

        //Override property change- this takes care of all standard property changes
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {

            // Base handling runs first. The branches below only react to the already applied
            // value.
            base.OnPropertyChanged(e);

            //e.Property is the dependency property which was changed.  We test for the value you are interested in tracking.
            //In this case, IsSelected
            if (e.Property.Name.Equals("IsSelected"))
                {
                    //Test whether you just "unSelected" the Control
                    if (!(IsSelected))
                    {
                        // The adorner is only removed from the layer, not discarded, so the same
                        // instance is added back on the next selection.
                        if ((m_adornerLayer != null) && (m_resizeAdorner != null))
                        {                       // if user double-click on unSelected plot, it would not generate adorner layer!!! 
                            m_adornerLayer.Remove(m_resizeAdorner);
                        }
                    }
                    else
                    {
                        // if user double-click on unSelected plot, it would not generate adorner layer!!! 
                        if (this.IsVisible )
                        {
                            if (m_adornerLayer == null)
                            {
                                // GetAdornerLayer returns null when no adorner layer exists above
                                // this control. The field then stays null and the lookup is
                                // retried on the next change.
                                m_adornerLayer = AdornerLayer.GetAdornerLayer(this);
                            }

                            if (m_resizeAdorner == null)
                            {
                                m_resizeAdorner = new ResizeAdorner(this);
                            }

                            if ((m_adornerLayer != null) && (m_resizeAdorner != null))
                            {
                                // GetAdorners returns null when this element has no adorners, so
                                // the adorner is never added twice.
                                if (m_adornerLayer.GetAdorners(this) == null)
                                {
                                    m_adornerLayer.Add(m_resizeAdorner);
                                }
                            }
                        }
                    }

                 }
                else if (e.Property.Name.Equals("IsVisible"))
                    {   
                        // IsVisible is a read-only dependency property of UIElement, so showing or
                        // hiding the control also arrives here.
                        bool newValue = (bool)e.NewValue;   
                        if( newValue == true )
                        {     
                            if (IsSelected)
                            {
                               // if user double-click on unSelected plot, it would not generate adorner layer!!! 
                               if (m_adornerLayer == null)
                               {
                                  m_adornerLayer = AdornerLayer.GetAdornerLayer(this);
                               }

                               if (m_resizeAdorner == null)
                               {
                                  m_resizeAdorner = new ResizeAdorner(this);
                               }

                               if ((m_adornerLayer != null) && (m_resizeAdorner != null))
                               {
                                  if (m_adornerLayer.GetAdorners(this) == null)
                                  {
                                     m_adornerLayer.Add(m_resizeAdorner);
                                  }
                               }
                            }
                        }
                    else         
                    {
                            // Hiding the control removes the adorner even when it stays selected,
                            // so no resize handles are drawn for an invisible plot.
                            if ((m_adornerLayer != null) && (m_resizeAdorner != null))
                            {
                                m_adornerLayer.Remove(m_resizeAdorner);
                            }
                        }
                    }
                else if (e.Property.Name.Equals("IsChanged"))
                {
                    // The value is forwarded and then reset to false. The reset re-enters this
                    // method and forwards false as well, so the view model sees a true-then-false
                    // pulse, and the next true is again a real change. The view model must be set
                    // by then.
                    PlotChildControlViewModel.IsChanged = IsChanged;
                    IsChanged = false;
                }
                else if (e.Property.Name.Equals("IsSwapping"))
                {
                    // The same pulse as IsChanged: the view model receives the value, then false.
                    PlotChildControlViewModel.IsSwapping = IsSwapping;
                    IsSwapping = false;
                }
                else if (e.Property.Name.Equals("SwapXpositionPoint"))
                {                 
                    // The swap position is forwarded without a reset, so setting the same value
                    // again is not forwarded.
                    PlotChildControlViewModel.SwapXpositionPoint = SwapXpositionPoint;
                }
                else if (e.Property.Name.Equals("SwapYpositionPoint"))
                {                  
                    PlotChildControlViewModel.SwapYpositionPoint = SwapYpositionPoint;
                }
         }

        #endregion 

        private void userControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // when double-clicked, maximize this plot
            if ((e.ChangedButton == MouseButton.Left) &&
                 (IsSelected))
            {
                // Maximizes only on a left double-click of a plot that is already selected.
                PlotChildControlViewModel.Maximize(false);
            }
        }

        /// <summary>
        /// Borders the mouse left button down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void BorderMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender == warningIconCanvas)
            {
                // A click on the warning icon never counts toward maximizing the plot.
                e.Handled = true;
                return;
            }

            // when double-clicked, maximize this plot
            if (e.ClickCount > 1 && IsSelected && !PlotChildControlViewModel.PlotsParentControlVM.IsMultipleExperimentMode)
            {
                PlotChildControlViewModel.Maximize(false);
            }
        }

        /// <summary>
        /// Handles the Click event of the ChartMessageCloseButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ChartMessageCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the message row's space. The warning icon becomes the way to reopen the
            // message.
            this.chartMessageBorder.Visibility = System.Windows.Visibility.Hidden;
            this.warningIconCanvas.Visibility = System.Windows.Visibility.Visible;
            PublishPlotImageModifiedEvent();
        }

        /// <summary>
        /// Handles the TextChanged event of the ChartMessage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Data.DataTransferEventArgs"/> instance containing the event data.</param>
        private void ChartMessage_TextChanged(object sender, DataTransferEventArgs e)
        {
            // Once the user has dismissed the message (icon shown), a new non-empty text keeps it
            // dismissed. This handler runs on TargetUpdated, so only for bindings that raise that
            // notification.
            if (this.warningIconCanvas.Visibility == Visibility.Visible && !string.IsNullOrEmpty(this.chartMessageTextBlock.Text))
            {
                return;
            }

            // Empty text collapses the banner and frees its row, and also hides the icon. A later
            // message therefore opens as a banner again.
            this.warningIconCanvas.Visibility = System.Windows.Visibility.Hidden;
            this.chartMessageBorder.Visibility = string.IsNullOrEmpty(this.chartMessageTextBlock.Text) ?
                Visibility.Collapsed :Visibility.Visible;
        }

        /// <summary>
        /// Handles the MouseDown event of the WarningIcon control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void WarningIcon_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left double-click on the icon reopens the message.
            if (e.ClickCount != 2 || e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            this.warningIconCanvas.Visibility = System.Windows.Visibility.Hidden;
            this.chartMessageBorder.Visibility = System.Windows.Visibility.Visible;
            PublishPlotImageModifiedEvent();
            // Marked handled so route handlers that ignore handled events do not also act on this
            // double-click.
            e.Handled = true;
        }
    }
}
