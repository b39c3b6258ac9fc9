/*
 * Bindable list item pairing an AnalysisTerm with a description and a checked flag. Each setter
 * returns early when the value is unchanged, so PropertyChanged fires only on a real change.
 */
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Analysis
{
    public class AnalysisTermData:NotificationObject
    {
        private bool m_isChecked;
        private AnalysisTerm m_analysisTerm;
        private string m_description;
        public AnalysisTermData()
        {
        }
        public AnalysisTerm AnalysisTerm
        {
            get
            {
                return m_analysisTerm;
            }
            set
            {
                if (m_analysisTerm == value) return;
                m_analysisTerm = value;
                RaisePropertyChanged(() => this.AnalysisTerm);
            }
        }
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                // Strings compare by value, so assigning an equal string raises no notification.
                if (m_description == value) return;
                m_description = value;
                RaisePropertyChanged(() => this.Description);
            }
        }
        public bool IsChecked
        {
            get
            {
                return m_isChecked;
            }
            set
            {
                if (m_isChecked == value) return;
                m_isChecked = value;
                RaisePropertyChanged(() => this.IsChecked);
            }
        }
    }
}
