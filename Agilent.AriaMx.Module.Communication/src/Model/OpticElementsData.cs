/*
 * Bindable model for one optic filter: a name plus two observable collections, one of filter-set
 * elements and one of crosstalk-correction presenters. Each setter ignores an unchanged value,
 * comparing the collections by reference, and otherwise raises PropertyChanged, so bound views
 * refresh when a whole collection is replaced. Edits inside a collection are reported by the
 * collection itself.
 */
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;
using System.Collections.ObjectModel;


namespace Agilent.AriaMx.Module.Communication.Model
{
    //NotificationObject
    public class OpticElementsData: NotificationObject
    {
        private string m_filterName;
        private ObservableCollection<FilterSetElementsData> m_filterSetElements;
        private ObservableCollection<CrosstalkCorrectionDataPresenter> m_crosstalkCorrectionElements;

        /// <summary>
        /// Both collections start empty rather than null.
        /// </summary>
        public OpticElementsData()
        {
            m_filterSetElements = new ObservableCollection<FilterSetElementsData>();
            m_crosstalkCorrectionElements = new ObservableCollection<CrosstalkCorrectionDataPresenter>();
        }

        public string FilterName
        {
            get { return m_filterName; }
            set
            {
                if (m_filterName == value)
                {
                    return;
                }

                m_filterName = value;
                RaisePropertyChanged(() => this.FilterName);
            }
        }

        public ObservableCollection<FilterSetElementsData> FilterSetElements
        {
            get { return m_filterSetElements; }
            set
            {
                if (m_filterSetElements == value)
                {
                    return;
                }

                m_filterSetElements = value;
                RaisePropertyChanged(() => this.FilterSetElements);
            }
        }

        /// <summary>
        /// The property name differs from its backing field; change notification uses the property
        /// name, which is the name bindings must use.
        /// </summary>
        public ObservableCollection<CrosstalkCorrectionDataPresenter> CrosstalkSetElements
        {
            get { return m_crosstalkCorrectionElements; }
            set
            {
                if (m_crosstalkCorrectionElements == value)
                {
                    return;
                }

                m_crosstalkCorrectionElements = value;
                RaisePropertyChanged(() => this.CrosstalkSetElements);
            }
        }
    }
}
