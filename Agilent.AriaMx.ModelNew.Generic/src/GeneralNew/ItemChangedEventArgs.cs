/*
 * Event data for an item change inside an element collection, carrying the new item, the adjusting
 * flag and the event that caused the change. ToString walks that cause chain: when the cause also
 * implements IChainedEventArgs, its own two-argument ToString is called with one more level of
 * indentation, so a chain of changes prints as nested, increasingly indented lines.
 */
using System.Text;

namespace Agilent.AriaMx.ModelNew.Generic.GeneralNew
{
    public class ItemChangedEventArgs<TElement> : ItemEventArgs<TElement>, IChainedEventArgs
    {
        #region Attributes 

        private readonly TElement item;
        private readonly bool valueIsAdjusting;
        private readonly ElementChangedEventArgs causeEventArgs;

        #endregion Attributes 


        #region Constructors 

        public ItemChangedEventArgs(IElementCollection<TElement> collection, int index, TElement item, bool valueIsAdjusting, ElementChangedEventArgs causeEventArgs) 
            : base(collection, index, valueIsAdjusting)
        {
            this.item = item;
            // Kept here as well as passed to the base constructor; IsValueAdjusting reads this
            // copy.
            this.valueIsAdjusting = valueIsAdjusting;
            this.causeEventArgs = causeEventArgs;
        }

        #endregion Constructors 


        #region Properties 

        public TElement Item 
        {
            get { return this.item; }
        }

        public bool IsValueAdjusting
        {
            get { return this.valueIsAdjusting; }
        }

        public ElementChangedEventArgs CauseEventArgs
        {
            get { return this.causeEventArgs; }
        }

        #endregion Properties 


        #region Methods 

        public string ToString(string baseIndentation, string additionalIndentation)
        {
            StringBuilder builder = new StringBuilder();
            string s = "type=" + this.GetType().Name +
                       ", Index=" + Index +
                       ", Collection.GetType()=" + Collection.GetType().Name +
                       ", valueIsAdjusting=" + valueIsAdjusting;
            // AppendLine ends the first line with a newline, so the cause always starts on a line
            // of its own.
            builder.AppendLine(s + ", CauseEventArgs.GetType()=" + CauseEventArgs.GetType().Name);

            if (this.CauseEventArgs is IChainedEventArgs)
            {
                IChainedEventArgs c = (IChainedEventArgs) this.CauseEventArgs;
                // Example: called as ToString("", "    "), the cause is prefixed by four spaces
                // and receives "    " as its base indentation, so its own cause is indented by
                // eight.
                builder.Append(baseIndentation + additionalIndentation + "causeEventArgs = " +
                               c.ToString(baseIndentation + additionalIndentation, additionalIndentation));
            }
            else
            {
                builder.Append(baseIndentation + additionalIndentation + "causeEventArgs = " +
                               CauseEventArgs.ToString());
            }

            return builder.ToString();
        }

        public override string ToString()
        {
            return ToString("", "    ");
        }

        #endregion Methods 

    }
}
