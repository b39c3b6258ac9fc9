/*
 * Tells a listener that progress has paused, handing over the action that resumes it and whether a
 * resume button should be offered.
 */
using System;

namespace Agilent.AriaMx.Module.Qualification
{
    public class ProgressPausedEventArgs : EventArgs
    {
        public Action ResumeAction { get; private set; }

        public bool ShowResumeButton { get; private set; }

        public ProgressPausedEventArgs(Action resumeAction, bool showResumeButton)
        {
            ResumeAction = resumeAction;
            ShowResumeButton = showResumeButton;
        }
    }
}
