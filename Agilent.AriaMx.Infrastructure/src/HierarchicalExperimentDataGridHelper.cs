/*
 * Builds and queries a two-owner tree of experiments for a hierarchical data grid.
 * GetFlatDataInfoList sorts experiment records by date. It places one link node per ExperimentId
 * under either a current-user node or an "Other Users" node, and creates one data node per record
 * under that link node. It returns the current user's flat list and hands both owner nodes back
 * through an out parameter. SearchExperiment then shows or hides each owner's direct children by a
 * case-insensitive wildcard match on their names. FetchSelectedExperiments walks the owner nodes
 * to collect the records of checked nodes two levels down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.Infrastructure
{
    public class HierarchicalExperimentDataGridHelper
    {
        public static ObservableCollection<FlatDataInfo<ExperimentDataInfo>> GetFlatDataInfoList(ObservableCollection<ComplianceExperimentInfo> experimentInfoCollection, out List<HierarchicalDataInfo<ExperimentDataInfo>> ownerList)
        {
            // ToList copies the records, so sorting leaves the caller's collection untouched.
            // List.Sort is not stable, so records with equal dates may come out in any order.
            List<ComplianceExperimentInfo> sortedList = experimentInfoCollection.ToList();
            sortedList.Sort((d1, d2) => DateTime.Compare(d1.Date, d2.Date));

            // The service comes from the global service locator. If it does not implement
            // IExtendedExperimentService, the as-cast yields null and the next line throws.
            IExtendedExperimentService eeService = ServiceLocator.Current.GetInstance<IExperimentService>() as IExtendedExperimentService;
            string currentUserName =  eeService.CurrentUserDetails.UserName;
            // The first owner is named after the current user and the second collects everyone
            // else. Only the first gets true as its third constructor argument.
            HierarchicalDataInfo<ExperimentDataInfo> ownerA = new HierarchicalDataInfo<ExperimentDataInfo>(null, new ExperimentDataInfo(currentUserName, null, null), true, false);
            HierarchicalDataInfo<ExperimentDataInfo> ownerB = new HierarchicalDataInfo<ExperimentDataInfo>(null, new ExperimentDataInfo("Other Users", null, null), false, false);
            ownerList = new List<HierarchicalDataInfo<ExperimentDataInfo>>();
            ownerList.Add(ownerA);
            ownerList.Add(ownerB);
            if (null != sortedList)
            {
                List<HierarchicalDataInfo<ExperimentDataInfo>> experimentList = new List<HierarchicalDataInfo<ExperimentDataInfo>>();
                foreach (ComplianceExperimentInfo experimentInfo in sortedList)
                {
                    HierarchicalDataInfo<ExperimentDataInfo> experimentInfoNode = null;
                    if (experimentList.Count > 0)
                    {
                        // Records with the same ExperimentId share one link node, found by a
                        // linear search. For ids 7, 9, 7, two link nodes are made, and the second
                        // id-7 record is created under the first link node.
                        experimentInfoNode = experimentList.FirstOrDefault((e) => e.Data.ComplianceExperimentInfo.ExperimentId == experimentInfo.ExperimentId);
                    }

                    if (null == experimentInfoNode)
                    {
                        // A new experiment goes under the current user's node when the record's
                        // DatabaseUserName equals the current user name, and under "Other Users"
                        // otherwise.
                        HierarchicalDataInfo<ExperimentDataInfo> owner = (experimentInfo.DatabaseUserName == currentUserName) ? ownerA : ownerB;
                        HierarchicalDataInfo<ExperimentDataInfo> experimentLinkNode = new HierarchicalDataInfo<ExperimentDataInfo>(owner, new ExperimentDataInfo(experimentInfo.ExperimentName, null, experimentInfo), false, false);
                        HierarchicalDataInfo<ExperimentDataInfo> experimentData = new HierarchicalDataInfo<ExperimentDataInfo>(experimentLinkNode, new ExperimentDataInfo(experimentInfo.ExperimentName, experimentInfo.Date, experimentInfo), false, false);
                        experimentList.Add(experimentLinkNode);
                    }
                    else
                    {
                        // Records arrive in ascending date order, so the link node ends up
                        // pointing at the latest record of its experiment.
                        experimentInfoNode.Data.ComplianceExperimentInfo = experimentInfo;
                        HierarchicalDataInfo<ExperimentDataInfo> experimentData = new HierarchicalDataInfo<ExperimentDataInfo>(experimentInfoNode, new ExperimentDataInfo(experimentInfo.ExperimentName, experimentInfo.Date, experimentInfo), false, false);

                        // If a link node first placed under another owner later meets a record by
                        // the current user, it is added as a child of the current user's node.
                        if ((experimentInfoNode.Parent.Data.Name != currentUserName) &&
                           (experimentInfo.DatabaseUserName == currentUserName))
                        {
                            ownerA.AddChild(experimentInfoNode);
                        }
                    }
                }

                // After both owners are built, the merge is called on them and the current user's
                // FlatList is returned as the grid rows.
                HierarchicalDataInfo<ExperimentDataInfo>.MergeHierarchicalDataInfoFlatLists(ownerA, ownerB);
                return (ownerA.FlatList);
            }
            return null;
        }

        /// <summary>
        /// Searches every owner in turn, with no early exit, so all owners' visibility is updated.
        /// The out value is true if any owner had a match.
        /// </summary>
        public static void SearchExperiment(List<HierarchicalDataInfo<ExperimentDataInfo>> ownerNodes, string searchKeyword, out bool foundResults)
        {
            foundResults = false;
            bool foundResultsInNodeType = false;
            foreach(HierarchicalDataInfo<ExperimentDataInfo> ownerNode in ownerNodes)
            {
                {
                    SearchExperiment(ownerNode, searchKeyword, out foundResultsInNodeType);
                    foundResults = foundResultsInNodeType ? true : foundResults;
                }
            }
        }

        public static void SearchExperiment(HierarchicalDataInfo<ExperimentDataInfo> ownerNode, string searchKeyword, out bool foundResults)
        {
            foundResults = false;

            // A null keyword, or one made only of whitespace, changes nothing and reports no
            // match. An empty keyword shows every child and counts as a match.
            if(null == searchKeyword)
            {
                return;
            }

            if ((searchKeyword.Length > 0) && 
                (string.IsNullOrWhiteSpace(searchKeyword))) 
            {
                return;
            }
            else if(searchKeyword.Equals(string.Empty))
            {
                foreach (HierarchicalDataInfo<ExperimentDataInfo> s in ownerNode.Children)
                {
                    s.IsVisible = true;
                }
                foundResults = true;
                return;
            }

            // A trailing * turns the search into a prefix match. For example, "ab" becomes "ab*",
            // which matches "Abc run" but not "xab".
            if (!searchKeyword.EndsWith("*"))
            {
                searchKeyword += "*";
            }

            Regex wildCard = new Regex(WildcardToRegex(searchKeyword), RegexOptions.IgnoreCase);

            {
                // Only the owner's direct children are tested, by Data.Name; deeper nodes keep
                // their visibility.
                List<HierarchicalDataInfo<ExperimentDataInfo>> results =
                    ownerNode.Children.Where(
                            d => wildCard.IsMatch(
                                    d.Data.Name)).ToList();


                // Every child is hidden first and the matches are then shown again. A child that
                // matched an earlier search but not this one therefore ends up hidden.
                foreach (HierarchicalDataInfo<ExperimentDataInfo> s in ownerNode.Children)
                {
                    s.IsVisible = false;
                }

                foreach (HierarchicalDataInfo<ExperimentDataInfo> s in results)
                {
                    s.IsVisible = true;
                }

                if (results.Count() > 0)
                {
                    foundResults = true;
                }
            }
        }

        public static List<ComplianceExperimentInfo> FetchSelectedExperiments(List<HierarchicalDataInfo<ExperimentDataInfo>> ownerNodes)
        {
            List<ComplianceExperimentInfo> selectedExperiments = new List<ComplianceExperimentInfo>();
            foreach (HierarchicalDataInfo<ExperimentDataInfo> ownerNode in ownerNodes)
            {
                // Reads only nodes two levels below each owner; checked nodes directly under an
                // owner are not collected.
                foreach (HierarchicalDataInfo<ExperimentDataInfo> userNodes in ownerNode.Children)
                {
                    foreach (HierarchicalDataInfo<ExperimentDataInfo> experimentLinkNode in userNodes.Children)
                    {
                        // IsChecked is a nullable bool, and only an explicit true counts, so
                        // indeterminate nodes are skipped.
                        if ((true == experimentLinkNode.IsChecked) && (experimentLinkNode.IsChecked.HasValue))
                        {
                            selectedExperiments.Add(experimentLinkNode.Data.ComplianceExperimentInfo);
                        }
                    }
                }
            }

            return selectedExperiments;
        }

        /// <summary>
        /// Escapes every regex metacharacter, turns each escaped * back into .*, and anchors both
        /// ends. As a result * is the only wildcard and the whole name must match. For example,
        /// "run.1*" becomes "^run\.1.*$", where the dot is literal.
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
        }
    }
}
