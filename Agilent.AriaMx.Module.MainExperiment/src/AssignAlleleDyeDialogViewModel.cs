/*
 * Builds the list of dye names offered when choosing the dyes for allele A and allele B, using the
 * dyes a plate protocol has assigned to wells. Initialize stores the key and the model, then
 * rebuilds the list. The rebuild adds each assigned, non-empty, non-reference dye once, drops
 * entries that are no longer assigned, and makes sure a localized "none" entry sits at the front.
 * It then resets both selections to that entry. The same collection instance is kept across calls,
 * so a second Initialize merges into the entries already there.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.MainExperiment
{
    public class AssignAlleleDyeDialogViewModel : NotificationObject
    {
        #region Constructor

        /// <summary>
        /// The "none" entry is built once per instance by wrapping the localized text in angle
        /// brackets: localized text "None" gives "&lt;None&gt;".
        /// </summary>
        public AssignAlleleDyeDialogViewModel()  
        {
            r_none = string.Format("<{0}>", LocalizationManager.GetLocalizedString("NoneWithoutBracket"));
        }

        #endregion

        #region Public_Methods

        /// <summary>
        /// The model must be set before the rebuild, which reads it right away; a null model makes
        /// the rebuild throw.
        /// </summary>
        public void Initialize(string key, IPlateProtocolModel plateProtocolModel)
        {
            Key = key;
            PlateProtocolModel = plateProtocolModel;
            UpdateAlleleDyeList();
        }

        #endregion

        #region Properties
        
        public IPlateProtocolModel PlateProtocolModel { get; set; }


        /// <summary>
        /// The setter raises change notification only when a different collection instance is
        /// assigned.
        /// </summary>
        public ObservableCollection<string> AlleleDyeList
        {
            get { return m_alleleDyeList; }
            set
            {
                if (m_alleleDyeList != value)
                {
                    m_alleleDyeList = value;
                    RaisePropertyChanged(() => AlleleDyeList);
                }
            }
        }

        public string AlleleADyeSelectedItem
        {
            get
            {
                return m_selectedAlleleADye;
            }
            set
            {
                if (m_selectedAlleleADye == value)
                    return;

                m_selectedAlleleADye = value;
                RaisePropertyChanged(() => AlleleADyeSelectedItem);
            }
        }

        public string AlleleBDyeSelectedItem
        {
            get
            {
                return m_selectedAlleleBDye;
            }
            set
            {
                if (m_selectedAlleleBDye == value)
                    return;

                m_selectedAlleleBDye = value;
                RaisePropertyChanged(() => AlleleBDyeSelectedItem);
            }
        }

        public bool ConvertStatus { get; set; }
        public string Key { get; set; }

        #endregion

        #region Private_Methods

        /// <summary>
        /// The list is updated in place: it adds new assigned dyes, removes stale ones, and then
        /// ensures the "none" entry is present.
        /// </summary>
        private void UpdateAlleleDyeList()
        {
            //only display dyes which have channel color.
            HashSet<string> allDyeNames = PlateProtocolModel.GetUniqueAssignedDyeNames();

            string referenceDye = PlateProtocolModel.ReferenceDye;

            foreach (var dye in allDyeNames)
            {
                // Empty or null dye names from the model are never offered.
                if (string.IsNullOrEmpty(dye))
                    continue;

                if (!string.IsNullOrEmpty(referenceDye) && referenceDye == dye)
                    continue;

                // The Contains check stops a dye already in the list from being added twice when
                // Initialize runs again.
                if (!m_alleleDyeList.Contains(dye))
                    m_alleleDyeList.Add(dye);                      
            }

            // Remove the Reference Dye, becasue that is allocated to the Endpoint DropDown
            if (!string.IsNullOrEmpty(referenceDye) && m_alleleDyeList.Contains(referenceDye))
                m_alleleDyeList.Remove(referenceDye);

            // Remove any items that are no longer in the plate (assigned to wells)
            // (e.g. The user removed B-Dye entirely, so we must remove it from the dropdown.)           
           {
               // Removals are collected first because removing items from the collection while the
               // foreach below enumerates it would throw.
               var toRemove = new List<string>();

               // The "none" entry is not an assigned dye, so it lands in toRemove and is added
               // back below. For example, list [<None>, FAM, HEX] with only FAM assigned becomes
               // [FAM], then [<None>, FAM].
               foreach (var dye in this.AlleleDyeList)
               {
                   bool found = false;

                    foreach (var test in allDyeNames)
                    {
                        if (test == dye)
                            found = true;
                    }

                   if (!found)
                       toRemove.Add(dye);
               }

               foreach (var dye in toRemove)
                   m_alleleDyeList.Remove(dye);


               // MUST have a 'None' option
               if (!m_alleleDyeList.Contains(r_none))
               {
                   // Both branches leave the "none" entry at index 0.
                   if (m_alleleDyeList.Count > 0)
                       m_alleleDyeList.Insert(0, r_none);
                   else
                       m_alleleDyeList.Add(r_none);
               }

                //Copy into the public List once it is fully updated
               this.AlleleDyeList = m_alleleDyeList;

               // Each rebuild discards any earlier choice and starts both alleles at "none".
               this.AlleleADyeSelectedItem = r_none;
               this.AlleleBDyeSelectedItem = r_none;
           }


           
        }


        #endregion

        #region Data
        /// <summary>
        /// Created once with the instance; new dyes are appended at the end, after the "none"
        /// entry.
        /// </summary>
        private ObservableCollection<string> m_alleleDyeList = new ObservableCollection<string>();

        private string m_selectedAlleleADye;
        private string m_selectedAlleleBDye;

        private readonly string r_none;

        #endregion
    }
}
