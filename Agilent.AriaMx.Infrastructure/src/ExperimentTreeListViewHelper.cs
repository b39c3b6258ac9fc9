using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Builds and filters the two-level owner/experiment tree shown for stored experiments.
    /// </summary>
    public static class ExperimentTreeListViewHelper
    {

        /// <summary>
        /// This method converts the experiment list into a two level node structure containing current users and other users experiments.
        /// </summary>
        /// <param name="experimentCollection"> experiment collection obtained from the database</param>
        /// <returns> Hierarchical node structure containing experiment data.</returns>
        /// <status>@Reviewed</status>
        public static ObservableCollection<OwnerNode> PopulateHierarchicalDataStructure(ObservableCollection<ComplianceExperimentInfo> experimentCollection, Action experimentSelectedNotificationAction = null)
        {
            var hierarchicalArrangement = new ObservableCollection<OwnerNode>();
            var loginUserNode = new OwnerNode();
            var otherUserNode = new OwnerNode();

            // The logged-in user's node is always first and the other users' node second, even
            // when both stay empty.
            hierarchicalArrangement.Add(loginUserNode);
            hierarchicalArrangement.Add(otherUserNode);

            otherUserNode.Name = "Other Users";

            // Throws if the located service does not implement IExtendedExperimentService, because
            // the cast then yields null.
            var dbService = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IExperimentService>() as IExtendedExperimentService;
            loginUserNode.Name = dbService.CurrentUserDetails.UserName;

            if (experimentCollection != null)
            {
                // One node per distinct ExperimentId; its snapshots are ordered by Date, oldest
                // first.
                foreach (var item in experimentCollection.Select(n => new { n.ExperimentId }).Distinct())
                {
                    var sameExperiment = from sn in experimentCollection
                                         where sn.ExperimentId == item.ExperimentId
                                         orderby sn.Date
                                         select sn;
                    var databaseExperimentNode = new DatabaseExperimentNode(sameExperiment) { ExperimentSelectedNotificationAction = experimentSelectedNotificationAction };
                    // An experiment goes under the current user if any of its snapshots belongs to
                    // that user, even when others belong to other users.
                    if (sameExperiment.ToList().Exists(n => n.DatabaseUserName.Equals(loginUserNode.Name)))
                    {
                        loginUserNode.ExperimentItems.Add(databaseExperimentNode);
                    }
                    else
                    {
                        otherUserNode.ExperimentItems.Add(databaseExperimentNode);
                    }
                }

                // Only one group is expanded, and the current user's group wins when both have
                // items.
                if (loginUserNode.ExperimentItems.Count > 0)
                {
                    loginUserNode.IsExpanded = true;
                }
                else if (otherUserNode.ExperimentItems.Count > 0)
                {
                    otherUserNode.IsExpanded = true;
                }
                loginUserNode.SortItems("Name", ListSortDirection.Ascending);
                otherUserNode.SortItems("Name", ListSortDirection.Ascending);

            }

            return hierarchicalArrangement;
        }

        /// <summary>
        /// This methods searches the experiment based on experiment name obtained as input from the search box.
        /// </summary>
        /// <param name="experimentCollection">The entire experiment collection obtained from the database.</param>
        /// <param name="searchKeyword">Search keyword provided by the user.</param>
        /// <returns> The complete experiment list from database during an empty search and specific experiment list based on the user search criteria. </returns>
        /// <status>@Reviewed</status>
        public static void SearchExperiment(ObservableCollection<OwnerNode> experimentCollection, string searchKeyword,out bool foundResults)
        {
            foundResults = false;

            if (searchKeyword == null)
            {
                return;
            }

            // A whitespace-only keyword leaves visibility unchanged and reports no results.
            if (searchKeyword.Length > 0 && string.IsNullOrWhiteSpace(searchKeyword))
            {
                return;
            }

            // An empty keyword shows every experiment again and counts as a match.
            if (searchKeyword.Equals(string.Empty))
            {
                foreach (var item in experimentCollection)
                {
                    foreach (var expNode in item.ExperimentItems)
                    {
                        expNode.IsVisible = true;
                    }
                }
                foundResults = true;
                return;
            }

            foreach (var item in experimentCollection)
            {
                // A trailing star is appended, so "ab" matches names starting with "ab"; the
                // append happens only on the first pass because the keyword then ends with a star.
                if (!searchKeyword.EndsWith("*"))
                {
                    searchKeyword += "*";
                }

                var wildCard = new System.Text.RegularExpressions.Regex(WildcardToRegex(searchKeyword), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var foundExperimentItems = item.ExperimentItems.Where(var => wildCard.IsMatch(var.Name));
                foreach (var expNode in item.ExperimentItems)
                {
                    // Every item is hidden first, then the matches are shown again, so non-matches
                    // stay hidden.
                    expNode.IsVisible = false;
                }
                foreach (var expNode in foundExperimentItems)
                {
                    expNode.IsVisible = true;
                }
                // foundResults is set if any group has a match.
                if (foundExperimentItems.Count() > 0)
                {
                    foundResults = true;
                }
            }
        }

        /// <summary>
        /// This method fetches all the selected experiment from the treelistview.
        /// </summary>
        /// <param name="experimentCollection">selected list from the TreeListView.</param>
        /// <returns>Mulltiple Checked snapshots in the List.</returns>
        public static List<ComplianceExperimentInfo> FetchSelectedExperiments(ObservableCollection<OwnerNode> experimentCollection)
        {
            var expToReturn = new List<ComplianceExperimentInfo>();
            foreach (var item in experimentCollection)
            {
                foreach (var expNode in item.ExperimentItems)
                {
                    // Only checked snapshots are collected, regardless of which owner group they
                    // sit in.
                    foreach (var sn in expNode.SnapshotNodeItems)
                    {
                        if (sn.IsChecked)
                        {
                            expToReturn.Add(sn.ComplianceExperimentInfo);
                        }
                    }
                }
            }
            return expToReturn;
        }

        public static string WildcardToRegex(string pattern)
        {
            // Only '*' is a wildcard; all other characters are escaped, so "a.b*" becomes
            // "^a\.b.*$".
            return "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + "$";
        }
    }
}
