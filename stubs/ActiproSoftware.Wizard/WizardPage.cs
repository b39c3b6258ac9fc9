// A stand-in for the wizard control library (ActiproSoftware.Windows.Controls.Wizard), written for this
// project: one page of a wizard.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Wizard
{
    /// <summary>
    /// One page of a Wizard; its content is what the page shows.
    /// </summary>
    public class WizardPage : ContentControl
    {
        /// <summary>
        /// The NextButtonEnabled property.
        /// </summary>
        public static readonly DependencyProperty NextButtonEnabledProperty = DependencyProperty.Register(
            "NextButtonEnabled", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnButtonEnabledChanged));

        /// <summary>
        /// The BackButtonEnabled property.
        /// </summary>
        public static readonly DependencyProperty BackButtonEnabledProperty = DependencyProperty.Register(
            "BackButtonEnabled", typeof(bool), typeof(WizardPage), new PropertyMetadata(true, OnButtonEnabledChanged));

        /// <summary>
        /// Raised after the wizard shows this page.
        /// </summary>
        public event EventHandler<WizardSelectedPageChangeEventArgs> Selected;

        /// <summary>
        /// Raised before the wizard leaves this page.
        /// </summary>
        public event EventHandler<WizardSelectedPageChangeEventArgs> Unselecting;

        /// <summary>
        /// Whether Next may be used while this page is shown (and it is not the last).
        /// </summary>
        public bool NextButtonEnabled
        {
            get { return (bool)GetValue(NextButtonEnabledProperty); }
            set { SetValue(NextButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Whether Back may be used while this page is shown (and it is not the first).
        /// </summary>
        public bool BackButtonEnabled
        {
            get { return (bool)GetValue(BackButtonEnabledProperty); }
            set { SetValue(BackButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Raises Selected.
        /// </summary>
        internal void RaiseSelected(WizardSelectedPageChangeEventArgs e)
        {
            EventHandler<WizardSelectedPageChangeEventArgs> handler = Selected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises Unselecting.
        /// </summary>
        internal void RaiseUnselecting(WizardSelectedPageChangeEventArgs e)
        {
            EventHandler<WizardSelectedPageChangeEventArgs> handler = Unselecting;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private static void OnButtonEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Wizard wizard = ((WizardPage)d).Parent as Wizard;
            if (wizard != null)
            {
                wizard.UpdateButtons();
            }
        }
    }

    /// <summary>
    /// The arguments of a page's Selected and Unselecting events.
    /// </summary>
    public class WizardSelectedPageChangeEventArgs : EventArgs
    {
    }
}
