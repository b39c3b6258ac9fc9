/*
 * Backs a log viewer dialog whose only behavior is closing: CloseCommand, created on first access,
 * calls whatever CloseWindowAction holds and does nothing if it was never set.
 */
using System;
using System.ComponentModel.Composition;

using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Commands;
using Agilent.AriaMx.Module.AuditTrail;

namespace Agilent.AriaMx.Module.AuditTrail
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class LogViewerViewModel : QPCRViewModelBase     
    {
        #region Fields

        private DelegateCommand m_closeCommand;
        #endregion

        #region Properties

        public DelegateCommand CloseCommand
        {
            get
            {
                return m_closeCommand ?? (m_closeCommand = new DelegateCommand(CloseDialog));
            }
        }

        /// <summary>
        /// Public field assigned from outside this class; CloseDialog invokes it.
        /// </summary>
        public Action CloseWindowAction;

        #endregion

        public LogViewerViewModel()
        {
        }

        #region Methods

        void CloseDialog()
        {
            if (CloseWindowAction != null)
            {
                CloseWindowAction();
            }
        }
        #endregion

    }
}
