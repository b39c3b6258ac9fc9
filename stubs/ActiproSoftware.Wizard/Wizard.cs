// A stand-in for the wizard control library (ActiproSoftware.Windows.Controls.Wizard), written for this
// project: the wizard, which shows one page at a time with Back, Next and Finish buttons.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/wizard", "ActiproSoftware.Windows.Controls.Wizard")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace ActiproSoftware.Windows.Controls.Wizard
{
    /// <summary>
    /// Holds WizardPage items and shows the selected one. Back and Next move one page, raising
    /// Unselecting on the page left and Selected on the page shown; the page left leaves the
    /// visual tree, so it gets Unloaded. Finish, enabled on the last page, raises Finish.
    /// </summary>
    [TemplatePart(Name = "PART_BackButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_NextButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_FinishButton", Type = typeof(ButtonBase))]
    public class Wizard : ItemsControl
    {
        private static readonly DependencyPropertyKey SelectedPagePropertyKey = DependencyProperty.RegisterReadOnly(
            "SelectedPage", typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null));

        /// <summary>
        /// The SelectedPage property.
        /// </summary>
        public static readonly DependencyProperty SelectedPageProperty = SelectedPagePropertyKey.DependencyProperty;

        /// <summary>
        /// The Finish event, raised when the Finish button is clicked.
        /// </summary>
        public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent(
            "Finish", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        private ButtonBase m_backButton;
        private ButtonBase m_nextButton;
        private ButtonBase m_finishButton;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        /// <summary>
        /// Raised when the Finish button is clicked.
        /// </summary>
        public event RoutedEventHandler Finish
        {
            add { AddHandler(FinishEvent, value); }
            remove { RemoveHandler(FinishEvent, value); }
        }

        /// <summary>
        /// The page shown.
        /// </summary>
        public WizardPage SelectedPage
        {
            get { return (WizardPage)GetValue(SelectedPageProperty); }
        }

        /// <summary>
        /// Hooks the buttons of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (m_backButton != null)
            {
                m_backButton.Click -= OnBackClick;
                m_nextButton.Click -= OnNextClick;
                m_finishButton.Click -= OnFinishClick;
            }
            m_backButton = (ButtonBase)GetTemplateChild("PART_BackButton");
            m_nextButton = (ButtonBase)GetTemplateChild("PART_NextButton");
            m_finishButton = (ButtonBase)GetTemplateChild("PART_FinishButton");
            m_backButton.Click += OnBackClick;
            m_nextButton.Click += OnNextClick;
            m_finishButton.Click += OnFinishClick;
            UpdateButtons();
        }

        /// <summary>
        /// Selects the first page once there is one.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedPage == null && Items.Count > 0)
            {
                SelectPage(0);
            }
            UpdateButtons();
        }

        /// <summary>
        /// Enables each button from the position of the shown page and that page's settings.
        /// </summary>
        internal void UpdateButtons()
        {
            if (m_backButton == null)
            {
                return;
            }
            WizardPage page = SelectedPage;
            int index = Items.IndexOf(page);
            m_backButton.IsEnabled = index > 0 && page.BackButtonEnabled;
            m_nextButton.IsEnabled = index >= 0 && index < Items.Count - 1 && page.NextButtonEnabled;
            m_finishButton.IsEnabled = index >= 0 && index == Items.Count - 1;
        }

        private void SelectPage(int index)
        {
            WizardPage oldPage = SelectedPage;
            WizardPage newPage = (WizardPage)Items[index];
            if (oldPage != null)
            {
                oldPage.RaiseUnselecting(new WizardSelectedPageChangeEventArgs());
            }
            SetValue(SelectedPagePropertyKey, newPage);
            newPage.RaiseSelected(new WizardSelectedPageChangeEventArgs());
            UpdateButtons();
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            SelectPage(Items.IndexOf(SelectedPage) - 1);
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            SelectPage(Items.IndexOf(SelectedPage) + 1);
        }

        private void OnFinishClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(FinishEvent, this));
        }
    }
}
