/*
 * Splits the plate-setup properties area into pages and adds a collapse/expand side bar. The view
 * model is imported through MEF. Four content controls are captured once after composition. On
 * each resize of monitorWrapPanel, the children's heights are measured against its height and
 * grouped into pages, and one radio button per page, plus an "All" button, is rebuilt. The chosen
 * page is held as a string in m_selectedState. The matching slice of the captured controls is
 * copied into PropertiesContentWrapPanel. The panel width switches between one fixed page width
 * and the monitor panel's full width.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Localization;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel.Composition;
    using System.Windows.Input;

    [ViewExport(RegionName = "PlateSetupConfigPanelRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public partial class PlateSetupConfigurationPanel : UserControl, IPartImportsSatisfiedNotification
    {
        #region Constructor

        public PlateSetupConfigurationPanel()
        {
            // InitializeComponent must run first so that FindResource below can resolve the
            // navigation button style from the loaded XAML resources.
            this.InitializeComponent();
            r_onePageWidth = 210;
            // r_all is the localized label of the "All" button, and radio button content is
            // compared with it to detect the all-pages mode.
            r_all = LocalizationManager.All;
            r_radioButtonStyle = (Style)this.FindResource("PropertiesPageNavigationRadioButton");
            m_arrayItems = new Dictionary<int, int>();
            m_contentControls = new List<UIElement>();
            // The initial selection is page "1", so the first paging pass tries to check the page
            // 1 button.
            m_selectedState = "1";
        }

        #endregion // Constructor


        #region PlateSetupConfigPanelViewModel

        /// <summary>
        /// Imports the view model when this instance is imported.
        /// </summary>
        [global::System.ComponentModel.Composition.Import]
        public PlateSetupConfigurationPanelViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
                // The delegate is kept in a field and handed to the view model, which can then
                // push later enabled-state changes to the child panels. It is also called once
                // right away so the children start in sync with the current IsEnabled value.
                r_notifyChildrenOfIsEnabledChangeAction = NotifyChildrenOfIsEnabledChange;
                value.NotifyChildrenOfIsEnabledChange = r_notifyChildrenOfIsEnabledChangeAction;
                r_notifyChildrenOfIsEnabledChangeAction(value.IsEnabled);
            }
        }

        #endregion // PlateSetupConfigPanelViewModel
        
        #region IPartImportsSatisfieldNotification

        public void OnImportsSatisfied()
        {
            // This captures exactly the first four children, in XAML order, so the content panel
            // must hold at least four children at this point. Their list positions are the indices
            // the paging code slices by.
            m_contentControls.Add(PropertiesContentWrapPanel.Children[0]);
            m_contentControls.Add(PropertiesContentWrapPanel.Children[1]);
            m_contentControls.Add(PropertiesContentWrapPanel.Children[2]);
            m_contentControls.Add(PropertiesContentWrapPanel.Children[3]);
        }
        #endregion
        
        #region Private functions
        
        #region Control events
        
        /// <summary>
        /// A true argument collapses the panel to the side bar and hides the properties content. A
        /// false argument expands it again.
        /// </summary>
        private void SetCollapsedPanel(bool visible)
        {
            if (visible)
            {
                // Clearing the local Width lets the grid fall back to its style or layout width
                // while collapsed.
                this.plateSetupConfigurationPanelGrid.ClearValue(UserControl.WidthProperty);
                this.sideBarStackPanel.Visibility = Visibility.Visible;
                this.sideBarBorder.Visibility = Visibility.Visible;
                this.PropertiesExpandButton.Visibility = Visibility.Visible;
                this.PropertiesTitleGrid.Visibility = Visibility.Hidden;
                this.PropertiesContentGrid.Visibility = Visibility.Hidden;
                this.PropertiesPageNavButtonGrid.Visibility = Visibility.Hidden;
                this.propertiesPageUndoRedoButtonGrid.Visibility = Visibility.Hidden;
            }
            else
            {
                this.sideBarStackPanel.Visibility = Visibility.Hidden;
                this.PropertiesExpandButton.Visibility = Visibility.Hidden;
                // On expanding, the width is set back to one page only when not in all-pages mode.
                // In all-pages mode the width is left unchanged.
                if (m_selectedState != r_all)
                {
                    this.plateSetupConfigurationPanelGrid.Width = r_onePageWidth;
                }
                this.PropertiesTitleGrid.Visibility = Visibility.Visible;
                this.PropertiesContentGrid.Visibility = Visibility.Visible;
                this.PropertiesPageNavButtonGrid.Visibility = Visibility.Visible;
                this.propertiesPageUndoRedoButtonGrid.Visibility = Visibility.Visible;
            }
        }

        //notify all children of enabling state change.
        private void NotifyChildrenOfIsEnabledChange(Boolean isParentEnabled)
        {
            //standard quantities panel
            StandardQuantitiesPanel stdQty = this.standardQuantitiesPanelContainer.Content as StandardQuantitiesPanel;
            // Each child panel is hosted in a ContentControl and may not yet hold its view model,
            // so both the content cast and the ViewModel are null-checked before forwarding the
            // flag.
            if ((stdQty != null) && (stdQty.ViewModel != null))
            {
                stdQty.ViewModel.IsParentPanelEnabled = isParentEnabled;
            }

            //replicate panel
            ReplicatesSettingPanel rsp = this.replicatesSettingPanelContainer.Content as ReplicatesSettingPanel;
            if ((rsp != null) && (rsp.ViewModel != null))
            {
                rsp.ViewModel.IsParentPanelEnabled = isParentEnabled;
            }
        }

        /// <summary>
        /// Collapse properties view by collapse button
        /// </summary>
        private void PropertiesCollapseButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetCollapsedPanel(true);
        }

        /// <summary>
        /// Expand collapsed properties view by mouse left button
        /// </summary>
        private void SideBarBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.SetCollapsedPanel(false);
        }

        /// <summary>
        /// Expand collapsed properties view by expand button
        /// </summary>
        private void PropertiesExpandButton_Click(object sender, RoutedEventArgs e)
        {
            this.SetCollapsedPanel(false);
        }

        private void WrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Page count is the monitor width divided by 200 and truncated. For example, 450 gives
            // 2 and 399 gives 1.
            int l_pageNumber = (int)(this.monitorWrapPanel.ActualWidth / 200);
            this.PropertiesPageNavButtonGrid.Visibility = (l_pageNumber == 1) ? Visibility.Collapsed : Visibility.Visible;
            // A single page hides the navigation buttons. It also shrinks the grid back to one
            // page width when the grid is exactly 421 wide.
            if ((l_pageNumber == 1) && (this.plateSetupConfigurationPanelGrid.Width == 421))
            {
                this.plateSetupConfigurationPanelGrid.Width = r_onePageWidth;
            }

            int l_currentPage = 1;
            int l_contentCount = 0;
            double l_childrenHeightSum = 0;
            m_arrayItems.Clear();
            int l_selectedButtonIndex = -1;

            // Children are packed greedily into pages by height. With a panel height of 500 and
            // child heights 200, 200, 300 and 600, the pages come out as {1:2, 2:1, 3:1}.
            for (int i = 0; i < monitorWrapPanel.Children.Count; i++)
            {
                l_childrenHeightSum += ((FrameworkElement)monitorWrapPanel.Children[i]).ActualHeight;
                if (l_childrenHeightSum <= monitorWrapPanel.ActualHeight)
                {
                    l_contentCount++;
                }
                else
                {
                    if (l_contentCount > 0)
                    {
                        // The page that has filled up is closed with the children counted so far.
                        // The height sum restarts, and i-- makes the loop test the overflowing
                        // child again as the first item of the next page.
                        m_arrayItems.Add(l_currentPage++, l_contentCount);
                        l_childrenHeightSum = 0;
                        l_contentCount = 0;
                        i--;
                    }
                    else
                    {
                        // A single child taller than the panel cannot share a page, so it gets a
                        // page of its own with a count of 1.
                        if ((i == m_sizeChangedControlIndex) && (l_selectedButtonIndex == -1))
                        {
                            l_selectedButtonIndex = l_currentPage;
                        }
                        m_arrayItems.Add(l_currentPage++, 1);
                        l_childrenHeightSum = 0;
                    }
                }
                // This records the page that holds the child whose container last reported a size
                // change, so the view can follow that control to its new page.
                if ((i == m_sizeChangedControlIndex) && (l_selectedButtonIndex == -1))
                {
                    l_selectedButtonIndex = l_currentPage;
                }
            }
            if (l_contentCount > 0)
            {
                m_arrayItems.Add(l_currentPage, l_contentCount);
            }

            this.PropertiesContentWrapPanel.Children.Clear();
            // Checked handlers are detached from the old buttons before they are discarded, and
            // the buttons are rebuilt from scratch for the new page layout.
            foreach (RadioButton item in navButtonsStackPanel.Children)
            {
                item.Checked -= RadioButton_Checked;
            }
            navButtonsStackPanel.Children.Clear();

            if (m_arrayItems.Count > 1)
            {
                bool l_isPageContainSelected = false;
                var allRadioButton = new RadioButton
                {
                    Name = "AllPagesRadioButton",
                    Content = r_all,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Style = r_radioButtonStyle,
                    Margin = new Thickness(0, 0, 5, 0),
                };
                
                // IsChecked is set before the Checked handler is attached, so RadioButton_Checked
                // does not fire here. The content is filled further down in this method instead.
                if (allRadioButton.Content.ToString() == m_selectedState)
                {
                    allRadioButton.IsChecked = true;
                    l_isPageContainSelected = true;
                }
                
                allRadioButton.Checked += RadioButton_Checked;
                
                navButtonsStackPanel.Children.Add(allRadioButton);

                if ((allRadioButton.IsChecked == false) || (allRadioButton.IsChecked == null))
                {
                    // When not in all-pages mode, the selection moves to the page holding the
                    // resized control. If no such page was found, this becomes "-1", which matches
                    // no page button.
                    string l_selectedState = l_selectedButtonIndex.ToString();
                    if (l_selectedState != m_selectedState)
                    {
                        m_selectedState = l_selectedState;
                    }
                }

                for (int i = 1; i <= m_arrayItems.Count; i++)
                {
                    var radioButton = new RadioButton
                    {
                        Name = String.Format("Page{0}RadioButton", i.ToString()),
                        Content = i.ToString(),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Style = r_radioButtonStyle,
                        Margin = new Thickness(0, 0, 5, 0),
                    };
                    
                    if (radioButton.Content.ToString() == m_selectedState)
                    {
                        radioButton.IsChecked = true;
                        l_isPageContainSelected = true;
                    }
                    
                    radioButton.Checked += RadioButton_Checked;
                    
                    navButtonsStackPanel.Children.Add(radioButton);
                }

                // With nothing checked, the last page button is checked. Index Count is that
                // button because index 0 is "All". Its handler is already attached, so
                // RadioButton_Checked fills the content, and the method returns.
                if (!l_isPageContainSelected)
                {
                    ((RadioButton)navButtonsStackPanel.Children[m_arrayItems.Count]).IsChecked = true;
                    return;
                }
            }
            else
            {
                // With zero or one page, every captured control is shown and no navigation buttons
                // are added.
                for (int i = 0; i < m_contentControls.Count; i++)
                {
                    this.PropertiesContentWrapPanel.Children.Add(m_contentControls[i]);
                }

                this.plateSetupConfigurationPanelGrid.Width = r_onePageWidth;
                return;
            }

            if (m_selectedState != null)
            {
                if (m_selectedState == r_all)
                {
                    for (int i = 0; i < m_contentControls.Count; i++)
                    {
                        this.PropertiesContentWrapPanel.Children.Add(m_contentControls[i]);
                    }
                }
                else
                {
                    this.plateSetupConfigurationPanelGrid.Width = r_onePageWidth;
                    // The start index of a page is the sum of the counts of all earlier pages.
                    // With pages {1:2, 2:1, 3:1}, selecting page 3 gives a start of 3 and shows
                    // only control 3.
                    int l_selectedIndex = Int32.Parse(m_selectedState);
                    int l_selectedContentCount = m_arrayItems[l_selectedIndex];
                    int l_startIndex = 0;
                    for (int i = l_selectedIndex - 1; i > 0; i--)
                    {
                        l_startIndex += m_arrayItems[i];
                    }
                    for (int i = l_startIndex; i < (l_startIndex + l_selectedContentCount); i++)
                    {
                        this.PropertiesContentWrapPanel.Children.Add(m_contentControls[i]);
                    }
                }
            }
        }

        /// <summary>
        /// In all-pages mode the grid width follows the monitor panel's width whenever the content
        /// panel resizes.
        /// </summary>
        private void PropertiesContentWrapPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_selectedState == r_all)
            {
                this.plateSetupConfigurationPanelGrid.Width = monitorWrapPanel.ActualWidth;
            }
        }

        /// <summary>
        /// Runs when the user picks a page. It also runs when the paging pass checks a button that
        /// already has this handler attached. The content panel is refilled either with every
        /// captured control or with the selected page's slice.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = (RadioButton)sender;
            string l_radioButtonContent = radioButton.Content.ToString();
            this.PropertiesContentWrapPanel.Children.Clear();

            if (l_radioButtonContent == r_all)
            {
                m_selectedState = r_all;
                this.plateSetupConfigurationPanelGrid.Width = monitorWrapPanel.ActualWidth;
                
                for (int i = 0; i < m_contentControls.Count; i++)
                {
                    this.PropertiesContentWrapPanel.Children.Add(m_contentControls[i]);
                }
            }
            else
            {
                m_selectedState = l_radioButtonContent;
                this.plateSetupConfigurationPanelGrid.Width = r_onePageWidth;

                // Page buttons carry their 1-based page number as content. The page counts in
                // m_arrayItems decide which range of m_contentControls is shown, using the same
                // start-index sum as the paging pass.
                int l_selectedIndex = Int32.Parse(l_radioButtonContent);
                int l_selectedContentCount = m_arrayItems[l_selectedIndex];
                int l_startIndex = 0;
                for (int i = l_selectedIndex - 1; i > 0; i--)
                {
                    l_startIndex += m_arrayItems[i];
                }
                for (int i = l_startIndex; i < (l_startIndex + l_selectedContentCount); i++)
                {
                    this.PropertiesContentWrapPanel.Children.Add(m_contentControls[i]);
                }
            }
        }

        private void SettingPanelContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each settings container's Tag holds its child index. The last container to resize is
            // remembered so the next paging pass can select the page that contains it.
            m_sizeChangedControlIndex = Convert.ToInt32(((FrameworkElement)sender).Tag);
        }
        #endregion // Control events
        #endregion // Private functions

        #region Private fields
        /// <summary>
        /// The fixed width of one page, applied whenever a single page is shown.
        /// </summary>
        private readonly double r_onePageWidth;
        /// <summary>
        /// Maps each 1-based page number to the number of consecutive controls on that page. It is
        /// rebuilt on every monitor panel resize.
        /// </summary>
        private Dictionary<int, int> m_arrayItems;
        /// <summary>
        /// The four content controls captured at composition, in the order the page slices index
        /// into.
        /// </summary>
        private List<UIElement> m_contentControls;
        /// <summary>
        /// Either the localized "All" label or a page number as text. It stays a string so it can
        /// be compared directly with radio button content.
        /// </summary>
        private string m_selectedState;
        private readonly string r_all;
        private readonly Style r_radioButtonStyle;
        /// <summary>
        /// Holds the delegate given to the view model for forwarding enabled-state changes.
        /// </summary>
        private Action<bool> r_notifyChildrenOfIsEnabledChangeAction;
        /// <summary>
        /// The Tag index of the settings container that most recently changed size. It defaults to
        /// 0 until a container reports.
        /// </summary>
        private int m_sizeChangedControlIndex;
        #endregion // Private fields
    }

}
