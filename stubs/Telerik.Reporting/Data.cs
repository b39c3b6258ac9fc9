// A stand-in for the report engine (Telerik.Reporting.Data), written for this project from its callers: groupings and
// filters kept as the expressions they are given. It evaluates nothing.
namespace Telerik.Reporting.Data
{
    /// <summary>
    /// How a filter compares its expression with its value.
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>Equal.</summary>
        Equal
    }

    /// <summary>
    /// Groups data rows by an expression; no expression gives one group per row.
    /// </summary>
    public class Grouping
    {
        /// <summary>
        /// Makes a grouping by the given expression.
        /// </summary>
        public Grouping(string expression)
        {
            Expression = expression;
        }

        /// <summary>The expression.</summary>
        public string Expression { get; set; }
    }

    /// <summary>
    /// A condition: an expression compared with a value.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// Makes a condition.
        /// </summary>
        public Filter(string expression, FilterOperator op, string value)
        {
            Expression = expression;
            Operator = op;
            Value = value;
        }

        /// <summary>The expression.</summary>
        public string Expression { get; set; }

        /// <summary>The comparison.</summary>
        public FilterOperator Operator { get; set; }

        /// <summary>The value compared with.</summary>
        public string Value { get; set; }
    }
}
