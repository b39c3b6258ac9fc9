/*
 * Bindable model pairing a dye name with a string describing its brush. Each setter raises
 * PropertyChanged only when the value actually changes.
 */
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Communication;

namespace Agilent.AriaMx.Module.Communication.Model
{
    public class FilterSetElementsData : NotificationObject
    {
        private string m_dyeName;
        private string m_dyeBrushString;

        public FilterSetElementsData()
        { }

        public string DyeName
        {
            get
            {
                return m_dyeName;
            }
            set
            {
                // An equal value, including null for null, returns early, so bindings get no
                // redundant notification.
                if (m_dyeName == value)
                    return;

                m_dyeName = value;
                // The lambda names the property from the expression, so a rename keeps the
                // notification correct.
                RaisePropertyChanged(() => this.DyeName);
            }
        }

        public string DyeBrushString
        {
            get
            {
                return m_dyeBrushString;
            }
            set
            {
                if (m_dyeBrushString == value)
                    return;

                m_dyeBrushString = value;
                RaisePropertyChanged(() => this.DyeBrushString);
            }
        }
    }
}
