/*
 * Wraps one crosstalk-correction entry for data binding, holding a short filter set name, a
 * percentage and a default value, and raising change notifications so bound views refresh. Three
 * constructors serve different sources: a bare name, a name and percentage pair tied to a parent
 * filter set, and a configuration info object. DisplayName adds an asterisk when the percentage
 * differs from its reference value. For pair-built entries the reference is looked up in the
 * global dye configuration; otherwise it is DefaultValue. SameFilterSet matches on the full,
 * unsplit name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Infrastructure
{
    public class CrosstalkCorrectionDataPresenter : NotificationObject
    {
        private string m_filtersetName;
        public string FiltersetName
        {
            get { return m_filtersetName; }
            set
            {
                m_filtersetName = value;
                RaisePropertyChanged(() => FiltersetName);
            }
        }

        private double m_percentage;
        public double Percentage
        {
            get { return m_percentage; }
            set
            {
                // An equal value returns early so no notification fires; DisplayName is raised as
                // well because its asterisk depends on Percentage.
                if (m_percentage == value) return;
                m_percentage = value;
                RaisePropertyChanged(() => Percentage);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        private double m_defaultValue;
        public double DefaultValue
        {
            get { return m_defaultValue; }
            set
            {
                m_defaultValue = value;
                RaisePropertyChanged(() => DefaultValue);
            }
        }

        private string m_filtersetFullName;
        private bool m_isOpticalConfiguration;
        private string m_parentName;
        public string DisplayName
        {
            // Uses exact double equality. Example: a percentage of 2.5 against a configured 2.0
            // gives "name*". When no filter set and entry match, the DefaultValue comparison at
            // the end decides instead.
            get 
            {
                if(!m_isOpticalConfiguration)
                {
                    foreach(FilterSetInfo info in DyeConfiguration.AriaMxDyeConfiguration.Filtersets)
                    {
                        if (info.DisplayFilterName != m_parentName) continue;
                        foreach(CrosstalkCorrectionInfo xtalk in info.CrosstalkCorrectionInfoList)
                        {
                            if(xtalk.FiltersetName == m_filtersetName)
                            {
                                if (xtalk.Percentage == Percentage)
                                    return m_filtersetName;
                                return String.Format("{0}*", m_filtersetName);
                            }
                        }
                    }
                }
                if (Percentage == DefaultValue)
                    return m_filtersetName;
                return String.Format("{0}*", m_filtersetName); 
            }
        }



        public CrosstalkCorrectionDataPresenter(string filtersetName)
        {
            // Keeps only the text before the first space, so "ROX (b)" becomes "ROX"; the full
            // string is kept for SameFilterSet.
            string[] strParts = filtersetName.Split(' ');
            FiltersetName = strParts[0];
            
            m_filtersetFullName = filtersetName;
        }

        public CrosstalkCorrectionDataPresenter(KeyValuePair<string, double> keyValuePair, string filterSetName)
        {
            string[] strParts = keyValuePair.Key.Split(' ');
            FiltersetName = strParts[0];
            Percentage = keyValuePair.Value ;
                      
            m_filtersetFullName = keyValuePair.Key;

            m_isOpticalConfiguration = false;
            // This parent filter set name selects which configured filter set DisplayName searches
            // for the matching crosstalk entry.
            m_parentName = filterSetName;
        }

        public CrosstalkCorrectionDataPresenter(CrosstalkCorrectionInfo info)
        {
            FiltersetName = info.FiltersetName;
            Percentage = info.Percentage;
            DefaultValue = info.DefaultValue;
            m_filtersetFullName = info.FiltersetName;
            m_isOpticalConfiguration = true;
        }

        public bool SameFilterSet(string filterset)
        {
            return m_filtersetFullName == filterset;
        }
        
    }       
}
