/*
 * Holds the crosstalk percentages recorded for one filter set, which is identified by the first
 * space-separated word of its name. SameFilterset compares names by that word, but GetPercentage
 * looks up entries by their full name.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Analysis
{
    public class CrosstalkCorrectionElementData
    {
        private string m_filterSetName;

        public string FilterSetName
        {
            get
            {
                return m_filterSetName;
            }
            set
            {
                // Keeps only the text before the first space; for example "ABC xyz" is stored as
                // "ABC". A null value throws.
                string[] sections = value.Split(' ');
                m_filterSetName = sections[0];
            }
        }

        public List<CrosstalkCorrectionDataPresenter> CrosstalkList { get; set; }

        public CrosstalkCorrectionElementData()
        {
            CrosstalkList = new List<CrosstalkCorrectionDataPresenter>();
        }

        public bool SameFilterset(string filtersetname)
        {
            string[] sections = filtersetname.Split(' ');
            return (sections[0] == FilterSetName);
        }

        /// <summary>
        /// Returns the percentage of the first entry whose name matches exactly, or 0.0 when no
        /// entry matches.
        /// </summary>
        public double GetPercentage(string filtersetname)
        {
            double Percentage = 0.0;

            for (int i = 0; i < CrosstalkList.Count; i++)
            {
                if (CrosstalkList[i].FiltersetName == filtersetname)
                {
                    Percentage = CrosstalkList[i].Percentage;
                    break;
                }
            }

            return Percentage;
        }
    }
}
