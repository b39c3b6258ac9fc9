/*
 * Tracks which dyes and which well types are filtered out, and reports changes through
 * PropertyChanged. Each Hashtable works as a set, with the name as both key and value. The Set
 * methods add or remove a name and raise the event only when membership really changes. The event
 * uses "Dye" or "Well" as the property name, so listeners can tell which filter changed. The Is
 * methods only check membership.
 */
using System.Collections;
using System.ComponentModel;

namespace Agilent.AriaMx.ModelNew.PlateRun
{
    public class FilterPanelInfo : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Methods

        public FilterPanelInfo()
        {

        }
        /// <summary>
        ///     SetDyeFilter - set the dye filter 
        /// </summary>
        /// <param name="dyeName"></param>
        /// <param name="filter">true if filtered out"/></param>
        public void SetDyeFilter(string dyeName, bool filter)
        {
            // Adding a name that is already present, or removing one that is absent, does nothing
            // and raises no event, so repeated calls cause no extra notifications.
            if (filter == true)
            {
                // Hashtable throws on a null key, so dyeName must not be null here, unlike in
                // IsDyeFiltered.
                if (this.dyesToFilter.ContainsKey(dyeName) == false)
                {
                    this.dyesToFilter.Add(dyeName, dyeName);
                    NotifyPropertyChanged("Dye");
                }
            }
            else
            {
                if (this.dyesToFilter.ContainsKey(dyeName) == true)
                {
                    this.dyesToFilter.Remove(dyeName);
                    NotifyPropertyChanged("Dye");
                }
            }
        }

        public bool IsDyeFiltered(string dyeName)
        {
            // A null name counts as not filtered, so it never reaches ContainsKey, which rejects
            // null.
            if (dyeName == null)
            {
                return false;
            }

            return this.dyesToFilter.ContainsKey(dyeName);
        }

        /// <summary>
        /// Set the well filter
        /// </summary>
        /// <param name="wellType"></param>
        /// <param name="filter"></param>
        public void SetWellFilter(string wellType, bool filter)
        {
            if (filter == true)
            {
                if (this.wellTypesToFilter.ContainsKey(wellType) == false)
                {
                    this.wellTypesToFilter.Add(wellType, wellType);
                    NotifyPropertyChanged("Well");
                }
            }
            else
            {
                if (this.wellTypesToFilter.ContainsKey(wellType) == true)
                {
                    this.wellTypesToFilter.Remove(wellType);
                    NotifyPropertyChanged("Well");
                }
            }
        }

        /// <summary>
        /// Check to see if this well type is filtered out
        /// </summary>
        /// <param name="wellType"></param>
        /// <returns></returns>
        public bool IsWellFiltered(string wellType)
        {
            // Matching is exact and case-sensitive, because Hashtable compares string keys with
            // default string equality.
            return this.wellTypesToFilter.ContainsKey(wellType);

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Both sets start empty, so nothing is filtered until a Set call adds a name.
        /// </summary>
        private Hashtable dyesToFilter = new Hashtable();
        private Hashtable wellTypesToFilter = new Hashtable();

        private void NotifyPropertyChanged(string PropertyName)
        {
            // Raising is skipped when no listener is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion
    }
}
