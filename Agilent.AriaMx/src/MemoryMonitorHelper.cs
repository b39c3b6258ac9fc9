/*
 * Samples this process's private working set in kilobytes on a background loop that starts at
 * construction and never ends. When usage exceeds a threshold, it shows a tray balloon warning.
 * Otherwise it removes the tray icon, which the balloon's closed handler also does. The threshold
 * and the sampling interval default to 1,600,000 KB and 30,000 ms, with app settings able to
 * override them. The single tray icon is shared between the worker loop and the balloon handler.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;


namespace Agilent.AriaMx
{
    /// <summary>
    /// Checks stable memory and posts alert.
    /// </summary>
    public class MemoryMonitorHelper
    {
        private NotifyIcon m_notifyIcon;

        private string m_processInstanceName;

        /// <summary>
        /// In kilobytes, the unit GetProcessMemoryUsage returns. 1,600,000 KB is about 1.5 GiB.
        /// </summary>
        private int m_maxStableMemory = 1600000;

        /// <summary>
        /// Milliseconds slept after each check.
        /// </summary>
        private int m_stableMemoryCheckingInterval = 30000;

        private BackgroundWorker m_stableMemoryMonitorWorker;

        #region Constructor

        public MemoryMonitorHelper()
        {
            // The defaults apply when a setting is missing or unparsable, or when there is no
            // configuration at all.
            if (AriaMxConfigurationManager.Current.ApplicationConfiguration != null)
            {
                // A missing setting falls back through ??. The reset below is needed because a
                // failed TryParse sets the out value to 0.
                if (!int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("MaxStableMemory") ?? "1600000", out m_maxStableMemory))
                    m_maxStableMemory = 1600000;
                if (!int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("StableMemoryCheckingInterval") ?? "30000", out m_stableMemoryCheckingInterval))
                    m_stableMemoryCheckingInterval = 30000;
            }
            
            // Initialize background working thread.
            m_stableMemoryMonitorWorker = new BackgroundWorker();
            m_stableMemoryMonitorWorker.DoWork += StableMemoryMonitorWorker_DoWork;
            // The worker runs for the lifetime of the process. Its loop has no exit condition.
            m_stableMemoryMonitorWorker.RunWorkerAsync();
        }

        #endregion

        #region Private Methods

        /// <summary>Parse the instance name of the specified process.</summary>
        /// <param name="processId">The target process id.</param>
        /// <returns>The simple instance name of the target process if exists</returns> 
        private string GetProcessInstanceName(int processId)
        {
            // Get the instance name of the process id
            PerformanceCounterCategory category = new PerformanceCounterCategory("Process");
            string[] instances = category.GetInstanceNames();
            foreach (string instance in instances)
            {
                // Performance counter instance names can carry suffixes such as "#1" when several
                // processes share a name. Each instance's "ID Process" value is therefore compared
                // with the target id. The true argument opens the counter read-only.
                using (PerformanceCounter counter = new PerformanceCounter("Process", "ID Process", instance, true))
                {
                    int val = (int)counter.RawValue;
                    if (val == processId)
                    {
                        return instance;
                    }
                }
            }
            // If no instance matches, the plain process name is used, which can be ambiguous when
            // several processes share it.
            return Process.GetCurrentProcess().ProcessName;
        }

        private void ShowNotifyIcon()
        {
            // The icon is created once and reused until DisposeNotifyIcon releases it. The icon
            // image is reloaded on every call.
            if (m_notifyIcon == null)
            {
                m_notifyIcon = new NotifyIcon();
                m_notifyIcon.BalloonTipClosed += NotifyIcon_BalloonTipClosed;
            }
            
            m_notifyIcon.Visible = true;
            m_notifyIcon.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Agilent.AriaMx.Aplication icon (256x256).ico"));
            // Shown again on every check while memory stays high.
            m_notifyIcon.ShowBalloonTip(600000, LocalizationManager.Title, LocalizationManager.GetLocalizedString("HighMemoryConsumptionMessage"), ToolTipIcon.Warning);
        }

        #endregion

        #region Internal Methods

        /// <summary>Get the current process's memory usage (Working Set-Private) in kb.</summary>
        public double GetProcessMemoryUsage()
        {
            if (string.IsNullOrEmpty(m_processInstanceName))
            {
                // The instance name is looked up once and cached, since the scan over all process
                // instances is costly.
                m_processInstanceName = GetProcessInstanceName(Process.GetCurrentProcess().Id);
            }
            using (PerformanceCounter p = new PerformanceCounter())
            {
                p.CategoryName = "Process";
                p.CounterName = "Working Set - Private";
                p.InstanceName = m_processInstanceName;
                // NextValue returns bytes, converted here to kilobytes. For example, 2,000,000,000
                // bytes is about 1,953,125 KB, which is above the default threshold.
                return p.NextValue() / 1024.0;
            }
        }

        public void DisposeNotifyIcon()
        {
            if (m_notifyIcon != null)
            {
                // Unhooking, hiding and nulling let a later ShowNotifyIcon build a fresh icon. A
                // second call does nothing, because of the null check.
                m_notifyIcon.BalloonTipClosed -= NotifyIcon_BalloonTipClosed;
                m_notifyIcon.Visible = false;
                m_notifyIcon.Dispose();
                m_notifyIcon = null;
            }
        }

        #endregion

        #region Event Handlers

        private void StableMemoryMonitorWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    var memUsage = GetProcessMemoryUsage();
                    if (memUsage > m_maxStableMemory)
                    {
                        ShowNotifyIcon();
                    }
                    else
                    {
                        DisposeNotifyIcon();
                    }
                }
                catch (Exception ex)
                {
                    Util.Logger.Log(ex);
                }

                System.Threading.Thread.Sleep(m_stableMemoryCheckingInterval);
            }
        }


        private void NotifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            // Closing the balloon removes the icon. If memory is still high, the next check shows
            // it again.
            DisposeNotifyIcon();
        }


        #endregion
    }
}
