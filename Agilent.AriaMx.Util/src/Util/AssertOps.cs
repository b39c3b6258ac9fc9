using System;
using System.Collections;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// Simple custom exception that may be thrown by Assert methods.
    /// </summary>
    public class AssertException : Exception
    {
        #region Construction

        /// <summary>
        /// Construct with a message.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        public AssertException(string message) : base(message)
        {
        }

        /// <summary>
        /// Construct with an inner exception  and message.
        /// </summary>
        /// <param name="message">Message to be displayed.</param>
        /// <param name="innerException">Inner exception of this instance.</param>
        public AssertException(string message, Exception innerException) : base(message, innerException)
        {
        }

        #endregion
    }

    /// <summary>
    /// Provides a set of useful assert methods for internal program consistency.
    /// Use debugger for troubleshooting.
    /// 
    /// Unlike other assert facilities, these ASSERTS are always evaluated.
    /// This results in more robust code at the cost of slight performance penalty.
    /// </summary>
    public class AssertOps
    {
        /// <summary>
        /// Asserts that the expression is true.  Throws an AssertionException otherwise.
        /// </summary>
        /// <param name="expression">The expression to evaluate.</param>
        public static void IsTrue(bool expression)
        {
            if (! expression)
            {
                // The message always reads "expression = False" and carries no context; the
                // overload taking a message gives more.
                throw new AssertException("expression = " + expression) ;
            }
        }

        /// <summary>
        /// Overload taking the compared values; performs no check.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public static void IsTrue(bool expression, object valueA, object valueB)
        {
        }

        /// <summary>
        /// Asserts that the expression is true.  Throws an AssertionException otherwise.
        /// </summary>
        /// <param name="expression">The expression to evaluate.</param>
        public static void IsTrue(bool expression, string message)
        {
            if (! expression)
            {
                // The caller's message is appended to identify which check failed.
                throw new AssertException("expression = " + expression + ", message = " + message) ;
            }
        }

        /// <summary>
        /// Verifies that two values are equal; otherwise, the assertion fails and provides detailed information
        /// about the values instead of a stack trace.  The two space suffix is EasyAssert.
        /// </summary>
        /// <param name="expected">Expected value.</param>
        /// <param name="actual">Actual value which should be equal to expected value.</param>
        public static void AssertEqualEa<T>(T expected, T actual)
        {
            // A null expected or actual throws NullReferenceException here instead of an
            // AssertException.
            if (! expected.GetType().Equals(actual.GetType()))
            {
                throw new AssertException("type mismatch in AssertEqualEa(), expected = "
                    + expected.GetType() + ", actual = " + actual.GetType()) ;
            }

            // Uses Equals, so reference types compare by identity unless they override it.
            if (! expected.Equals(actual))
            {
                throw new AssertException("expected = " + expected + ", actual = " + actual) ;
            }
        }

        /// <summary>
        /// Verifies that two values are nearly equal; otherwise, the assertion fails and provides detailed information
        /// about the values instead of a stack trace.  The two space suffix is EasyAssert.
        /// </summary>
        /// <param name="expected">Expected value.</param>
        /// <param name="actual">Actual value which should be equal to expected value.</param>
        public static void AssertEqualEa(double expected, double actual, double delta)
        {
            // Both arguments are double, so this check always passes.
            if (!expected.GetType().Equals(actual.GetType()))
            {
                throw new AssertException("type mismatch in AssertEqualEa(), expected = "
                    + expected.GetType() + ", actual = " + actual.GetType());
            }

            // Two NaNs pass this check and the next one, since NaN compared with delta is false;
            // one NaN alone fails.
            if(Double.IsNaN(expected)!=Double.IsNaN(actual))
            {
                throw new AssertException("NaN mismatch in AssertEqualEa(), expected = "
                    +expected+", actual = "+actual);
            }

            // The bound is inclusive: expected 1.0, actual 1.05 and delta 0.05 pass.
            double absError=Math.Abs(expected-actual);

            if (absError > delta)
            {
                throw new AssertException("expected = " + expected + ", actual = " + actual+", delta = "+delta);
            }
        }
        
        /// <summary>
        /// Verifies that two values are not equal; otherwise, the assertion fails and provides detailed information
        /// about the values instead of a stack trace.  The two space suffix is EasyAssert.
        /// </summary>
        /// <param name="objA">Object A</param>
        /// <param name="objB">Object B</param>
        public static void AssertNotEqual<T>(T objA, T objB)
        {
            // A null argument throws NullReferenceException rather than an AssertException.
            if (!objA.GetType().Equals(objB.GetType()))
            {
                throw new AssertException("type mismatch in AssertEqualEa(), objA = "
                    + objA.GetType() + ", objB = " + objB.GetType());
            }

            // Objects of the same type that are not Equal pass.
            if (objA.Equals(objB))
            {
                throw new AssertException("AssertNotEqual failed:  objA = " + objA + ", objB = " + objB);
            }
        }

        /// <summary>
        /// Verifies that two values are equal; otherwise, the assertion fails and provides detailed information
        /// about the values instead of a stack trace.
        /// </summary>
        /// <param name="valueA">First value.</param>
        /// <param name="valueB">Second value which should be equal to the first value.</param>
        public static void AssertEqual<T>(T valueA, T valueB)
        {
            // Values of different runtime types fail even when their contents match, for example a
            // boxed int against a long.
            if (!valueA.GetType().Equals(valueB.GetType()))
            {
                throw new AssertException("type mismatch in AssertEqualEa(), valueA = "
                    + valueA.GetType() + ", valueB = " + valueB.GetType());
            }

            if (!valueA.Equals(valueB))
            {
                throw new AssertException("valueA = " + valueA + ", valueB = " + valueB);
            }
        }

        /// <summary>
        /// Asserts that "actual" has a substring of characters at its start that matches the "expectedPrefix".
        /// </summary>
        /// <param name="expectedPrefix">The string to compare to the prefix of "actual" (e.g. prefix = actual.Substring(0, expectedPrefix.Length)).</param>
        /// <param name="actual"></param>
        public static void AssertStartsWith(string expectedPrefix, string actual)
        {
            // Checked first so that Substring below cannot go past the end of actual.
            if (expectedPrefix.Length > actual.Length)
            {
                throw new AssertException("expectedPrefix = " + expectedPrefix + ", actual = " + actual) ;
            }

            // The comparison is ordinal and case-sensitive.
            string prefix = actual.Substring(0, expectedPrefix.Length);
            if (!expectedPrefix.Equals(prefix))
            {
                throw new AssertException("expectedPrefix = " + expectedPrefix + ", actual = " + actual) ;
            }
        }

        /// <summary>
        /// Asserts that "a" represents a number that is less than the number represented by "b".
        /// Throws an Assert exception otherwise.
        /// Depends on the argument classes to correctly implement CompareTo.  a.CompareTo(b) should
        /// return a value of -1 if a is less than b.
        /// </summary>
        /// <param name="a">Object to compare, where a is expected to be less-than b.</param>
        /// <param name="b">Object to compare, where b is expected to be greater-than a.</param>
        public static void AssertALessThanB(IComparable a, IComparable b)
        {
            // Any negative CompareTo result counts as less, not only -1.
            bool isLessThan = (a.CompareTo(b) < 0);
            if (!isLessThan)
            {
                throw new AssertException("a is not less than b, a = " + a + ", b = " + b);
            }
        }

        /// <summary>
        /// Asserts that "a" represents a number that is greater than the
        /// number represented by "b".  Throws an Assert exception otherwise.
        /// Depends on the argument classes to correctly implement CompareTo.  a.CompareTo(b) should
        /// return a value of 1 if a is greater than b.
        /// </summary>
        /// <param name="a">Object to compare, where a is expected to be greater-than b.</param>
        /// <param name="b">Object to compare, where b is expected to be less than a.</param>
        public static void AssertAGreaterThanB(IComparable a, IComparable b)
        {
            // Any positive CompareTo result counts as greater.
            bool isMoreThan = (a.CompareTo(b) > 0);
            if (!isMoreThan)
            {
                throw new AssertException("a is not greater than b, a = " + a + ", b = " + b);
            }
        }

        /// <summary>
        /// Asserts that the value is null.  Throws an AssertException otherwise.
        /// </summary>
        /// <param name="value">Value to be compared to null.</param>
        public static void AssertNull(object value)
        {
            if (value != null)
            {
                // The value's ToString output appears in the message.
                throw new AssertException("value is not null (value=" + value.ToString() + ")");
            }
        }

        /// <summary>
        /// Asserts that the value is NaN.  Throws an AssertException otherwise.
        /// </summary>
        /// <param name="value">Value to be compared to NaN.</param>
        public static void AssertNan(double value)
        {
            if (!Double.IsNaN(value))
            {
                // The value is appended directly after the text, with no separator.
                throw new AssertException("value is not NaN" + value.ToString());
            }
        }

        /// <summary>
        /// Asserts that the value is not null.  Throws an AssertException otherwise.
        /// </summary>
        /// <param name="value">Value to be compared to null.</param>
        public static void AssertNotNull(object value)
        {
            if (value == null)
            {
                throw new AssertException("value is null");
            }
        }

        /// <summary>
        /// Asserts that the index is within the indexable range of all elements in the
        /// list.  Checks that index >= 0 and that index <= list.Length-1.
        /// </summary>
        /// <param name="index">Index to list.</param>
        /// <param name="list">List to check index with.</param>
        /// <param name="collectionName">>Name of collection of items in list for better error message.</param>
        public static void AssertListIndex(int index, IList list, string collectionName)
        {
            // An empty list fails every index, since Count - 1 is -1.
            if (index < 0)
            {
                throw new AssertException("invalid list index:  index = " + index + ", collectionName = " + collectionName) ;
            }
            else if (index > (list.Count - 1))
            {
                throw new AssertException("invalid list index:  index = " + index + ", list.Count = " + list.Count +
                                          ", collectionName = " + collectionName) ;
            }
        }

        /// <summary>
        /// Asserts that the value is within the specified range, otherwise
        /// throws and ArgumentOutOfRangeException.
        /// </summary>
        /// <param name="value">Value to be checked.</param>
        /// <param name="min">Minimum value in range to be checked.</param>
        /// <param name="max">Maximum value in range to be checked</param>
        public static void AssertArgumentInRange(int value, int min, int max)
        {
            // Both bounds are inclusive: value 5 with min 0 and max 5 passes.
            if (value < min)
            {
                // The text goes to the paramName argument of ArgumentOutOfRangeException, not to
                // its message.
                throw new ArgumentOutOfRangeException("value < min, value = " + value + ", min = " + min) ;
            }
            else if (value > max)
            {
                throw new ArgumentOutOfRangeException("value > max, value = " + value + ", max = " + max) ;
            }
        }

        /// <summary>
        /// Asserts that the boolean expression 'assertion' represents an expected
        /// runtime Type, otherwise throws an AssertException if not.
        /// </summary>
        /// <param name="assertion">Expression to be compared.  For instance (foo is Foo).</param>
        /// <param name="obj">Object to be compared.</param>
        /// <param name="expectedType">Expected type that object should be.</param>
        public static void IsType(bool assertion, object obj, Type expectedType)
        {
            // Only the boolean is checked; obj and expectedType are used just for the message, and
            // a null obj throws while building it.
            if (! assertion)
            {
                throw new AssertException("obj is not expected type:  obj.GetType()=" + obj.GetType().ToString() 
                    + ", expectedType = " + expectedType.ToString()) ; 
            }
        }
    }
}
