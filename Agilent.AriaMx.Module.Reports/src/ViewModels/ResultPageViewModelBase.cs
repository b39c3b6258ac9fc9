using System;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// A base class for ResultPageViewModels. It supports a one-time cleanup.
    /// </summary>
    public abstract class ResultPageViewModelBase : QPCRViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Consructor
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="service"></param>
        /// <param name="container"></param>
        public ResultPageViewModelBase(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Function that does one-time cleanup on this object
        /// </summary>
        public System.Action CleanupAction
        {
            get; set;
        }

        /// <summary>
        /// Release resources that may not use .NET GC facilities
        /// </summary>
        public void Cleanup()
        {
            // Passing true runs CleanupAction. The finalizer is then suppressed, since the managed
            // cleanup has already happened.
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Track whether or not this object has been cleaned up.
        /// </summary>
        protected bool IsCleaned { get; private set; }

        /// <summary>
        /// CleanupAction runs only when cleaning is true, meaning an explicit Cleanup call and not
        /// the finalizer, because other managed objects may already be finalized by then. IsCleaned
        /// is set in both cases. Nothing stops a second call from running the action again.
        /// </summary>
        protected virtual void Cleanup(bool cleaning)
        {
            if (cleaning && CleanupAction != null)
                CleanupAction();

            IsCleaned = true;
        }

        /// <summary>
        /// The finalizer passes false, so CleanupAction is skipped and only IsCleaned is set.
        /// </summary>
        ~ResultPageViewModelBase()
        {
            Cleanup(false);
        }
        #endregion
    }
}
