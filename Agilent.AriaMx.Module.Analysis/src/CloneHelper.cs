/*
 * Builds off-screen copies of chart parts and renders them to bitmaps. CloneLegend makes a new
 * ItemsControl over the same items as an existing legend, using templates parsed from inline XAML
 * and a size cap taken from the source legend or from the chart. CreateBitmapSourceFromVisual is
 * the shared renderer. The two GetMessageBorderBitmapSource overloads capture a chart message
 * either from the live tagged border or from a newly styled Border holding the given text.
 * GetChartWithMessageClone renders the message text, then GetConsolidatedChartAndChartMessage
 * stacks that bitmap above a bitmap of the chart in a two-row Grid; elements built here are
 * measured and arranged by hand because they are not in a displayed visual tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Agilent.AriaMx.Infrastructure;


namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Stateless: every member is static and works only on the elements passed in.
    /// </summary>
    internal class CloneHelper
    {
        /// <summary>
        /// Returns a styled, laid-out copy of a legend. When keepLegendDockAsTop is set, the copy
        /// gets the top-docked wrapping layout and the chart width as its width cap; otherwise the
        /// source legend's dock side, items panel and current actual size decide these.
        /// </summary>
        public static ItemsControl CloneLegend(ItemsControl itemsControlToClone, bool keepLegendDockAsTop, Size chartRenderSize)
        {
            // Shell for top and bottom legends: it scrolls vertically only, so a wrapping panel
            // inside is limited in width and grows downward.
            string topBorderXaml = @"<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
                        <Border BorderThickness=""1"" BorderBrush=""Gray"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" >
                            <ScrollViewer HorizontalScrollBarVisibility=""Disabled"" VerticalScrollBarVisibility=""Auto"">
                                <ItemsPresenter SnapsToDevicePixels=""True""/>
                            </ScrollViewer>
                        </Border>
                    </ControlTemplate>";

            // Shell for left and right legends: it scrolls horizontally only, the transpose of the
            // top template.
            string sideBorderXaml = @"<ControlTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
                        <Border BorderThickness=""1"" BorderBrush=""Gray"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" >
                            <ScrollViewer HorizontalScrollBarVisibility=""Auto"" VerticalScrollBarVisibility=""Disabled"">
                                <ItemsPresenter SnapsToDevicePixels=""True""/>
                            </ScrollViewer>
                        </Border>
                    </ControlTemplate>";

            // Item template: a 10x10 swatch bound to DataSeriesColor and a trimmed Label, so items
            // need those two properties. SharedSizeGroup col1 and col2 line the columns up across
            // all items because the clone is made a shared-size scope below.
            string templateXaml = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:inf=""clr-namespace:Agilent.AriaMx.Infrastructure;assembly=Agilent.AriaMx.Infrastructure"">
                        <Grid  Margin=""2,2,5,2"" >
                            <Grid.ColumnDefinitions>
                                <ColumnDefinition SharedSizeGroup=""col1""/>
                                <ColumnDefinition SharedSizeGroup=""col2""/>
                            </Grid.ColumnDefinitions>
                            <Border  Background=""{Binding DataSeriesColor, Converter={StaticResource ColorToBrushConverter}}""
                                                         BorderBrush=""Gray"" BorderThickness=""1"" CornerRadius=""3""
                                                        Height=""10"" Width=""10"" 
                                                     Margin=""0,0,3,0""/>
                            <TextBlock Grid.Column=""1"" Text=""{Binding Label}"" FontSize=""10"" 
                                                   TextTrimming=""CharacterEllipsis""/>
                        </Grid>
                    </DataTemplate>";

            // Horizontal WrapPanel, used only when the legend is forced to the top, so entries
            // flow into rows under the width cap.
            string templateItemsPanelXaml = @"<ItemsPanelTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"">
                            <WrapPanel IsItemsHost=""True"" Orientation=""Horizontal"" />
                        </ItemsPanelTemplate>";

            // Parsed again on each call, so every clone gets its own template objects.
            var topBorderControlTemplate = XamlReader.Parse(topBorderXaml) as ControlTemplate;
            var sideBorderControlTemplate = XamlReader.Parse(sideBorderXaml) as ControlTemplate;

            var itemDataTemplate = XamlReader.Parse(templateXaml) as DataTemplate;
            var itemTemplatePanel = XamlReader.Parse(templateItemsPanelXaml) as ItemsPanelTemplate;

            ItemsControl copyControl = new ItemsControl();

            // Dock attached to the source legend; DockPanel.GetDock gives Left when none was set.
            Dock legendDock = DockPanel.GetDock(itemsControlToClone);
            if (keepLegendDockAsTop)
            {
                legendDock = Dock.Top;
            }
            // "LegendClone" need to match XAML name in  MultiChartView.xaml
            copyControl.Name = "LegendClone";
            copyControl.FontSize = itemsControlToClone.FontSize;
            Grid.SetIsSharedSizeScope(copyControl, true);

            if (keepLegendDockAsTop)
            {
                copyControl.ItemsPanel = itemTemplatePanel;
            }
            else
            {
                copyControl.ItemsPanel = itemsControlToClone.ItemsPanel;
            }

            // Every Dock value has a case, so a template is always assigned.
            switch (legendDock)
            {
                case Dock.Top:
                case Dock.Bottom:
                    copyControl.Template = topBorderControlTemplate;
                    break;
                case Dock.Left:
                case Dock.Right:
                    copyControl.Template = sideBorderControlTemplate;
                    break;
            }

            copyControl.ItemTemplate = itemDataTemplate;
            copyControl.VerticalAlignment = VerticalAlignment.Center;
            copyControl.HorizontalAlignment = HorizontalAlignment.Center;
            copyControl.Background = itemsControlToClone.Background;
            // Shares the source legend's collection rather than copying it.
            copyControl.ItemsSource = itemsControlToClone.ItemsSource;
            // Both caps are cleared here and then set on one axis only below, so the other axis
            // stays unbounded.
            copyControl.MaxWidth = double.PositiveInfinity;
            copyControl.MaxHeight = double.PositiveInfinity;

            if (!keepLegendDockAsTop)
            {
                switch (DockPanel.GetDock(itemsControlToClone))
                {
                    case Dock.Top:
                    case Dock.Bottom:
                        // For example, a bottom legend 640 wide gives a clone that wraps or
                        // scrolls within 640. These are ActualWidth and ActualHeight, so a source
                        // legend that has never been laid out gives 0.
                        copyControl.MaxWidth = itemsControlToClone.ActualWidth;
                        break;
                    case Dock.Left:
                    case Dock.Right:
                        copyControl.MaxHeight = itemsControlToClone.ActualHeight;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // The forced-top clone is capped at the chart's rendered width instead, for
                // example 800 for an 800x500 chart, leaving its height free.
                copyControl.MaxWidth = chartRenderSize.Width;
            }

            //It is copy from ConsolidatedLegendClone.
            //Somehow without this code, the legend cannot be shown correctly
            Grid chartOnlyGrid = new Grid();
            // Hosting the clone in a Grid and running Measure, Arrange and UpdateLayout gives it
            // real sizes before any caller uses it. The clone remains this Grid's child, so it has
            // to be removed from Children before it can be added to another panel.
            chartOnlyGrid.Children.Add(copyControl);
            chartOnlyGrid.Measure(new Size(double.MaxValue, double.MaxValue));
            chartOnlyGrid.Arrange(new Rect(chartOnlyGrid.DesiredSize));
            chartOnlyGrid.UpdateLayout();

            return copyControl;
        }

        /// <summary>
        /// Creates a <see cref="BitmapSource"/> from a <see cref="Visual"/> rendition of the supplied <paramref name="visual"/>.
        /// </summary>
        /// <param name="visual">The visual control for which you want the bitmap representation.</param>
        /// <param name="scaleFactor">Scale Factor</param>
        /// <returns>A <see cref="BitmapSource"/> representation of the <paramref name="visual"/>.</returns>
        public static BitmapSource CreateBitmapSourceFromVisual(Visual visual, int scaleFactor = 1)
        {
            // A scale of 1 keeps the 96 DPI pixel grid; larger values multiply the pixel count and
            // the DPI together.
            if (scaleFactor < 1)
            {
                throw new ArgumentException("Scale Factor should be greater than or equal to 1.");
            }
            // Bounds of everything the visual and its descendants draw, in the visual's own
            // coordinates.
            Rect controlBounds = VisualTreeHelper.GetDescendantBounds(visual);
            // Rounded up to whole pixels with a floor of 1, since RenderTargetBitmap needs
            // positive sizes; for example, bounds of 120.3 x 40 give 121 x 40.
            int pixelWidth = System.Math.Max(System.Math.Min((int)System.Math.Ceiling(controlBounds.Width), int.MaxValue), 1);
            int pixelHeight = System.Math.Max(System.Math.Min((int)System.Math.Ceiling(controlBounds.Height), int.MaxValue), 1);

            // Multiplying both size and DPI by scaleFactor keeps the same device-independent size
            // with more detail: with 4, the 121 x 40 example becomes a 484 x 160 bitmap at 384
            // DPI.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(pixelWidth * scaleFactor, pixelHeight * scaleFactor, 96 * scaleFactor, 96 * scaleFactor, PixelFormats.Pbgra32);
            DrawingVisual artificialVisual = new DrawingVisual();
            using (DrawingContext context = artificialVisual.RenderOpen())
            {
                // Painting through a VisualBrush into a rectangle at the origin draws the content
                // from the bitmap's top-left corner, wherever the visual sits in its parent.
                context.DrawRectangle(new VisualBrush(visual), null, new Rect(new Point(), controlBounds.Size));
            }
            bitmap.Render(artificialVisual);
            return bitmap;
        }

        /// <summary>
        /// Gets the <see cref="BitmapSource"/> of the Message border from the chart
        /// Note: Look into ColoredAreaChartView.xaml for the tag values
        /// Directly accessing the chartMessageBorder does not capture the correct border
        /// </summary>
        /// <param name="chartView">The chart view to get the message from</param>
        /// <returns>The bitmap of the chartMessageBorder. Null if the chart message bound is not found.</returns>
        public static BitmapSource GetMessageBorderBitmapSource(FrameworkElement chartView)
        {
            // Captures the message currently shown in the live chart area. Returns null when the
            // enclosing PlotsChildControl or either tagged element is not found, or when the
            // border is not Visible.
            FrameworkElement chartMessageBorder = null;
            FrameworkElement chartParentContainer = null;
            FrameworkElement chartMessageBoundButton = null;
            chartParentContainer = TreeHelper.FindParent<PlotsChildControl>(chartView);

            if (chartParentContainer != null)
            {
                chartMessageBorder = TreeHelper.FindVisualDescendantByTag(chartParentContainer, "ChartMessageBorder") as FrameworkElement;
                chartMessageBoundButton = TreeHelper.FindVisualDescendantByTag(chartParentContainer, "ChartMessageCloseButton") as FrameworkElement;
            }
            BitmapSource chartMessageBitmapSource = null;
            if (chartMessageBorder != null && chartMessageBoundButton != null)
            {
                if (chartMessageBorder.Visibility != Visibility.Visible)
                {
                    return null;
                }
                // Hidden rather than Collapsed keeps the button's space, so the border's size does
                // not change for the capture. The button is set back to Visible afterward,
                // whatever its state was before.
                chartMessageBoundButton.Visibility = Visibility.Hidden;
                // Scale 4 is used here and by the other captures in this class.
                chartMessageBitmapSource = CreateBitmapSourceFromVisual(chartMessageBorder, 4);
                chartMessageBoundButton.Visibility = Visibility.Visible;
            }
            return chartMessageBitmapSource;
        }

        /// <summary>
        /// Gets the <see cref="BitmapSource"/> representation of the selected message
        /// </summary>
        /// <param name="chartView">The current chart view</param>
        /// <param name="message">The selected message</param>
        /// <returns>A <see cref="BitmapSource"/> that represents the selected message</returns>
        public static BitmapSource GetMessageBorderBitmapSource(FrameworkElement chartView, string message)
        {
            // TryFindResource yields null when a style is absent, leaving the Border and TextBlock
            // with default styling instead of throwing.
            Style borderStyle = Application.Current.TryFindResource("ChartMessageBorderStyle") as Style;
            Style messageTextStyle = Application.Current.TryFindResource("ChartMessageTextBlockStyle") as Style;

            Grid grid = new Grid();
            Border displayedMessageBorder = new Border { Style = borderStyle };
            TextBlock messageText = new TextBlock { Text = message, Style = messageTextStyle };
            grid.Children.Add(displayedMessageBorder);
            displayedMessageBorder.Child = messageText;
            // Matching the chart's actual width makes the message image as wide as the chart it
            // will sit above.
            grid.Width = chartView.ActualWidth;
            // The grid is in no visual tree, so layout is run by hand; this way the bounds read by
            // CreateBitmapSourceFromVisual come from a completed layout of the text.
            grid.Measure(new Size(double.MaxValue, double.MaxValue));
            grid.Arrange(new Rect(grid.DesiredSize));
            grid.UpdateLayout();

            BitmapSource chartMessageBitmapSource = null;
            chartMessageBitmapSource = CreateBitmapSourceFromVisual(grid, 4);
            return chartMessageBitmapSource;
        }
        /// <summary>
        /// Gets the <see cref="FrameworkElement"/> that consolidates both the chart and message into a consolidated chart that includes a message
        /// </summary>
        /// <param name="chart">The chart display</param>
        /// <param name="messageSource">The bitmap source of the message</param>
        /// <returns>A FrameworkElement that consolidates both the chart and message into a consolidated chart that includes a message</returns>
        public static FrameworkElement GetConsolidatedChartAndChartMessage(FrameworkElement chart, BitmapSource messageSource)
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            // The chart is captured at scale 4 like the message, so both images share one scale.
            BitmapSource chartBitmapSource = CreateBitmapSourceFromVisual(chart, 4);
            Image errorMessageImage = new Image();
            // Image sizes are set to pixel counts, so each image is shown at four times its
            // source's size: a 300 x 200 chart gives a 1200 x 800 image.
            errorMessageImage.Width = messageSource.PixelWidth;
            errorMessageImage.Height = messageSource.PixelHeight;

            Image chartImage = new Image();
            chartImage.Width = chartBitmapSource.PixelWidth;
            chartImage.Height = chartBitmapSource.PixelHeight;

            errorMessageImage.Source = messageSource;
            chartImage.Source = chartBitmapSource;
            Grid.SetRow(errorMessageImage, 0);
            Grid.SetRow(chartImage, 1);
            // Leaves 20 units of space between the message image above and the chart image below.
            errorMessageImage.Margin = new Thickness(0, 0, 0, 20);
            grid.Children.Add(errorMessageImage);
            grid.Children.Add(chartImage);
            grid.InvalidateVisual();
            // Measure and Arrange at the desired size give the detached grid a final size for
            // callers that render or place it.
            grid.Measure(new Size(double.MaxValue, double.MaxValue));
            grid.Arrange(new Rect(new Size(grid.DesiredSize.Width, grid.DesiredSize.Height)));

            return grid;
        }

        /// <summary>
        /// Gets the chart clone that includes message (if any)
        /// </summary>
        /// <param name="chartView">The chart view clone to include a message for</param>
        /// <param name="message">The message selected</param>
        /// <returns>The chart clone that includes message (if any).</returns>
        public static FrameworkElement GetChartWithMessageClone(FrameworkElement chartView, string message)
        {
            // No message means no composite: null is returned and nothing is rendered.
            if (string.IsNullOrEmpty(message))
            {
                return null;
            }
            BitmapSource messageBitmapSource = null;
            FrameworkElement resultingElement = null;
            messageBitmapSource = GetMessageBorderBitmapSource(chartView, message);

            // A null result is returned when no message bitmap is made.
            if (messageBitmapSource != null)
            {
                resultingElement = GetConsolidatedChartAndChartMessage(chartView, messageBitmapSource);
            }
            return resultingElement;
        }

    }
}
