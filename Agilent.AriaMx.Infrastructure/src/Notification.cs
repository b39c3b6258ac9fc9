/*
 * Carries a message, a NotificationType status and an optional link split into start text, link
 * text and end text, backed by either a Url or a Command callback with a Tag. The argument-taking
 * constructors stamp Date with the local DateTime.Now and mark the entry as new, and DayTime
 * formats that Date relative to the current day. Only IsNewNotificationStatus raises
 * PropertyChanged; the rest are auto-properties whose changes are not announced.
 */
using System;
using System.Linq.Expressions;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Class that stores notifications that are displayed in the notification panel view.
    /// </summary>
    public class Notification : NotificationObject
    {
        #region Members
        private bool m_isNewNotificaionStatus;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every property at its default: Date is DateTime.MinValue and
        /// IsNewNotificationStatus is false, unlike the other constructors.
        /// </summary>
        public Notification()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="Notification"/> class.
        /// </summary>
        public Notification(string Message, NotificationType NotificationStatus,
            bool HaveLink, string StartLinkText, string LinkText,
            string EndLinkText, string Url)
        {
            this.Message = Message;
            this.NotificationStatus = NotificationStatus;
            this.HaveLink = HaveLink;
            this.Url = Url;
            this.Date = DateTime.Now;
            this.StartLinkText = StartLinkText;
            this.LinkText = LinkText;
            this.EndLinkText = EndLinkText;
            this.IsNewNotificationStatus = true;
        }

        /// <summary>
        /// Takes a Command callback and a Tag in place of a url parameter.
        /// </summary>
        public Notification(string Message, NotificationType NotificationStatus,
            bool HaveLink, string StartLinkText, string LinkText,
            string EndLinkText, Action<object> Command, object Tag)
        {
            this.Message = Message;
            this.NotificationStatus = NotificationStatus;
            this.HaveLink = HaveLink;
            this.Url = Url;
            this.Date = DateTime.Now;
            this.StartLinkText = StartLinkText;
            this.LinkText = LinkText;
            this.EndLinkText = EndLinkText;
            this.IsNewNotificationStatus = true;
            this.Command = Command;
            this.Tag = Tag;

        }

        /// <summary>
        /// Creates an instance of the <see cref="Notification"/> class.
        /// </summary>
        public Notification(string Message, NotificationType NotificationStatus, bool HaveLink)
        {
            // Link texts, Url, Command and Tag stay null with this overload, even when HaveLink is
            // true.
            this.Message = Message;
            this.NotificationStatus = NotificationStatus;
            this.HaveLink = HaveLink;
            this.Date = DateTime.Now;
            this.IsNewNotificationStatus = true;
        }

        #endregion

        #region Properties
        #region Public

        public string Message
        {
            get;
            set;
        }

        public NotificationType NotificationStatus
        {
            get;
            set;
        }

        public bool HaveLink
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public DateTime Date
        {
            get;
            set;
        }
        public Action<object> Command
        {
            get;
            set;
        }

        public string DayTime
        {
            get
            {
                // Computed on each read against the local clock. A Date today at 14:05 reads
                // "Today 2:05 PM", while any other day puts the day, full month name and year
                // before the time, all in en-US. The value is never re-announced, so a bound view
                // keeps showing "Today" until it re-reads the property.
                if (this.Date.Date == DateTime.Now.Date)
                    return "Today " + Date.ToString("h:mm tt", LocalizationManager.EnUSCulture);
                else
                    return Date.ToString("d MMMM yyyy h:mm tt", LocalizationManager.EnUSCulture);
            }
        }
        #endregion

        #endregion

        #region Properties

        #region Public

        public string StartLinkText
        {
            get; set;
        }

        public string LinkText
        {
            get; set;
        }

        public string EndLinkText
        {
            get; set;
        }

        /// <summary>
        /// Set to true by the argument-taking constructors; PropertyChanged is raised only when the
        /// value actually changes, so setting it false twice notifies once.
        /// </summary>
        public bool IsNewNotificationStatus
        {
            get
            {
                return this.m_isNewNotificaionStatus;
            }
            set
            {
                if (value != this.m_isNewNotificaionStatus)
                {
                    this.m_isNewNotificaionStatus = value;
                    this.RaisePropertyChanged(() => this.IsNewNotificationStatus);
                }
            }
        }

        public object Tag
        {
            get;
            set;
        }

        #endregion

        #endregion
    }
}
