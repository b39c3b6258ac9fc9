/*
 * Maps each analysis term to a DyeReplicateDataSet through an indexer that never throws on a
 * missing term; writing adds or replaces.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Model.Analysis
{
    public class TermDyeReplicateDataSet<T>: Dictionary<AnalysisTerm, DyeReplicateDataSet<T>>
    {
        public new DyeReplicateDataSet<T> this[AnalysisTerm term]
        {
            get
            {
                // Reading an unknown term creates and stores an empty set, so even a read grows
                // the dictionary.
                if (!ContainsKey(term))
                {
                    Add(term, new DyeReplicateDataSet<T>());
                }

                return base[term];
            }

            set
            {
                if (!ContainsKey(term))
                {
                    Add(term, value);
                }
                else
                {
                    base[term] = value;
                }
            }
        }
    }
}
