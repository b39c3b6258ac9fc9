using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Agilent.AriaMx.CommonControls
{
    /// <summary>
    /// Shows a visual that runs on its own UI thread, so it stays live (e.g. a progress message)
    /// while the main UI thread is busy. Setting CreateContent builds the visual on a new thread
    /// through that function; setting it to null ends the thread and removes the visual.
    /// </summary>
    public class BackgroundVisualHost : FrameworkElement
    {
        /// <summary>
        /// Identifies the CreateContent dependency property.
        /// </summary>
        public static readonly DependencyProperty CreateContentProperty =
            DependencyProperty.Register("CreateContent", typeof(Func<Visual>), typeof(BackgroundVisualHost),
                new FrameworkPropertyMetadata(null, OnCreateContentChanged));

        private HostVisual m_hostVisual;
        private Dispatcher m_contentDispatcher;
        private Size m_contentSize;

        /// <summary>
        /// Gets or sets the function that builds the visual; it runs on the host's own thread.
        /// </summary>
        public Func<Visual> CreateContent
        {
            get { return (Func<Visual>)GetValue(CreateContentProperty); }
            set { SetValue(CreateContentProperty, value); }
        }

        /// <summary>
        /// Gets the number of visual children: the host visual, while there is content.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return m_hostVisual != null ? 1 : 0; }
        }

        /// <summary>
        /// Returns the host visual.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (m_hostVisual == null || index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return m_hostVisual;
        }

        /// <summary>
        /// Takes the size the content measured on its own thread.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return m_hostVisual != null ? m_contentSize : new Size(0, 0);
        }

        private static void OnCreateContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BackgroundVisualHost host = (BackgroundVisualHost)d;
            host.RemoveContent();
            Func<Visual> createContent = e.NewValue as Func<Visual>;
            if (createContent != null)
            {
                host.AddContent(createContent);
            }
        }

        private void AddContent(Func<Visual> createContent)
        {
            HostVisual hostVisual = new HostVisual();
            m_hostVisual = hostVisual;
            AddVisualChild(hostVisual);

            ManualResetEvent started = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                VisualTargetPresentationSource source = new VisualTargetPresentationSource(hostVisual);
                m_contentDispatcher = Dispatcher.CurrentDispatcher;
                started.Set();
                source.RootVisual = createContent();
                Size contentSize = source.DesiredSize;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (m_hostVisual == hostVisual)
                    {
                        m_contentSize = contentSize;
                        InvalidateMeasure();
                    }
                }));
                Dispatcher.Run();
                source.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            started.WaitOne();
        }

        private void RemoveContent()
        {
            if (m_hostVisual == null)
            {
                return;
            }
            m_contentDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            m_contentDispatcher = null;
            RemoveVisualChild(m_hostVisual);
            m_hostVisual = null;
            m_contentSize = new Size(0, 0);
            InvalidateMeasure();
        }
    }
}
