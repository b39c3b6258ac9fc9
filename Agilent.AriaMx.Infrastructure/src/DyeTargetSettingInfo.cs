/*
 * Holds a dye target's name and initial quantity as plain settable values without change
 * notification.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class DyeTargetSettingInfo
    {
        /// <summary>
        /// Starts empty rather than null; both setters skip equal values and have no other effect.
        /// </summary>
        private string m_dyeTargetName = string.Empty;
        public string TargetName
        {
            get { return m_dyeTargetName; }
            set
            {
                if (m_dyeTargetName == value)
                    return;
                m_dyeTargetName = value;
            }
        }

        private double m_dyeInitQuantity;
        public double InitQuantity
        {
            get { return m_dyeInitQuantity; }
            set
            {
                if (m_dyeInitQuantity == value)
                    return;
                m_dyeInitQuantity = value;
            }
        }
    }
}
