/*
 * Drives the user-management dialog: CloseCommand runs CloseDialogAction, and
 * RestoreDefaultCommand briefly sets RestoreDefaultSettings to true and back. It collects close
 * constraints from the add and remove constraint events into a dictionary keyed by constraint
 * name, exposed internally as DialogCloseConstraints. UnsubscribeEventAggregatorEvents detaches
 * both subscriptions.
 */
using System;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.UserManagement
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class UserManagementViewModel : QPCRViewModelBase
    {
        private SubscriptionToken m_addConstraint;
        private SubscriptionToken m_removeConstraint;
        private bool m_restoreDefaultSettings;
        /// <summary>
        /// Maps a constraint key, such as "HasError", to its published message and flag. Only the
        /// first entry for a key is kept until it is removed.
        /// </summary>
        private Dictionary<string, Tuple<string, bool>> m_dialogCloseConstraints;
        internal Dictionary<string, Tuple<string, bool>> DialogCloseConstraints
        {
            get { return m_dialogCloseConstraints; }
            set { m_dialogCloseConstraints = value; }
        }

        public Action CloseDialogAction { get; set; }

        public RelayCommand CloseCommand { get; set; }

        public RelayCommand RestoreDefaultCommand { get; set; }

        public bool RestoreDefaultSettings 
        {
            get { return m_restoreDefaultSettings; }
            set 
            {
                m_restoreDefaultSettings = value;
                RaisePropertyChanged("RestoreDefaultSettings");
            }
        }

        
        [ImportingConstructor]
        public UserManagementViewModel(IEventAggregator eventAggregator, IExperimentService experimentService)
            : base(eventAggregator, experimentService)
        {
            InitializeCommand();
            m_dialogCloseConstraints = new Dictionary<string, Tuple<string, bool>>();
        }

        private void InitializeCommand()
        {
            CloseCommand = new RelayCommand(n =>
                {
                    // If CloseDialogAction is unassigned, the command does nothing.
                    if (CloseDialogAction != null)
                    {
                        CloseDialogAction();
                    }
                });

            RestoreDefaultCommand = new RelayCommand(n =>
            {
                // Setting true and then false raises PropertyChanged twice. A listener reacting to
                // the change sees the true value, and the flag is back at false for the next
                // click.
                RestoreDefaultSettings = true;
                RestoreDefaultSettings = false;
            });
        }

        protected override void InitializeAggregateEvents()
        {
            // Base subscriptions are set up before the two constraint subscriptions.
            base.InitializeAggregateEvents();

            m_addConstraint = m_eventAggregator.GetEvent<AddCloseDialogConstraintEvent>().Subscribe(n =>
                {
                    // A duplicate key is ignored, keeping the first message; calling
                    // Dictionary.Add with an existing key would throw.
                    if (!m_dialogCloseConstraints.ContainsKey(n.Key))
                    {
                        m_dialogCloseConstraints.Add(n.Key, n.Value);
                    }
                });

            m_removeConstraint = m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Subscribe(n =>
            {
                // Removing a key that is not present does nothing.
                if (m_dialogCloseConstraints.ContainsKey(n))
                {
                    m_dialogCloseConstraints.Remove(n);
                }
            });
        }

        internal void UnsubscribeEventAggregatorEvents()
        {
            // A token is null if InitializeAggregateEvents never subscribed, in which case there
            // is nothing to detach.
            if (m_addConstraint != null)
            {
                m_eventAggregator.GetEvent<AddCloseDialogConstraintEvent>().Unsubscribe(m_addConstraint);
            }  
          
            if (m_removeConstraint != null)
            {
                m_eventAggregator.GetEvent<RemoveCloseDialogConstraintEvent>().Unsubscribe(m_removeConstraint);
            }  
        }
    }
}
