// A stand-in for the SecureBlackbox PGP library (namespace SBStringList), written for this project on BouncyCastle.
// Only the members the project's code calls.

using System.Collections.Generic;

namespace SBStringList
{
    /// <summary>
    /// A list of strings, used to name the files given to TElPGPWriter.SignFiles.
    /// </summary>
    public class TElStringList
    {
        private readonly List<string> m_items = new List<string>();

        /// <summary>
        /// Adds a string to the end of the list.
        /// </summary>
        /// <param name="s">The string to add.</param>
        /// <returns>The index of the added string.</returns>
        public int Add(string s)
        {
            m_items.Add(s);
            return m_items.Count - 1;
        }

        /// <summary>
        /// Removes all strings.
        /// </summary>
        public void Clear()
        {
            m_items.Clear();
        }

        /// <summary>
        /// Gets the number of strings (for the writer).
        /// </summary>
        internal int Count
        {
            get { return m_items.Count; }
        }

        /// <summary>
        /// Gets the string at the given index (for the writer).
        /// </summary>
        internal string this[int index]
        {
            get { return m_items[index]; }
        }
    }
}
