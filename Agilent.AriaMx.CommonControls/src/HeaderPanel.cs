/*
 * Defines HeaderPanel, a templated control that holds no logic of its own; it only declares
 * dependency properties for the header text and font, the subtitle, two line separators, their
 * margins and two content slots. The static constructor points the control at a default style
 * keyed by its own type, and that style supplies the visuals that consume these values. Callers
 * set the properties in XAML or code, and WPF's property system stores them and raises change
 * notifications.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

// The default styles of the templated controls are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Agilent.AriaMx.CommonControls
{
    public class HeaderPanel : Control
    {
        #region ========== Common properties ==========

        /// <summary>
        /// Shared by every Category attribute below so the designer property grid groups all these
        /// properties together; it has to be a const because attribute arguments must be
        /// compile-time constants.
        /// </summary>
        public const string COMMON_PROPERTIES = "Common Properties";

        /// <summary>
        /// The registered name must match the CLR wrapper name, because XAML and bindings resolve
        /// the property by that string; the default is null, so no subtitle text is set until
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty SubtitleTextProperty =
            DependencyProperty.Register("SubtitleText", typeof(string), typeof(HeaderPanel), new UIPropertyMetadata(null));

        [Description("The text displayed by the subtitle.")]
        [Category(COMMON_PROPERTIES)]
        public string SubtitleText
        {
            get { return (string)GetValue(SubtitleTextProperty); }
            // The XAML loader and bindings call SetValue on the dependency property directly and
            // skip this wrapper, so logic added to any setter here would not run for them; the
            // same holds for every wrapper in this class.
            set { SetValue(SubtitleTextProperty, value); }
        }

        /// <summary>
        /// Defaults to Visible; any of Visible, Hidden or Collapsed may be assigned.
        /// </summary>
        public static readonly DependencyProperty SubtitleTextVisibilityProperty =
            DependencyProperty.Register("SubtitleTextVisibility", typeof(Visibility), typeof(HeaderPanel), new UIPropertyMetadata(Visibility.Visible));

        [Category(COMMON_PROPERTIES)]
        [Description("The subtitle visibility.")]
        public Visibility SubtitleTextVisibility
        {
            get { return (Visibility)GetValue(SubtitleTextVisibilityProperty); }
            set { SetValue(SubtitleTextVisibilityProperty, value); }
        }

        /// <summary>
        /// Null by default, meaning this property applies no style of its own to the subtitle.
        /// </summary>
        public static readonly DependencyProperty SubtitleTextStyleProperty =
            DependencyProperty.Register("SubtitleTextStyle", typeof(Style), typeof(HeaderPanel), new UIPropertyMetadata(null));

        [Description("The subtitle style.")]
        [Category(COMMON_PROPERTIES)]
        public Style SubtitleTextStyle
        {
            get { return (Style)GetValue(SubtitleTextStyleProperty); }
            set { SetValue(SubtitleTextStyleProperty, value); }
        }


        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register("HeaderText", typeof(string), typeof(HeaderPanel), new UIPropertyMetadata(null));
        [Category(COMMON_PROPERTIES)]
        [Description("The text displayed by the header.")]
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }


        /// <summary>
        /// Null by default, so no font family is set through this property until a caller assigns
        /// one.
        /// </summary>
        public static readonly DependencyProperty HeaderTextFontFamilyProperty =
            DependencyProperty.Register("HeaderTextFontFamily", typeof(FontFamily), typeof(HeaderPanel), new UIPropertyMetadata(null));
        [Category(COMMON_PROPERTIES)]
        [Description("Set the header font family.")]
        public FontFamily HeaderTextFontFamily
        {
            get { return (FontFamily)GetValue(HeaderTextFontFamilyProperty); }
            set { SetValue(HeaderTextFontFamilyProperty, value); }
        }

        /// <summary>
        /// The default must be the double literal 12.0, not 12, because WPF checks the default's
        /// type against the registered type; an int default would make this registration throw when
        /// the class is first used.
        /// </summary>
        public static readonly DependencyProperty HeaderTextFontSizeProperty =
            DependencyProperty.Register("HeaderTextFontSize", typeof(double), typeof(HeaderPanel), new UIPropertyMetadata(12.0));
        [Description("Set the header font size.")]
        [Category(COMMON_PROPERTIES)]
        public double HeaderTextFontSize
        {
            get { return (double)GetValue(HeaderTextFontSizeProperty); }
            set { SetValue(HeaderTextFontSizeProperty, value); }
        }

        /// <summary>
        /// FontWeights.Normal is the default; assigning FontWeights.Bold, for example, changes only
        /// this value, not the control's own FontWeight.
        /// </summary>
        public static readonly DependencyProperty HeaderTextFontWeightProperty =
            DependencyProperty.Register("HeaderTextFontWeight", typeof(FontWeight), typeof(HeaderPanel), new UIPropertyMetadata(FontWeights.Normal));
        [Description("Set the header font weight.")]
        [Category(COMMON_PROPERTIES)]
        public FontWeight HeaderTextFontWeight
        {
            get { return (FontWeight)GetValue(HeaderTextFontWeightProperty); }
            set { SetValue(HeaderTextFontWeightProperty, value); }
        }

        /// <summary>
        /// new Thickness() is zero on all four sides, so the header has no extra margin unless one
        /// is set.
        /// </summary>
        public static readonly DependencyProperty HeaderMarginProperty =
            DependencyProperty.Register("HeaderMargin", typeof(Thickness), typeof(HeaderPanel), new UIPropertyMetadata(new Thickness()));
        [Description("Set the header margin.")]
        [Category(COMMON_PROPERTIES)]
        public Thickness HeaderMargin
        {
            get { return (Thickness)GetValue(HeaderMarginProperty); }
            set { SetValue(HeaderMarginProperty, value); }
        }

        /// <summary>
        /// Typed object so it can hold any element or data object; unlike the other properties, it
        /// uses FrameworkPropertyMetadata so that a change remeasures the parent and redraws, since
        /// new content can change the size of the panel.
        /// </summary>
        public static readonly DependencyProperty TopContentProperty =
            DependencyProperty.Register("TopContent", typeof(object), typeof(HeaderPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        [Description("The content on top to be dispalyed.")]
        [Category(COMMON_PROPERTIES)]
        public object TopContent { get { return GetValue(TopContentProperty); } set { SetValue(TopContentProperty, value); } }

        /// <summary>
        /// Same metadata flags as TopContent: replacing the main content forces the parent to
        /// remeasure and the control to re-render.
        /// </summary>
        public static readonly DependencyProperty MainContentProperty =
            DependencyProperty.Register("MainContent", typeof(object), typeof(HeaderPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        [Description("The main content to be dispalyed.")]
        [Category(COMMON_PROPERTIES)]
        public object MainContent { get { return GetValue(MainContentProperty); } set { SetValue(MainContentProperty, value); } }

        /// <summary>
        /// Visible by default, so the top line shows unless a caller hides or collapses it.
        /// </summary>
        public static readonly DependencyProperty TopLineVisibilityProperty =
            DependencyProperty.Register("TopLineVisibility", typeof(Visibility), typeof(HeaderPanel), new UIPropertyMetadata(Visibility.Visible));
        [Description("Set the visibility of top line.")]
        [Category(COMMON_PROPERTIES)]
        public Visibility TopLineVisibility
        {
            get { return (Visibility)GetValue(TopLineVisibilityProperty); }
            set { SetValue(TopLineVisibilityProperty, value); }
        }

        /// <summary>
        /// Zero on every side by default; for example, new Thickness(0, 4, 0, 4) would add 4 units
        /// above and below the top line.
        /// </summary>
        public static readonly DependencyProperty TopLineMarginProperty =
            DependencyProperty.Register("TopLineMargin", typeof(Thickness), typeof(HeaderPanel), new UIPropertyMetadata(new Thickness()));
        [Category(COMMON_PROPERTIES)]
        [Description("Set the top line margin.")]
        public Thickness TopLineMargin
        {
            get { return (Thickness)GetValue(TopLineMarginProperty); }
            set { SetValue(TopLineMarginProperty, value); }
        }


        /// <summary>
        /// Visible by default, mirroring TopLineVisibility for the lower separator.
        /// </summary>
        public static readonly DependencyProperty BottomLineVisibilityProperty =
        DependencyProperty.Register("BottomLineVisibility", typeof(Visibility), typeof(HeaderPanel), new UIPropertyMetadata(Visibility.Visible));
        [Description("Set the visibility of bottom line.")]
        [Category(COMMON_PROPERTIES)]
        public Visibility BottomLineVisibility
        {
            get { return (Visibility)GetValue(BottomLineVisibilityProperty); }
            set { SetValue(BottomLineVisibilityProperty, value); }
        }

        /// <summary>
        /// Zero on every side by default, like TopLineMargin.
        /// </summary>
        public static readonly DependencyProperty BottomLineMarginProperty =
            DependencyProperty.Register("BottomLineMargin", typeof(Thickness), typeof(HeaderPanel), new UIPropertyMetadata(new Thickness()));
        [Description("Set the bottom line margin.")]
        [Category(COMMON_PROPERTIES)]
        public Thickness BottomLineMargin
        {
            get { return (Thickness)GetValue(BottomLineMarginProperty); }
            set { SetValue(BottomLineMarginProperty, value); }
        }
        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed by
        /// typeof(HeaderPanel) instead of Control's; without it the control would get no template
        /// and draw nothing. This runs once, before any instance is built.
        /// </summary>
        static HeaderPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderPanel), new FrameworkPropertyMetadata(typeof(HeaderPanel)));
        }
        #endregion
    }
}
