/*
 * A view model for one plot window inside a parent plot area. It holds the window's bounds, its
 * selection and visibility flags, which kind of plot it shows, and the commands bound to its
 * close, maximize and select buttons. The constructor that takes a Plots value turns on the one
 * IsShow flag matching that value, or none for other values. Setting Height, Top, Width or Left
 * recomputes TranslateY or TranslateX from PlotsParentControlVM, so the parent must be assigned
 * before any bounds change. Maximize saves the bounds and fills the parent, a second call restores
 * them clamped to the parent's size, and Close hides the window and raises StateChanged.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows.Input;
using Agilent.AriaMx.Configuration;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    ///  Plot Child ViewModel
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PlotsChildControlViewModel : NotificationObject
    {
        // View Binding Proeprties
        //
        private bool m_isSelected;
        private bool m_isSwapping;
        private bool m_isRightButtonDown;
        private bool m_isChanged;

        // Size and position
        //
        private double m_oldHeight = 300.0;
        /// <summary>
        /// Restore size used by the restore branch of Maximize. The 300 defaults apply only if
        /// IsMaximized was set to true directly, without Maximize having saved the real bounds
        /// first.
        /// </summary>
        private double m_oldWidth = 300.0;

        private double m_childHeight;
        private double m_childWidth;
        private double m_childTop;
        private double m_childLeft;
        
        // Changed when swapping plots position
        //
        private double m_swapXpositionPoint;
        /// <summary>
        /// Stored only: these swap coordinates raise no change notification, so bindings do not see
        /// updates to them.
        /// </summary>
        private double m_swapYpositionPoint;

        // Main control fields
        //
        private string m_title;
        /// <summary>
        /// Backs PlotType, which is not linked to the IsShow flags. The Plots constructor sets a
        /// flag but leaves this field at its default.
        /// </summary>
        private Plots m_tag;

        // Position before maximizing
        //
        private double m_oldTop;
        /// <summary>
        /// Restore position saved with m_oldHeight and m_oldWidth. Both start at 0 until Maximize
        /// saves the real values.
        /// </summary>
        private double m_oldLeft;

        // Window boolean states
        //
        private bool m_isMaximize;
        private bool m_isVisible;
        private bool m_isWindowControlsVisible;

        // Type of Plot in View 
        //
        private bool m_isShowAmpPlots;
        private bool m_isShowMeltDerivativeCurve;
        private bool m_isShowMeltDifferentPlots;
        private bool m_isShowStandardCurve;
        private bool m_isShowRelativeQuantityPlots;
        private bool m_isShowAlleleDeterminationPlots;
        private double m_translateX;
        private double m_translateY;

        // Message to be displayed
        //
        private string m_chartMessage;
        private Object m_content;
        private int m_index;
        /// <summary>
        /// Parent plot area whose Width and Height drive the translate values and the maximize
        /// bounds. It must be set before any bounds setter or Maximize runs, because those read it
        /// without a null check.
        /// </summary>
        private PlotsAreaViewModel m_plotsParentControlVM;
        
        // Minimum size of the plot
        //
        private Size m_minSize;

        //The following are Commands of plots 
        //
        private RelayCommand m_closeChildCmd;
        private RelayCommand m_maximizeChildCmd;
        private RelayCommand m_isSelectedCmd;
        /// <summary>
        /// The dialog bar on plots starts visible.
        /// </summary>
        private bool m_isShowDialogBarOnPlots = true;

        /// <summary>
        /// Raised only by Close, and always with the value true.
        /// </summary>
        public event EventHandler<EventArgs<Boolean>> StateChanged;

        // Default constructor
        public PlotsChildControlViewModel() { }

        // Main constructor
        public PlotsChildControlViewModel(Plots plot)
        {
            // Starting visible matters because Maximize returns at once for a hidden window.
            IsVisible = true;

            // Only the flag for the given plot kind is set. A value not listed here leaves every
            // IsShow flag false.
            switch (plot)
            {
                case Plots.AmpPlots:
                    IsShowAmpPlots = true;
                    break;
                case Plots.Melt_DerivativeCurve:
                    IsShowMeltDerivativeCurve = true;
                    break;
                case Plots.Melt_DifferencePlots:
                    IsShowMeltDifferentPlots = true;
                    break;
                case Plots.RelativeQuantity:
                    IsShowRelativeQuantityPlots = true;
                    break;
                case Plots.StandardCurve:
					IsShowStandardCurve = true;
					break;
                case Plots.AlleleDetermination:
                    IsShowAlleleDeterminationPlot = true;
                    break; 
                default:
                    break;
            }
        }

        // Plot Well
        //
        public int PlateIndex{ get; set; }
        public string TargetName { get; set; }
        // View Binding Proeprties
        //
        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // The equality check stops bindings from being notified when the value has not
                // changed.
                if (m_isSelected == value)
                    return;
                m_isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsSwapping
        {
            get { return m_isSwapping; }
            set
            {
                if (m_isSwapping == value)
                    return;
                m_isSwapping = value;
                RaisePropertyChanged("IsSwapping");
            }
        }

        public bool IsRightButtonDown
        {
            get
            {
                return m_isRightButtonDown;
            }
            set
            {
                if (m_isRightButtonDown == value)
                    return;
                m_isRightButtonDown = value;
                RaisePropertyChanged("IsRightButtonDown");
            }
        }

        public bool IsChanged
        {
            get { return m_isChanged; }
            set
            {
                if (m_isChanged == value)
                    return;
                m_isChanged = value;
                RaisePropertyChanged("IsChanged");
            }
        }

        // Size and position
        //
        public double Height
        {
            get { return m_childHeight; }
            set
            {
                if (m_childHeight != value)
                {
                    m_childHeight = value;
                    RaisePropertyChanged("Height");

                    // TranslateY comes from the parent height and the current Top, not from the
                    // new Height. For example, with a parent height of 400 and Top at 100,
                    // TranslateY becomes 300; with Top at 0 it becomes 400.
                    if (Top == 0.0)
                    {
                        TranslateY = PlotsParentControlVM.Height;
                    }
                    else
                    {
                        TranslateY = PlotsParentControlVM.Height - Top;
                    }
                }
            }
        }

        public double Width
        {
            get { return m_childWidth; }
            set
            {
                if (m_childWidth != value)
                {
                    m_childWidth = value;
                    RaisePropertyChanged("Width");

                    // TranslateX is measured from the parent's horizontal midpoint. For example,
                    // with a parent width of 800 and Left at 150, it becomes 400 − 150 = 250; with
                    // Left at 0 it becomes 400.
                    if (Left == 0.0)
                    {
                        TranslateX = PlotsParentControlVM.Width / 2;
                    }
                    else
                    {
                        TranslateX = (PlotsParentControlVM.Width / 2.0) - Left;
                    }
                }
            }
        }

        public double Top
        {
            get
            {
                return m_childTop;
            }
            set
            {
                if (m_childTop != value)
                {
                    m_childTop = value;
                    RaisePropertyChanged("Top");

                    // Top already holds the new value at this point, so the same parent-height
                    // rule as in Height applies to the new position.
                    if (Top == 0.0)
                    {
                        TranslateY = PlotsParentControlVM.Height;
                    }
                    else
                    {
                        TranslateY = PlotsParentControlVM.Height - Top;
                    }
                }
            }
        }

        public double Left
        {
            get
            {
                return m_childLeft;
            }
            set
            {
                if (m_childLeft != value)
                {
                    m_childLeft = value;
                    RaisePropertyChanged("Left");
                    // Uses the same midpoint rule as Width, applied to the newly stored Left.
                    if (Left == 0.0)
                    {
                        TranslateX = PlotsParentControlVM.Width / 2;
                    }
                    else
                    {
                        TranslateX = (PlotsParentControlVM.Width / 2.0) - Left;
                    }
                }
            }
        }

        // Changed when swapping plots position
        //
        public double SwapXpositionPoint
        {
            get { return m_swapXpositionPoint; }
            set
            {
                // Updates the field silently; unlike most setters here, no PropertyChanged is
                // raised.
                if (m_swapXpositionPoint != value)
                {
                    m_swapXpositionPoint = value;
                }
            }
        }

        public double SwapYpositionPoint
        {
            get { return m_swapYpositionPoint; }
            set
            {
                if (m_swapYpositionPoint != value)
                {
                    m_swapYpositionPoint = value;
                }
            }
        }

        //Specifies the title of a plot  
        //
            public string Title
            {
            get
            {
                return m_title;
            }
            set
            {
             // An equal value still raises PropertyChanged, so bindings refresh even when the same
             // title is assigned again.
             if (m_title == value)
               {
                 RaisePropertyChanged(() => Title);
                 return;
               }

                m_title = value;
                RaisePropertyChanged(() => Title);    
            }
        }


        // Specifies the type of plot
        //
        public Plots PlotType
        {
            get { return m_tag; }
            set
            {
                // Changing PlotType does not change which IsShow flag is on; the two are kept
                // separately.
                if (m_tag == value)
                    return;
                m_tag = value;
                RaisePropertyChanged(() => PlotType);
            }
        }


        // Specifies the analysis mode
        //
        public AnalysisMode AnalysisMode { get; set; }

        public Boolean IsMaximized
        {
          get { return m_isMaximize; }
          // There is no equality check, so every assignment notifies. Setting this directly does
          // not move or resize the window or save restore bounds.
          set { m_isMaximize = value;
                RaisePropertyChanged("IsMaximized");
              }
        }

        // Minimum plot size
        //
        public Size MinSize
        {
            get { return m_minSize; }
            // A System.Drawing.Size holding integer dimensions, stored without any change
            // notification.
            set { m_minSize = value;  } 
        }


        public Object Content
        {
            get
            {
                return m_content;
            }
            set
            {
                // Every assignment notifies, even when the same object is assigned again.
                m_content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public int Index
        {
            get { return m_index; }
            set
            {
                m_index = value;
                RaisePropertyChanged("Index");
            }
        }

        public bool IsWindowControlsVisible
        {
            get { return m_isWindowControlsVisible; }
            set
            {
                if (m_isWindowControlsVisible != value)
                {
                    m_isWindowControlsVisible = value;
                    RaisePropertyChanged("IsWindowControlsVisible");
                }
            }
        }

        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (m_isVisible != value)
                {
                    m_isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        //  Plots Child Window Commands
        //
        public ICommand CloseChild
        {
            get
            {
                // The command is created on the first read and the same instance is returned
                // afterwards.
                if (m_closeChildCmd == null)
                {
                    m_closeChildCmd = new RelayCommand((param) =>
                    {
                        Close();
                    });
                }

                return m_closeChildCmd;
            }
        }

        public ICommand MaximizeChild
        {
            get
            {
                if (m_maximizeChildCmd == null)
                {
                    m_maximizeChildCmd = new RelayCommand((param) =>
                    {
                        // Passing false makes the button a toggle: it maximizes when restored and
                        // restores when maximized.
                        Maximize(false);
                    });
                }
                return m_maximizeChildCmd;
            }
        }
        
        public ICommand IsSelectedCmd
        {
            get
            {
                if (m_isSelectedCmd == null)
                {
                    m_isSelectedCmd = new RelayCommand((param) =>
                    {
                        IsSelected = true;
                    });
                }
                // Each read of this command property also raises PropertyChanged for IsSelected,
                // whether or not the selection changed.
                RaisePropertyChanged(() => IsSelected);
                return m_isSelectedCmd;
            }
        }


        // Type of Plot in View 
        //
        public bool IsShowAmpPlots
        {
            get { return m_isShowAmpPlots; }
            set
            {
                if (m_isShowAmpPlots == value)
                    return;
                m_isShowAmpPlots = value;
                RaisePropertyChanged(() => IsShowAmpPlots);
            }
        }

        public bool IsShowMeltDerivativeCurve
        {
            get { return m_isShowMeltDerivativeCurve; }
            set
            {
                if (m_isShowMeltDerivativeCurve == value)
                    return;
                m_isShowMeltDerivativeCurve = value;
                RaisePropertyChanged(() => IsShowMeltDerivativeCurve);
            }
        }

        public bool IsShowMeltDifferentPlots
        {
          get { return m_isShowMeltDifferentPlots;}
          set
          {
              if (m_isShowMeltDifferentPlots == value)
                    return;
              m_isShowMeltDifferentPlots = value;
              RaisePropertyChanged(() => IsShowMeltDifferentPlots);
          }

        }

        public bool IsShowStandardCurve
        {
            get { return m_isShowStandardCurve; }
            set
            {
                if (m_isShowStandardCurve == value)
                    return;
                m_isShowStandardCurve = value;
                RaisePropertyChanged(() => IsShowStandardCurve);
            }
        }

        public bool IsShowRelativeQuantityPlots
        {
            get { return m_isShowRelativeQuantityPlots; }
            set
            {
                if (m_isShowRelativeQuantityPlots == value)
                    return;
                m_isShowRelativeQuantityPlots = value;
                RaisePropertyChanged(() => IsShowRelativeQuantityPlots);
            }
        }

        public bool IsShowAlleleDeterminationPlot
        {
            get { return m_isShowAlleleDeterminationPlots; }
            set
            {
                if (m_isShowAlleleDeterminationPlots == value)
                    return;
                m_isShowAlleleDeterminationPlots = value;
                RaisePropertyChanged(() => IsShowAlleleDeterminationPlot);
            }
        }

        public PlotsAreaViewModel PlotsParentControlVM
        {
            get { return m_plotsParentControlVM; }
            // Assigned without notification or validation, and read directly by the bounds setters
            // and by Maximize.
            set { m_plotsParentControlVM = value;  }
        }

        /// <summary>
        /// Filled by container composition. It stays null on an instance created with new that is
        /// never composed.
        /// </summary>
        [Import]
        public IPowerPoint PowerPointService
        {
            get;
            set;
        }

       
        // Range settings
        //

        public double TranslateX
        {
            get { return m_translateX; }
            set
            {
                if (m_translateX == value)
                    return;
                m_translateX = value;
                RaisePropertyChanged("TranslateX");
            }
        }

        public double TranslateY
        {
            get { return m_translateY; }
            set
            {
                if (m_translateY == value)
                    return;
                m_translateY = value;
                RaisePropertyChanged("TranslateY");
            }
        }

        public string ChartMessage
        {
            get { return m_chartMessage; }
            set
            {
                if (m_chartMessage == value)
                {
                    return;
                }
                m_chartMessage = value;
                RaisePropertyChanged(() => ChartMessage);
            }
        }

        public bool IsShowDialogBarOnPlots
        {
            get { return m_isShowDialogBarOnPlots; }
            set
            {
                // Every assignment notifies, even when the value is unchanged.
                m_isShowDialogBarOnPlots = value;
                RaisePropertyChanged("IsShowDialogBarOnPlots");
            }
        }

        // Functions
        //

        // Descr:  Close the child Window
        //

        public void Close()
        {
            // Close only hides the window. IsMaximized, the bounds and the saved restore values
            // stay as they are, so a later Maximize call behaves as it would before the close.
            IsVisible = false;

            if (StateChanged != null)
            {
                StateChanged(this, new EventArgs<Boolean>(true));
            }
        }

        // Descr:  Maximize/restore the child Window
        //
        public void Maximize(Boolean windowSizeChanged)
        {
            // Calls on a hidden window are ignored, including restores.
            if (!IsVisible)
                return;

            // Maximizes when not maximized, or when already maximized and windowSizeChanged is
            // true; in that case the bounds saved before the first maximize are kept as the
            // restore bounds.
            if (!IsMaximized || (IsMaximized && windowSizeChanged))
            {
                // Bounds are saved only on the first maximize. This way, re-maximizing after the
                // parent resizes does not overwrite the restore bounds with the maximized ones.
                if (!IsMaximized)
                {
                    m_oldHeight = Height;
                    m_oldWidth = Width;
                    m_oldTop = Top;
                    m_oldLeft = Left;
                }
                // Each of these setters recomputes TranslateX or TranslateY from the parent. After
                // this block, with Top and Left at 0, TranslateY equals the parent height and
                // TranslateX equals half the parent width.
                Top = 0;
                Left = 0;
                Width = PlotsParentControlVM.Width;
                Height = PlotsParentControlVM.Height;
                IsMaximized = true;
             }
            else
            {
                
                // The saved width is clamped to the parent's current width, and the clamped value
                // replaces the saved one. For example, a saved width of 900 in a 600-wide parent
                // restores to 600, and later restores also use 600.
                if (m_oldWidth > m_plotsParentControlVM.Width)
                {
                    m_oldWidth = m_plotsParentControlVM.Width;
                }

                Width = m_oldWidth;

                // The saved height is clamped to the current parent height in the same way, before
                // it is used to place Top.
                if (m_oldHeight > m_plotsParentControlVM.Height)
                {
                    m_oldHeight = m_plotsParentControlVM.Height;
                }

                Height = m_oldHeight;
                // The saved Top is kept if the restored height still fits below it. Otherwise the
                // window is pinned to the parent's bottom edge. For example, with a parent height
                // of 400, a height of 300 and a saved Top of 150, 400 − 150 − 300 = −50, so Top
                // becomes 400 − 300 = 100.
                if ((m_plotsParentControlVM.Height - m_oldTop) - Height >= 0.0)
                {
                    Top = m_oldTop;
                }
                else if (m_oldTop > m_plotsParentControlVM.Height || (m_oldTop + Height) > m_plotsParentControlVM.Height)
                {
                    Top = (m_plotsParentControlVM.Height - Height);
                }
                // Left follows the same rule against the parent width. For example, with a parent
                // width of 600, a width of 500 and a saved Left of 200, 600 − 200 − 500 = −100, so
                // Left becomes 600 − 500 = 100.
                if ((m_plotsParentControlVM.Width - m_oldLeft) - Width >= 0.0)
                {
                    Left = m_oldLeft;
                }
                else if (m_oldLeft > m_plotsParentControlVM.Width || (m_oldLeft + Width) > m_plotsParentControlVM.Width)
                {
                    Left = (m_plotsParentControlVM.Width - Width);
                }
                // The flag is cleared only after the bounds are restored, so the next call takes
                // the maximize branch and saves fresh bounds.
                IsMaximized = false;
            }
        }
    }
}
