/*
 * Lets the user drag the minimap border around the plate setup view while keeping it inside bounds
 * taken from the main window and GridPlate. MouseDown records the pointer, the current tt offset
 * and the border's position with that offset removed, then captures the mouse; MouseMove clamps
 * each new offset, and MouseUp releases capture. Through the ViewModel setter the view model gets
 * delegates to re-clamp or reset the minimap, and a matching UnsubscribeEventAggregatorEvents
 * message detaches them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Interaction logic for PlateSetupView
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ViewExport(RegionName = "PlateSetupRegion")]
    public partial class PlateSetupView
    {
        /// <summary>
        /// Pointer position relative to this view when the drag began; MouseMove measures the
        /// displacement from it.
        /// </summary>
        Point m_start;
        Vector m_startOffset;
        /// <summary>
        /// Border's top-left in the main window minus tt, so the limits below are stated in window
        /// coordinates.
        /// </summary>
        Point m_Startxy;
        double m_actualWidth;
        /// <summary>
        /// Set only by CheckMinimapPositions; MouseDown refreshes the width alone, so a drag uses
        /// the height from the last check, which is zero before any check.
        /// </summary>
        double m_actualHeight;

        private IEventAggregator m_eventAggregator;

        private SubscriptionToken m_unsubscribeAggregateEventsToken;

        public PlateSetupView()
        {
            InitializeComponent();
        }

        [Import]
        public IEventAggregator EventAggregator
        {
            set
            {
                m_eventAggregator = value;
                // Filtered to messages whose payload equals the view model's Key and run on the UI
                // thread. The handler clears the delegates set in the ViewModel setter, then
                // unsubscribes itself so it runs once.
                m_unsubscribeAggregateEventsToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe(n =>
                {
                    if (ViewModel != null)
                    {
                        ViewModel.CheckMinimapPositionsAction = null;
                        ViewModel.MinimapDefaultPositionsAction = null;
                    }
                    m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeAggregateEventsToken);
                    m_unsubscribeAggregateEventsToken = null;
                }
                    , ThreadOption.UIThread
                    , true
                    , n => n == ViewModel.Key
                );
            }
        }

        [Import]
        public PlateSetupViewModel ViewModel
        {
            private get
            {
                return DataContext as PlateSetupViewModel;
            }

            set
            {
                DataContext = value;
                value.CheckMinimapPositionsAction = CheckMinimapPositions;
                value.MinimapDefaultPositionsAction = MinimapDefaultPosition;
            }
        }

        private void Minimap_Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (Minimap_Border.IsMouseCaptured)
            {
                // Clamps X to [-m_Startxy.X, m_actualWidth - m_Startxy.X - 191.7] and Y to [48 -
                // m_Startxy.Y, m_actualHeight - m_Startxy.Y - 110]. Example: with m_Startxy.X 300,
                // width 1000 and starting offset 0, a 600 drag right exceeds 508.3, so tt.X
                // becomes 508.3.
                Vector offset = Point.Subtract(e.GetPosition(this), m_start);
                //Set it inboundary or not to show
                if (m_startOffset.X + offset.X < (-m_Startxy.X))
                {
                    tt.X = -m_Startxy.X;
                }
                else if (m_startOffset.X + offset.X > (m_actualWidth - m_Startxy.X - 200 + 8.3))
                {
                    tt.X = m_actualWidth - m_Startxy.X - 200 + 8.3;
                }
                else
                {
                    tt.X = m_startOffset.X + offset.X;
                }

                if (m_startOffset.Y + offset.Y < (-m_Startxy.Y + 48))
                {
                    tt.Y = -m_Startxy.Y + 48;
                }
                else if (m_startOffset.Y + offset.Y > (m_actualHeight - m_Startxy.Y - 110))
                {
                    tt.Y = m_actualHeight - m_Startxy.Y - 110;
                }
                else
                {
                    tt.Y = m_startOffset.Y + offset.Y;
                }
            }
        }

        private void Minimap_Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_actualWidth = Application.Current.MainWindow.ActualWidth; ;
            // Subtracting tt from the transformed origin gives the border's position without its
            // current offset, the base the MouseMove limits are measured from.
            Point widgetLocation = Minimap_Border.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
            widgetLocation.X = widgetLocation.X - tt.X;
            widgetLocation.Y = widgetLocation.Y - tt.Y;
            m_Startxy.X = widgetLocation.X;
            m_Startxy.Y = widgetLocation.Y;
            m_startOffset = new Vector(tt.X, tt.Y);
            m_start = e.GetPosition(this);
            // Capture keeps MouseMove firing when the pointer leaves the border, and it is the
            // flag MouseMove checks.
            Minimap_Border.CaptureMouse();
        }

        private void Minimap_Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Dropping capture stops MouseMove from moving the border.
            Minimap_Border.ReleaseMouseCapture();

        }
        private void CheckMinimapPositions()
        {
            m_actualHeight = GridPlate.ActualHeight;
            m_actualWidth = Application.Current.MainWindow.ActualWidth;
            Point widgetLocation = Minimap_Border.TransformToAncestor(Application.Current.MainWindow).Transform(new Point(0, 0));
            widgetLocation.X = widgetLocation.X - tt.X;
            widgetLocation.Y = widgetLocation.Y - tt.Y;
            m_Startxy.X = widgetLocation.X;
            m_Startxy.Y = widgetLocation.Y;
            m_startOffset = new Vector(tt.X, tt.Y);
            // These are the same limits as MouseMove, applied to the current offset with no
            // pointer displacement. A minimap lying outside the current width or GridPlate height
            // is pulled back to the nearest edge.
            if (m_startOffset.X < (-m_Startxy.X))
            {
                tt.X = -m_Startxy.X;
            }
            else if (m_startOffset.X > (m_actualWidth - m_Startxy.X - 200 + 8.3))
            {
                tt.X = m_actualWidth - m_Startxy.X - 200 + 8.3;
            }
            else
            {
                tt.X = m_startOffset.X;
            }
            if (m_startOffset.Y < (-m_Startxy.Y + 48))
            {
                tt.Y = 48 - m_Startxy.Y;
            }
            else if (m_startOffset.Y > (m_actualHeight - m_Startxy.Y - 110))
            {
                tt.Y = m_actualHeight - m_Startxy.Y - 110;
            }
            else
            {
                tt.Y = m_startOffset.Y;
            }
        }

        private void MinimapDefaultPosition()
        {
            // Example: with PlateGridConfigurationPanel 250 wide, tt.X becomes -245 and tt.Y
            // becomes 1.
            tt.X = 5 - PlateGridConfigurationPanel.ActualWidth;
            tt.Y = 1;
        }
    }
}
