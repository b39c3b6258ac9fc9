/*
 * Holds a caption, its tooltip text and an all-items-selected flag for data binding. Each setter
 * compares the new value with the stored one and assigns and raises a Prism change notification
 * only when they differ, so setting an equal value again notifies nobody. ToString returns the
 * caption, so a control that shows the object as text displays its caption.
 */
using Microsoft.Practices.Prism.ViewModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Agilent.AriaMx.Module.PlateSetup
{
    public class GenericPlateHeaderButtonInfo : NotificationObject
    {
        #region Member Data

        private string m_caption;
        private string m_captionTooltip;
        /// <summary>
        /// Starts false, so a new instance reports no items selected until the setter is called.
        /// </summary>
        private bool m_allItemsSelected;

        #endregion

        /// <summary>
        /// gets or sets the Caption
        /// </summary>
        public string Caption
        {
            get
            {
                return m_caption;
            }
            set
            {
                if (m_caption != value)
                {
                    m_caption = value;
                    // The property name comes from the lambda rather than a string, so renaming
                    // the property keeps the notification matched to it.
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        /// <summary>
        /// Gets or sets caption tool tip
        /// </summary>
        public string CaptionTooltip
        {
            get
            {
                return m_captionTooltip;
            }
            set
            {
                if (m_captionTooltip != value)
                {
                    m_captionTooltip = value;
                    RaisePropertyChanged(() => CaptionTooltip);
                }
            }
        }

        public bool AllItemsSelected
        {
            get
            {
                return m_allItemsSelected;
            }
            set
            {
                if (m_allItemsSelected != value)
                {
                    m_allItemsSelected = value;
                    RaisePropertyChanged(() => AllItemsSelected);
                }
            }
        }

        /// <summary>
        /// Converts to string
        /// </summary>
        public override string ToString()
        {
            // Returns null while Caption has never been set.
            return Caption;
        }
    }
}
