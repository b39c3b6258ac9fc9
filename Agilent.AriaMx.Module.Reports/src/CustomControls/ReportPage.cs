/*
 * Defines a WPF page control whose look comes from a themed default style and whose header,
 * footer, title, flag and content values are dependency properties that bindings can target. The
 * static constructor points the default style key at ReportPage so that themed style is found, and
 * the instance constructor sizes each new page from DefaultWidth and DefaultHeight. A change to
 * IsInEditMode goes through a static property callback to the overridable OnIsInEditChanged, which
 * raises IsInEditModeChanged. PageType reports Cover here, and derived pages override it to report
 * their own type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;

// The default style of ReportPage stands in this assembly's Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Agilent.AriaMx.Module.Reports.CustomControls
{
    public class ReportPage : UserControl
    {
        #region Members
        /// <summary>
        /// Nothing in this class writes this field, and being private no subclass can, so PageCount
        /// always returns 1.
        /// </summary>
        private int m_pageCount = 1;
        /// <summary>
        /// Backing value for DefaultWidth. Field initializers run before the constructor body, so
        /// the constructor always reads 800 here.
        /// </summary>
        private double m_width = 800;
        /// <summary>
        /// Backing value for DefaultHeight, likewise always 600 when the constructor reads it.
        /// </summary>
        private double m_height = 600;
        #endregion

        #region Constructor
        public ReportPage()
            : base()
        {
            // Width and Height are copied only once, here. Setting DefaultWidth or DefaultHeight
            // later just updates the fields and leaves the page's size unchanged, so a caller who
            // wants another size must set Width and Height directly.
            this.Width = DefaultWidth;
            this.Height = DefaultHeight;
        }
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Like the other Title...Header properties below, this defaults to an empty string rather
        /// than null.
        /// </summary>
        public static readonly DependencyProperty TitleExperimentHeaderProperty =
        DependencyProperty.Register("TitleExperimentHeader", typeof(string), typeof(ReportPage),
        new UIPropertyMetadata(string.Empty));

        public string TitleExperimentHeader
        {
            get { return (string)GetValue(TitleExperimentHeaderProperty); }
            set { SetValue(TitleExperimentHeaderProperty, value); }
        }

        public static readonly DependencyProperty TitleRunDateHeaderProperty =
        DependencyProperty.Register("TitleRunDateHeader", typeof(string), typeof(ReportPage),
        new UIPropertyMetadata(string.Empty));

        public string TitleRunDateHeader
        {
            get { return (string)GetValue(TitleRunDateHeaderProperty); }
            set { SetValue(TitleRunDateHeaderProperty, value); }
        }

        public static readonly DependencyProperty TitleDatabaseHostHeaderProperty =
            DependencyProperty.Register("TitleDatabaseHostHeader", typeof(string), typeof(ReportPage),
            new UIPropertyMetadata(string.Empty));

        public string TitleDatabaseHostHeader
        {
            get { return (string)GetValue(TitleDatabaseHostHeaderProperty); }
            set { SetValue(TitleDatabaseHostHeaderProperty, value); }
        }

        public static readonly DependencyProperty TitleInstrumentNameHeaderProperty =
            DependencyProperty.Register("TitleInstrumentNameHeader", typeof(string), typeof(ReportPage),
            new UIPropertyMetadata(string.Empty));

        public string TitleInstrumentNameHeader
        {
            get { return (string)GetValue(TitleInstrumentNameHeaderProperty); }
            set { SetValue(TitleInstrumentNameHeaderProperty, value); }
        }

        public static readonly DependencyProperty TitleInstrumentTypeHeaderProperty =
            DependencyProperty.Register("TitleInstrumentTypeHeader", typeof(string), typeof(ReportPage),
            new UIPropertyMetadata(string.Empty));

        public string TitleInstrumentTypeHeader
        {
            get { return (string)GetValue(TitleInstrumentTypeHeaderProperty); }
            set { SetValue(TitleInstrumentTypeHeaderProperty, value); }
        }

        /// <summary>
        /// ShowBorder and IsItemNameVisible default to true. Every other bool flag on this control
        /// defaults to false, so each of those must be set to true explicitly.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty =
        DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ReportPage),
        new UIPropertyMetadata(true));

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        public static readonly DependencyProperty IsItemNameVisibleProperty =
        DependencyProperty.Register("IsItemNameVisible", typeof(bool), typeof(ReportPage),
        new UIPropertyMetadata(true));

        public bool IsItemNameVisible
        {
            get { return (bool)GetValue(IsItemNameVisibleProperty); }
            set { SetValue(IsItemNameVisibleProperty, value); }
        }

        /// <summary>
        /// A card is Editable if the user is allowed to modify information on the card
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public static readonly DependencyProperty IsEditableProperty =
        DependencyProperty.Register("IsEditable", typeof(bool), typeof(ReportPage),
        new PropertyMetadata(false));


        public bool IsDragable
        {
            get { return (bool)GetValue(IsDragableProperty); }
            set { SetValue(IsDragableProperty, value); }
        }

        public static readonly DependencyProperty IsDragableProperty =
        DependencyProperty.Register("IsDragable", typeof(bool), typeof(ReportPage),
        new PropertyMetadata(false));

        /// <summary>
        /// A card is in EditMode if during its associated ListView is in edit mode.
        /// This is only true for one card at a time.
        /// </summary>
        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        /// <summary>
        /// Raised when the IsInEditMode value changes
        /// </summary>
        public event DependencyPropertyChangedEventHandler IsInEditModeChanged;

        /// <summary>
        /// Registered with a change callback. WPF invokes the callback only when the effective
        /// value actually changes, so setting false when the value is already false raises no
        /// IsInEditModeChanged.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(ReportPage),
            new PropertyMetadata(false, new PropertyChangedCallback(OnCustomerChangedCallBack)));

        /// <summary>
        /// ExperimentName through InstrumentType are plain strings that default to empty. RunDate
        /// is also a string, so any date formatting must happen before the value is set.
        /// </summary>
        public string ExperimentName
        {
            get { return (string)GetValue(ExperimentNameProperty); }
            set { SetValue(ExperimentNameProperty, value); }
        }

        public static readonly DependencyProperty ExperimentNameProperty =
            DependencyProperty.Register("ExperimentName", typeof(string), typeof(ReportPage),
            new PropertyMetadata(string.Empty));

        public string ExperimentType
        {
            get { return (string)GetValue(ExperimentTypeProperty); }
            set { SetValue(ExperimentTypeProperty, value); }
        }

        public static readonly DependencyProperty ExperimentTypeProperty =
            DependencyProperty.Register("ExperimentType", typeof(string), typeof(ReportPage),
            new UIPropertyMetadata(string.Empty));

        public string RunDate
        {
            get { return (string)GetValue(RunDateProperty); }
            set { SetValue(RunDateProperty, value); }
        }

        public static readonly DependencyProperty RunDateProperty =
            DependencyProperty.Register("RunDate", typeof(string), typeof(ReportPage),
            new PropertyMetadata(string.Empty));

        public string DatabaseHost
        {
            get { return (string)GetValue(DatabaseHostProperty); }
            set { SetValue(DatabaseHostProperty, value); }
        }

        public static readonly DependencyProperty DatabaseHostProperty =
            DependencyProperty.Register("DatabaseHost", typeof(string), typeof(ReportPage),
            new PropertyMetadata(string.Empty));

        public string InstrumentName
        {
            get { return (string)GetValue(InstrumentNameProperty); }
            set { SetValue(InstrumentNameProperty, value); }
        }

        public static readonly DependencyProperty InstrumentNameProperty =
            DependencyProperty.Register("InstrumentName", typeof(string), typeof(ReportPage),
            new PropertyMetadata(string.Empty));

        public string InstrumentType
        {
            get { return (string)GetValue(InstrumentTypeProperty); }
            set { SetValue(InstrumentTypeProperty, value); }
        }

        public static readonly DependencyProperty InstrumentTypeProperty =
            DependencyProperty.Register("InstrumentType", typeof(string), typeof(ReportPage),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// The content of this card
        /// </summary>
        public UIElement ContentControl
        {
            // The property is registered without metadata, so it stays null until assigned. Being
            // a UIElement, the assigned value can have only one visual parent at a time.
            get { return (UIElement)GetValue(ContentControlProperty); }
            set { SetValue(ContentControlProperty, value); }
        }

        public static readonly DependencyProperty ContentControlProperty =
        DependencyProperty.Register("ContentControl", typeof(UIElement), typeof(ReportPage));

         /// <summary>
         /// Description for the card
         /// </summary>
        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        /// <summary>
        /// Page title modified by users
        /// </summary>
        public string ItemPageName
        {
            get { return (string)GetValue(ItemPageNameProperty); }
            set { SetValue(ItemPageNameProperty, value); }
        }

        /// <summary>
        /// The default for ItemName and ItemPageName is read from LocalizationManager.CoverPage
        /// once, when these static fields initialize. If CoverPage later returns different text,
        /// the registered default does not follow it.
        /// </summary>
        public static readonly DependencyProperty ItemNameProperty =
            DependencyProperty.Register("ItemName", typeof(string), typeof(ReportPage),
            new PropertyMetadata(LocalizationManager.CoverPage));

        public static readonly DependencyProperty ItemPageNameProperty =
        DependencyProperty.Register("ItemPageName", typeof(string), typeof(ReportPage),
        new PropertyMetadata(LocalizationManager.CoverPage));

        public bool IsEditButtonVisible
        {
            get { return (bool)GetValue(IsEditButtonVisibleProperty); }
            set { SetValue(IsEditButtonVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsEditButtonVisibleProperty =
            DependencyProperty.Register("IsEditButtonVisible", typeof(bool), typeof(ReportPage),
            new PropertyMetadata(false));

        public bool IsTitleLabelRunTimeVisible
        {
            get { return (bool)GetValue(IsTitleLabelRunTimeVisibleProperty); }
            set { SetValue(IsTitleLabelRunTimeVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsTitleLabelRunTimeVisibleProperty =
            DependencyProperty.Register("IsTitleLabelRunTimeVisible", typeof(bool), typeof(ReportPage),
            new PropertyMetadata(false));

        public string AnalysisSettingsText
        {
            get { return (string)GetValue(AnalysisSettingsTextProperty); }
            set { SetValue(AnalysisSettingsTextProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so this defaults to null, unlike the other string
        /// properties here, which default to empty.
        /// </summary>
        public static readonly DependencyProperty AnalysisSettingsTextProperty =
            DependencyProperty.Register("AnalysisSettingsText", typeof(string), typeof(ReportPage));

        public bool IsAnalysisSettingsVisible
        {
            get { return (bool)GetValue(IsAnalysisSettingsVisibleProperty); }
            set { SetValue(IsAnalysisSettingsVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsAnalysisSettingsVisibleProperty =
            DependencyProperty.Register("IsAnalysisSettingsVisible", typeof(bool), typeof(ReportPage),
            new PropertyMetadata(false));

        public bool IsTitleLabelExperimentNameVisible
        {
            get { return (bool) GetValue(IsTitleLabelExperimentNameVisibleProperty); }
            set { SetValue(IsTitleLabelExperimentNameVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsTitleLabelExperimentNameVisibleProperty =
            DependencyProperty.Register("IsTitleLabelExperimentNameVisible", typeof (bool), typeof (ReportPage),
                new UIPropertyMetadata(false));

        public bool IsTitleLabelDatabaseHostVisible
        {
            get { return (bool) GetValue(IsTitleLabelDatabaseHostVisibleProperty); }
            set { SetValue(IsTitleLabelDatabaseHostVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsTitleLabelDatabaseHostVisibleProperty =
            DependencyProperty.Register("IsTitleLabelDatabaseHostVisible", typeof(bool), typeof(ReportPage),
            new UIPropertyMetadata(false));

        public bool IsTitleLabelInstrumentNameVisible
        {
            get { return (bool)GetValue(IsTitleLabelInstrumentNameVisibleProperty); }
            set { SetValue(IsTitleLabelInstrumentNameVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsTitleLabelInstrumentNameVisibleProperty =
            DependencyProperty.Register("IsTitleLabelInstrumentNameVisible", typeof(bool), typeof(ReportPage),
            new UIPropertyMetadata(false));

        public bool IsTitleLabelInstrumentTypeVisible
        {
            get { return (bool)GetValue(IsTitleLabelInstrumentTypeVisibleProperty); }
            set { SetValue(IsTitleLabelInstrumentTypeVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsTitleLabelInstrumentTypeVisibleProperty =
            DependencyProperty.Register("IsTitleLabelInstrumentTypeVisible", typeof(bool), typeof(ReportPage),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Held as a string rather than a number, so the caller does any formatting. It defaults to
        /// empty.
        /// </summary>
        public string PageNumber
        {
            get { return (string)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }

        public static readonly DependencyProperty PageNumberProperty =
            DependencyProperty.Register("PageNumber", typeof(string), typeof(ReportPage),
            new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsFooterPageNumberVisibleProperty =
           DependencyProperty.Register("IsFooterPageNumberVisible", typeof(bool), typeof(ReportPage),
           new UIPropertyMetadata(false));

        public bool IsFooterPageNumberVisible
        {
            get { return (bool)GetValue(IsFooterPageNumberVisibleProperty); }
            set { SetValue(IsFooterPageNumberVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsTitleExperimentTypeVisibleProperty =
            DependencyProperty.Register("IsTitleExperimentTypeVisible", typeof(bool), typeof(ReportPage),
            new UIPropertyMetadata(false));

        public bool IsTitleExperimentTypeVisible
        {
            get { return (bool)GetValue(IsTitleExperimentTypeVisibleProperty); }
            set { SetValue(IsTitleExperimentTypeVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to null until a caller supplies a command.
        /// </summary>
        public static readonly DependencyProperty EditCommandProperty =
           DependencyProperty.Register("EditCommand", typeof(ICommand), typeof(ReportPage), new UIPropertyMetadata(null));

        public ICommand EditCommand
        {
            get { return (ICommand)GetValue(EditCommandProperty); }
            set { SetValue(EditCommandProperty, value); }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the page type of this page
        /// </summary>
        public virtual PageType PageType
        {
            // The base class answers Cover. Derived pages override this; PlotsPageExportView, for
            // example, returns its view model's page type instead.
            get
            {
                return PageType.Cover;
            }
        }

        /// <summary>
        /// Gets the page count of this page
        /// </summary>
        public int PageCount
        {
            get
            {
                return m_pageCount;
            }
        }

        /// <summary>
        /// Gets/ Sets the default width of the page
        /// </summary>
        public double DefaultWidth
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        /// <summary>
        /// Gets/Sets the default height of the page
        /// </summary>
        public double DefaultHeight
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        /// <summary>
        /// Gets/Sets the page index of the current page
        /// </summary>
        public int PageIndex
        {
            // This is a plain CLR auto-property, not a dependency property, so it cannot be a
            // binding target and raises no change notification. It starts at 0.
            get;set;
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// Property-changed callbacks are registered as static delegates, so this one forwards to
        /// the instance method, where subclasses can react by overriding OnIsInEditChanged. The
        /// as-cast skips any sender that is not a ReportPage.
        /// </summary>
        static void OnCustomerChangedCallBack(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as ReportPage;
            if (control != null)
            {
                control.OnIsInEditChanged(e);
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Handles the IsInEditChanged of the control
        /// </summary>
        /// <param name="e">The dependency event args</param>
        protected virtual void OnIsInEditChanged(DependencyPropertyChangedEventArgs e)
        {
            // The event is null while nothing is subscribed, and this check avoids a
            // NullReferenceException in that case. An override of OnIsInEditChanged that does not
            // call base stops the event from being raised.
            if (IsInEditModeChanged != null)
            {
                IsInEditModeChanged(this, e);
            }

        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Applies the control template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #endregion

        #region Static Methods
        static ReportPage()
        {
            // UserControl keys its default style to UserControl itself, and this override rekeys
            // it to ReportPage so the theme dictionary named by the ThemeInfo attribute supplies
            // the style. Derived pages inherit this key, and so pick up the same ReportPage style
            // unless they override it in turn.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ReportPage),
                new FrameworkPropertyMetadata(typeof(ReportPage)));
        }
        #endregion
    }
}
