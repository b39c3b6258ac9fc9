/*
 * Publishes progress updates for a progress bar through Prism's IEventAggregator as
 * UpdateProgressBarEvent messages. Whether the bar should be shown is fixed at construction and
 * sent with every value, and when no aggregator was given, reports are dropped silently.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Storage
{
    internal class ProgressBarChanges
    {

        readonly IEventAggregator m_eventAggregrator;
        readonly Boolean m_showProgressBar = false;

        internal ProgressBarChanges(IEventAggregator eventAggregator, Boolean showProgressBar)
        {
            m_eventAggregrator = eventAggregator;
            m_showProgressBar = showProgressBar;
        }
             
        internal void ReportProgress(int progress)
        {
            ProgressData data = new ProgressData { ShowProgress = m_showProgressBar, Value = progress };
            // A null aggregator is allowed: ReportProgress then builds the data and discards it
            // without publishing.
            if (m_eventAggregrator != null)
            {
                m_eventAggregrator.GetEvent<UpdateProgressBarEvent>().Publish(data);
            }
        }

        internal void ReportProgress(int progress, string displayText)
        {
            ProgressData data = new ProgressData { ShowProgress = m_showProgressBar, Value = progress };
            // This overload differs from the one above only in setting Text, so a report without
            // text leaves Text at the default value of ProgressData.
            data.Text = displayText;
            if (m_eventAggregrator != null)
            {
                m_eventAggregrator.GetEvent<UpdateProgressBarEvent>().Publish(data); 
            }
        }
    }
}
