/*
 * Shows a modal result window with a message and a data grid of items. Its two dependency
 * properties push their values straight into named XAML controls through change callbacks. Once
 * the window handle exists, a hook on its message loop watches for non-client activation and plays
 * a blink storyboard on a border for about 1.1 seconds; a flag stops flashes from overlapping. A
 * context-menu item copies every grid cell to the clipboard. Dragging the window body moves the
 * window, and a button or CancelCommand closes it.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Archiving {

    [PartCreationPolicy( CreationPolicy.NonShared )]
    [Export]
    public partial class ArchivalResultDialog : Window
    {

        /// <summary>
        /// Reuses ItemsControl's ItemsSource property through AddOwner instead of registering a new
        /// one. The callback forwards each new value to dataGrid.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(typeof(ArchivalResultDialog),new PropertyMetadata(ItemsSourceChangePropertyCallback));
        /// <summary>
        /// Has no default value, so Message is null until it is set. The callback copies each new
        /// value into messagetextBlock.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ArchivalResultDialog), new PropertyMetadata(MessageChangePropertyCallback));

        private const int WM_NCACTIVATE = 0x0086;

        /// <summary>
        /// True from the start of a flash until the dispatcher callback clears it about 1100 ms
        /// later. WndProc checks it so that a second activation during a flash does not start
        /// another thread and storyboard.
        /// </summary>
        bool m_isFlashing;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        static void ItemsSourceChangePropertyCallback(DependencyObject obj, DependencyPropertyChangedEventArgs eventargs)
        {
            ArchivalResultDialog alertDialog = obj as ArchivalResultDialog;
            if (alertDialog != null)
            {
                // Hands the grid the same collection reference. The callback runs only when the
                // value changes, so assigning the same list again does not refresh the grid.
                alertDialog.dataGrid.ItemsSource = alertDialog.ItemsSource;
            }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        static void MessageChangePropertyCallback(DependencyObject obj, DependencyPropertyChangedEventArgs eventargs)
        {
            ArchivalResultDialog alertDialog = obj as ArchivalResultDialog;
            if (alertDialog != null)
            {
                alertDialog.messagetextBlock.Text = alertDialog.Message;
            }
        }

        /// <summary>
        /// Plain CLR property with no callback, so setting it updates no control from this code.
        /// </summary>
        public MessageBoxCustomIcon MessageIcon { get; set; }

        public ICommand EscapeKeyCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        #region Constructors
        public ArchivalResultDialog()
        {
            InitializeComponent();
            // The hook is added in SourceInitialized because the HwndSource does not exist until
            // the window handle has been created.
            SourceInitialized += (s, e) =>
            {

                HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                source.AddHook(WndProc);
            };


            // Does the same thing as Button_Click. It closes the window, so ShowDialog returns in
            // the caller.
            CancelCommand = new RelayCommand((n) =>
            {
                Close();
            });
        }

        #endregion SearchDialog

        #region WndProc

        /// <summary>
        /// Always returns IntPtr.Zero and never sets handled, so Windows still processes every
        /// message normally, including the one that triggered the flash.
        /// </summary>
        private IntPtr WndProc( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
        {
            if ( msg == WM_NCACTIVATE )
            {
                // A wParam of 1 means the non-client area is drawn as active. The flash starts
                // only when the window is also IsActive and no flash is already running.
                if ( wParam.ToInt32() == 1 && IsActive && m_isFlashing == false )
                {
                    m_isFlashing = true;
                    StartFlashingAnimation();
                    // The wait runs on a separate thread so the UI thread is not blocked.
                    // BeginInvoke brings the reset back to the dispatcher thread, which owns the
                    // flag and the storyboard.
                    new System.Threading.Thread( () =>
                    {
                        System.Threading.Thread.Sleep( 1100 );
                        this.Dispatcher.BeginInvoke( new Action( () =>
                        {
                            m_isFlashing = false;
                            StopFlashingAnimation();
                        } ) );
                    } ).Start();
                }
            }
            return IntPtr.Zero;
        }
        #endregion
        #region Event Handlers

        private void Button_Click( object sender, RoutedEventArgs e )
        {
            Close();
        }
        private void StartFlashingAnimation()
        {
            Storyboard storyboard = (Storyboard)FindResource( "BlinkStoryboard" );
            Storyboard.SetTarget( storyboard, this.dropShadowEffectBorder );
            storyboard.Begin();
        }
        private void StopFlashingAnimation()
        {
            // Looks up the same storyboard resource and sets the same border as target, so Stop
            // acts on the animation that Begin started.
            Storyboard storyboard = (Storyboard)FindResource( "BlinkStoryboard" );
            Storyboard.SetTarget( storyboard, this.dropShadowEffectBorder );
            storyboard.Stop();
        }

        private void Window_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            this.DragMove();
        }

        private void MenuItem_Click( object sender, RoutedEventArgs e )
        {

            // The grid's Copy command copies only the current selection, so the selection is
            // widened to all cells and then cleared. Any selection the user had before is lost.
            dataGrid.SelectAllCells();
            ApplicationCommands.Copy.Execute( null, dataGrid );
            dataGrid.UnselectAllCells();
        }
        #endregion
    }
}
